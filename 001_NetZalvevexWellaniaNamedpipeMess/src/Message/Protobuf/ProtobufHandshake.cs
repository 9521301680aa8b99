/*
 * Builds a handshake message that has only a header. The header's ProxyId field holds the given
 * serialized text, and its sequence number is set to -1.
 */
using Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf
{
    class ProtobufHandshake
    {
        internal static ProtobufMessage constructMessage(string toWrite)
        {
            ProtobufMessage.Types.ProtobufHeader header = new ProtobufMessage.Types.ProtobufHeader();
            header.ProxyId = toWrite;
            header.SequenceNumber = -1;

            ProtobufMessage message = new ProtobufMessage { Header = header };

            return message;
        }
    }
}
