namespace net.zalvevex.wellania.namedpipe.messaging.connection
{
    /// <summary>
    /// ConnectionRequest - Options for connection request enum
    /// </summary>
    public enum ConnectionRequest
    {
        /// <summary>
        /// RECONNECT resumes an earlier connection by its id; the server answers
        /// INVALID_CONNECTION_ID if it no longer knows that id.
        /// </summary>
        CONNECT,
        RECONNECT
    }

    /// <summary>
    /// ConnectionResponse - Options for connection response enum
    /// </summary>
    public enum ConnectionResponse
    {
        ACCEPTED,
        REJECTED
    }

    /// <summary>
    /// ConnectionRejectedResponse - Options for connection rejected response enum
    /// </summary>
    public enum ConnectionRejectedResponse
    {
        /// <summary>
        /// Reason sent back with a REJECTED response.
        /// </summary>
        INVALID_SERVER_NAME,
        INVALID_CONNECTION_ID
    }
}
