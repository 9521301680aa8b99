/*
 * Converts acknowledge information between a Message header and the text form sent on the wire, in
 * one of two shapes: a list of ranges or a single sequence number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /**
     * Parse and serialize acknowledge data
     */
    class AckSerialization
    {
        /// <summary>
        /// Separates min from max within a range, and the marker from the sequence number in the
        /// single form.
        /// </summary>
        private static readonly char ACK_FIELD_SEPARATOR = '-';
        /// <summary>
        /// This prefix selects range mode in both directions.
        /// </summary>
        private static readonly string RANGE_MODE = "ranges:";
        private static readonly char ACK_RANGE_SEPARATOR = ',';

        /**
         * Deserialize acknowledge data
         *
         * Data starting with the range mode prefix holds ranges, each given
         * as the min and max value inclusive of the range.
         * For example:
         * ranges:1-3,5-5,10-11
         * Otherwise the data is a pure ack holding the sequence number:
         * p-seq#
         */
        internal static AckData deserialize(string data)
        {
            // Example: ranges:1-3,5-5 loses the prefix to become 1-3,5-5, splits on commas and
            // yields Range(1,3) and Range(5,5). An AckData built this way leaves Sequence at 0.
            if (data.StartsWith(RANGE_MODE))
            {
                List<Range> ackRanges = new List<Range>();
                data = data.Substring(RANGE_MODE.Length, data.Length - RANGE_MODE.Length);

                // A bare prefix with nothing after it gives an empty list instead of one empty
                // entry.
                string[] rangesRaw = data.Length == 0 ? new string[0] : data.Split(ACK_RANGE_SEPARATOR);
                foreach (string rangeRaw in rangesRaw)
                {
                    string[] rangeRawFields = rangeRaw.Split(ACK_FIELD_SEPARATOR);
                    long min = long.Parse(rangeRawFields[0]);
                    long max = long.Parse(rangeRawFields[1]);
                    ackRanges.Add(new Range(min, max));
                }
                return new AckData(ackRanges);
            }
            else
            {
                // Example: p-42 splits into p and 42, and 42 becomes the sequence; the first field
                // is not checked.
                string[] Fields = data.Split(ACK_FIELD_SEPARATOR);
                long seq = long.Parse(Fields[1]);
                return new AckData(seq);
            }
        }

        /**
         * Serialize an acknowledge for transport.
         */
        internal static string serialize(Message message)
        {
            // Messages that are not acknowledges return null, so callers must handle null.
            if (message.Header.Type == MessageFrameFlag.ACK)
            {
                StringBuilder data;
                // A null range list picks the single form even for acknowledges. A non-null empty
                // list writes just the prefix.
                if (message.Header.AckRanges != null)
                {
                    data = new StringBuilder();
                    data.Append(RANGE_MODE);
                    bool firstRange = true;
                    foreach (Range range in message.Header.AckRanges)
                    {
                        // The separator goes between ranges and never before the first one, for
                        // example ranges:1-3,5-5.
                        if (firstRange)
                        {
                            firstRange = false;
                        }
                        else
                        {
                            data.Append(ACK_RANGE_SEPARATOR);
                        }
                        data.Append(range.Min.ToString());
                        data.Append(ACK_FIELD_SEPARATOR);
                        data.Append(range.Max.ToString());
                    }
                    return data.ToString();
                }
                else
                {
                    LinkedList<string> acks = new LinkedList<string>();
                    acks.AddLast("p");
                    acks.AddLast(message.Header.SequenceNumber.ToString());
                    return string.Join(ACK_FIELD_SEPARATOR.ToString(), acks.ToArray());
                }
            }
            else
            {
                return null;
            }
        }
    }
}
