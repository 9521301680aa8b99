/*
 * Orders outbound messages by comparing the messages they wrap with MessagePrioritiser, the same
 * comparer the sequencer's queue uses.
 */
using System.Collections.Generic;

using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class OutboundMessagePrioritiser : IComparer<OutboundMessage>
    {

        private MessagePrioritiser prioriser = new MessagePrioritiser();

        public OutboundMessagePrioritiser()
        {
        }

        public int Compare(OutboundMessage x, OutboundMessage y)
        {
            return this.prioriser.Compare(x.Message, y.Message);
        }
    }
}
