/*
 * Carries the routing part of a message: the proxy it belongs to, its sequence number, its frame
 * type and, for range acknowledgements, a list of acknowledged ranges. The properties are
 * get-only, and Equals and GetHashCode compare all four fields so headers can be matched by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace net.zalvevex.wellania.namedpipe.messaging.message
{
  public class Header
  {

        public long SequenceNumber { get; }

        public string ProxyId { get; }

        public MessageFrameFlag Type { get; }

        public List<Range> AckRanges { get; }

        /// <summary>
        /// Leaves AckRanges null. In Equals a null list does not equal an empty one.
        /// </summary>
        public Header(string proxy, long seq, MessageFrameFlag flag)
        {
            this.ProxyId = proxy;
            this.Type = flag;
            this.SequenceNumber = seq;
        }

        /// <summary>
        /// Keeps a reference to the caller's list, not a copy, so later changes to that list show
        /// up in this header.
        /// </summary>
        public Header(string proxy, long seq, MessageFrameFlag flag, List<Range> ackRanges)
        {
            this.ProxyId = proxy;
            this.Type = flag;
            this.SequenceNumber = seq;
            this.AckRanges = ackRanges;
        }

        public override string ToString()
        {
            return string.Format("Sequence: {0} Proxy: {1} Frame: {2}", this.SequenceNumber, this.ProxyId, this.Type);
        }

        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            result = prime * result + this.SequenceNumber.GetHashCode();
            result = prime * result + ((this.ProxyId == null) ? 0 : this.ProxyId.GetHashCode());
            result = prime * result + (this.Type.GetHashCode());
            // Ranges are folded in list order, which matches the order-sensitive SequenceEqual
            // used in Equals.
            if (AckRanges != null)
            {
                foreach (Range r in AckRanges)
                {
                    result = prime * result + r.GetHashCode();
                }     
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            if (obj == null)
                return false;
            if (this.GetType() != obj.GetType())
                return false;
            Header other = (Header)obj;
            // Two lists count as equal only when both are null, or both hold ranges that are equal
            // by each Range's own Equals and in the same order.
            if (AckRanges == null)
            {
                if (other.AckRanges != null)
                    return false;
            }
            else if (other.AckRanges == null || !AckRanges.SequenceEqual(other.AckRanges))
                return false;

            if (this.ProxyId == null)
            {
                if (other.ProxyId != null)
                    return false;
            }
            else if (!this.ProxyId.Equals(other.ProxyId))
                return false;

            if (this.SequenceNumber != other.SequenceNumber)
                return false;
            if (this.Type != other.Type)
                return false;
            return true;
        }
    }
}
