namespace net.zalvevex.wellania.namedpipe.messaging.message
{
    /// <summary>
    /// Operation -- Operation a message asks the remote proxy to perform
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Order must stay in step with XmlOperation, since the two are mapped by value.
        /// </summary>
        CREATE,
        UPDATE,
        DELETE,
        DESTROY,
        CMD_INVOKE,
        CMD_RESPONSE,
        CMD_STATUS_INVOKE,
        CMD_STATUS_RESPONSE
    }
}
