/*
 * Binds one reflected field to the signature part that serializes its value, and moves that value
 * between an object instance and message data.
 */
using System;
using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.util;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class ComplexTypeField
    {
        private FieldInfo field;
        private MethodSignaturePart methodSignaturePart;

        public ComplexTypeField(FieldInfo field, MethodSignaturePart methodSignaturePart)
        {
            this.field = field;
            this.methodSignaturePart = methodSignaturePart;
        }

        public void addToData(string name, Object arg, MessageDataBuilder data)
        {
            // The value is read from arg by reflection and written by the part's type, not by the
            // part itself. The name passed in therefore already carries any prefix.
            var fieldValue = field.GetValue(arg);
            methodSignaturePart.getMethodSignaturePartType().addToData(name, fieldValue, data);
        }

        public void retrieveFromData(Object arg, string name, MessageData data)
        {
            // The value is read from the data first and then assigned. SetValue needs a value that
            // is assignable to the field's type.
            var dataValue = methodSignaturePart.getMethodSignaturePartType().retrieveFromData(name, data);
            field.SetValue(arg, dataValue);
        }

        public MethodSignaturePart getMethodSignaturePart()
        {
            return methodSignaturePart;
        }

        public FieldInfo getField()
        {
            return field;
        }

        /// <summary>
        /// Presence is decided by the part's type alone.
        /// </summary>
        public bool isDataPresent(string name, MessageData data)
        {
            return methodSignaturePart.getMethodSignaturePartType().isDataPresent(name, data);
        }

        public override int GetHashCode()
        {
            var prime = 31;
            var result = 1;
            // The hash is (31 + hash(field)) * 31 + hash(part).
            result = prime * result + NullSafe.GetHashCode(field);
            result = prime * result + NullSafe.GetHashCode(methodSignaturePart);
            return result;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (this.GetType() != obj.GetType())
                return false;

            var other = obj as ComplexTypeField;
            // Two instances are equal only if both the FieldInfo and the signature part are equal.
            return Object.Equals(field, other.field) &&
                   Object.Equals(methodSignaturePart, other.methodSignaturePart);
        }
    }
}
