/*
 * Sends acknowledgements for items taken from MessageAcknowledger. A message is acknowledged on
 * its own, while a null item means the idle wait has run out and any gathered ranges should be
 * sent in one call.
 */
using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging
{

    class MessageAcknowledgerActor
        : MessageActor<Message>
    {
        private MessageService<MessageServiceTransport> messageService;
        private MessageAcknowledger acknowledger;
        public MessageAcknowledgerActor(
            MessageService<MessageServiceTransport> messageService, 
            MessageAcknowledger acknowledger)
        {
            this.messageService = messageService;
            this.acknowledger = acknowledger;
        }
        public void receive(Message messageToAck)
        {
            // A null message means the queue timed out with nothing stored. No send happens when
            // no ranges have gathered.
            if (messageToAck != null)
            {
                messageService.MessageSender.acknowledge(messageToAck);
            }
            else
            {
                List<Range> ackRanges = acknowledger.getAndClearAckRanges();
                if(ackRanges.Count > 0)
                {
                    messageService.MessageSender.acknowledgeRanges(ackRanges);
                }
            }
        }
    }
}
