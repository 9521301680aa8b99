using Google.Protobuf;
using System;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf;
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io;
using Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io {

    /// <summary>
    /// An output stream for protobuf messages to be written to the pipe
    /// </summary>
    public class ProtobufOutputStream : ProtobufStream {
        private CodedOutputStream codedOutput;
        private Stream stream;

        private static ILogger log = LoggerFactory.GetLogger(typeof(ProtobufOutputStream));

        /// <summary>
        /// Constructs a new ProtobufOutputStream
        /// </summary>
        public ProtobufOutputStream(Stream stream) {
            // The CodedOutputStream buffers internally; passing true leaves the pipe stream open
            // when the coded stream is disposed.
            codedOutput = new CodedOutputStream(stream, true);
            this.stream = stream;
        }

        /// <summary>
        /// Writes the protobuf message to the stream
        /// </summary>
        /// <param name="message"> The message to write
        /// </param>
        /// <exception cref="IOException"> If the stream is closed </exception>
        public void write(ProtobufMessage message) {
            //Write the size of the message first
            UInt32 messageSize = (UInt32)message.CalculateSize();
            codedOutput.WriteUInt32(messageSize);
            message.WriteTo(codedOutput);
            // The coded buffer has to be flushed into the pipe stream before that stream is
            // flushed, or the frame would sit in the coded buffer unsent.
            codedOutput.Flush();
            stream.Flush();
        }

    }
}
