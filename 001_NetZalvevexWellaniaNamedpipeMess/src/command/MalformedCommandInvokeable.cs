using System;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Stands for a command type that could not be created; invoking it fails with the cause.
    /// </summary>
    public class MalformedCommandInvokeable : AbstractCommandInvokeable
    {
        private string type;
        private Exception exception;

        public MalformedCommandInvokeable(string type, Exception exception)
        {
            this.type = type;
            this.exception = exception;
        }

        public override void invoke(MessageData args, out MessageData result)
        {
            throw new InvalidOperationException("Malformed command " + type + ": " + exception.Message, exception);
        }

        public override string getType()
        {
            return type;
        }
    }
}
