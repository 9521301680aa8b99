namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    using MessageServiceTransport = connection.transport.MessageServiceTransport;

    /// <summary>
    /// CommandInvoker -- The side of a command that invokes it on the remote side
    /// </summary>
    public interface CommandInvoker : Messageable
    {
        void createCommand(MessageService<MessageServiceTransport> messageService);
        /// <summary>
        /// When false the invoker does not wait for a reply.
        /// </summary>
        bool ResponseRequired { get; set; }
    }
}
