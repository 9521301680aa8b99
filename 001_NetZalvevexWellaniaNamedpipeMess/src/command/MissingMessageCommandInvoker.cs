using System.Collections.Generic;
using System.Linq;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Asks the other side to resend the messages with the given sequence numbers; does not wait.
    /// </summary>
    internal class MissingMessageCommandInvoker : AbstractControlCommandInvoker
    {
        public MissingMessageCommandInvoker() : base(false)
        {
        }

        public void inform(HashSet<long> missing)
        {
            Proxy.Invoke(new MessageDataBuilder()
                .putLongArray(MissingMessageCommandInvokeable.MISSING_KEY, missing.ToArray())
                .build());
        }

        public override string getType()
        {
            return MissingMessageCommandInvokeable.TYPE;
        }
    }
}
