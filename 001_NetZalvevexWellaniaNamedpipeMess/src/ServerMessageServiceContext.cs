/*
 * Adds a settable context of broadcast command invokers to the common message service context. It
 * is unset until assigned.
 */
using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.command.broadcast;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class ServerMessageServiceContext : AbstractMessageServiceContext
    {

        public CommandInvokersContext<BroadcastCommandInvoker> BroadcastCommandInvokersContext { get; set; }

        public ServerMessageServiceContext() {}
    }
}
