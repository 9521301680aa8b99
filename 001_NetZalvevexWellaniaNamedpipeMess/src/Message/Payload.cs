using net.zalvevex.wellania.namedpipe.messaging.message;


namespace net.zalvevex.wellania.namedpipe.messaging.message
{
    /// <summary>
    /// Container that holds the operation, data (optional), and metadata (optional) associated with a message.
    /// Message is the actual message that is passed between client and server (containing the contents of the messaging request).
    /// </summary>
    public class Payload
    {
        /// <summary>
        /// The message's operation.
        /// </summary>
        public Operation Operation
        {
            get;
        }

        /// <summary>
        /// The message's data.
        /// </summary>
        public MessageData Data
        {
            get;
        }

        /// <summary>
        /// The message's type (the class name).
        /// </summary>
        public string Type
        {
            get;
        }

        /// <summary>
        /// The message's metadata.
        /// </summary>
        public Metadata Metadata
        {
            get;
        }

        /// <summary>
        /// Creates a new Payload.
        /// </summary>
        /// <param name="op">The operation being done on the message.</param>
        /// <param name="type"> The type of the message.</param>
        /// <param name="data"> The data associated with the message.</param>
        /// <param name="metadata"> The metadata associated with the message.</param>
        public Payload(string type, Operation op, MessageData data, Metadata metadata)
        {
            this.Operation = op;
            this.Type = type;
            this.Data = data;
            this.Metadata = metadata;
        }

        /// <summary>
        /// Creates a new Payload.
        /// </summary>
        /// <param name="op">The operation being done on the message.</param>
        /// <param name="type"> The type of the message.</param>
        public Payload(string type, Operation op) :this (type, op, MessageData.Empty, null)
        {
        }


        public override string ToString()
        {
            return string.Format("Operation: {0} Type: {1} Data: {2} Metadata: {3}", 
                this.Operation, 
                this.Type, 
                this.Data, 
                this.Metadata);
        }

        /// <summary>
        /// Because this relies on MessageData.GetHashCode, payloads that are equal by Equals may
        /// still hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            const int prime = 31;
            int result = 1;
            result = prime * result + this.Operation.GetHashCode();
            result = prime * result + ((Data == null) ? 0 : Data.GetHashCode());
            result = prime * result + ((Type == null) ? 0 : Type.GetHashCode());
            result = prime * result + ((Metadata == null) ? 0 : Metadata.GetHashCode());
            return result;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
                return true;
            if (obj == null)
                return false;
            if (this.GetType() != obj.GetType())
                return false;
            Payload other = (Payload)obj;
            if (Data == null) {
                if (other.Data != null)
                    return false;
            }
            else if (!Data.Equals(other.Data))
                return false;
            if (Metadata == null) {
                if (other.Metadata != null)
                    return false;
            }
            else if (!Metadata.Equals(other.Metadata))
                return false;
            if (Operation != other.Operation)
                return false;
            if (Type == null) {
                if (other.Type != null)
                    return false;
            }
            else if (!Type.Equals(other.Type))
                return false;
            return true;
        }
    }
}
