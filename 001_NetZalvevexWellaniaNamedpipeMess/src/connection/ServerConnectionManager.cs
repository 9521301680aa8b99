/*
 * Server-side connection manager that adds nothing to its base class except that its constructor
 * requires a server-started message service and transport.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection
{
    class ServerConnectionManager : AbstractConnectionManager
    {
        public ServerConnectionManager(ServerStartedMessageService messageService, ServerStartedTransport transport, MessageProtocolContext protocolContext)
            : base(messageService, transport, protocolContext)
        {
        }
    }
}
