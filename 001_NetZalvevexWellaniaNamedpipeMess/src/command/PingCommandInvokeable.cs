using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Answers a ping with empty data.
    /// </summary>
    internal class PingCommandInvokeable : AbstractCommandInvokeable
    {
        public const string TYPE = "Ping::ping";

        public override void invoke(MessageData args, out MessageData result)
        {
            result = MessageData.Empty;
        }

        public override string getType()
        {
            return TYPE;
        }
    }
}
