using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using System.Linq;

namespace net.zalvevex.wellania.namedpipe.messaging.connection
{
    /**
     * Manages the Client side connection of a {@link NamedPipeClientMessageService}. It can
     * provide connection statistics and purge the pipes when done. Any code from
     * multiple threads trying to connect during a reconnect is locked out.
     */
    public class ClientConnectionManager : AbstractConnectionManager
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(ClientConnectionManager));

        public ClientConnectionManager(ClientMessageService messageService, ClientTransport transport, MessageProtocolContext protocolContext) : base(messageService, transport, protocolContext) { }

        public override void start()
        {
            log.Info("Connecting transport");
            ((ClientTransport)Transport).connect();
            base.start();
        }
    }
}
