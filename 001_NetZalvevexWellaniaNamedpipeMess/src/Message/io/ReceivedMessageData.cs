namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /// <summary>
    /// ReceivedMessageData -- Raw received data that can be parsed into a Message
    /// </summary>
    public interface ReceivedMessageData
    {
        /// <summary>
        /// Parsing is put off until the message is used.
        /// </summary>
        Message parse();
    }
}
