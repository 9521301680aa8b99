using System;
using net.zalvevex.wellania.namedpipe.messaging.message;


namespace net.zalvevex.wellania.namedpipe.messaging.message
{
    /// <summary>
    /// Additional data about the message. Most of the fields of Metadata can be ignored unless you are managing the responses yourself.
    /// </summary>
    public class Metadata
    {
        /// <summary>
        /// Gets and sets a unique id. Clients which are synchronously sending messages manage the ids on their own.
        /// </summary>
        public long InvocationIndex
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets and sets whether or not the client has indicated the message to be invoked synchronous or asynchronous.
        /// </summary>
        public bool Synchronous
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets whether the request is still being processed or not.
        /// </summary>
        public bool InProgress
        {
            get;
            set;
        }

        /// <summary>
        /// The exception, or null if there is none.
        /// </summary>
        public string Exception
        {
            get;
            set;
        }

        /// <summary>
        /// Returns if this metadata indicates that there was a BackendException
        /// </summary>
        /// <returns></returns>
        public bool HasException()
        {
            // Both null and an empty string count as no exception.
            return Exception != null && Exception.Length > 0;
        }

        public override string ToString()
        {
            return string.Format("InvocationIndex: {0} Synchronous: {1} InProgress: {2} Exception: {3}", 
                this.InvocationIndex, 
                this.Synchronous,
                this.InProgress,
                this.Exception);
        }

        public override int GetHashCode()
        {
            const int prime = 31;
            int result = 1;
            result = prime * result + this.InvocationIndex.GetHashCode();

            result = prime * result + this.Synchronous.GetHashCode();

            result = prime * result + this.InProgress.GetHashCode();

            result = prime * result + ((this.Exception == null) ? 0 : this.Exception.GetHashCode());

            return result;
        }

        /// <summary>
        /// Two instances are equal only when all four properties match. Exception is compared with
        /// ordinal string equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
                return true;
            if (obj == null)
                return false;
            if (this.GetType() != obj.GetType())
                return false;
            Metadata other = (Metadata)obj;
            if (this.Exception == null) {
                if (other.Exception != null)
                    return false;
            }
            else if (!this.Exception.Equals(other.Exception))
                return false;
            
            if (this.InProgress != other.InProgress)
                return false;
            
            if (this.InvocationIndex != other.InvocationIndex)
                return false;
            
            if (this.Synchronous != other.Synchronous)
                return false;
            
            return true;
        }
    }
}
