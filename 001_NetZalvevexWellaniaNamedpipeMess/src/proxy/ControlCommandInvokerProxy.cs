/*
 * Command invoker proxy that changes only the send path. Every message it sends, including the
 * invoke, status check, create and destroy messages issued by its base classes, goes out with
 * MessageFrameFlag.CONTROL.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using NLog;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    internal class ControlCommandInvokerProxy : CommandInvokerProxy
    {
        public ControlCommandInvokerProxy(MessageService<MessageServiceTransport> messageService, string id, CommandInvoker commandInvoker) : base(messageService, id, commandInvoker)
        {
        }

        protected override void sendMessage(Operation operation, MessageData data, Metadata metadata)
        {
            this.MessageService.MessageSender.send(this, operation, data, MessageFrameFlag.CONTROL, metadata);
        }
    }
}
