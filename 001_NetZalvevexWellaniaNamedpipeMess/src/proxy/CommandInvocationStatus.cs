/*
 * Closed set of six invocation states. The private constructor means no others exist, and they are
 * compared by reference. SEND_FAILED, FAILED and COMPLETE are final, which CommandInvocation uses
 * to keep later non-complete updates from overwriting them.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public class CommandInvocationStatus
    {
        public static readonly CommandInvocationStatus INITIALIZING = new CommandInvocationStatus(false);
        public static readonly CommandInvocationStatus IN_PROGRESS = new CommandInvocationStatus(false);
        public static readonly CommandInvocationStatus STATUS_CHECK = new CommandInvocationStatus(false);
        public static readonly CommandInvocationStatus SEND_FAILED = new CommandInvocationStatus(true);
        public static readonly CommandInvocationStatus FAILED = new CommandInvocationStatus(true);
        public static readonly CommandInvocationStatus COMPLETE = new CommandInvocationStatus(true);

        public bool FinalState { get; private set; }

        private CommandInvocationStatus(bool finalState)
        {
            this.FinalState = finalState;
        }
    }
}
