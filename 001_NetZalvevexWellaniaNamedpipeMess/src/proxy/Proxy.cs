namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    using Message = message.Message;

    /// <summary>
    /// Proxy - A proxy represents its remote counterpart within the application, basically
    /// when you instantiate a Proxy on one side, the other side gets notified it needs to
    /// instantiate a Proxy.
    /// </summary>
	public interface Proxy
	{
        /// <summary>
        /// Returns the ID for this proxy
        /// </summary>
		string ID { get;}

        /// <summary>
        /// Signals to a proxy that it received a message. This method is
        /// operated by the MessageService.
        /// </summary>
        /// <param name="message"></param>
		void receive(Message message);

        /// <summary>
        /// Returns the proxy type.
        /// </summary>
		string MessageableType { get;}
		
        /// <summary>
        /// Signals to the proxy that a MessageSender has sent a message inside this proxy.
        /// </summary>
        /// <param name="message">the message that was sent</param>
		void messageSent(Message message);

        /// <summary>
        /// Signals to a proxy that the message service has been closed
        /// </summary>
		void messageServiceClosed();
	}
}
