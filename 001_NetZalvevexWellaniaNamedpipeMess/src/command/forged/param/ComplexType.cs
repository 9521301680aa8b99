/*
 * Describes a forged complex type as an ordered list of fields and converts instances to and from
 * message data. Each field's key is the prefix followed by its signature part name, so nested
 * types stack their prefixes. Reading creates an instance with Activator.CreateInstance and then
 * fills in the fields one by one. Equality and hashing use the class together with the field list
 * in order.
 */
using System;
using System.Linq;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.util;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class ComplexType : MethodSignaturePartType, ForgedType
    {
        public Type ForgedClass { get; private set; }
        public ComplexTypeField[] Fields { get; private set; }

        public ComplexType(Type clazz, ComplexTypeField[] fields)
        {
            ForgedClass = clazz;
            Fields = fields;
        }

        /// <summary>
        /// A failing field is rethrown with the field and class named, and the remaining fields are
        /// not written.
        /// </summary>
        public void addToData(string name, Object arg, MessageDataBuilder data)
        {
            foreach (var field in Fields)
            {
                try
                {
                    field.addToData(getPropertyDataName(name, field.getMethodSignaturePart()), arg, data);
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException(
                        "Error adding field " + field.getField().Name +
                        " to message data on complex type " + ForgedClass, e);
                }
            }
        }

        public Object retrieveFromData(string name, MessageData data)
        {
            try
            {
                // The class needs a parameterless constructor that Activator.CreateInstance can
                // use; if it fails, the outer catch reports the error.
                var result = Activator.CreateInstance(ForgedClass);
                foreach (var field in Fields)
                {
                    try
                    {
                        field.retrieveFromData(result, getPropertyDataName(name, field.getMethodSignaturePart()), data);
                    }
                    catch (Exception e)
                    {
                        throw new InvalidOperationException(
                            "Error retrieving field " + field.getField().Name +
                            " from message data on complex type " + ForgedClass, e);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                // Errors from the field loop arrive here already wrapped, so a field failure ends
                // up nested two levels deep.
                throw new InvalidOperationException("Error parsing returned type", e);
            }
        }

        /// <summary>
        /// This is plain concatenation: prefix "order" and part name "id" give "orderid", with no
        /// separator.
        /// </summary>
        private string getPropertyDataName(string prefix, MethodSignaturePart property)
        {
            return prefix + property.getName();
        }

        public Type getMethodSignaturePartTypeClass()
        {
            return ForgedClass;
        }

        public bool isDataPresent(string name, MessageData data)
        {
            // The result is true only if every field reports data; the first missing field ends
            // the check.
            var result = true;
            foreach (var field in Fields)
            {
                if (!field.isDataPresent(getPropertyDataName(name, field.getMethodSignaturePart()), data))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        public override int GetHashCode()
        {
            var prime = 31;
            var result = 1;
            result = prime * result + NullSafe.GetHashCode(ForgedClass);
            // The hash is (31 + hash(class)) * 31 + arrayHash(fields). The same fields in another
            // order give a different value, consistent with SequenceEqual below.
            result = prime * result + NullSafe.ArrayHashCode(Fields);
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

            var other = obj as ComplexType;
            return Object.Equals(ForgedClass, other.ForgedClass) &&
                   Fields.SequenceEqual(other.Fields);
        }
    }
}
