/*
 * Broadcasts one command to every message service this invoker is attached to. It keeps one
 * CommandInvokerProxy per service in a dictionary guarded by internalLock. createCommand builds a
 * proxy through the service, sends its create message, then registers it, and messageServiceClosed
 * drops that entry. invoke builds a BroadcastInvokeTask for each registered proxy and runs them
 * one after another on the calling thread while holding internalLock, so registration and removal
 * wait until the whole broadcast has been sent. When ResponseRequired is set, one result per proxy
 * is then collected in the dictionary's enumeration order.
 */
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System.Collections.Generic;
using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;

namespace net.zalvevex.wellania.namedpipe.messaging.command.broadcast
{
    public abstract class AbstractBroadcastCommandInvoker : BroadcastCommandInvoker
    {
        private readonly object internalLock = new object();

        private IDictionary<MessageService<MessageServiceTransport>, CommandInvokerProxy> proxies;

        public AbstractBroadcastCommandInvoker()
        {
            proxies = new Dictionary<MessageService<MessageServiceTransport>, CommandInvokerProxy>();
        }

        protected IList<MessageData> invoke(MessageData args)
        {
            IList<MessageData> returnData = new List<MessageData>();
            IList<BroadcastInvokeTask> invokeTasks = new List<BroadcastInvokeTask>();
            lock (internalLock)
            {
                foreach (CommandInvokerProxy proxy in proxies.Values)
                {
                    BroadcastInvokeTask broadcastInvokeTask = new BroadcastInvokeTask(this, proxy, args);
                    invokeTasks.Add(broadcastInvokeTask);
                    // execute runs synchronously here, so each proxy's Invoke finishes or fails
                    // before the next proxy is tried.
                    broadcastInvokeTask.execute();
                }
            }
            // ResponseRequired defaults to false, and then the returned list stays empty even
            // though every proxy was invoked.
            if (this.ResponseRequired)
            {
                foreach (BroadcastInvokeTask broadcastInvokeTask in invokeTasks)
                {
                    returnData.Add(this.waitForResult(broadcastInvokeTask));
                }
            }
            return returnData;
        }

        /// <summary>
        /// invoke has already run each task to completion, so Complete is normally true here and
        /// Returned is read without waiting. A task whose Invoke threw keeps the exception in
        /// Failure and contributes its Returned, which was never set and so is null.
        /// </summary>
        protected MessageData waitForResult(BroadcastInvokeTask task)
        {
            lock (task)
            {
                if (!task.Complete)
                {
                    Monitor.Wait(task);
                }
                return task.Returned;
            }
        }

        /// <summary>
        /// Called by BroadcastInvokeTask.execute after the task marks itself complete; wakes one
        /// thread blocked in waitForResult on the same task.
        /// </summary>
        public void complete(BroadcastInvokeTask task)
        {
            lock (task)
            {
                Monitor.Pulse(task);
            }
        }

        public void createCommand(MessageService<MessageServiceTransport> messageService)
        {
            CommandInvokerProxy proxy = this.createProxy(messageService);
            registerProxy(messageService, proxy);
        }

        protected void registerProxy(MessageService<MessageServiceTransport> messageService, CommandInvokerProxy proxy)
        {
            lock (internalLock)
            {
                // Dictionary.Add throws ArgumentException if the service already has a proxy, so a
                // second createCommand for one service fails after its create message was already
                // sent.
                proxies.Add(messageService, proxy);
            }
        }

        protected CommandInvokerProxy createProxy(MessageService<MessageServiceTransport> messageService)
        {
            // The cast throws InvalidCastException if the service returns a proxy that is not a
            // CommandInvokerProxy.
            CommandInvokerProxy proxy = (CommandInvokerProxy)messageService.createProxy(this);
            proxy.sendCreate(getCreateMessageData());
            return proxy;
        }

        public virtual Proxy createProxy(MessageService<MessageServiceTransport> messageService, string proxyId)
        {
            return new CommandInvokerProxy(messageService, proxyId, this);
        }

        public void messageServiceClosed(MessageService<MessageServiceTransport> messageService)
        {
            lock (internalLock)
            {
                proxies.Remove(messageService);
            }
        }

        public void proxyDestroyed()
        {
        }
        public abstract string getType();
        public bool ResponseRequired { get; set; }

        protected virtual MessageData getCreateMessageData()
        {
            return null;
        }
    }
}
