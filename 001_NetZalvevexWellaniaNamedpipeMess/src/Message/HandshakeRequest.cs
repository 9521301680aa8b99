/*
 * Holds the client's side of a connection handshake (server name, connect or reconnect, optional
 * connection ID and connection properties) and converts it to and from a colon-separated string.
 * serialize writes the fields in a fixed order using the separator that HandshakeResponse owns,
 * and deserialize reads them back by position. The request type decides where the properties field
 * sits. Every parsed request goes through the constructor, so it is checked exactly like one built
 * in code. Equals and GetHashCode compare all four properties by value.
 */
using System;
using System.Text;

using net.zalvevex.wellania.namedpipe.messaging.connection;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.message
{
  public class HandshakeRequest
  {

        public string ServerName { get; }

        public int? Id { get; }

        public ConnectionRequest RequestType { get; }

        public ConnectionProperties ConnectionProperties { get; }

        private static ILogger log = LoggerFactory.GetLogger(typeof(HandshakeRequest));

        /// <summary>
        /// Rejects a RECONNECT without an ID and any null properties. A null name is accepted and
        /// is written as an empty first field when serialized. A CONNECT request may still carry an
        /// ID, but serialize never writes it.
        /// </summary>
        public HandshakeRequest(string name, ConnectionRequest type, int? id, ConnectionProperties properties)
        {
            if (!id.HasValue && ConnectionRequest.RECONNECT == type)
            {
                throw new ArgumentException("Reconnection request requires a connection ID.");
            }
            if (properties == null)
            {
                throw new ArgumentException("Cannot accept null ConnectionProperties");
            }
            this.ServerName = name;
            this.RequestType = type;
            this.Id = id;
            this.ConnectionProperties = properties;
        }

        internal static string serialize(HandshakeRequest request)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(request.ServerName);
            builder.Append(HandshakeResponse.FIELD_SEPARATOR);

            // Any type other than RECONNECT is written as CONNECT. For a reconnect with ID 42 the
            // layout is name:RECONNECT:42:props, and otherwise it is name:CONNECT:props. The
            // constructor guarantees Id has a value on the reconnect path, so Id.Value cannot
            // throw here.
            if (ConnectionRequest.RECONNECT == request.RequestType)
            {
                builder.Append(ConnectionRequest.RECONNECT);
                builder.Append(HandshakeResponse.FIELD_SEPARATOR);
                builder.Append(request.Id.Value);
                builder.Append(HandshakeResponse.FIELD_SEPARATOR);
                builder.Append(ConnectionProperties.serialize(request.ConnectionProperties));
            }
            else
            {
                builder.Append(ConnectionRequest.CONNECT);
                builder.Append(HandshakeResponse.FIELD_SEPARATOR);
                builder.Append(ConnectionProperties.serialize(request.ConnectionProperties));
            }

            return builder.ToString();
        }

        internal static HandshakeRequest deserialize(string request)
        {
            // Fields are read by position. A missing field throws IndexOutOfRangeException, an
            // unrecognised type name makes Enum.Parse throw, and a non-numeric ID makes
            // Int32.Parse throw.
            string[] split = request.Split(HandshakeResponse.FIELD_SEPARATOR);

            string name = split[0];
            ConnectionRequest type = (ConnectionRequest)Enum.Parse(typeof(ConnectionRequest), split[1]);
            Nullable<int> id;
            int propIdx;

            // Only a reconnect has an ID field, which moves the properties field from index 2 to
            // index 3.
            if (ConnectionRequest.RECONNECT.Equals(type))
            {
                id = Int32.Parse(split[2]);
                propIdx = 3;
            }
            else
            {
                id = null;
                propIdx = 2;
            }

            ConnectionProperties connectionProperties;
            // Properties are parsed only when exactly one field follows the type or ID. Otherwise
            // a default ConnectionProperties is used, so requests without that field are still
            // accepted.
            if (split.Length == propIdx + 1)
            {
                connectionProperties = ConnectionProperties.deserialize(split[propIdx]);
            }
            else
            {
                connectionProperties = new ConnectionProperties();
                HandshakeRequest.log.Info("Client didn't specify connection properties, using ackMode=" + connectionProperties.AcknowledgementMode
                  + " for backwards compatibility");
            }


            return new HandshakeRequest(name, type, id, connectionProperties);
        }

        /// <summary>
        /// Combines the same four properties that Equals compares using the multiply-by-31 scheme,
        /// so equal requests get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            result = prime * result + ((!this.Id.HasValue) ? 0 : this.Id.GetHashCode());
            result = prime * result + ((this.ConnectionProperties == null) ? 0 : ConnectionProperties.GetHashCode());
            result = prime * result + this.RequestType.GetHashCode();
            result = prime * result + ((this.ServerName == null) ? 0 : ServerName.GetHashCode());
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
            HandshakeRequest other = (HandshakeRequest)obj;
            if (this.Id == null)
            {
                if (other.Id != null)
                    return false;
            }
            else if (!this.Id.Equals(other.Id))
                return false;
            if (this.ConnectionProperties == null)
            {
                if (other.ConnectionProperties != null)
                    return false;
            }
            else if (!this.ConnectionProperties.Equals(other.ConnectionProperties))
                return false;
            if (this.RequestType != other.RequestType)
                return false;
            if (this.ServerName == null)
            {
                if (other.ServerName != null)
                    return false;
            }
            else if (!this.ServerName.Equals(other.ServerName))
                return false;
            return true;
        }

        public override string ToString()
        {
            return "HandshakeRequest[serverName=" + this.ServerName + ", id=" + this.Id + ", requestType=" + this.RequestType
              + ", ConnectionProperties=" + this.ConnectionProperties + "]";
        }
    }
}
