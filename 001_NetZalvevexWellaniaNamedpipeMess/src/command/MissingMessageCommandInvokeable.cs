using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Resends the still unacknowledged messages the other side reports missing.
    /// </summary>
    internal class MissingMessageCommandInvokeable : AbstractCommandInvokeable
    {
        public const string TYPE = "MissingMessage::inform";
        public const string MISSING_KEY = "missing";

        private MessageService<MessageServiceTransport> messageService;

        public MissingMessageCommandInvokeable(MessageService<MessageServiceTransport> messageService)
        {
            this.messageService = messageService;
        }

        public override void invoke(MessageData args, out MessageData result)
        {
            foreach (DataOutboundMessage message in
                     messageService.MessageRegistry.retrieveAndResetSentTime(args.getLongArray(MISSING_KEY)))
            {
                messageService.MessageSender.resend(message);
            }
            result = MessageData.Empty;
        }

        public override string getType()
        {
            return TYPE;
        }
    }
}
