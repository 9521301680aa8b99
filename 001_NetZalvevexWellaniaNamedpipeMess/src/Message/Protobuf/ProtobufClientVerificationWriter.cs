/*
 * Sends a HandshakeRequest by serializing it to a string and having ProtobufHandshake place that
 * string in a message header. The message is then written to the protobuf output stream.
 */
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf
{
    class ProtobufClientVerificationWriter : MessagingWriter<HandshakeRequest>
    {
        private ProtobufOutputStream stream;

        public ProtobufClientVerificationWriter(ProtobufOutputStream stream)
        {
            this.stream = stream;
        }

        public void write(HandshakeRequest request)
        {
            Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage message = ProtobufHandshake.constructMessage(HandshakeRequest.serialize(request));
            stream.write(message);
        }
    }
}
