/*
 * Base for the protobuf frame writers. A subclass turns an internal Message into a ProtobufMessage
 * in constructMessage, and write sends the result to the ProtobufOutputStream given at
 * construction. That stream writes a size prefix, then the message, then flushes. convert maps
 * internal frame flags onto protobuf frame types for subclasses building headers.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io {
    /// <summary>
    /// Base writer for protobuf frames
    /// </summary>
    internal abstract class AbstractProtobufMessageWriter : MessageWriter, MessagingWriter<Message> {

        /// <summary>
        /// May be shared: the protocol context passes one output stream to both the ack writer and
        /// the data writer.
        /// </summary>
        private ProtobufOutputStream stream;

        public AbstractProtobufMessageWriter(ProtobufOutputStream stream) {
            this.stream = stream;
        }

        protected abstract Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage constructMessage(Message message);

        /// <summary>
        /// The whole frame is built before anything is written, so an exception from convert or
        /// constructMessage leaves nothing on the stream.
        /// </summary>
        public void write(Message message) {
            Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage protobufMessage = constructMessage(message);
            stream.write(protobufMessage);
        }

        /// <summary>
        /// Converts the internal frame type to external protobuf frame type
        /// </summary>
        /// <param name="type"> The frame type to convert
        /// </param>
        /// <returns> The external protobuf frame type
        ///  </returns>
        protected Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader.Types.FrameType convert(MessageFrameFlag type) {
            // Only ACK, API and CONTROL are mapped; any other flag throws ArgumentException with
            // the flag in its message.
            switch (type) {
                case MessageFrameFlag.ACK:
                    return Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader.Types.FrameType.Ack;
                case MessageFrameFlag.API:
                    return Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader.Types.FrameType.Api;
                case MessageFrameFlag.CONTROL:
                    return Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader.Types.FrameType.Control;
                default:
                    throw new System.ArgumentException(String.Format("Unknown frame type {0}", type));
            }
        }


    }
}
