/*
 * Pairs a Header with a Payload as the unit passed between the sender, the unmarshaller and the
 * sequencer, with equality and hashing by value over both parts.
 */
using System;
namespace net.zalvevex.wellania.namedpipe.messaging.message
{
  public class Message
  {

        public Header Header { get; }

        public Payload Payload { get; }

        /// <summary>
        /// Neither part is checked. Acknowledgements are built with a null payload, and ToString,
        /// Equals and GetHashCode all handle that.
        /// </summary>
        public Message(Header header, Payload payload)
          {
            this.Header = header;
            this.Payload = payload;
        }

        public override string ToString()
        {
            return string.Format("Header: {0} Payload: {1}", this.Header, this.Payload);
        }

        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            result = prime * result + ((this.Header == null) ? 0 : this.Header.GetHashCode());
            result = prime * result + ((this.Payload == null) ? 0 : this.Payload.GetHashCode());
            return result;
        }

        /// <summary>
        /// Two messages are equal when their headers and their payloads are each equal by that
        /// part's Equals, with null matching only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            if (obj == null)
                return false;
            if (this.GetType() != obj.GetType())
                return false;
            var other = (Message)obj;
            if (this.Header == null)
            {
                if (other.Header != null)
                    return false;
            }
            else if (!this.Header.Equals(other.Header))
                return false;
            if (this.Payload == null)
            {
                if (other.Payload != null)
                    return false;
            }
            else if (!this.Payload.Equals(other.Payload))
                return false;
            return true;
        }
    }
}
