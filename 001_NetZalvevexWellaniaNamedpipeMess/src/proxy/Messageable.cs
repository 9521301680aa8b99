namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    using MessageServiceTransport = connection.transport.MessageServiceTransport;

    /// <summary>
    /// Messageable - Messages are can be sent to a remote
    /// proxy form a Messageable.  All operations sent to the remote side
    /// are initiated here
    /// </summary>
    public interface Messageable
	{
        /// <summary>
        /// returns the type of message this Messagable object processes
        /// </summary>
        /// <returns>the type of message this Messagable object processes</returns>
        string getType();

        /// <summary>
        /// Called when the remote proxy destroys its proxy
        /// </summary>
        void proxyDestroyed();

        /// <summary>
        /// Creates the proxy for this Messageable instance
        /// </summary>
		Proxy createProxy(MessageService<MessageServiceTransport> messageService,
						   string proxyId);
	}
}
