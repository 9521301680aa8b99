namespace net.zalvevex.wellania.namedpipe.messaging
{
    using MessageServiceTransport = connection.transport.MessageServiceTransport;

    /// <summary>
    /// MessageServiceEventListener -- Receives the life cycle events of a MessageService
    /// </summary>
    public interface MessageServiceEventListener
    {
        /// <summary>
        /// Called with the owning service before any lifecycle callback.
        /// </summary>
        void setMessageService(MessageService<MessageServiceTransport> messageService);
        void messageServiceStarting();
        void messageServiceStarted();
        /// <summary>
        /// Sent before close begins; messageServiceClosed follows on a graceful close and
        /// messageServiceCrashed on a crash.
        /// </summary>
        void messageServiceWillClose();
        void messageServiceClosed();
        void messageServiceCrashed();
    }
}
