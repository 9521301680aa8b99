/*
 * Holds the per-connection options, which are currently just the acknowledgement mode, and
 * converts them to and from a comma-separated key=value string. Equality and hashing use only that
 * mode.
 */
using System;
using System.Linq;
using System.Text;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class ConnectionProperties
    {
        private const char PROPERTY_SEPARATOR = ',';
        private const char KEY_VALUE_SEPARATOR = '=';

        private const string ACKNOWLEDGEMENT_KEY = "acknowledgementMode";

        public AcknowledgementMode AcknowledgementMode { get; set; }

        public ConnectionProperties() 
            : base()
        {
            // Default mode when nothing else is set or parsed.
            this.AcknowledgementMode = AcknowledgementMode.SINGULAR;
        }

        /// <summary>
        /// Writes the enum name, for example "acknowledgementMode=BOOKMARK". Only the one key is
        /// written, so no comma ever appears in the output.
        /// </summary>
        public static string serialize(ConnectionProperties properties)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(ACKNOWLEDGEMENT_KEY);
            builder.Append(KEY_VALUE_SEPARATOR);
            builder.Append(properties.AcknowledgementMode);

            return builder.ToString();
        }

        /// <summary>
        /// Starts from the defaults and overrides only the keys it recognises; unknown keys are
        /// skipped. A part without '=' makes kv[1] throw IndexOutOfRangeException, and an unknown
        /// mode name makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static ConnectionProperties deserialize(string str)
        {
            ConnectionProperties props = new ConnectionProperties();
            string[] kvparts = str.Split(PROPERTY_SEPARATOR);
            foreach (string kvp in kvparts)
            {
                string[] kv =  kvp.Split(KEY_VALUE_SEPARATOR);
                String key = kv[0];
                String value = kv[1];

                switch(key)
                {
                    case ACKNOWLEDGEMENT_KEY:
                        props.AcknowledgementMode = (AcknowledgementMode)Enum.Parse(typeof(AcknowledgementMode), value);
                        break;
                }

            }

            return props;
        }

        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            // With one field this gives 31 plus the hash of the mode.
            result = prime * result + AcknowledgementMode.GetHashCode();
            return result;
        }


        /// <summary>
        /// Equal only to an object of exactly the same runtime type with the same acknowledgement
        /// mode.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }

            if (GetType() != obj.GetType())
            {
                return false;
            }
            ConnectionProperties other = (ConnectionProperties)obj;
            if (AcknowledgementMode != other.AcknowledgementMode)
            {
                return false;
            }

            return true;
        }


        public override string ToString()
        {
            return "ConnectionProperties[" + "AcknowledgementMode=" + AcknowledgementMode.ToString() +
                        "]";
        }

    }
}
