/*
 * Hands out one prebuilt ServerStartedTransport, the same instance from every Create call,
 * together with the connection properties it was given.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class ServerStartedTransportFactory : TransportFactory<ServerStartedTransport>
    {
        public ConnectionProperties ConnectionProperties { get; private set; }

        private ServerStartedTransport transport;

        public ServerStartedTransportFactory(ServerStartedTransport transport, ConnectionProperties properties)
        {
            this.transport = transport;
            this.ConnectionProperties = properties;
        }

        public ServerStartedTransport Create()
        {
            return transport;
        }
    }
}
