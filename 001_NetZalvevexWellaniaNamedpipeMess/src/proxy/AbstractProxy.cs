/*
 * Common base of all proxies, binding one messageable to one message service under an id. Outgoing
 * messages go through sendMessage to the service's MessageSender. Incoming ones arrive at receive,
 * which validates them, handles DESTROY itself and passes everything else to the subclass's
 * process. A proxy is destroyed at most once: destruction unregisters it from the service and,
 * when started locally, tells the peer with a DESTROY message. Subclasses narrow validate, supply
 * create metadata and react to sent messages and service closure.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public abstract class AbstractProxy<T> : Proxy where T : Messageable
    {
        /// <summary>
        /// This field is static in a generic class, so one lock object is shared by all proxies
        /// with the same T, and destroy serialises on it.
        /// </summary>
        private static object locker = new object();
        private static ILogger log = LoggerFactory.GetLogger("AbstractProxy");
        protected T Messageable { get; private set; }
        public MessageService<MessageServiceTransport> MessageService { get; private set; }
        public string ID { get; private set; }
        public string MessageableType { get; private set; }
        protected abstract void process(Message message);

        private bool destroyed;

        public AbstractProxy()
        {

        }

        public AbstractProxy(MessageService<MessageServiceTransport> messageService, string id, T messageable)
        {
            this.MessageService = messageService;
            this.ID = id;
            this.Messageable = messageable;
            // The type is cached once here; messageable must not be null, or getType throws
            // NullReferenceException.
            this.MessageableType = messageable.getType();
        }

        public void sendCreate(MessageData data)
        {
            this.sendMessage(Operation.CREATE, data, getCreateMetadata());
        }

        protected virtual void sendMessage(Operation operation, MessageData data, Metadata metadata)
        {
            this.MessageService.MessageSender.send(this, operation, data, metadata);
        }

        public void receive(Message message)
        {
            this.validate(message);
            if (Operation.DESTROY == message.Payload.Operation)
            {
                this.Messageable.proxyDestroyed();
                // Passes false because the DESTROY came from the other side, so no DESTROY is sent
                // back.
                this.destroy(false);
            }
            else
            {
                this.process(message);
            }
        }

        public virtual void messageSent(Message message)
        {
            //Do nothing here
        }

        public void destroy()
        {
            this.destroy(true);
        }

        public void destroy(bool sendDestroy)
        {
            lock (locker)
            {
                if (!this.destroyed)
                {
                    this.MessageService.removeProxy(this);
                    if (sendDestroy)
                    {
                        try
                        {
                            // A failed DESTROY send that throws MessageException is logged, and
                            // the proxy still counts as destroyed below. Any other exception
                            // propagates and leaves destroyed false.
                            this.sendMessage(Operation.DESTROY, MessageData.Empty, null);
                        }
                        catch (MessageException e)
                        {
                            log.Error("Attempted to send destroy message but received message exception", e);
                        }
                    }
                    this.destroyed = true;
                }
            }
        }

        protected virtual void validate(Message message)
        {
        }

        public virtual void messageServiceClosed()
        {
        }

        protected virtual Metadata getCreateMetadata()
        {
            return null;
        }
    }
}
