/*
 * Turns a Message into the XML form sent over the stream. Header and payload fields are copied
 * into XmlHeader and XmlPayload, and the typed data is flattened into a list of string key/value
 * entries. Every value is written as invariant-culture text and arrays are joined with commas. One
 * extra entry lists each key with a short type code, so the reader can rebuild the right types,
 * and metadata fields travel as entries under reserved keys. writeMessage is the entry point: it
 * builds the message through constructMessage, getData and convertOperation, then serializes it
 * with the XmlSerializer given at construction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Globalization;
using System.Web;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml.io
{
    class XmlDataMessageWriter : AbstractXmlMessageWriter
    {
        /// <summary>
        /// Used for every message, so it must be able to serialize XmlMessage, the only type passed
        /// to it.
        /// </summary>
        private XmlSerializer xmlSerializer;
        /// <summary>
        /// Created on the first writeMessage call over the base class's stream and then kept. All
        /// later messages go through this same XmlTextWriter and its StreamWriter.
        /// </summary>
        private XmlTextWriter writer = null;

        public XmlDataMessageWriter(XmlSerializer xml, Stream stream)
            : base(stream)
        {
            this.xmlSerializer = xml;
        }


        /// <summary>
        /// Writes one message as a complete XML document. Because the writer is created lazily, it
        /// wraps whatever stream the base class holds at the time of the first call.
        /// </summary>
        protected override void writeMessage(Message message)
        {
            if (writer == null)
            {
                writer = new XmlTextWriter(new StreamWriter(stream));
            }

            XmlMessage xmlMessage = constructMessage(message);
            xmlSerializer.Serialize(writer, xmlMessage);
            // Ending the document returns the shared XmlTextWriter to its start state. The next
            // Serialize call then begins a new document with its own XML declaration, which is the
            // prefix the reader checks to tell messages from acks.
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Copies the header and payload fields across one by one. The data map comes from getData,
        /// and the operation comes from convertOperation, which throws for an operation it does not
        /// map.
        /// </summary>
        private XmlMessage constructMessage(Message message)
        {
            XmlHeader header = new XmlHeader();
            header.PID = message.Header.ProxyId;
            header.SEQ = message.Header.SequenceNumber;
            // With XmlSerializer, a value-type member that has a matching Specified property is
            // written only when that property is true. Without this line SEQ would be left out of
            // the XML.
            header.SEQSpecified = true;

            header.FTYPE = message.Header.Type;

            XmlPayload payload = new XmlPayload();
            payload.OP = convertOperation(message.Payload.Operation);
            // Set for the same reason as SEQSpecified; without it OP is not written.
            payload.OPSpecified= true;
            payload.DATA = getData(message);
            payload.T = message.Payload.Type;

            return new XmlMessage { H = header, PL = payload };
        }

        /// <summary>
        /// Builds the flat entry list in a fixed order: metadata first, then each data type group,
        /// and last the type-list entry. Keys must be unique across all groups and must differ from
        /// the reserved metadata keys and the type-list key, because the reader turns the entries
        /// into a dictionary.
        /// </summary>
        private XmlData getData(Message message)
        {
            XmlData xmlData = new XmlData();
            // The two lists grow in step: every data entry also adds a key/type pair. The only
            // exception is the type-list entry itself, which is added at the end.
            List<DataMapEntry> mapEntries = new List<DataMapEntry>();
            List<XmlPrimitiveDataType> xmlPrimitiveDataTypes = new List<XmlPrimitiveDataType>();
            // When Metadata is null no reserved entries are written, and the reader then leaves
            // metadata null.
            if (message.Payload.Metadata != null)
            {
                DataMapEntry invocationIndex = new DataMapEntry();
                invocationIndex.k = INVOCATION_INDEX_KEY;
                // Invariant culture keeps the text the same whatever the local culture, which
                // matches the invariant parsing done on read.
                invocationIndex.v = Convert.ToString(message.Payload.Metadata.InvocationIndex, CultureInfo.InvariantCulture);
                mapEntries.Add(invocationIndex);
                xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(INVOCATION_INDEX_KEY, LONG_KEY));

                DataMapEntry responseRequired = new DataMapEntry();
                responseRequired.k = RESPONSE_REQUIRED_KEY;
                // Synchronous travels under the RES_REQ key. Booleans are written as True or
                // False.
                responseRequired.v = Convert.ToString(message.Payload.Metadata.Synchronous, CultureInfo.InvariantCulture);
                mapEntries.Add(responseRequired);
                xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(RESPONSE_REQUIRED_KEY, BOOLEAN_KEY));

                DataMapEntry inProgress = new DataMapEntry();
                inProgress.k = INPROGRESS_KEY;
                inProgress.v = Convert.ToString(message.Payload.Metadata.InProgress, CultureInfo.InvariantCulture);
                mapEntries.Add(inProgress);
                xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(INPROGRESS_KEY, BOOLEAN_KEY));
              

                // Written only when the text is non-empty, so a null or empty exception does not
                // appear on the wire at all.
                if (message.Payload.Metadata.Exception != null && message.Payload.Metadata.Exception.Length > 0)
                {
                    DataMapEntry exception = new DataMapEntry();
                    exception.k = EXCEPTION_KEY;
                    exception.v = message.Payload.Metadata.Exception;
                    mapEntries.Add(exception);
                    xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(EXCEPTION_KEY, STRING_KEY));
                }
            }

            // With no data, only the metadata entries (if any) and their types are written.
            MessageData messageData = message.Payload.Data;

            if (messageData != null)
            {
                //Ints
                IEnumerable<KeyValuePair<string, int>> allInts = messageData.getAllInts();
                // Each getter may return null, in which case that group is skipped.
                if (allInts != null)
                {
                    foreach (KeyValuePair<string, int> entry in allInts)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        mapEntry.v = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, INT_KEY));
                    }
                }

                //Int Arrays
                var allIntsArrays = messageData.getAllIntArrays();
                if (allIntsArrays != null)
                {
                    foreach (KeyValuePair<string, int[]> entry in allIntsArrays)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        // Arrays become comma-joined text; for example {1, 2, 3} becomes "1,2,3",
                        // and an empty array becomes an empty string.
                        mapEntry.v = string.Join(ARRAY_VALUE_SEPARATOR, Array.ConvertAll(entry.Value, x => Convert.ToString(x, CultureInfo.InvariantCulture)));
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, INT_ARRAY_KEY));
                    }
                }

                //Longs
                var allLongs = messageData.getAllLongs();
                if (allLongs != null)
                {
                    foreach (KeyValuePair<string, long> entry in allLongs)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        mapEntry.v = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, LONG_KEY));
                    }
                }

                //Long Arrays
                var allLongsArrays = messageData.getAllLongArrays();
                if (allLongsArrays != null)
                {
                    foreach (KeyValuePair<string, long[]> entry in allLongsArrays)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        mapEntry.v = string.Join(ARRAY_VALUE_SEPARATOR, Array.ConvertAll(entry.Value, x => Convert.ToString(x, CultureInfo.InvariantCulture)));
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, LONG_ARRAY_KEY));
                    }
                }

                //Floats
                var allFloats = messageData.getAllFloats();
                if (allFloats != null)
                {
                    foreach (KeyValuePair<string, float> entry in allFloats)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        // Floats and doubles use invariant formatting, so the decimal point is
                        // always '.'. This keeps the decimal point distinct from the comma used as
                        // the array separator.
                        mapEntry.v = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, FLOAT_KEY));
                    }
                }

                //Float Arrays
                var allFloatArrays = messageData.getAllFloatArrays();
                if (allFloatArrays != null)
                {
                    foreach (KeyValuePair<string, float[]> entry in allFloatArrays)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        mapEntry.v = string.Join(ARRAY_VALUE_SEPARATOR, Array.ConvertAll(entry.Value, x => Convert.ToString(x, CultureInfo.InvariantCulture)));
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, FLOAT_ARRAY_KEY));
                    }
                }

                //Doubles
                var allDoubles = messageData.getAllDoubles();
                if (allDoubles != null)
                {
                    foreach (KeyValuePair<string, double> entry in allDoubles)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        mapEntry.v = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, DOUBLE_KEY));
                    }
                }

                //doubles array
                var allDoublesArrays = messageData.getAllDoubleArrays();
                if (allDoublesArrays != null)
                {
                    foreach (KeyValuePair<string, double[]> entry in allDoublesArrays)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        mapEntry.v = string.Join(ARRAY_VALUE_SEPARATOR, Array.ConvertAll(entry.Value, x => Convert.ToString(x, CultureInfo.InvariantCulture)));
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, DOUBLE_ARRAY_KEY));
                    }
                }

                //Booleans
                var allBooleans = messageData.getAllBooleans();
                if (allBooleans != null)
                {
                    foreach (KeyValuePair<string, bool> entry in allBooleans)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        // Boolean arrays become text such as "True,False".
                        mapEntry.v = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, BOOLEAN_KEY));
                    }
                }

                //booleans array
                var allBooleansArrays = messageData.getAllBooleanArrays();
                if (allBooleansArrays != null)
                {
                    foreach (KeyValuePair<string, bool[]> entry in allBooleansArrays)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        mapEntry.v = string.Join(ARRAY_VALUE_SEPARATOR, Array.ConvertAll(entry.Value, x=>Convert.ToString(x, CultureInfo.InvariantCulture)));
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, BOOLEAN_ARRAY_KEY));
                    }
                }

                //Strings
                var allStrings = messageData.getAllStrings();
                if (allStrings != null)
                {
                    foreach (KeyValuePair<string, string> entry in allStrings)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        // A single string is written unchanged. Its whole value is one entry that
                        // the reader does not split, so commas inside it do no harm.
                        mapEntry.v = entry.Value;
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, STRING_KEY));
                    }
                }

                //String Arrays
                var allStringArrays = messageData.getAllStringArrays();
                if (allStringArrays != null)
                {
                    foreach (KeyValuePair<string, string[]> entry in allStringArrays)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        // Each element is URL-encoded first, which turns a comma into %2c and a
                        // space into +. That keeps the comma join unambiguous; the reader splits
                        // on commas and then URL-decodes each piece.
                        mapEntry.v = string.Join(ARRAY_VALUE_SEPARATOR, Array.ConvertAll(entry.Value, x => HttpUtility.UrlEncode(x, Encoding.UTF8)));
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, STRING_ARRAY_KEY));
                    }
                }

                //Byte Arrays
                var allBytes = messageData.getAllBytes();
                if (allBytes != null)
                {
                    foreach (KeyValuePair<string, byte[]> entry in allBytes)
                    {
                        DataMapEntry mapEntry = new DataMapEntry();
                        mapEntry.k = entry.Key;
                        // Bytes are written as decimal numbers, so {0, 255} becomes "0,255".
                        mapEntry.v = string.Join(ARRAY_VALUE_SEPARATOR, Array.ConvertAll(entry.Value, x => Convert.ToString(x, CultureInfo.InvariantCulture)));
                        mapEntries.Add(mapEntry);
                        xmlPrimitiveDataTypes.Add(new XmlPrimitiveDataType(entry.Key, BYTE_ARRAY_KEY));
                    }
                }

            }

            //Add xml primitive data types
            if (xmlPrimitiveDataTypes.Count > 0)
            {
                // Builds the type list as key=code pairs joined by commas. For example, ints {a:
                // 1} and int arrays {b: [1, 2]} with no metadata give "a=I,b=IA". The reader
                // splits on ',' and then '=', so the list round-trips only for keys that contain
                // neither character.
                StringBuilder xmlPrimitiveDataTypeValues = new StringBuilder();
                // Puts the separator before every pair except the first, so the list has no
                // leading or trailing comma.
                bool isFirst = true;
                foreach (XmlPrimitiveDataType dataType in xmlPrimitiveDataTypes)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        xmlPrimitiveDataTypeValues.Append(ARRAY_VALUE_SEPARATOR);
                    }
                    xmlPrimitiveDataTypeValues.Append(dataType.Key);
                    xmlPrimitiveDataTypeValues.Append(XML_PRIMITIVE_DATA_TYPES_KEY_VALUE_SEPARATOR);
                    xmlPrimitiveDataTypeValues.Append(dataType.Type);
                }
                DataMapEntry xmlTypes = new DataMapEntry();
                xmlTypes.k = XML_PRIMITIVE_DATA_TYPES_KEY;
                xmlTypes.v = xmlPrimitiveDataTypeValues.ToString();
                mapEntries.Add(xmlTypes);
            }


            // An empty list still produces an empty MAP array rather than null.
            xmlData.MAP = mapEntries.ToArray();
            return xmlData;
        }

        /// <summary>
        /// Maps each Operation to the XmlOperation of the same name. Any other value throws
        /// ArgumentException, which stops writeMessage before anything is serialized.
        /// </summary>
        private XmlOperation convertOperation(Operation operation)
        {
            switch (operation)
            {
                case Operation.CREATE:
                    return XmlOperation.CREATE;
                case Operation.UPDATE:
                    return XmlOperation.UPDATE;
                case Operation.DELETE:
                    return XmlOperation.DELETE;
                case Operation.DESTROY:
                    return XmlOperation.DESTROY;
                case Operation.CMD_INVOKE:
                    return XmlOperation.CMD_INVOKE;
                case Operation.CMD_RESPONSE:
                    return XmlOperation.CMD_RESPONSE;
                case Operation.CMD_STATUS_INVOKE:
                    return XmlOperation.CMD_STATUS_INVOKE;
                case Operation.CMD_STATUS_RESPONSE:
                    return XmlOperation.CMD_STATUS_RESPONSE;
                default:
                    throw new ArgumentException("Unknown operation: " + operation.ToString());
            }
        }
        /// <summary>
        /// Reserved keys for the metadata entries. The reader compares against these same fields,
        /// so changing a value here changes the format on both sides.
        /// </summary>
        public static string INVOCATION_INDEX_KEY = "IIK";
        public static string INPROGRESS_KEY = "INPROGRESS";
        public static string RESPONSE_REQUIRED_KEY = "RES_REQ";
        public static string EXCEPTION_KEY = "EXCEPTION";
	    /// <summary>
	    /// Key of the entry that holds the key=type list.
	    /// </summary>
	    public static string XML_PRIMITIVE_DATA_TYPES_KEY = "XML_PRIMITIVE_DATA_TYPES_KEY";
        public static char XML_PRIMITIVE_DATA_TYPES_KEY_VALUE_SEPARATOR = '=';

        /// <summary>
        /// Separates array elements, and also separates the pairs in the type list.
        /// </summary>
        public static string ARRAY_VALUE_SEPARATOR = ",";
        public static string STRING_ARRAY_VALUE_ENCODING = "UTF-8";

        /// <summary>
        /// One- and two-letter type codes written into the type list. The reader picks its parser
        /// by matching these exact strings.
        /// </summary>
        public static string INT_KEY = "I";
        public static string INT_ARRAY_KEY = "IA";
        public static string LONG_KEY = "L";
        public static string LONG_ARRAY_KEY = "LA";
        public static string FLOAT_KEY = "F";
        public static string FLOAT_ARRAY_KEY = "FA";
        public static string DOUBLE_KEY = "D";
        public static string DOUBLE_ARRAY_KEY = "DA";
        public static string BOOLEAN_KEY = "B";
        public static string BOOLEAN_ARRAY_KEY = "BA";
        public static string STRING_KEY = "S";
        public static string STRING_ARRAY_KEY = "SA";
        public static string BYTE_ARRAY_KEY = "BY";
    }
}
