namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    /// <summary>
    /// ClientTransport -- Client Transport allows the client to connect to an established server
    /// </summary>
	public interface ClientTransport : MessageServiceTransport
	{
        /// <summary>
        /// Opens the connection to a server that must already be listening.
        /// </summary>
        void connect();
	}
}
