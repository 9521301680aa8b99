using NLog;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf {
    /// <summary>
    /// A protocol context for protobuf protocol streams
    /// </summary>
    class ProtobufMessageProtocolContext : AbstractMessageProtocolContext {

        /// <summary>
        /// One factory per context, so every reader and writer built here for the same pipe stream
        /// is handed through getOrCreate rather than by building its own wrapper.
        /// </summary>
        private ProtobufStreamFactory streamFactory;

        /// <summary>
        /// Constructs a new ProtobufMessageProtocolContext
        /// </summary>
        public ProtobufMessageProtocolContext(MessageProtocol protocol) : base(protocol) {
            streamFactory = new ProtobufStreamFactory();
        }

        /// <summary>
        /// Constructs a new Reader
        /// </summary>
        public override MessagingReader<HandshakeRequest> ServerVerificationReader(Stream stream) {
            // Handshake readers and writers go through the same factory as the message reader and
            // writer, so handshake frames and later messages use one wrapper per pipe stream.
            return new ProtobufServerVerificationReader(streamFactory.getOrCreateInputStream(stream));
        }

        /// <summary>
        /// Constructs a new Writer
        /// </summary>
        public override MessagingWriter<HandshakeResponse> ServerVerificationWriter(Stream stream) {
            return new ProtobufServerVerificationWriter(streamFactory.getOrCreateOutputStream(stream));
        }

        /// <summary>
        /// Constructs a new Writer
        /// </summary>
        public override MessagingWriter<HandshakeRequest> ClientVerificationWriter(Stream stream) {
            return new ProtobufClientVerificationWriter(streamFactory.getOrCreateOutputStream(stream));
        }

        /// <summary>
        /// Constructs a new Reader
        /// </summary>
        public override MessagingReader<HandshakeResponse> ClientVerificationReader(Stream stream) {
            return new ProtobufClientConnectionVerificationReader(streamFactory.getOrCreateInputStream(stream));
        }

        /// <summary>
        /// Constructs a new Reader
        /// </summary>
        public override MessageReader Reader(Stream stream) {
            return new ProtobufMessageReader(streamFactory.getOrCreateInputStream(stream));
        }

        /// <summary>
        /// Constructs a new Writer
        /// </summary>
        public override MessageWriter Writer(Stream stream) {
            // The ack and data writers share this one output stream so their frames interleave on
            // the pipe in the order they are written, each with its own length prefix.
            ProtobufOutputStream protobufOutputStream = streamFactory.getOrCreateOutputStream(stream);
            // BifurcatedMessageWriter chooses between the ack writer and the data writer; both
            // write through the same framing.
            return new BifurcatedMessageWriter(new ProtobufAckMessageWriter(protobufOutputStream), new ProtobufDataMessageWriter(protobufOutputStream));
        }
    }

}
