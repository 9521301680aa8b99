using System;
using System.Collections.Generic;

namespace net.zalvevex.wellania.namedpipe.messaging.message
{
    /// <summary>
    /// This class is a very helpful data builder for building MessageData.
    /// </summary>
    public class MessageDataBuilder
    {
        /// <summary>
        /// Each kind has its own dictionary, so one name can hold an int and a string at the same
        /// time without either replacing the other. Each field stays null until the first put of
        /// its kind.
        /// </summary>
        private Dictionary<string, int> INT_DATA;

        private Dictionary<string, int[]> INT_ARRAY_DATA;

        private Dictionary<string, long> LONG_DATA;

        private Dictionary<string, long[]> LONG_ARRAY_DATA;

        private Dictionary<string, float> FLOAT_DATA;

        private Dictionary<string, float[]> FLOAT_ARRAY_DATA;

        private Dictionary<string, double> DOUBLE_DATA;

        private Dictionary<string, double[]> DOUBLE_ARRAY_DATA;

        private Dictionary<string, bool> BOOLEAN_DATA;

        private Dictionary<string, bool[]> BOOLEAN_ARRAY_DATA;

        private Dictionary<string, string> STRING_DATA;

        private Dictionary<string, string[]> STRING_ARRAY_DATA;

        private Dictionary<string, byte[]> BYTE_ARRAY_DATA;

        /// <summary>
        /// This default constructor creates a MessageDataBuilder.
        /// </summary>
        public MessageDataBuilder()
        {
        }

        /// <summary>
        /// This constructor takes in a MessageData and puts all of it in this builder.
        /// </summary>
        /// <param name="messageData"></param>
        public MessageDataBuilder(MessageData messageData)
        {
            // Starts from an empty builder, so after this call it holds exactly the entries that
            // putAll copies from messageData.
            putAll(messageData);
        }
        
        /// <summary>
        /// This method puts all data from a MessageData object into this builder.
        /// </summary>
        /// <param name="messageData"></param>
        /// <returns></returns>
        public MessageDataBuilder putAll(MessageData messageData)
        {
            // A null messageData throws here, before anything is copied.
            var allIntData = messageData.getAllInts();
            // A null collection from the source means it has no values of that kind. It is
            // skipped, and the matching field here stays as it was.
            if (allIntData != null)
            {
                // Copies go through the put methods, so a name that already exists in this builder
                // for the same kind is replaced by the source's value. Names only this builder has
                // are kept, so the result is a merge, not a reset.
                foreach (var entrySet in allIntData)
                {
                    putInt(entrySet.Key, entrySet.Value);
                }
            }
            var allIntArrayData = messageData.getAllIntArrays();
            if (allIntArrayData != null)
            {
                foreach (var entrySet in allIntArrayData)
                {
                    // The array reference is stored as given, and this method makes no copy of it.
                    putIntArray(entrySet.Key, entrySet.Value);
                }
            }
            var allLongData = messageData.getAllLongs();
            if (allLongData != null)
            {
                foreach (var entrySet in allLongData)
                {
                    putLong(entrySet.Key, entrySet.Value);
                }
            }
            var allLongArrayData = messageData.getAllLongArrays();
            if (allLongArrayData != null)
            {
                foreach (var entrySet in allLongArrayData)
                {
                    putLongArray(entrySet.Key, entrySet.Value);
                }
            }
            var allFloatData = messageData.getAllFloats();
            if (allFloatData != null)
            {
                foreach (var entrySet in allFloatData)
                {
                    putFloat(entrySet.Key, entrySet.Value);
                }
            }
            var allFloatArrayData = messageData.getAllFloatArrays();
            if (allFloatArrayData != null)
            {
                foreach (var entrySet in allFloatArrayData)
                {
                    putFloatArray(entrySet.Key, entrySet.Value);
                }
            }
            var allDoubleData = messageData.getAllDoubles();
            if (allDoubleData != null)
            {
                foreach (var entrySet in allDoubleData)
                {
                    putDouble(entrySet.Key, entrySet.Value);
                }
            }
            var allDoubleArrayData = messageData.getAllDoubleArrays();
            if (allDoubleArrayData != null)
            {
                foreach (var entrySet in allDoubleArrayData)
                {
                    putDoubleArray(entrySet.Key, entrySet.Value);
                }
            }
            var allBooleanData = messageData.getAllBooleans();
            if (allBooleanData != null)
            {
                foreach (var entrySet in allBooleanData)
                {
                    putBoolean(entrySet.Key, entrySet.Value);
                }
            }
            var allBooleanArrayData = messageData.getAllBooleanArrays();
            if (allBooleanArrayData != null)
            {
                foreach (var entrySet in allBooleanArrayData)
                {
                    putBooleanArray(entrySet.Key, entrySet.Value);
                }
            }
            var allStringData = messageData.getAllStrings();
            if (allStringData != null)
            {
                foreach (var entrySet in allStringData)
                {
                    putString(entrySet.Key, entrySet.Value);
                }
            }
            var allStringArrayData = messageData.getAllStringArrays();
            if (allStringArrayData != null)
            {
                foreach (var entrySet in allStringArrayData)
                {
                    putStringArray(entrySet.Key, entrySet.Value);
                }
            }
            var allByteData = messageData.getAllBytes();
            if (allByteData != null)
            {
                foreach (var entrySet in allByteData)
                {
                    putBytes(entrySet.Key, entrySet.Value);
                }
            }
            return this;
        }

        /// <summary>
        /// This method puts int data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other int value with the same name.</param>
        /// <param name="data">int data.</param>
        /// <returns></returns>
        public MessageDataBuilder putInt(string name, int data)
        {
            // The dictionary is created only on first use, which keeps unused kinds null for
            // build.
            if (INT_DATA == null)
            {
                INT_DATA = new Dictionary<string, int>();
            }
            // Dictionary.ContainsKey throws ArgumentNullException for a null name, so no put
            // accepts a null name. Names use the default ordinal comparer, so "Id" and "id" are
            // separate entries.
            if (INT_DATA.ContainsKey(name))
            {
                // Add throws on a duplicate key, so the old value is removed first. Together these
                // make a put with an existing name a replacement. For example, putInt("n", 1) then
                // putInt("n", 2) leaves n = 2.
                INT_DATA.Remove(name);
            }
            INT_DATA.Add(name, data);
            // Returns this builder so calls can be chained, for example putInt("a",
            // 1).putString("b", "x").build().
            return this;
        }

        /// <summary>
        /// This method puts int[] data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other int[] value with the same name.</param>
        /// <param name="data">int[] data.</param>
        /// <returns></returns>
        public MessageDataBuilder putIntArray(string name, int[] data)
        {
            if (INT_ARRAY_DATA == null)
            {
                INT_ARRAY_DATA = new Dictionary<string, int[]>();
            }
            if (INT_ARRAY_DATA.ContainsKey(name))
            {
                INT_ARRAY_DATA.Remove(name);
            }
            // A null array is accepted and stored as a null value. The array is kept by reference,
            // not copied, so later changes to it by the caller show in this builder.
            INT_ARRAY_DATA.Add(name, data);
            return this;
        }


        /// <summary>
        /// This method puts long data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other Long value with the same name.</param>
        /// <param name="data">Long values.</param>
        /// <returns></returns>
        public MessageDataBuilder putLong(string name, long data)
        {
            if (LONG_DATA == null)
            {
                LONG_DATA = new Dictionary<string, long>();
            }
            if (LONG_DATA.ContainsKey(name))
            {
                LONG_DATA.Remove(name);
            }
            LONG_DATA.Add(name, data);
            return this;
        }

        /// <summary>
        /// This method puts long[] data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other Long[] value with the same name.</param>
        /// <param name="data">Long[] values.</param>
        /// <returns></returns>
        public MessageDataBuilder putLongArray(string name, long[] data)
        {
            if (LONG_ARRAY_DATA == null)
            {
                LONG_ARRAY_DATA = new Dictionary<string, long[]>();
            }
            if (LONG_ARRAY_DATA.ContainsKey(name))
            {
                LONG_ARRAY_DATA.Remove(name);
            }
            LONG_ARRAY_DATA.Add(name, data);
            return this;
        }


        /// <summary>
        /// This method puts float data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other float value with the same name.</param>
        /// <param name="data">float values.</param>
        /// <returns></returns>
        public MessageDataBuilder putFloat(string name, float data)
        {
            if (FLOAT_DATA == null)
            {
                FLOAT_DATA = new Dictionary<string, float>();
            }
            if (FLOAT_DATA.ContainsKey(name))
            {
                FLOAT_DATA.Remove(name);
            }
            // Float values are stored exactly as given, including NaN and infinities.
            FLOAT_DATA.Add(name, data);
            return this;
        }

        /// <summary>
        /// This method puts a float[] data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other float[] value with the same name.</param>
        /// <param name="data">float[] values.</param>
        /// <returns></returns>
        public MessageDataBuilder putFloatArray(string name, float[] data)
        {
            if (FLOAT_ARRAY_DATA == null)
            {
                FLOAT_ARRAY_DATA = new Dictionary<string, float[]>();
            }
            if (FLOAT_ARRAY_DATA.ContainsKey(name))
            {
                FLOAT_ARRAY_DATA.Remove(name);
            }
            FLOAT_ARRAY_DATA.Add(name, data);
            return this;
        }


        /// <summary>
        /// This method puts double data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other double value with the same name.</param>
        /// <param name="data">double values.</param>
        /// <returns></returns>
        public MessageDataBuilder putDouble(string name, double data)
        {
            if (DOUBLE_DATA == null)
            {
                DOUBLE_DATA = new Dictionary<string, double>();
            }
            if (DOUBLE_DATA.ContainsKey(name))
            {
                DOUBLE_DATA.Remove(name);
            }
            DOUBLE_DATA.Add(name, data);
            return this;
        }

        /// <summary>
        /// This method puts double[] data in this builder.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other double[] value with the same name.</param>
        /// <param name="data">double[] values.</param>
        /// <returns></returns>
        public MessageDataBuilder putDoubleArray(string name, double[] data)
        {
            if (DOUBLE_ARRAY_DATA == null)
            {
                DOUBLE_ARRAY_DATA = new Dictionary<string, double[]>();
            }
            if (DOUBLE_ARRAY_DATA.ContainsKey(name))
            {
                DOUBLE_ARRAY_DATA.Remove(name);
            }
            DOUBLE_ARRAY_DATA.Add(name, data);
            return this;
        }


        /// <summary>
        /// This method puts a bool data type.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other bool value with the same name.</param>
        /// <param name="data">bool values.</param>
        /// <returns></returns>
        public MessageDataBuilder putBoolean(string name, bool data)
        {
            if (BOOLEAN_DATA == null)
            {
                BOOLEAN_DATA = new Dictionary<string, bool>();
            }
            if (BOOLEAN_DATA.ContainsKey(name))
            {
                BOOLEAN_DATA.Remove(name);
            }
            BOOLEAN_DATA.Add(name, data);
            return this;
        }

        /// <summary>
        /// This method puts a bool[] data type.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other bool[] value with the same name.</param>
        /// <param name="data">bool[] values.</param>
        /// <returns></returns>
        public MessageDataBuilder putBooleanArray(string name, bool[] data)
        {
            if (BOOLEAN_ARRAY_DATA == null)
            {
                BOOLEAN_ARRAY_DATA = new Dictionary<string, bool[]>();
            }
            if (BOOLEAN_ARRAY_DATA.ContainsKey(name))
            {
                BOOLEAN_ARRAY_DATA.Remove(name);
            }
            BOOLEAN_ARRAY_DATA.Add(name, data);
            return this;
        }


        /// <summary>
        /// This method puts a String data type.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other String value with the same name.</param>
        /// <param name="data">String values.</param>
        /// <returns></returns>
        public MessageDataBuilder putString(string name, string data)
        {
            if (STRING_DATA == null)
            {
                STRING_DATA = new Dictionary<string, string>();
            }
            if (STRING_DATA.ContainsKey(name))
            {
                STRING_DATA.Remove(name);
            }
            // A null string is accepted as a value. Only the name must be non-null.
            STRING_DATA.Add(name, data);
            return this;
        }

        /// <summary>
        /// This method puts a String[] data type.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other String[] value with the same name.</param>
        /// <param name="data">String[] values.</param>
        /// <returns></returns>
        public MessageDataBuilder putStringArray(string name, string[] data)
        {
            if (STRING_ARRAY_DATA == null)
            {
                STRING_ARRAY_DATA = new Dictionary<string, string[]>();
            }
            if (STRING_ARRAY_DATA.ContainsKey(name))
            {
                STRING_ARRAY_DATA.Remove(name);
            }
            STRING_ARRAY_DATA.Add(name, data);
            return this;
        }


        /// <summary>
        /// This method puts a byte[] data type.
        /// </summary>
        /// <param name="name">Key name for data.  Replaces any other byte[] value with the same name.</param>
        /// <param name="data">byte[] values.</param>
        /// <returns></returns>
        public MessageDataBuilder putBytes(string name, byte[] data)
        {
            if (BYTE_ARRAY_DATA == null)
            {
                BYTE_ARRAY_DATA = new Dictionary<string, byte[]>();
            }
            if (BYTE_ARRAY_DATA.ContainsKey(name))
            {
                BYTE_ARRAY_DATA.Remove(name);
            }
            // The bytes are stored by reference, so the caller should not reuse or change the
            // buffer while this builder or anything built from it still needs the bytes.
            BYTE_ARRAY_DATA.Add(name, data);
            return this;
        }

        /// <summary>
        /// This method builds a MessageData instance that one can pass to a target process.
        /// </summary>
        /// <returns></returns>
        public MessageData build()
        {
            // Each argument is this builder's own dictionary, passed as is, and is null for any
            // kind that was never put or copied in. The argument order must match the MessageData
            // constructor's parameter order, since several neighbouring parameters share a type
            // and a swap would still compile.
            return new MessageData(INT_DATA, INT_ARRAY_DATA, LONG_DATA, LONG_ARRAY_DATA, FLOAT_DATA, FLOAT_ARRAY_DATA,
                DOUBLE_DATA, DOUBLE_ARRAY_DATA, BOOLEAN_DATA, BOOLEAN_ARRAY_DATA, STRING_DATA, STRING_ARRAY_DATA,
                BYTE_ARRAY_DATA);
        }
    }
}
