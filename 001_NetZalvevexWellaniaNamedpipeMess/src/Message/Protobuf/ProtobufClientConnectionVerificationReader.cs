/*
 * Reads one protobuf message from the stream and rebuilds a HandshakeResponse from the string
 * carried in its header's ProxyId field. Nothing else in the message is used.
 */
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf
{
    class ProtobufClientConnectionVerificationReader : MessagingReader<HandshakeResponse>
    {
        private ProtobufInputStream stream;

        public ProtobufClientConnectionVerificationReader(ProtobufInputStream stream)
        {
            this.stream = stream;
        }

        public HandshakeResponse read()
        {
            return HandshakeResponse.deserialize(stream.read().Header.ProxyId);
        }
    }
}
