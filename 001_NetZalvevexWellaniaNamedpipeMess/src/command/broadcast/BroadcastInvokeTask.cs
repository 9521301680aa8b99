/*
 * Wraps one proxy invocation for a broadcast. execute calls the proxy's Invoke with the stored
 * arguments on the current thread and records either the returned data or the thrown exception. It
 * then marks itself complete and notifies the owning invoker.
 */
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.broadcast
{
    public class BroadcastInvokeTask
    {
        private BroadcastCommandInvoker invoker;
        private CommandInvokerProxy proxy;
        private MessageData args;

        public bool Complete { get; private set; }
        public MessageData Returned { get; private set; }
        public Exception Failure { get; private set; }

        public BroadcastInvokeTask(BroadcastCommandInvoker invoker, CommandInvokerProxy proxy, MessageData args)
        {
            this.invoker = invoker;
            this.proxy = proxy;
            this.args = args;
        }

        public void execute()
        {
            try
            {
                this.Returned = this.proxy.Invoke(args);
            }
            catch (Exception e)
            {
                this.Failure = e;
            }
            finally
            {
                // Complete is set before invoker.complete so that a waiter woken by the pulse sees
                // the finished state; this runs even when Invoke threw.
                this.Complete = true;
                this.invoker.complete(this);
            }
        }
    }
}
