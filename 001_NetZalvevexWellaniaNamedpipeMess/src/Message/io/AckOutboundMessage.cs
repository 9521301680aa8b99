namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /**
     * Messages that are sent to acknowledge receiving another message
     */
    class AckOutboundMessage : OutboundMessage
    {
        /// <summary>
        /// Adds no behaviour. Sending an ack needs no follow-up once it is written.
        /// </summary>
        public AckOutboundMessage(Message message) : base(message)
        {
        }
    }
}
