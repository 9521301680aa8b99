using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Pings the other side without waiting, to keep an idle connection alive.
    /// </summary>
    internal class PingAsyncCommandInvoker : AbstractControlCommandInvoker
    {
        public PingAsyncCommandInvoker() : base(false)
        {
        }

        public void doPing()
        {
            Proxy.Invoke(MessageData.Empty);
        }

        public override string getType()
        {
            return PingCommandInvokeable.TYPE;
        }
    }
}
