namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /// <summary>
    /// MessagingWriter -- Writes a message to the wire
    /// </summary>
    public interface MessagingWriter<T>
    {
        /// <summary>
        /// Writes one whole message.
        /// </summary>
        void write(T message);
    }
}
