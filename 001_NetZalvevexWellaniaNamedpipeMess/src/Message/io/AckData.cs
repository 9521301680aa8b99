using System;
using System.Collections.Generic;

namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /**
     * Deserialized acknowledge data: either a single sequence number or a list of ranges
     */
    class AckData
    {
        /// <summary>
        /// Only one of Sequence and AckRanges is set. Sequence is 0 when ranges are used, and
        /// AckRanges is null for a single ack.
        /// </summary>
        public AckData(long seq)
        {
            Sequence = seq;
        }

        public AckData(List<Range> ackRanges)
        {
            AckRanges = ackRanges;
        }

        public long Sequence { get; }

        public List<Range> AckRanges { get; }
    }
}
