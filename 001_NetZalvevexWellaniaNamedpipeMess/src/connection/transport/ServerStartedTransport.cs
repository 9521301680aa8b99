namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    /// <summary>
    /// ServerStartedTransport -- Occurs when a transport is started on the server
    /// </summary>
    public interface ServerStartedTransport : MessageServiceTransport
    {
        /// <summary>
        /// reconnect is true when the client resumes an existing connection id.
        /// </summary>
        void accept(ClientConnectionTransportContext context, bool reconnect);
    }
}
