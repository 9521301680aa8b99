using Google.Protobuf;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf;
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io;
using net.zalvevex.wellania.namedpipe.messaging.utility;
using Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io {
    /// <summary>
    /// An input stream for protobuf messages read from the pipe
    /// </summary>
    public class ProtobufInputStream : ProtobufStream {

        /// <summary>
        /// Reads go through a chain: the async-only stream, then a stream with a byte limit, then
        /// the protobuf decoder.
        /// </summary>
        private AsyncOnlyInputStream asyncStream;
        private CodedInputStream codedInput;
        private LimitedInputStream limitedStream;

        private static ILogger log = LoggerFactory.GetLogger(typeof(ProtobufInputStream));

        /// <summary>
        /// Constructs a new ProtobufInputStream
        /// </summary>
        public ProtobufInputStream(Stream stream) {
            asyncStream = new AsyncOnlyInputStream(stream);
            limitedStream = new LimitedInputStream(asyncStream);
            // The decoder is given the stream that owns the byte limit, so it cannot read past the
            // current frame into the next one.
            codedInput = new CodedInputStream(limitedStream, true);
        }

        /// <summary>
        /// Reads the serialized data and returns a ProtobufMessage
        /// </summary>
        public ProtobufMessage read() {
            //Read the size of the incoming message
            ProtobufMessage message = new ProtobufMessage();
            // The length prefix is read straight from the async stream, outside the limit, so the
            // limit counts only body bytes. A length of 10 lets MergeFrom take exactly the next 10
            // bytes.
            int messageSize = (int)readRawVarint32();
            //Limit the data read from the stream
            limitedStream.SetLimit(messageSize);
            //Create the message
            message.MergeFrom(codedInput);
            return message;
        }

        /// <summary>
        /// Reads the message size from the stream in bytes
        /// </summary>
        /// <returns> The size of the coming message </returns>
        /// <exception cref="IOException"> If the stream was closed </exception>
        public uint readRawVarint32() {
            // Decodes a base-128 varint, low seven bits first. For example, bytes 0xAC 0x02 give
            // 0x2C plus 2 shifted left by 7, which is 300.
            int result = 0;
            int offset = 0;
            // The first loop gathers bits at offsets 0, 7, 14, 21 and 28, five bytes at most; the
            // bits of the fifth byte beyond 32 are shifted out.
            for (; offset < 32; offset += 7) {
                int b = asyncStream.ReadByte();
                if (b == -1) {
                    throw new IOException("Protobuf message truncated (see InvalidProtocolBufferException.TruncatedMessage())");
                }
                result |= (b & 0x7f) << offset;
                if ((b & 0x80) == 0) {
                    return (uint)result;
                }
            }
            // Keep reading up to 64 bits.
            for (; offset < 64; offset += 7) {
                int b = asyncStream.ReadByte();
                if (b == -1) {
                    throw new IOException("Protobuf message truncated (see InvalidProtocolBufferException.TruncatedMessage())");
                }
                if ((b & 0x80) == 0) {
                    return (uint)result;
                }
            }
            // More than ten bytes with the continuation bit set cannot be a valid varint.
            throw new IOException("Protobuf malformed varint (see InvalidProtocolBufferException.MalformedVarint())");
        }
    }

}
