/*
 * Serializes a handshake response to text, wraps it in a protobuf message with
 * ProtobufHandshake.constructMessage and writes that message to the wrapped output stream in a
 * single write call.
 */
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io
{
    class ProtobufServerVerificationWriter : MessagingWriter<HandshakeResponse>
    {
        private ProtobufOutputStream stream;

        public ProtobufServerVerificationWriter(ProtobufOutputStream stream)
        {
            this.stream = stream;
        }

        public void write(HandshakeResponse response)
        {
            Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage message =
                ProtobufHandshake.constructMessage(HandshakeResponse.serialize(response));
            stream.write(message);
        }
    }
}
