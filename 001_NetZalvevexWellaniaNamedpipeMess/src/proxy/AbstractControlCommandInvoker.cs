/*
 * Base for control command invokers. It never creates a proxy at construction, and the proxy it
 * supplies is a ControlCommandInvokerProxy, so every message it sends carries the control frame
 * flag.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    internal abstract class AbstractControlCommandInvoker : AbstractCommandInvoker
    {
        public AbstractControlCommandInvoker(bool responseRequired) : base(null, responseRequired)
        {
        }

        public override Proxy createProxy(MessageService<MessageServiceTransport> messageService, string proxyId)
        {
            return new ControlCommandInvokerProxy(messageService, proxyId, this);
        }
    }
}
