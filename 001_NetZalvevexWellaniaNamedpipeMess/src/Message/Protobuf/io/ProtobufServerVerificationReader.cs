/*
 * Reads one protobuf message from the stream and decodes its header's proxy id field as the
 * serialized handshake request.
 */
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io
{
    class ProtobufServerVerificationReader : MessagingReader<HandshakeRequest>
    {
        private ProtobufInputStream stream;

        public ProtobufServerVerificationReader(ProtobufInputStream stream)
        {
            this.stream = stream;
        }

        public HandshakeRequest read()
        {
            return HandshakeRequest.deserialize(stream.read().Header.ProxyId);
        }
    }
}
