/*
 * Turns an internal data message into a protobuf frame that carries both a header and a payload.
 * constructMessage copies the proxy id, sequence number and converted frame type into the header.
 * It then walks each typed map of the message data (ints, longs, floats, doubles, booleans,
 * strings, their array forms, and byte arrays) and appends one named protobuf entry per key.
 * Finally it maps the operation through convertOperation, copies the type and the optional
 * metadata, and returns the message for the inherited write to serialize onto the shared output
 * stream.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io {
    /// <summary>
    /// Protobuf writer for data frames
    /// </summary>
    internal class ProtobufDataMessageWriter : AbstractProtobufMessageWriter {


        /// <summary>
        /// Constructs a ProtobufDataMessageWriter
        /// </summary>
        /// <param name="stream"> The output stream to write to
        /// </param>
        public ProtobufDataMessageWriter(ProtobufOutputStream stream) : base(stream) {
        }

        /// <summary>
        /// message.Payload is dereferenced without a check for Data, Operation and Type, so a data
        /// message needs a payload object even when its Data is null.
        /// </summary>
        protected override ProtobufMessage constructMessage(Message message) {

            ProtobufMessage.Types.ProtobufHeader header = new ProtobufMessage.Types.ProtobufHeader();
            // ProxyId is copied only by this writer; the ack writer's header leaves it unset.
            header.ProxyId = message.Header.ProxyId;
            header.SequenceNumber = message.Header.SequenceNumber;
            // convert throws ArgumentException for a flag other than ACK, API or CONTROL, so such
            // a message fails before any payload is built.
            header.FramingType = convert(message.Header.Type);

            ProtobufMessage.Types.ProtobufPayload payload = new ProtobufMessage.Types.ProtobufPayload();

            // When there is no data, the payload still carries operation, type and metadata, and
            // only its typed lists stay empty.
            MessageData data = message.Payload.Data;
            if (data != null) {
                // Each getter's result is null-checked separately, so a missing map skips only
                // that category. Every key becomes one IntData entry: a map {"count": 3, "size":
                // 8} yields two entries, Name "count" with Value 3 and Name "size" with Value 8,
                // in the map's enumeration order.
                var ints = data.getAllInts();
                if (ints != null) {
                    foreach (var keyValue in ints) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntData intData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntData();
                        intData.Name = keyValue.Key;
                        intData.Value = keyValue.Value;
                        payload.IntData.Add(intData);
                    }
                }
                var intArrays = data.getAllIntArrays();
                if (intArrays != null) {
                    foreach (var keyValue in intArrays) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntArrayData arrayData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufIntArrayData();
                        arrayData.Name = keyValue.Key;
                        // AddRange appends every element of the source array to the entry's
                        // repeated Array field. The same pattern is used below for long, float,
                        // double, boolean and string arrays.
                        arrayData.Array.AddRange(keyValue.Value);
                        payload.IntArrayData.Add(arrayData);
                    }

                }
                // Longs, floats, doubles, booleans and strings follow the same pattern as ints:
                // one named entry per map key, and the category is skipped when its getter returns
                // null.
                var longs = data.getAllLongs();
                if (longs != null) {
                    foreach (var keyValue in longs) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongData longData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongData();
                        longData.Name = keyValue.Key;
                        longData.Value = keyValue.Value;
                        payload.LongData.Add(longData);
                    }
                }
                var longArrays = data.getAllLongArrays();
                if (longArrays != null) {
                    foreach (var keyValue in longArrays) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongArrayData arrayData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufLongArrayData();
                        arrayData.Name = keyValue.Key;
                        arrayData.Array.AddRange(keyValue.Value);
                        payload.LongArrayData.Add(arrayData);
                    }
                }
                var floats = data.getAllFloats();
                if (floats != null) {
                    foreach (var keyValue in floats) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatData floatData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatData();
                        floatData.Name = keyValue.Key;
                        floatData.Value = keyValue.Value;
                        payload.FloatData.Add(floatData);
                    }
                }
                var floatArrays = data.getAllFloatArrays();
                if (floatArrays != null) {
                    foreach (var keyValue in floatArrays) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatArrayData arrayData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufFloatArrayData();
                        arrayData.Name = keyValue.Key;
                        arrayData.Array.AddRange(keyValue.Value);
                        payload.FloatArrayData.Add(arrayData);
                    }
                }
                var doubles = data.getAllDoubles();
                if (doubles != null) {
                    foreach (var keyValue in doubles) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleData doubleData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleData();
                        doubleData.Name = keyValue.Key;
                        doubleData.Value = keyValue.Value;
                        payload.DoubleData.Add(doubleData);
                    }
                }
                var doubleArrays = data.getAllDoubleArrays();
                if (doubleArrays != null) {
                    foreach (var keyValue in doubleArrays) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleArrayData arrayData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufDoubleArrayData();
                        arrayData.Name = keyValue.Key;
                        arrayData.Array.AddRange(keyValue.Value);
                        payload.DoubleArrayData.Add(arrayData);
                    }
                }
                var booleans = data.getAllBooleans();
                if (booleans != null) {
                    foreach (var keyValue in booleans) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanData booleanData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanData();
                        booleanData.Name = keyValue.Key;
                        booleanData.Value = keyValue.Value;
                        payload.BooleanData.Add(booleanData);
                    }
                }
                var booleanArrays = data.getAllBooleanArrays();
                if (booleanArrays != null) {
                    foreach (var keyValue in booleanArrays) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanArrayData arrayData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufBooleanArrayData();
                        arrayData.Name = keyValue.Key;
                        arrayData.Array.AddRange(keyValue.Value);
                        payload.BooleanArrayData.Add(arrayData);
                    }
                }
                var strings = data.getAllStrings();
                if (strings != null) {
                    foreach (var keyValue in strings) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringData stringData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringData();
                        stringData.Name = keyValue.Key;
                        stringData.Value = keyValue.Value;
                        payload.StringData.Add(stringData);
                    }
                }
                var stringArrays = data.getAllStringArrays();
                if (stringArrays != null) {
                    foreach (var keyValue in stringArrays) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringArrayData arrayData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufStringArrayData();
                        arrayData.Name = keyValue.Key;
                        arrayData.Array.AddRange(keyValue.Value);
                        payload.StringArrayData.Add(arrayData);
                    }
                }
                // Byte arrays use a single bytes Value rather than a repeated Array field.
                var byteArrayData = data.getAllBytes();
                if (byteArrayData != null) {
                    foreach (var keyValue in byteArrayData) {
                        ProtobufMessage.Types.ProtobufPayload.Types.ProtobufByteArrayData arrayData = new ProtobufMessage.Types.ProtobufPayload.Types.ProtobufByteArrayData();
                        arrayData.Name = keyValue.Key;
                        // ByteString.CopyFrom copies the bytes, so later changes to the source
                        // array do not affect the frame.
                        arrayData.Value = Google.Protobuf.ByteString.CopyFrom(keyValue.Value);
                        payload.ByteArrayData.Add(arrayData);
                    }
                }
            }
            // An operation outside the eight mapped values throws ArgumentException here. This
            // happens after the payload lists are filled but before anything reaches the stream.
            payload.Operation = convertOperation(message.Payload.Operation);
            // Type is passed through unchanged, with no conversion step like the one used for the
            // operation.
            payload.Type = message.Payload.Type;
            // Metadata is optional. When it is absent, payload.Metadata stays unset and no
            // metadata submessage is built.
            if (message.Payload.Metadata != null) {
                ProtobufMessage.Types.ProtobufPayload.Types.Metadata metadata = new ProtobufMessage.Types.ProtobufPayload.Types.Metadata();
                metadata.InvocationIndex = message.Payload.Metadata.InvocationIndex;
                metadata.Synchronous = message.Payload.Metadata.Synchronous;
                metadata.InProgress = message.Payload.Metadata.InProgress;
                // The exception text is assigned only when it is non-null and non-empty; otherwise
                // the field is never assigned.
                if (message.Payload.Metadata.Exception != null && message.Payload.Metadata.Exception.Length > 0) {
                    metadata.Exception = message.Payload.Metadata.Exception;
                }
                payload.Metadata = metadata;
            }

            // Header and payload are attached together. The inherited write then sends the size
            // prefix, the message bytes and a flush.
            ProtobufMessage protobufMessage = new ProtobufMessage {
                Header = header,
                Payload = payload
            };

            return protobufMessage;
        }

        /// <summary>
        /// Converts the internal operation into an external protobuf operation
        /// </summary>
        /// <param name="operation"> The internal operation to convert
        /// </param>
        /// <returns> The external protobuf operation
        ///  </returns>
        private ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation convertOperation(Operation operation) {
            // Maps each internal operation one-to-one onto its protobuf counterpart. A new
            // Operation value needs a matching case here, or writing it throws.
            switch (operation) {
                case Operation.CREATE:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.Create;
                case Operation.UPDATE:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.Update;
                case Operation.DELETE:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.Delete;
                case Operation.DESTROY:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.Destroy;
                case Operation.CMD_INVOKE:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.CmdInvoke;
                case Operation.CMD_RESPONSE:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.CmdResponse;
                case Operation.CMD_STATUS_INVOKE:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.CmdStatusInvoke;
                case Operation.CMD_STATUS_RESPONSE:
                    return ProtobufMessage.Types.ProtobufPayload.Types.ProtobufOperation.CmdStatusResponse;
                default:
                    throw new System.ArgumentException("Unknown operation: " + operation.ToString());
            }
        }

    }
}
