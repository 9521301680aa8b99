namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    /// <summary>
    /// MessageCreateable -- represents a special (and simple) type of Messageable that can be created
    /// by the MessageService.
    /// </summary>
    public interface MessageCreateable : Messageable
    {
        /// <summary>
        /// Sets the proxy of the this MessageCreateable
        /// </summary>
        /// <param name="proxy">The Proxy</param>
        void setProxy(Proxy proxy);
    }
}
