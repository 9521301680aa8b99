/*
 * Maps bool and bool[] onto the boolean entries of message data. Separate single and array
 * accessors are used, so each form is stored, checked and read on its own.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class BooleanTypeMarshaller : AbstractPrimitiveTypeMarshaller
    {
        public override void marshal(string name, object arg, MessageDataBuilder data)
        {
            // The cast unboxes, so arg must be a boxed bool; any other value throws
            // InvalidCastException.
            data.putBoolean(name, (bool) arg);
        }

        public override void marshalArray(string name, object arg, MessageDataBuilder data)
        {
            data.putBooleanArray(name, (bool[]) arg);
        }

        public override object unmarshal(string name, MessageData data)
        {
            return data.getBoolean(name);
        }

        public override object unmarshalArray(string name, MessageData data)
        {
            return data.getBooleanArray(name);
        }

        public override bool canMarshal(System.Type clazz)
        {
            // Matches bool exactly; nullable bool is a different Type and is not accepted.
            return typeof (bool).Equals(clazz);
        }

        public override Type getPrimitiveClass()
        {
            return typeof (bool);
        }

        public override bool isDataPresent(string name, MessageData data)
        {
            return data.containsBoolean(name);
        }

        public override bool isArrayDataPresent(string name, MessageData data)
        {
            return data.containsBooleanArray(name);
        }
    }
}
