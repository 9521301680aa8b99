namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    using MessageData = message.MessageData;

    /// <summary>
    /// CommandInvokeable -- The side of a command that gets invoked and returns a result
    /// </summary>
    public interface CommandInvokeable : MessageCreateable
    {
        /// <summary>
        /// Two forms; the implementation decides which is used.
        /// </summary>
        void invoke(MessageData args, out MessageData result);
        MessageData invoke(MessageData args);
        /// <summary>
        /// Called after the result has gone out.
        /// </summary>
        void responseSent();
    }
}
