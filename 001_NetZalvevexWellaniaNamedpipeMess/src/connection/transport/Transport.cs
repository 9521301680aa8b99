namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    /// <summary>
    /// Transport - Holds the transport class that the messages are sent with.
    /// </summary>
    public interface Transport
    {
        /// <summary>
        /// Releases the underlying pipe resources.
        /// </summary>
        void close();
    }
}
