namespace net.zalvevex.wellania.namedpipe.messaging
{
    using MessageCreateable = proxy.MessageCreateable;

    /// <summary>
    /// MessageCreatableFactory - Factory that can create MessageCreateable objects
    /// </summary>
    public interface MessageCreatableFactory
    {
        /// <summary>
        /// Create a MessageCreateable object
        /// </summary>
        /// <param name="ctx">Messageable's creation context</param>
        /// <returns>MessageCreateable object</returns>
        MessageCreateable create(MessageableCreationContext ctx);
    }
}
