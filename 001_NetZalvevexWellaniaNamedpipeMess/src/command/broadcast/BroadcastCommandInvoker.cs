namespace net.zalvevex.wellania.namedpipe.messaging.command.broadcast
{
    using MessageServiceTransport = connection.transport.MessageServiceTransport;
    using CommandInvoker = proxy.CommandInvoker;
    using Messageable = proxy.Messageable;

    /// <summary>
    /// BroadcastCommandInvoker -- Broadcast command invoker, A CommandInvoker (client) that broadcasts commands
    /// to all connected MessageServices
    /// </summary>
    public interface BroadcastCommandInvoker : CommandInvoker, Messageable
    {
        /// <summary>
        /// Called when a BroadcastInvokeTask completes successfully.  BroadcastInvokerTasks encapsualate
        /// a broadcasted command.
        /// </summary>
        void complete(BroadcastInvokeTask task);

        /// <summary>
        /// Called when the MessageService has closed.
        /// </summary>
        void messageServiceClosed(MessageService<MessageServiceTransport> messageService);
    }
}
