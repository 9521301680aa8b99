namespace net.zalvevex.wellania.namedpipe.messaging
{
    /// <summary>
    /// AncillaryService -- An optional service that can run in conjunction with
    /// the MessageService. It will start whenever the MessageServicie starts and
    /// will be closed whenever the MessageService is closed.
    /// </summary>
    public interface AncillaryService
    {
        /// <summary>
        /// Starts up the AncillaryService
        /// </summary>
        void start();

        /// <summary>
        /// Closes the AncillaryService with a flag for whether or not the 
        /// MessageService was gracefully closed or closed with a crash.
        /// </summary>
        void close(bool crashed);
    }
}
