/*
 * Bundles what a factory needs in order to build a MessageCreateable for an incoming message: the
 * message itself, its payload type and the owning service.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class MessageableCreationContext 
    {
        public Message Message { get; private set; }
        public string Type { get; private set; }
        public MessageService<MessageServiceTransport> MessageService { get; private set; }

        public MessageableCreationContext(Message message, 
            MessageService<MessageServiceTransport> messageService) :
            base()
        {
            this.Message = message;
            // Copied once when the context is constructed; the message must already have a
            // payload, or this throws NullReferenceException.
            this.Type = message.Payload.Type;
            this.MessageService = messageService;
        }
      
    }
}
