namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /// <summary>
    /// MessageReader -- Reads received message data from the wire
    /// </summary>
    public interface MessageReader : MessagingReader<ReceivedMessageData>
    {
    }
}
