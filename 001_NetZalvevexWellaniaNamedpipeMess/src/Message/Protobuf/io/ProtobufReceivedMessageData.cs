/*
 * Turns a decoded ProtobufMessage into the library's own Message. parse maps the header (frame
 * type, proxy id, sequence number, acknowledge ranges) and, when present, the payload (type,
 * operation, metadata and typed data entries). The wrapped message is set once in the constructor
 * and only read, so parse can run more than once and builds a new Message each time. parseType and
 * convertOperation translate the generated enums and throw ArgumentException on values they do not
 * list, which aborts the whole parse. parseData is public as well and fills a MessageDataBuilder
 * from the payload's typed lists.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using System;
using System.Collections.Generic;
using System.Linq;
using static Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types;
using static Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufHeader.Types;
using static Net.Zalvevex.Wellania.Namedpipe.Messaging.Message.Protobuf.ProtobufMessage.Types.ProtobufPayload.Types;

namespace net.zalvevex.wellania.namedpipe.messaging.message.protobuf.io
{
    class ProtobufReceivedMessageData : ReceivedMessageData
    {
        private ProtobufMessage protobufMessage;

        public ProtobufReceivedMessageData(ProtobufMessage protobufMessage)
        {
            this.protobufMessage = protobufMessage;
        }

        /// <summary>
        /// Only Ack, Api and Control map to a frame flag; any other value throws, so a header with
        /// an unmapped frame type never yields a Message.
        /// </summary>
        private MessageFrameFlag parseType(ProtobufHeader.Types.FrameType flag)
        {
            switch (flag)
            {
                case ProtobufHeader.Types.FrameType.Ack:
                    return MessageFrameFlag.ACK;
                case ProtobufHeader.Types.FrameType.Api:
                    return MessageFrameFlag.API;
                case ProtobufHeader.Types.FrameType.Control:
                    return MessageFrameFlag.CONTROL;
                default:
                    throw new ArgumentException("Found unexpected frame type in protobuf serialized header.");
            }
        }

        public Message parse()
        {
            // Frame type is resolved first because it decides whether the proxy id is kept.
            MessageFrameFlag frameType = parseType(protobufMessage.Header.FramingType);
            string proxyId;
            // Acknowledge frames always get a null proxy id, even when the header carries one; API
            // and control frames keep the header's value.
            if (MessageFrameFlag.ACK.Equals(frameType))
            {
                proxyId = null;
            }
            else
            {
                proxyId = protobufMessage.Header.ProxyId;
            }
            RepeatedField<ProtobufRange> protobufAckRangesRaw = protobufMessage.Header.AckRanges;
            List<Range> ackRanges = null;
            // An absent or empty range list leaves ackRanges null rather than empty. For example,
            // zero ranges gives null, while ranges 1..3 and 5..5 give a two-item list.
            // AckSerialization.serialize tests AckRanges for null, so an ack with no ranges is
            // later written in the single sequence number form.
            if (protobufAckRangesRaw != null && protobufAckRangesRaw.Count > 0)
            {
                ackRanges = new List<Range>();
                foreach (ProtobufRange r in protobufAckRangesRaw)
                {
                    // Each range keeps the wire Min and Max as they arrive, in wire order.
                    Range convertedRange = new Range(r.Min, r.Max);
                    ackRanges.Add(convertedRange);
                }
            }
            Header header = new Header(proxyId, protobufMessage.Header.SequenceNumber, frameType, ackRanges);

            Payload payload = null;
            // Generated message fields are null when unset, so a header-only message yields a
            // Message whose payload is null.
            if (protobufMessage.Payload != null)
            {
                Metadata metadata = null;
                // Metadata is built only when the payload carries it; otherwise null is passed to
                // Payload.
                if (protobufMessage.Payload.Metadata != null)
                {
                    metadata = new Metadata();
                    metadata.InvocationIndex = protobufMessage.Payload.Metadata.InvocationIndex;
                    metadata.Synchronous = protobufMessage.Payload.Metadata.Synchronous;
                    metadata.InProgress = protobufMessage.Payload.Metadata.InProgress;
                    // An empty exception string is treated like none, so Metadata.Exception is set
                    // only for text of length one or more and is otherwise left unset.
                    if (protobufMessage.Payload.Metadata.Exception != null && protobufMessage.Payload.Metadata.Exception.Length > 0)
                    {
                        metadata.Exception = protobufMessage.Payload.Metadata.Exception;
                    }
                }
                // convertOperation runs before parseData, so an unknown operation throws before
                // any data entries are read.
                Operation operation = convertOperation(protobufMessage.Payload.Operation);
                payload = new Payload(protobufMessage.Payload.Type, operation, parseData(protobufMessage.Payload), metadata);
            }
            return new Message(header, payload);
        }

        /// <summary>
        /// Walks each typed list in a fixed order (int, int array, long, long array, float, float
        /// array, double, double array, boolean, boolean array, string, string array, bytes) and
        /// puts every entry under its name. Empty lists add nothing, so a payload with no entries
        /// builds an empty MessageData. Array and byte values are turned into plain arrays before
        /// they are stored.
        /// </summary>
        public MessageData parseData(ProtobufPayload payload)
        {
            MessageDataBuilder messageData = new MessageDataBuilder();

            foreach (ProtobufIntData data in payload.IntData)
            {
                messageData.putInt(data.Name, data.Value);
            }
            foreach (ProtobufIntArrayData data in payload.IntArrayData)
            {
                messageData.putIntArray(data.Name, data.Array.ToArray());
            }
            foreach (ProtobufLongData data in payload.LongData)
            {
                messageData.putLong(data.Name, data.Value);
            }
            foreach (ProtobufLongArrayData data in payload.LongArrayData)
            {
                messageData.putLongArray(data.Name, data.Array.ToArray());
            }
            foreach (ProtobufFloatData data in payload.FloatData)
            {
                messageData.putFloat(data.Name, data.Value);
            }
            foreach (ProtobufFloatArrayData data in payload.FloatArrayData)
            {
                messageData.putFloatArray(data.Name, data.Array.ToArray());
            }
            foreach (ProtobufDoubleData data in payload.DoubleData)
            {
                messageData.putDouble(data.Name, data.Value);
            }
            foreach (ProtobufDoubleArrayData data in payload.DoubleArrayData)
            {
                messageData.putDoubleArray(data.Name, data.Array.ToArray());
            }
            foreach (ProtobufBooleanData data in payload.BooleanData)
            {
                messageData.putBoolean(data.Name, data.Value);
            }
            foreach (ProtobufBooleanArrayData data in payload.BooleanArrayData)
            {
                messageData.putBooleanArray(data.Name, data.Array.ToArray());
            }
            foreach (ProtobufStringData data in payload.StringData)
            {
                messageData.putString(data.Name, data.Value);
            }
            foreach (ProtobufStringArrayData data in payload.StringArrayData)
            {
                messageData.putStringArray(data.Name, data.Array.ToArray());
            }
            foreach (ProtobufByteArrayData data in payload.ByteArrayData)
            {
                messageData.putBytes(data.Name, data.Value.ToByteArray());
            }
            return messageData.build();
        }

        /// <summary>
        /// Maps the eight known operations one to one; any other value throws ArgumentException
        /// with the value's name in the message.
        /// </summary>
        private Operation convertOperation(ProtobufOperation operation)
        {
            switch (operation)
            {
                case ProtobufOperation.Create:
                    return Operation.CREATE;
                case ProtobufOperation.Update:
                    return Operation.UPDATE;
                case ProtobufOperation.Delete:
                    return Operation.DELETE;
                case ProtobufOperation.Destroy:
                    return Operation.DESTROY;
                case ProtobufOperation.CmdInvoke:
                    return Operation.CMD_INVOKE;
                case ProtobufOperation.CmdResponse:
                    return Operation.CMD_RESPONSE;
                case ProtobufOperation.CmdStatusInvoke:
                    return Operation.CMD_STATUS_INVOKE;
                case ProtobufOperation.CmdStatusResponse:
                    return Operation.CMD_STATUS_RESPONSE;
                default:
                    throw new ArgumentException("Unknown operation: " + operation.ToString());
            }
        }
    }
}
