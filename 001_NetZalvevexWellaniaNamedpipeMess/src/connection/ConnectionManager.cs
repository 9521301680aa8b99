namespace net.zalvevex.wellania.namedpipe.messaging.connection
{
    using MessageServiceTransport = connection.transport.MessageServiceTransport;

    /// <summary>
    /// ConnectionManager -- Manager for managing the life cycle of the connection
    /// for its entire lifetime.
    /// </summary>
    public interface ConnectionManager : Closeable
	{
        /// <summary>
        /// Starts up the ConnectionManager, start the TransportFactory
        /// </summary>
        void start();

        /// <summary>
        /// Repairs a connection
        /// </summary>
        bool repairConnection();

        /// <summary>
        /// Handles what happens to the connection terimates during close
        /// </summary>
        void connectionTerminatedDuringClose();

        /// <summary>
        /// Current connection; may change after repairConnection.
        /// </summary>
        Connection Connection { get; }

        /// <summary>
        /// Transport class the MessageService communicates on
        /// </summary>
        MessageServiceTransport Transport { get; }

        /// <summary>
        /// Prepares to close the InternalConnectionManager
        /// </summary>
        void prepareForClose();
	}
}
