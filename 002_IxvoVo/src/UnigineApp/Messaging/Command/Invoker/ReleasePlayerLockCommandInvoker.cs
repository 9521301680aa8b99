/*
 * Sends a REL_PLYR_LK command with no payload. Unlike the acquire invoker, it passes
 * MessageData.Empty directly instead of building an empty message.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class ReleasePlayerLockCommandInvoker : AbstractCommandInvoker
    {

        public ReleasePlayerLockCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "REL_PLYR_LK";
        }

        public void releaseLock()
        {
            this.Proxy.Invoke(MessageData.Empty);
        }

    }
}
