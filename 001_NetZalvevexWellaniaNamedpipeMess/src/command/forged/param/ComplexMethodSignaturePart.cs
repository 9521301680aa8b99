/*
 * Named signature part whose value is a complex type. Writing and reading delegate to ComplexType,
 * passing this part's name as the prefix for all of its field keys.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.util;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class ComplexMethodSignaturePart : AbstractMethodSignaturePart
    {
        private ComplexType complexType;

        public ComplexMethodSignaturePart(string name, ComplexType complexType) : base(name)
        {
            this.complexType = complexType;
        }

        public override void addToData(object arg, MessageDataBuilder data)
        {
            complexType.addToData(getName(), arg, data);
        }

        public override object retrieveFromData(MessageData data)
        {
            return complexType.retrieveFromData(getName(), data);
        }

        public override MethodSignaturePartType getMethodSignaturePartType()
        {
            return complexType;
        }

        public override int GetHashCode()
        {
            var prime = 31;
            var result = 1;
            // The hash uses only the complex type, not the name. Parts that are equal still share
            // a hash, because Equals compares both.
            result = prime * result + NullSafe.GetHashCode(complexType);
            return result;
        }

        public override bool Equals(Object obj)
        {
            // The base checks identity, null, exact runtime type and name, so the cast below
            // cannot yield null.
            if (!base.Equals(obj))
                return false;

            var other = obj as ComplexMethodSignaturePart;
            return Object.Equals(complexType, other.complexType);
        }
    }
}
