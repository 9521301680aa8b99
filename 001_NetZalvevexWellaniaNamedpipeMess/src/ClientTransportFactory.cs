/*
 * Produces client transports for the service. It holds one ConnectionProperties instance, seeded
 * from the context's acknowledgement mode, and passes it together with the context and protocol
 * context to the URI parser on each Create call.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class ClientTransportFactory : TransportFactory<ClientTransport>
    {

        private ClientMessageServiceContext context;
        private MessageProtocolContext protocolContext;

        /// <summary>
        /// Created once in the constructor and passed to every transport this factory creates.
        /// </summary>
        public ConnectionProperties ConnectionProperties { get; private set; }

        public ClientTransportFactory(ClientMessageServiceContext context, MessageProtocolContext protocolContext)
        {
            this.context = context;
            this.protocolContext = protocolContext;

            this.ConnectionProperties = new ConnectionProperties();
            // Copied once here, so changing context.AcknowledgementMode after this constructor has
            // run does not update these properties.
            this.ConnectionProperties.AcknowledgementMode = context.AcknowledgementMode;
        }

        public ClientTransport Create()
        {
            return TransportUriParser.parseClientUri(context, protocolContext, this.ConnectionProperties);
        }
    }
}
