/*
 * Holds the protocol used by default: Google Protobuf.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    public class DefaultMessageProtocol
    {
        public const MessageProtocol DEFAULT = MessageProtocol.GOOGLE_PROTOBUF;
    }
}
