namespace net.zalvevex.wellania.namedpipe.messaging.message
{
    /// <summary>
    /// MessageFrameFlag -- Kind of frame a message is sent in
    /// </summary>
    public enum MessageFrameFlag
    {
        /// <summary>
        /// CONTROL frames handle connection management, API frames carry proxy operations, ACK
        /// frames acknowledge receipt.
        /// </summary>
        CONTROL,
        API,
        ACK
    }
}
