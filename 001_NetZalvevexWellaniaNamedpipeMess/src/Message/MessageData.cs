/*
 * Holds the typed contents of a message in thirteen name-keyed dictionaries: int, long, float,
 * double, bool and string, each as a scalar and as an array, plus byte arrays. Any of these
 * dictionaries may be null, which means that kind of value is absent. A caller reads a value by
 * first asking the matching contains method, which tolerates a null dictionary, and then the get
 * method, which does not. Equality compares the dictionaries pair by pair and matches arrays by
 * their elements. Hashing sums per-entry hashes, so the order in which a dictionary was filled
 * never changes the result, and the == and != operators both route through Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace net.zalvevex.wellania.namedpipe.messaging.message
{

    /// <summary>
    /// Instances come only from the internal constructor or from Empty. No member of this class
    /// adds, removes or replaces entries after construction.
    /// </summary>
    public class MessageData
    {
        /// <summary>
        /// Each dictionary is keyed independently, so one name may appear in several of them at
        /// once. A null field and an empty dictionary both hold no values, but they are treated
        /// differently: Equals tells them apart, while GetHashCode gives 0 for both.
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
        private Dictionary <string, string[]> STRING_ARRAY_DATA;
        private Dictionary <string, byte[]> BYTE_ARRAY_DATA;

        /// <summary>
        /// Each read builds a fresh instance with all thirteen dictionaries null, so every contains
        /// method returns false and every get method throws. An Empty instance equals another
        /// Empty, but it does not equal an instance built with empty dictionaries.
        /// </summary>
        public static MessageData Empty
        {
            get
            {
                return new MessageData(null, null, null, null, null, null, null, null, null, null, null, null, null);
            }
        }

        /// <summary>
        /// pass null if there's no data
        /// </summary>
        /// <param name="INT_DATA"></param>
        /// <param name="INT_ARRAY_DATA"></param>
        /// <param name="LONG_DATA"></param>
        /// <param name="LONG_ARRAY_DATA"></param>
        /// <param name="FLOAT_DATA"></param>
        /// <param name="FLOAT_ARRAY_DATA"></param>
        /// <param name="DOUBLE_DATA"></param>
        /// <param name="DOUBLE_ARRAY_DATA"></param>
        /// <param name="BOOLEAN_DATA"></param>
        /// <param name="BOOLEAN_ARRAY_DATA"></param>
        /// <param name="STRING_DATA"></param>
        /// <param name="STRING_ARRAY_DATA"></param>
        /// <param name="BYTE_ARRAY_DATA"></param>
        internal MessageData(Dictionary <string, int> INT_DATA, Dictionary <string, int[]> INT_ARRAY_DATA, Dictionary <string, long> LONG_DATA, Dictionary <string, long[]> LONG_ARRAY_DATA, Dictionary<string, float> FLOAT_DATA, Dictionary<string, float[]> FLOAT_ARRAY_DATA, Dictionary<string, double> DOUBLE_DATA, Dictionary<string, double[]> DOUBLE_ARRAY_DATA, Dictionary<string, bool> BOOLEAN_DATA, Dictionary<string, bool[]> BOOLEAN_ARRAY_DATA, Dictionary<string, string> STRING_DATA, Dictionary<string, string[]> STRING_ARRAY_DATA, Dictionary <string, byte[]> BYTE_ARRAY_DATA) 
        {
            // The caller's dictionaries are stored as given, not copied, so later changes to them
            // show through in this instance's values, equality and hash.
            this.INT_DATA = INT_DATA;
            this.INT_ARRAY_DATA = INT_ARRAY_DATA;
            this.LONG_DATA = LONG_DATA;
            this.LONG_ARRAY_DATA = LONG_ARRAY_DATA;
            this.FLOAT_DATA = FLOAT_DATA;
            this.FLOAT_ARRAY_DATA = FLOAT_ARRAY_DATA;
            this.DOUBLE_DATA = DOUBLE_DATA;
            this.DOUBLE_ARRAY_DATA = DOUBLE_ARRAY_DATA;
            this.BOOLEAN_DATA = BOOLEAN_DATA;
            this.BOOLEAN_ARRAY_DATA = BOOLEAN_ARRAY_DATA;
            this.STRING_DATA = STRING_DATA;
            this.STRING_ARRAY_DATA = STRING_ARRAY_DATA;
            this.BYTE_ARRAY_DATA = BYTE_ARRAY_DATA;
        }

        /// <summary>
        /// Returns false instead of throwing when no int dictionary was supplied. Every contains
        /// method below repeats this null guard for its own dictionary.
        /// </summary>
        public bool containsInt(string name)
        {
            if (INT_DATA == null)
                return false;
            return INT_DATA.ContainsKey(name);
        }

        /// <summary>
        /// Indexes the dictionary directly, so a missing name throws KeyNotFoundException and a
        /// null dictionary throws NullReferenceException. Call containsInt first; every get method
        /// below follows the same rule.
        /// </summary>
        public int getInt(string name) 
        {
            return INT_DATA[name];
        }

        /// <summary>
        /// AsEnumerable gives back the dictionary itself rather than a snapshot, so enumeration
        /// reflects its current contents, and a null dictionary yields null rather than an empty
        /// sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<KeyValuePair<string, int>> getAllInts()
        {
            return INT_DATA.AsEnumerable();
        }

        public bool containsIntArray(string name)
        {
            if (INT_ARRAY_DATA == null)
                return false;
            return INT_ARRAY_DATA.ContainsKey(name);
        }

        public int[] getIntArray(string name) 
        {
            return INT_ARRAY_DATA[name];
        }

        /// <summary>
        /// Like the other getAll methods, this returns the stored dictionary without wrapping or
        /// copying it, and returns null when none was supplied.
        /// </summary>
        public System.Collections.Generic.IEnumerable<KeyValuePair<string, int[]>> getAllIntArrays()
        {
            return INT_ARRAY_DATA;
        }

        public bool containsLong(string name)
        {
            if (LONG_DATA == null)
                return false;
            return LONG_DATA.ContainsKey(name);
        }

        public long getLong(string name) 
        {
            return LONG_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, long>> getAllLongs()
        {
            return LONG_DATA;
        }

        public bool containsLongArray(string name)
        {
            if (LONG_ARRAY_DATA == null)
                return false;
            return LONG_ARRAY_DATA.ContainsKey(name);
        }

        public long[] getLongArray(string name) 
        {
            return LONG_ARRAY_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, long[]>> getAllLongArrays()
        {
            return LONG_ARRAY_DATA;
        }

        public bool containsFloat(string name)
        {
            if (FLOAT_DATA == null)
                return false;
            return FLOAT_DATA.ContainsKey(name);
        }

        public float getFloat(string name) 
        {
            return FLOAT_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, float>> getAllFloats()
        {
            return FLOAT_DATA;
        }

        public bool containsFloatArray(string name)
        {
            if (FLOAT_ARRAY_DATA == null)
                return false;
            return FLOAT_ARRAY_DATA.ContainsKey(name);
        }

        public float[] getFloatArray(string name) 
        {
            return FLOAT_ARRAY_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, float[]>> getAllFloatArrays()
        {
            return FLOAT_ARRAY_DATA;
        }

        public bool containsDouble(string name)
        {
            if (DOUBLE_DATA == null)
                return false;
            return DOUBLE_DATA.ContainsKey(name);
        }

        public double getDouble(string name) 
        {
            return DOUBLE_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, double>> getAllDoubles()
        {
            return DOUBLE_DATA;
        }

        public bool containsDoubleArray(string name)
        {
            if (DOUBLE_ARRAY_DATA == null)
                return false;
            return DOUBLE_ARRAY_DATA.ContainsKey(name);
        }

        public double[] getDoubleArray(string name) 
        {
            return DOUBLE_ARRAY_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, double[]>> getAllDoubleArrays()
        {
            return DOUBLE_ARRAY_DATA;
        }

        public bool containsBoolean(string name)
        {
            if (BOOLEAN_DATA == null)
                return false;
            return BOOLEAN_DATA.ContainsKey(name);
        }

        public bool getBoolean(string name) 
        {
            return BOOLEAN_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, bool>> getAllBooleans()
        {
            return BOOLEAN_DATA;
        }

        public bool containsBooleanArray(string name)
        {
            if (BOOLEAN_ARRAY_DATA == null)
                return false;
            return BOOLEAN_ARRAY_DATA.ContainsKey(name);
        }

        public bool[] getBooleanArray(string name) 
        {
            return BOOLEAN_ARRAY_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, bool[]>> getAllBooleanArrays()
        {
            return BOOLEAN_ARRAY_DATA;
        }

        public bool containsString(string name)
        {
            if (STRING_DATA == null)
                return false;
            return STRING_DATA.ContainsKey(name);
        }

        /// <summary>
        /// A null string may be stored under a name; containsString then reports true and this
        /// returns null.
        /// </summary>
        public string getString(string name) 
        {
            return STRING_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, string>> getAllStrings()
        {
            return STRING_DATA;
        }

        public bool containsStringArray(string name)
        {
            if (STRING_ARRAY_DATA == null)
                return false;
            return STRING_ARRAY_DATA.ContainsKey(name);
        }

        /// <summary>
        /// The returned array is the stored one, so writing into it changes this message's
        /// contents, its equality with other messages and its hash.
        /// </summary>
        public string[] getStringArray(string name) 
        {
            return STRING_ARRAY_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, string[]>> getAllStringArrays()
        {
            return STRING_ARRAY_DATA;
        }

        /// <summary>
        /// Byte data exists only in array form, so containsBytes, getBytes and getAllBytes all work
        /// on the byte-array dictionary.
        /// </summary>
        public bool containsBytes(string name)
        {
            if (BYTE_ARRAY_DATA == null)
                return false;
            return BYTE_ARRAY_DATA.ContainsKey(name);
        }

        public byte[] getBytes(string name) 
        {
            return BYTE_ARRAY_DATA[name];
        }

        public System.Collections.Generic.IEnumerable<KeyValuePair<string, byte[]>> getAllBytes()
        {
            return BYTE_ARRAY_DATA;
        }


        /// <summary>
        /// A null dictionary equals only another null dictionary, so an empty dictionary and a null
        /// one compare unequal. Entries are matched by key, so two dictionaries holding the same
        /// pairs compare equal whatever order they were filled in.
        /// </summary>
        public override bool Equals(object obj) {
            // Anything that is not a MessageData, null included, is unequal.
            if (obj == null || !(obj is MessageData))
                return false;

            // The same reference is equal without walking any dictionary.
            if (object.ReferenceEquals(this, obj))
                return true;

            MessageData objData = obj as MessageData;

            // All thirteen dictionaries are checked in turn with one pattern. Both null passes,
            // exactly one null fails, and otherwise the entries are compared; the first mismatch
            // returns false.
            if (this.INT_DATA == null) {
                if (objData.INT_DATA != null)
                    return false;
            }
            else {
                if (objData.INT_DATA == null)
                    return false;
                if (!SameEntries(this.INT_DATA, objData.INT_DATA))
                    return false;
            }

            if (this.INT_ARRAY_DATA == null) {
                if (objData.INT_ARRAY_DATA != null)
                    return false;
            }
            else {
                if (objData.INT_ARRAY_DATA == null)
                    return false;
                // Array dictionaries pass ArrayCompare so that arrays match by element sequence.
                // The default KeyValuePair comparison would compare array references, so two
                // messages holding equal but separate arrays would come out unequal.
                if (!SameEntries(this.INT_ARRAY_DATA, objData.INT_ARRAY_DATA, new ArrayCompare<int>()))
                    return false;
            }

            if (this.LONG_DATA == null) {
                if (objData.LONG_DATA != null)
                    return false;
            }
            else {
                if (objData.LONG_DATA == null)
                    return false;
                if (!SameEntries(this.LONG_DATA, objData.LONG_DATA))
                    return false;
            }

            if (this.LONG_ARRAY_DATA == null) {
                if (objData.LONG_ARRAY_DATA != null)
                    return false;
            }
            else {
                if (objData.LONG_ARRAY_DATA == null)
                    return false;
                if (!SameEntries(this.LONG_ARRAY_DATA, objData.LONG_ARRAY_DATA, new ArrayCompare<long>()))
                    return false;
            }

            if (this.FLOAT_DATA == null) {
                if (objData.FLOAT_DATA != null)
                    return false;
            }
            else {
                if (objData.FLOAT_DATA == null)
                    return false;
                if (!SameEntries(this.FLOAT_DATA, objData.FLOAT_DATA))
                    return false;
            }

            if (this.FLOAT_ARRAY_DATA == null) {
                if (objData.FLOAT_ARRAY_DATA != null)
                    return false;
            }
            else {
                if (objData.FLOAT_ARRAY_DATA == null)
                    return false;
                if (!SameEntries(this.FLOAT_ARRAY_DATA, objData.FLOAT_ARRAY_DATA, new ArrayCompare<float>()))
                    return false;
            }
                
            if (this.DOUBLE_DATA == null) {
                if (objData.DOUBLE_DATA != null)
                    return false;
            }
            else {
                if (objData.DOUBLE_DATA == null)
                    return false;
                if (!SameEntries(this.DOUBLE_DATA, objData.DOUBLE_DATA))
                    return false;
            }

            if (this.DOUBLE_ARRAY_DATA == null) {
                if (objData.DOUBLE_ARRAY_DATA != null)
                    return false;
            }
            else {
                if (objData.DOUBLE_ARRAY_DATA == null)
                    return false;
                if (!SameEntries(this.DOUBLE_ARRAY_DATA, objData.DOUBLE_ARRAY_DATA, new ArrayCompare<double>()))
                    return false;
            }

            if (this.BOOLEAN_DATA == null) {
                if (objData.BOOLEAN_DATA != null)
                    return false;
            }
            else {
                if (objData.BOOLEAN_DATA == null)
                    return false;
                if (!SameEntries(this.BOOLEAN_DATA, objData.BOOLEAN_DATA))
                    return false;
            }

            if (this.BOOLEAN_ARRAY_DATA == null) {
                if (objData.BOOLEAN_ARRAY_DATA != null)
                    return false;
            }
            else {
                if (objData.BOOLEAN_ARRAY_DATA == null)
                    return false;
                if (!SameEntries(this.BOOLEAN_ARRAY_DATA, objData.BOOLEAN_ARRAY_DATA, new ArrayCompare<bool>()))
                    return false;
            }

            if (this.STRING_DATA == null) {
                if (objData.STRING_DATA != null)
                    return false;
            }
            else {
                if (objData.STRING_DATA == null)
                    return false;
                if (!SameEntries(this.STRING_DATA, objData.STRING_DATA))
                    return false;
            }

            if (this.STRING_ARRAY_DATA == null) {
                if (objData.STRING_ARRAY_DATA != null)
                    return false;
            }
            else {
                if (objData.STRING_ARRAY_DATA == null)
                    return false;
                if (!SameEntries(this.STRING_ARRAY_DATA, objData.STRING_ARRAY_DATA, new ArrayCompare<string>()))
                    return false;
            }

            if (this.BYTE_ARRAY_DATA == null) {
                if (objData.BYTE_ARRAY_DATA != null)
                    return false;
            }
            else {
                if (objData.BYTE_ARRAY_DATA == null)
                    return false;
                if (!SameEntries(this.BYTE_ARRAY_DATA, objData.BYTE_ARRAY_DATA, new ArrayCompare<byte>()))
                    return false;
            }

            // Reached only when every one of the thirteen dictionary pairs has matched.
            return true;
        }

        /// <summary>
        /// Uses order-independent hashes of the dictionaries' entries, so two instances that are
        /// equal by Equals hash alike. BYTE_ARRAY_DATA and STRING_ARRAY_DATA are folded in the same
        /// way as the other dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            // Starts from 1 and, before adding each dictionary's hash, multiplies the running
            // value by 31, so a dictionary's position in this fixed sequence changes its weight in
            // the result.
            const int prime = 31;
            int result = 1;
            // unchecked lets the multiply-and-add wrap on int overflow instead of throwing, even
            // in a checked build.
            unchecked {
            result = prime * result + ArrayEntriesHash(BOOLEAN_ARRAY_DATA);
            result = prime * result + EntriesHash(BOOLEAN_DATA);
            result = prime * result + ArrayEntriesHash(BYTE_ARRAY_DATA);
            result = prime * result + ArrayEntriesHash(DOUBLE_ARRAY_DATA);
            result = prime * result + EntriesHash(DOUBLE_DATA);
            result = prime * result + ArrayEntriesHash(FLOAT_ARRAY_DATA);
            result = prime * result + EntriesHash(FLOAT_DATA);
            result = prime * result + ArrayEntriesHash(INT_ARRAY_DATA);
            result = prime * result + EntriesHash(INT_DATA);
            result = prime * result + ArrayEntriesHash(LONG_ARRAY_DATA);
            result = prime * result + EntriesHash(LONG_DATA);
            result = prime * result + ArrayEntriesHash(STRING_ARRAY_DATA);
            result = prime * result + EntriesHash(STRING_DATA);
            }
            return result;
        }

        /// <summary>
        /// Both dictionaries must be non-null; Equals checks this before every call.
        /// </summary>
        private static bool SameEntries<T>(Dictionary<string, T> a, Dictionary<string, T> b, IEqualityComparer<KeyValuePair<string, T>> cmp = null)
        {
            // Without a comparer, entries compare by the default KeyValuePair equality, which
            // compares key and value with their own Equals and suits scalars and strings.
            cmp = cmp ?? EqualityComparer<KeyValuePair<string, T>>.Default;
            // Matching counts are what make the one-way loop enough. Keys are unique, so if every
            // key of a is found in b and the sizes are equal, b has no extra keys.
            if (a.Count != b.Count)
                return false;
            foreach (KeyValuePair<string, T> pair in a) {
                T other;
                // The lookup uses b's key comparer, and the found value is rewrapped under a's key
                // so cmp compares the values under one key. For example, a = {"x": [1,2]} and b =
                // {"x": a separate [1,2]} pass the lookup, and ArrayCompare then matches the
                // elements.
                if (!b.TryGetValue(pair.Key, out other) || !cmp.Equals(pair, new KeyValuePair<string, T>(pair.Key, other)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Summing the per-entry hashes makes the result independent of enumeration order. For key
        /// hash k, an int entry with value 5 adds k*31+5, because an int hashes to itself.
        /// </summary>
        private static int EntriesHash<T>(Dictionary<string, T> data)
        {
            if (data == null)
                return 0;
            int sum = 0;
            foreach (KeyValuePair<string, T> pair in data)
                unchecked { sum += pair.Key.GetHashCode() * 31 + EqualityComparer<T>.Default.GetHashCode(pair.Value); }
            return sum;
        }

        /// <summary>
        /// Hashes each array by its elements in order, in line with the SequenceEqual in
        /// ArrayCompare, so equal-content arrays in separate objects hash alike. For key hash k and
        /// value [2, 3], h goes from k to k*31+2 and then to k*961+65, which is added to the sum.
        /// </summary>
        private static int ArrayEntriesHash<T>(Dictionary<string, T[]> data)
        {
            if (data == null)
                return 0;
            int sum = 0;
            foreach (KeyValuePair<string, T[]> pair in data) {
                unchecked {
                    int h = pair.Key.GetHashCode();
                    // A null array adds only its key hash.
                    if (pair.Value != null)
                        foreach (T item in pair.Value)
                            h = h * 31 + EqualityComparer<T>.Default.GetHashCode(item);
                    sum += h;
                }
            }
            return sum;
        }

        /// <summary>
        /// The cast to object turns the null test into a reference comparison instead of calling
        /// this operator again, which would recurse. Two nulls compare equal; a null and an
        /// instance do not.
        /// </summary>
        public static bool operator ==(MessageData left, MessageData right) {
            if ((object)left != null)
                return left.Equals(right);
            return (object)right == null;
        }

        public static bool operator !=(MessageData left, MessageData right) {
            return !(left == right);
        }

        /// <summary>
        /// Compares key/array pairs for SameEntries: keys by string equality, and arrays element by
        /// element in order. So [1,2] matches a separate [1,2] but not [2,1].
        /// </summary>
        public class ArrayCompare<T> : EqualityComparer<KeyValuePair<string, T[]>> {
            public override bool Equals(KeyValuePair<string, T[]> x, KeyValuePair<string, T[]> y)
            {
                return x.Key.Equals(y.Key) && x.Value.SequenceEqual(y.Value);
            }

            public override int GetHashCode(KeyValuePair<string, T[]> obj)
            {
                return (16777619 * (71*obj.Key.GetHashCode()) * (71*obj.Value.GetHashCode()));
            }
        }
    }

}
