/*
 * Holds the server's answer to a handshake and converts it to and from a colon-separated string.
 * The answer is either an acceptance with a connection ID and connection properties, or a
 * rejection with a reason. The constructor enforces which fields each outcome needs, and
 * deserialize sends every parsed string through it, so a malformed answer fails at parse time.
 * FIELD_SEPARATOR is also used by HandshakeRequest, so both handshake messages share one
 * delimiter.
 */
using System;
using System.Text;

using net.zalvevex.wellania.namedpipe.messaging.connection;

namespace net.zalvevex.wellania.namedpipe.messaging.message
{
    public class HandshakeResponse
  {

        /// <summary>
        /// The single ':' character used to split and join handshake fields. String.Split takes it
        /// as an array.
        /// </summary>
        internal static char[] FIELD_SEPARATOR = new[] { ':' };

        public ConnectionResponse Response { get; }

        public Nullable<int> ConnectionId { get; }

        public Nullable<ConnectionRejectedResponse> Rejected { get; }

        public ConnectionProperties ConnectionProperties { get; }

        /// <summary>
        /// ACCEPTED needs a connection ID, and REJECTED needs a reason and must not carry an ID. An
        /// accepted answer that also has a reason passes unchanged, and properties may be null.
        /// </summary>
        public HandshakeResponse(ConnectionResponse response, Nullable<int> connectionId, Nullable<ConnectionRejectedResponse> rejected, ConnectionProperties properties)
        {
            if (ConnectionResponse.ACCEPTED == response && !connectionId.HasValue)
            {
                throw new ArgumentException("Cannot accept this null connection ID.");
            }
            if (ConnectionResponse.REJECTED == response && !rejected.HasValue)
            {
                throw new ArgumentException("Cannot accept this rejected state.");
            }
            if (ConnectionResponse.REJECTED == response && connectionId.HasValue)
            {
                throw new ArgumentException("Cannot accept connection IDs.");
            }
            this.Response = response;
            this.ConnectionId = connectionId;
            this.Rejected = rejected;
            this.ConnectionProperties = properties;
        }

        internal static HandshakeResponse deserialize(string serialized)
        {
            string[] split = serialized.Split(FIELD_SEPARATOR);

            ConnectionResponse response = (ConnectionResponse)Enum.Parse(typeof(ConnectionResponse), split[0]);
            Nullable<int> connectionId = null;
            Nullable<ConnectionRejectedResponse> rejected = null;
            ConnectionProperties connectionProperties = null;

            // An accepted answer reads the ID from field 1 and properties from field 2, and uses a
            // new ConnectionProperties when that field is absent. Any other answer reads a
            // ConnectionRejectedResponse from field 1 and leaves properties null, even if a
            // properties field follows.
            if (ConnectionResponse.ACCEPTED.Equals(response))
            {
                connectionId = Int32.Parse(split[1]);
                connectionProperties = split.Length > 2 ? ConnectionProperties.deserialize(split[2]) : new ConnectionProperties();
            }
            else
            {
                rejected = (ConnectionRejectedResponse)Enum.Parse(typeof(ConnectionRejectedResponse), split[1]);
            }

            return new HandshakeResponse(response, connectionId, rejected, connectionProperties);
        }

        /// <summary>
        /// Writes Response, then the ID if present or otherwise the rejection reason, then the
        /// properties only when they are set. For example, an accepted answer with ID 7 and
        /// properties becomes ACCEPTED:7:props. Given the constructor's checks, the throw is
        /// reached only by an answer that is neither ACCEPTED nor REJECTED.
        /// </summary>
        internal static string serialize(HandshakeResponse response)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(response.Response);
            builder.Append(FIELD_SEPARATOR);
            if (response.ConnectionId.HasValue)
            {
                builder.Append(response.ConnectionId.Value);
            }
            else if (response.Rejected.HasValue)
            {
                builder.Append(response.Rejected);
            }
            else
            {
                throw new ArgumentException("Cannot accept this rejected state.");
            }

            if (response.ConnectionProperties != null)
            {
                builder.Append(FIELD_SEPARATOR);
                builder.Append(ConnectionProperties.serialize(response.ConnectionProperties));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Hashes the four fields that Equals compares, counting each null reference or empty
        /// nullable as 0.
        /// </summary>
        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            result = prime * result + ((!this.ConnectionId.HasValue) ? 0 : ConnectionId.GetHashCode());
            result = prime * result + ((this.ConnectionProperties == null) ? 0 : ConnectionProperties.GetHashCode());
            result = prime * result + ((!this.Rejected.HasValue) ? 0 : Rejected.GetHashCode());
            result = prime * result + this.Response.GetHashCode();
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
            HandshakeResponse other = (HandshakeResponse)obj;
            if (this.ConnectionId == null)
            {
                if (other.ConnectionId != null)
                    return false;
            }
            else if (!this.ConnectionId.Equals(other.ConnectionId))
                return false;

            if (this.ConnectionProperties == null)
            {
                if (other.ConnectionProperties != null)
                    return false;
            }
            else if (!this.ConnectionProperties.Equals(other.ConnectionProperties))
                return false;

            // Lifted nullable comparison: two absent reasons are equal, and an absent reason never
            // equals a present one.
            if (this.Rejected != other.Rejected)
                return false;
            if (this.Response != other.Response)
                return false;
            return true;
        }

        public override string ToString()
        {
            return "HandshakeResponse[Response=" + this.Response + ", ConnectionId=" + this.ConnectionId + ", Rejected=" + this.Rejected
              + ", ConnectionProperties=" + this.ConnectionProperties + "]";
        }

    }
}
