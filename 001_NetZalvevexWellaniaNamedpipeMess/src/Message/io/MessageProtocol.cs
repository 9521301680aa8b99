namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /// <summary>
    /// MessageProtocol -- Wire format the messages are written in
    /// </summary>
    public enum MessageProtocol
    {
        /// <summary>
        /// Both sides must use the same protocol.
        /// </summary>
        XML,
        GOOGLE_PROTOBUF
    }
}
