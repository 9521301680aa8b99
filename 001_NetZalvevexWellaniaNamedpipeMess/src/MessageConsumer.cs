/*
 * Final stage of the receive pipeline, turning each delivered message into a proxy call. A CREATE
 * message builds a new MessageCreateable through InternalCreateListener and registers a proxy for
 * it under the header's proxy id. Any other operation looks up an existing proxy under that id.
 * The message is then handed to the proxy; a MessageException from it is logged, while other
 * exceptions and a missing proxy propagate out of handle.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class MessageConsumer : AbstractMesssageQueue<Message>
    {

        private static ILogger log = LoggerFactory.GetLogger(typeof(MessageConsumer));

        private InternalCreateListener internalCreateListener;

        public MessageConsumer(
            MessageService<MessageServiceTransport> messageService,
            MessageServiceCommandFactory commandFactory,
            MessageCreatableFactory factory) : base(messageService, "ICEmessaging Consumer")
        {
            this.internalCreateListener = 
                new InternalCreateListener(messageService, commandFactory, factory);
        }


        protected override void handle(Message message)
        {
            
            Proxy proxy = null;
            
            // Only CREATE makes a new proxy; every other operation needs one created earlier under
            // the same proxy id.
            if (message.Payload.Operation.Equals(Operation.CREATE))
            {
                MessageCreateable creatable = create(message);
                if (creatable == null)
                {
                    throw new InvalidOperationException("Asked to create unknown messageable type: "
                            + message
                            + ". Please check your implementation of CreateListener to ensure that " +
                            "the type " + message.Payload.Type + " is being handled" +
                            ", or that you have correctly annotated an invokeable class with @ForgedCommandInvokeable("
                            + message.Payload.Type + ")");
                }
                string proxyId = message.Header.ProxyId;
                proxy = this.MessageService.createProxy(proxyId, creatable);

                //NOTE: this must be set after instantiating the proxy
                creatable.setProxy(proxy);
            }
            else
            {
                string proxyId = message.Header.ProxyId;
                proxy = this.MessageService.getProxy(proxyId);
            }
            // Reached when a non-CREATE message names a proxy id the service does not know.
            if (proxy == null)
            {
                throw new InvalidOperationException("No proxy found for message: " + message);
            }
            try
            {
                // Only MessageException is caught and logged; any other exception leaves handle.
                proxy.receive(message);
            }
            catch (MessageException e)
            {
                log.Error("Error processing received message: " + message, e);
            }


        }

        private MessageCreateable create(Message message)
        {
            MessageableCreationContext ctx = new MessageableCreationContext(message,this.MessageService);
            return internalCreateListener.create(ctx);
        }
    }
}
