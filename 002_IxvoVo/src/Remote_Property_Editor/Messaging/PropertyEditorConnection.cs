/*
 * Opens and closes a client message service for the property editor, using the given connection
 * parameters and message factory. connect builds a context from the service name and transport
 * URI. It then creates the service with this object as the event listener and the factory for
 * incoming commands, and starts it. Transport and messaging failures come back as IOException.
 * getMessageService returns null until connect has created the service, so anything that needs the
 * service must be built after connecting.
 */
namespace Remote_Property_Editor.Messaging
{
    using System.IO;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.exception;

    public class PropertyEditorConnection : MessageServiceEventListener
    {

        private readonly ConnectionParameters connectionParameters;
        private readonly MessageFactory messageFactory;
        /// <summary>
        /// Null until connect creates the service; it is assigned before start runs, so it stays
        /// set even if start then throws.
        /// </summary>
        private ClientMessageService messageService;

        public PropertyEditorConnection(ConnectionParameters parameters,
            MessageFactory messageFactory)
        {
            this.connectionParameters = parameters;
            this.messageFactory = messageFactory;
        }

        public MessageService<MessageServiceTransport> getMessageService()
        {
            return messageService;
        }

        public void connect()
        {
            try
            {
                ClientMessageServiceContext messageServiceContext = new ClientMessageServiceContext();
                messageServiceContext.MessageServiceName = connectionParameters.getServiceName();
                messageServiceContext.TransportUri = connectionParameters.getConnectionUri();

                messageService = new ClientMessageService(this, messageFactory, messageServiceContext);
                messageService.start();

            }
            catch (TransportUnavailableException e)
            {
                // Both failure kinds are turned into IOException so callers handle a single
                // exception type, and the library exception is kept as the inner exception.
                throw new IOException("Cannot connect to remote server, transport not available", e);
            }
            catch (MessageException e)
            {
                throw new IOException("Cannot connect to remote server", e);
            }
        }

        public void close()
        {
            // Does nothing if connect never created a service.
            if (messageService != null)
            {
                messageService.close();
            }
        }

        public void setMessageService(MessageService<MessageServiceTransport> messageService)
        {
        }

        public void messageServiceStarting()
        {
        }

        public void messageServiceStarted()
        {
        }

        public void messageServiceWillClose()
        {
        }

        public void messageServiceClosed()
        {
        }

        public void messageServiceCrashed()
        {
        }

    }
}
