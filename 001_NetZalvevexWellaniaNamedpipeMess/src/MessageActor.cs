namespace net.zalvevex.wellania.namedpipe.messaging
{
    /// <summary>
    /// Message Actor Refrence interface
    /// </summary>
	internal interface MessageActorRef<T>
	{
        /// <summary>
        /// Enqueue a message
        /// </summary>
        /// <param name="message">Incoming message</param>
		void enqueue(T message);
	}

    /// <summary>
    /// Message Actor interface
    /// </summary>
	internal interface MessageActor<T>
	{
        /// <summary>
        /// Process an incoming message
        /// </summary>
        /// <param name="message">Incoming message</param>
		void receive(T message);
	}
}
