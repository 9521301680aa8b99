using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io {
    /// <summary>
    /// Message reader for protobuf messages
    /// </summary>
    internal class ProtobufMessageReader : MessageReader, MessagingReader<ReceivedMessageData> {

        private ProtobufInputStream stream;

        /// <summary>
        /// Constructs a new ProtobufMessageReader
        /// </summary>
        public ProtobufMessageReader(ProtobufInputStream stream) {
            this.stream = stream;
        }

        /// <summary>
        /// Each call blocks until one whole length-prefixed frame has been read, and wraps it for
        /// the caller.
        /// </summary>
        public ReceivedMessageData read() {
          return new ProtobufReceivedMessageData(stream.read());
        }
    }
}
