/*
 * Sends an empty ping through the proxy; the true passed to the base constructor is its only
 * difference from PingAsyncCommandInvoker, which passes false.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Pings the other side and waits for the answer.
    /// </summary>
    internal class PingCommandInvoker : AbstractControlCommandInvoker
    {
        public PingCommandInvoker() : base(true)
        {
        }

        public void doPing()
        {
            Proxy.Invoke(MessageData.Empty);
        }

        public override string getType()
        {
            // Shares its type with PingAsyncCommandInvoker, so both send the same ping command.
            return PingCommandInvokeable.TYPE;
        }
    }
}
