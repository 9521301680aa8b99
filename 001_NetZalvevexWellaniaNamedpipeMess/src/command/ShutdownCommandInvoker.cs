using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Tells the other side that this side is closing and waits for its answer.
    /// </summary>
    public class ShutdownCommandInvoker : AbstractCommandInvoker
    {
        public void invoke()
        {
            Proxy.Invoke(MessageData.Empty);
        }

        public override string getType()
        {
            return ShutdownCommandInvokeable.TYPE;
        }
    }
}
