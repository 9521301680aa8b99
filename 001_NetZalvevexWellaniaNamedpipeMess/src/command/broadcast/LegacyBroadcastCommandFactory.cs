/*
 * Factory for broadcast command invokers. Its only addition to the base class is passing a closed
 * message service on to every invoker returned by getCommandInvokers, so each one can drop the
 * proxy it kept for that service.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.broadcast;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;

namespace net.zalvevex.wellania.namedpipe.messaging.command.broadcast
{
    public class LegacyBroadcastCommandFactory : AbstractLegacyCommandFactory<BroadcastCommandInvoker>
    {

        public LegacyBroadcastCommandFactory(CommandInvokersContext<BroadcastCommandInvoker> broadcastCommandInvokersContext)
            : base(broadcastCommandInvokersContext)
        {
        }

        public void messageServiceClosed(MessageService<MessageServiceTransport> messageService)
        {
            foreach (BroadcastCommandInvoker proxy in this.getCommandInvokers())
            {
                proxy.messageServiceClosed(messageService);
            }
        }
    }
}
