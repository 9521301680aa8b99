/*
 * Base for the calling side of a point-to-point command. createCommand asks the message service
 * for a proxy, keeps it in Proxy, and sends the create message with the data from
 * getCreateMessageData, which is null unless a subclass overrides it. The constructors do this at
 * once when given a service, or leave it for a later createCommand call. ResponseRequired defaults
 * to true.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public abstract class AbstractCommandInvoker : CommandInvoker
    {
        public CommandInvokerProxy Proxy { get; private set; }
        public bool ResponseRequired { get; set; }

        public AbstractCommandInvoker() : this(null, true)
        {
        }

        public AbstractCommandInvoker(MessageService<MessageServiceTransport> messageService) : this(messageService, true)
        {
        }

        public AbstractCommandInvoker(bool responseRequired) : this(null, responseRequired)
        {
        }

        public AbstractCommandInvoker(MessageService<MessageServiceTransport> messageService, bool responseRequired)
        {
            if (messageService != null)
            {
                this.createCommand(messageService);
            }
            // This is assigned after createCommand, so during creation ResponseRequired still
            // holds its default false.
            this.ResponseRequired = responseRequired;
        }

        public void createCommand(MessageService<MessageServiceTransport> messageService)
        {
            // The cast needs the service to return a CommandInvokerProxy or a subclass of it; any
            // other type throws InvalidCastException.
            this.Proxy = (CommandInvokerProxy)messageService.createProxy(this);
            this.Proxy.sendCreate(this.getCreateMessageData());
        }

        protected virtual MessageData getCreateMessageData()
        {
            return null;
        }

        public void proxyDestroyed()
        {
        }

        public virtual Proxy createProxy(MessageService<MessageServiceTransport> messageService, string proxyId)
        {
            return new CommandInvokerProxy(messageService, proxyId, this);
        }

        public abstract string getType();
    }
}
