/*
 * Shared base for both ends of a command channel. It turns an invocation index into outgoing
 * Metadata and reads the index back from incoming Metadata, which is how requests are matched to
 * their responses. The parameterless sendCreate sends a create message with empty data.
 */
using System.Diagnostics.Contracts;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using NLog;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public abstract class CommandProxy<CommandMessageableType> : AbstractProxy<CommandMessageableType>
         where CommandMessageableType : Messageable
    {
        public CommandProxy()
        {
        }

        public CommandProxy(MessageService<MessageServiceTransport> messageService, string id,
            CommandMessageableType commandMessageable)
            : base(messageService, id, commandMessageable)
        {
        }

        public void sendCreate()
        {
            this.sendCreate(MessageData.Empty);
        }

        protected virtual Metadata constructData(long invocationIndex)
        {
            return new Metadata
            {
                InvocationIndex = invocationIndex,
            };
        }

        protected long getCommandInvocationIndex(Metadata metadata)
        {
            return metadata.InvocationIndex;
        }
    }
}
