/*
 * A server-side transport that is started, creates new started transports or looks them up by
 * connection id, and is told when a connection closes.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    using MessageServiceServer = MessageServiceServer;

    /// <summary>
    /// ServerTransport -- The transport resource for the server.
    /// </summary>
    public interface ServerTransport : Transport
    {
        void start();
        ServerStartedTransport getServerStartedTransport(int connectionId);
        MessageServiceServer MessageServiceServer { get; }
        ServerStartedTransport createNew();
        void closed(int? connectionId);
    }
}
