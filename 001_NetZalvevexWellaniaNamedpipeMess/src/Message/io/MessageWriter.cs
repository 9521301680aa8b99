namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /// <summary>
    /// MessageWriter -- Writes a message to the wire
    /// </summary>
    public interface MessageWriter : MessagingWriter<Message>
    {
    }
}
