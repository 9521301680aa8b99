/*
 * Runs a message service over a transport that already exists. The transport and a given forged
 * command registry are wrapped in factories that just return them. Its connection manager is a
 * ServerConnectionManager and it names its end point SERVER. On close it runs the base close steps
 * first and then tells the owning MessageServiceServer.
 */
using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.command.forged;
using net.zalvevex.wellania.namedpipe.messaging.connection;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class ServerStartedMessageService : AbstractMessageService<ServerStartedTransport>
    {
        private MessageServiceServer messageServiceServer;

        public ServerStartedMessageService(
            MessageServiceEventListener messageServiceEventListener,
             ServerStartedTransport transport,
             MessageServiceServer messageServiceServer,
             MessageServiceContext context,
             MessageCreatableFactory factory,
             MessageProtocolContext protocolContext,
             MessageServiceForgedCommandRegistry forgedCommandRegistry,
             ConnectionProperties properties):
        base(messageServiceEventListener,
            new ServerStartedTransportFactory(transport, properties),
            context,
            factory,
            protocolContext,
            new ServerStartedForgedCommandRegistryFactory(forgedCommandRegistry),
            null)
        {
            this.messageServiceServer = messageServiceServer;
        }

        protected override net.zalvevex.wellania.namedpipe.messaging.connection.ConnectionManager createNew(ServerStartedTransport transport, MessageProtocolContext protocolContext)
        {
            return  new ServerConnectionManager(this, transport, protocolContext);
        }

        protected override string getEndPointName()
        {
            return "SERVER";
        }

        public ServerStartedTransport getServerStartedTransport()
        {
            return (ServerStartedTransport)this.ConnectionManager.Transport;
        }

        protected override void doClose()
        {
            // The server is notified only after the base close has returned.
            base.doClose();
            this.messageServiceServer.closed(this);
        }
    }
}
