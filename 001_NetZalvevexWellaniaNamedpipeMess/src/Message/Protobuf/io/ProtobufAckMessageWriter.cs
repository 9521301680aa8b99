/*
 * Serializes acknowledgement frames as a header-only ProtobufMessage holding the sequence number,
 * the converted frame type and any acknowledged ranges, with no payload and no proxy id.
 */
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io {
    /// <summary>
    /// Protobuf writer for ack frames
    /// </summary>
    internal class ProtobufAckMessageWriter : AbstractProtobufMessageWriter {

        /// <summary>
        /// Constructs a ProtobufAckMessageWriter
        /// </summary>
        /// <param name="stream"> The output stream to write to
        /// </param>
        public ProtobufAckMessageWriter(ProtobufOutputStream stream) : base(stream) {
        }

        /// <summary>
        /// Reads only message.Header and never message.Payload, so an ack message needs only a
        /// header.
        /// </summary>
        protected override ProtobufMessage constructMessage(Message message) {
            ProtobufMessage.Types.ProtobufHeader header = new ProtobufMessage.Types.ProtobufHeader();
            header.SequenceNumber = message.Header.SequenceNumber;
            header.FramingType = convert(message.Header.Type);
            // A null range list and an empty one both give a header with no ranges. Otherwise each
            // Min/Max pair is copied in order, so ranges [1,3] and [5,5] become two ProtobufRange
            // entries with the same bounds.
            if (message.Header.AckRanges != null && message.Header.AckRanges.Count > 0) {
                foreach (var range in message.Header.AckRanges) {
                    ProtobufMessage.Types.ProtobufRange pRange = new ProtobufMessage.Types.ProtobufRange();
                    pRange.Min = range.Min;
                    pRange.Max = range.Max;
                    header.AckRanges.Add(pRange);
                }
            }
            // The payload is left unset; only the data writer fills one in.
            ProtobufMessage protobufMessage = new ProtobufMessage {
                Header = header
            };
            return protobufMessage;
        }


    }
}
