using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /// <summary>
    /// A data message tied to the proxy that sent it. SentTime records when it was last written, so
    /// it can be resent.
    /// </summary>
    public class DataOutboundMessage : OutboundMessage
    {
        public Proxy Proxy { get; private set; }
        public long SentTime { get; private set; }

        public DataOutboundMessage(Message message, Proxy proxy) : base(message)
        {
            Proxy = proxy;
            // -1 means not yet written. isSent depends on this value.
            SentTime = -1;
        }

        /**
         * When the message is successfully written, this method is called. It
         * allows proper resending of messages in case of failure.
         */

        public override void writtenSuccessfully()
        {
            // The time is stamped before the proxy is told, so code running from messageSent
            // already sees the message as sent.
            resetSentTime();
            Proxy.messageSent(Message);
        }

        public void resetSentTime()
        {
            // Uses local-clock ticks, 100 ns each. This is a stamp for comparing times, not a
            // wall-clock value for display.
            SentTime = DateTime.Now.Ticks;
        }

        public bool isSent()
        {
            return SentTime > -1;
        }
    }
}
