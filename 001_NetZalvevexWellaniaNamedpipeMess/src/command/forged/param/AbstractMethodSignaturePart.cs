/*
 * Base for named parameter or field descriptions. Subclasses say how a value is written to and
 * read from message data, and which MethodSignaturePartType handles it.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.util;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public abstract class AbstractMethodSignaturePart : MethodSignaturePart
    {
        private string name;

        public AbstractMethodSignaturePart(string name)
        {
            this.name = name;
        }

        public abstract void addToData(object arg, MessageDataBuilder data);

        public abstract object retrieveFromData(MessageData data);

        public string getName()
        {
            return name;
        }

        public abstract MethodSignaturePartType getMethodSignaturePartType();

        public override int GetHashCode()
        {
            var prime = 31;
            var result = 1;
            // Only the name enters the hash: 31 + hash(name).
            result = prime * result + NullSafe.GetHashCode(name);
            return result;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            // Runtime types must match exactly. Subclasses such as ComplexMethodSignaturePart call
            // this first and then compare their own state.
            if (this.GetType() != obj.GetType())
                return false;

            var other = obj as AbstractMethodSignaturePart;
            return Object.Equals(name, other.name);
        }
    }
}
