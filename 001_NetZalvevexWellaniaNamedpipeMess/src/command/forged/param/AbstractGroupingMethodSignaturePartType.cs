/*
 * Common base for groupings that wrap one element type and store each item under a numbered name.
 */
using System;
using net.zalvevex.wellania.namedpipe.util;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public abstract class AbstractGroupingMethodSignaturePartType : GroupingMethodSignaturePartType
    {
        /// <summary>
        /// Element type to which every data method delegates; setType must be called before any of
        /// them are used.
        /// </summary>
        private MethodSignaturePartType type;

        public abstract void addToData(string name, object arg, net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder data);

        public abstract object retrieveFromData(string name, net.zalvevex.wellania.namedpipe.messaging.message.MessageData data);

        public abstract Type getMethodSignaturePartTypeClass();

        public MethodSignaturePartType getType()
        {
            return type;
        }

        public void setType(MethodSignaturePartType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Only index 0 is checked, so an empty grouping reports no data present.
        /// </summary>
        public virtual bool isDataPresent(string name, net.zalvevex.wellania.namedpipe.messaging.message.MessageData data)
        {
            var itemName = getName(name, 0);
            var result = getType().isDataPresent(itemName, data);
            return result;
        }

        protected string getName(string name, int i)
        {
            // Invariant culture keeps the index digits the same in every locale: name "a" with i =
            // 12 gives "a12".
            return name + Convert.ToString(i, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The hash depends only on the element type: 31 * 1 + hash(type).
        /// </summary>
        public override int GetHashCode()
        {
            var prime = 31;
            var result = 1;
            result = prime * result + NullSafe.GetHashCode(type);
            return result;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            // The exact runtime type must match, so two grouping kinds with the same element type
            // are not equal.
            if (this.GetType() != obj.GetType())
                return false;

            var other = obj as AbstractGroupingMethodSignaturePartType;
            return Object.Equals(type, other.type);
        }
    }
}
