namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    /// <summary>
    /// ClientConnectionTransportContext -- Interface for the ClientConnectionTransportContext class
    /// </summary>
	public interface ClientConnectionTransportContext
	{
        /// <summary>
        /// Releases both streams of the accepted client.
        /// </summary>
        void close();
        System.IO.Stream getOutputStream();
        System.IO.Stream getInputStream();
	}
}
