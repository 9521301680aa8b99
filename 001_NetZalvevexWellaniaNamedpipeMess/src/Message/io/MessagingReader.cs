namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /// <summary>
    /// MessagingReader -- Reads a message from the wire
    /// </summary>
    public interface MessagingReader<T>
    {
        /// <summary>
        /// Blocks until a whole message is read.
        /// </summary>
        T read();
    }
}
