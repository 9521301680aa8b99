/*
 * Reads messages from a stream one text line at a time and turns each line back into a Message.
 * XmlMessageReader only pulls the line; parsing is deferred to XmlReceivedMessageData.parse. That
 * method treats a line starting with an XML declaration as a full message and any other line as an
 * acknowledgement. For XML messages, the flat key/value entries are rebuilt into typed data using
 * the type list and the constants from XmlDataMessageWriter, and the reserved keys are turned back
 * into Metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using System.Web;
using System.Globalization;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml.io
{
    class XmlMessageReader : MessageReader
    {
        private XmlSerializer xmlSerializer;
        /// <summary>
        /// Wraps the stream once for the reader's whole lifetime, so any text buffered beyond one
        /// line is kept for the next read call.
        /// </summary>
        private StreamReader reader;

        public XmlMessageReader(XmlSerializer xmlSerializer, Stream stream)
        {
            this.xmlSerializer = xmlSerializer;
            this.reader = new StreamReader(stream);
        }

        /// <summary>
        /// Returns null at end of stream. Otherwise it wraps the line without parsing it, so
        /// malformed input fails only when parse is called.
        /// </summary>
        public ReceivedMessageData read()
        {
            string line = reader.ReadLine();
            if (line == null)
            {
                return null;
            }
            return new XmlReceivedMessageData(line, xmlSerializer);
        }
    }

    class XmlReceivedMessageData : ReceivedMessageData
    {
        /// <summary>
        /// Prefix that marks a line as an XML message; any other line is taken as an
        /// acknowledgement.
        /// </summary>
        private static string XML_START_TAG = "<?xml";

        private string messageString;
        private XmlSerializer xmlSerializer;

        public XmlReceivedMessageData(string messageString, XmlSerializer xmlSerializer)
        {
            this.messageString = messageString;
            this.xmlSerializer = xmlSerializer;
        }

        /// <summary>
        /// Each call parses the stored line again; the result is not cached.
        /// </summary>
        public Message parse()
        {
            if (messageString.StartsWith(XML_START_TAG))
            {
                return parseXml(messageString);
            }
            else
            {
                return parseAck(messageString);
            }
        }

        private Message parseAck(string message)
        {
            // Acknowledgement lines carry no payload. The header gets no proxy id, the sequence
            // and ranges from the ack, and the ACK flag, and the payload is null.
            AckData ackData = AckSerialization.deserialize(message);
            return new Message(new Header(null, ackData.Sequence, MessageFrameFlag.ACK, ackData.AckRanges), null);
        }

        private Message parseXml(string messageStr)
        {
            // The cast expects the serializer to produce an XmlMessage. A line that is not valid
            // XML for it makes Deserialize throw.
            XmlMessage message = (XmlMessage)xmlSerializer.Deserialize(new StringReader(messageStr));

            Header header = new Header(message.H.PID,
                                       message.H.SEQ,
                                       message.H.FTYPE);

            Payload payload = parsePayload(message);
            
            return new Message(header, payload);
        }

        /// <summary>
        /// Rebuilds typed data in two passes. First the type-list entry is taken out of the map and
        /// split into key-to-code pairs. Then each remaining entry is dispatched by reserved name,
        /// then by type code, and is otherwise kept as a string. Metadata stays null unless at
        /// least one reserved key is present.
        /// </summary>
        private Payload parsePayload(XmlMessage xmlMessage)
        {
            XmlData xmlData = xmlMessage.PL.DATA;

            MessageDataBuilder messageDataBuilder = new MessageDataBuilder();

            Metadata metadata = null;

            // When DATA is absent, nothing is added to the builder and metadata stays null.
            if (xmlData != null)
            {
                // ToDictionary throws ArgumentException on a repeated key, so every entry key must
                // be unique.
                Dictionary<string, string> valueMap = xmlData.MAP.ToDictionary(item => item.k, item => item.v);
                Dictionary<string, string> primitiveMap = new Dictionary<string, string>();

                //Parse out Types
                if (valueMap.ContainsKey(XmlDataMessageWriter.XML_PRIMITIVE_DATA_TYPES_KEY))
                {
                    string primitiveValue = valueMap[XmlDataMessageWriter.XML_PRIMITIVE_DATA_TYPES_KEY];
                    // The type list is removed here so the loop below does not read it back as a
                    // data entry.
                    valueMap.Remove(XmlDataMessageWriter.XML_PRIMITIVE_DATA_TYPES_KEY);
                    // For example, "a=I,b=IA" splits into "a=I" and "b=IA", and each of those into
                    // a key and a code, giving {a: I, b: IA}. Each pair must contain '=' and each
                    // key may appear only once, otherwise the indexing or Add throws.
                    string[] entriesArray = primitiveValue.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray());
                    foreach (string entry in entriesArray)
                    {
                        string[] entryData = entry.Split(XmlDataMessageWriter.XML_PRIMITIVE_DATA_TYPES_KEY_VALUE_SEPARATOR);
                        primitiveMap.Add(entryData[0], entryData[1]);
                    }

                }

                //Parse out the now unkeyed data
                foreach (string key in valueMap.Keys)
                {
                    // Reserved metadata keys are checked before the type list, so the type entries
                    // the writer records for them are not used here. The Metadata object is
                    // created when the first reserved key is seen.
                    string value = valueMap[key];
                    if (XmlDataMessageWriter.INVOCATION_INDEX_KEY.Equals(key))
                    {
                        metadata = createIfRequired(metadata);
                        // Invariant culture matches how the writer formatted the number.
                        metadata.InvocationIndex = long.Parse(value, CultureInfo.InvariantCulture);
                    }
                    else if (XmlDataMessageWriter.RESPONSE_REQUIRED_KEY.Equals(key))
                    {
                        metadata = createIfRequired(metadata);
                        // Boolean.Parse accepts True or False in any letter case, which covers
                        // what the writer produces.
                        metadata.Synchronous = Boolean.Parse(value);
                    }
                    else if (XmlDataMessageWriter.INPROGRESS_KEY.Equals(key))
                    {
                        metadata = createIfRequired(metadata);
                        metadata.InProgress = Boolean.Parse(value);
                    }
                    else if (XmlDataMessageWriter.EXCEPTION_KEY.Equals(key))
                    {
                        metadata = createIfRequired(metadata);
                        metadata.Exception = value;
                    }
                    else if (primitiveMap.ContainsKey(key))
                    {
                        // The code is compared with the writer's constants. A key whose code
                        // matches none of them is not added to the data.
                        if (XmlDataMessageWriter.INT_KEY.Equals(primitiveMap[key]))
                        {
                            messageDataBuilder.putInt(key, int.Parse(value, CultureInfo.InvariantCulture));
                        }
                        else if (XmlDataMessageWriter.INT_ARRAY_KEY.Equals(primitiveMap[key]))
                        {
                            // Empty pieces are dropped, so an empty string reads back as an empty
                            // array, which is what the writer produces for one. For example, "1,2"
                            // gives {1, 2}.
                            string[] intStrings = value.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            int[] intValues = new int[intStrings.Count()];
                            for (int intIndex = 0; intIndex < intStrings.Count(); intIndex++)
                            {
                                intValues[intIndex] = int.Parse(intStrings[intIndex], CultureInfo.InvariantCulture);
                            }
                            messageDataBuilder.putIntArray(key, intValues);
                        }
                        else if (XmlDataMessageWriter.LONG_KEY.Equals(primitiveMap[key]))
                        {
                            messageDataBuilder.putLong(key, long.Parse(value, CultureInfo.InvariantCulture));
                        }
                        else if (XmlDataMessageWriter.LONG_ARRAY_KEY.Equals(primitiveMap[key]))
                        {
                            string[] longStrings = value.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            long[] longValues = new long[longStrings.Count()];
                            for (int longIndex = 0; longIndex < longStrings.Count(); longIndex++)
                            {
                                longValues[longIndex] = long.Parse(longStrings[longIndex], CultureInfo.InvariantCulture);
                            }
                            messageDataBuilder.putLongArray(key, longValues);
                        }
                        else if (XmlDataMessageWriter.FLOAT_KEY.Equals(primitiveMap[key]))
                        {
                            messageDataBuilder.putFloat(key, float.Parse(value, CultureInfo.InvariantCulture));
                        }
                        else if (XmlDataMessageWriter.FLOAT_ARRAY_KEY.Equals(primitiveMap[key]))
                        {
                            string[] floatStrings = value.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            float[] floatValues = new float[floatStrings.Count()];
                            for (int floatIndex = 0; floatIndex < floatStrings.Count(); floatIndex++)
                            {
                                floatValues[floatIndex] = float.Parse(floatStrings[floatIndex], CultureInfo.InvariantCulture);
                            }
                            messageDataBuilder.putFloatArray(key, floatValues);
                        }
                        else if (XmlDataMessageWriter.DOUBLE_KEY.Equals(primitiveMap[key]))
                        {
                            messageDataBuilder.putDouble(key, double.Parse(value, CultureInfo.InvariantCulture));
                        }
                        else if (XmlDataMessageWriter.DOUBLE_ARRAY_KEY.Equals(primitiveMap[key]))
                        {
                            string[] doubleStrings = value.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            double[] doubleValues = new double[doubleStrings.Count()];
                            for (int doubleIndex = 0; doubleIndex < doubleStrings.Count(); doubleIndex++)
                            {
                                doubleValues[doubleIndex] = double.Parse(doubleStrings[doubleIndex], CultureInfo.InvariantCulture);
                            }
                            messageDataBuilder.putDoubleArray(key, doubleValues);
                        }
                        else if (XmlDataMessageWriter.BOOLEAN_KEY.Equals(primitiveMap[key]))
                        {
                            messageDataBuilder.putBoolean(key, Boolean.Parse(value));
                        }
                        else if (XmlDataMessageWriter.BOOLEAN_ARRAY_KEY.Equals(primitiveMap[key]))
                        {
                            string[] booleanStrings = value.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            bool[] booleanValues = new bool[booleanStrings.Count()];
                            for (int booleanIndex = 0; booleanIndex < booleanStrings.Count(); booleanIndex++)
                            {
                                booleanValues[booleanIndex] = Boolean.Parse(booleanStrings[booleanIndex]);
                            }
                            messageDataBuilder.putBooleanArray(key, booleanValues);
                        }
                        else if (XmlDataMessageWriter.STRING_KEY.Equals(primitiveMap[key]))
                        {
                            messageDataBuilder.putString(key, value);
                        }
                        else if (XmlDataMessageWriter.STRING_ARRAY_KEY.Equals(primitiveMap[key]))
                        {
                            // Unlike the other arrays, empty pieces are kept here so that empty
                            // string elements survive. Each piece is URL-decoded to undo the
                            // writer's encoding, which restores commas and turns + back into
                            // spaces.
                            string[] encodedStrings = value.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray());
                            string[] decodedStrings = new string[encodedStrings.Length];
                            for (int stringIndex = 0; stringIndex < encodedStrings.Length; stringIndex++)
                            {
                                decodedStrings[stringIndex] = HttpUtility.UrlDecode(encodedStrings[stringIndex],Encoding.UTF8);
                            }
                            messageDataBuilder.putStringArray(key, decodedStrings);
                        }
                        else if (XmlDataMessageWriter.BYTE_ARRAY_KEY.Equals(primitiveMap[key]))
                        {
                            string[] byteStrings = value.Split(XmlDataMessageWriter.ARRAY_VALUE_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            byte[] byteValues = new byte[byteStrings.Count()];
                            for (int byteIndex = 0; byteIndex < byteStrings.Count(); byteIndex++)
                            {
                                // byte.Parse throws for any value outside 0 to 255.
                                byteValues[byteIndex] = byte.Parse(byteStrings[byteIndex], CultureInfo.InvariantCulture);
                            }
                            messageDataBuilder.putBytes(key, byteValues);
                        }
                    }
                    else
                    {
                        // Keys with no type entry are taken as plain strings.
                        messageDataBuilder.putString(key, value);
                    }
                }
            }

         // The operation mapping throws ArgumentException for a value it does not know.
         return new Payload(xmlMessage.PL.T, convertOperation(xmlMessage.PL.OP), messageDataBuilder.build(), metadata);
        }

        /// <summary>
        /// Returns the given Metadata, or a new one when it is null. Callers assign the result
        /// back, so later keys fill in the same object.
        /// </summary>
        private Metadata createIfRequired(Metadata metadata)
        {
            if (metadata == null)
            {
                metadata = new Metadata();
            }
            return metadata;
        }

        /// <summary>
        /// Inverse of the writer's convertOperation: maps each XmlOperation to the Operation of the
        /// same name.
        /// </summary>
        private Operation convertOperation(XmlOperation operation)
        {
            switch (operation)
            {
                case XmlOperation.CREATE:
                    return Operation.CREATE;
                case XmlOperation.UPDATE:
                    return Operation.UPDATE;
                case XmlOperation.DELETE:
                    return Operation.DELETE;
                case XmlOperation.DESTROY:
                    return Operation.DESTROY;
                case XmlOperation.CMD_INVOKE:
                    return Operation.CMD_INVOKE;
                case XmlOperation.CMD_RESPONSE:
                    return Operation.CMD_RESPONSE;
                case XmlOperation.CMD_STATUS_INVOKE:
                    return Operation.CMD_STATUS_INVOKE;
                case XmlOperation.CMD_STATUS_RESPONSE:
                    return Operation.CMD_STATUS_RESPONSE;
                default:
                    throw new ArgumentException("Unknown operation: " + operation.ToString());
            }
        }

    }
}
