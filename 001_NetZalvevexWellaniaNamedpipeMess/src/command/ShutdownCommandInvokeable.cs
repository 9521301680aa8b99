using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// The other side is closing: this service prepares for close (so the coming end of the
    /// connection is expected) and closes once its answer has gone out.
    /// </summary>
    public class ShutdownCommandInvokeable : AbstractCommandInvokeable
    {
        public const string TYPE = "Shutdown::prepare";

        private MessageService<MessageServiceTransport> messageService;

        public ShutdownCommandInvokeable(MessageService<MessageServiceTransport> messageService)
        {
            this.messageService = messageService;
        }

        public override void invoke(MessageData args, out MessageData result)
        {
            messageService.prepareForClose(false);
            result = MessageData.Empty;
        }

        public override void responseSent()
        {
            new ShutdownThread(messageService).start();
        }

        public override string getType()
        {
            return TYPE;
        }
    }
}
