/*
 * Maps double and double[] onto the double and double-array entries of message data, keeping
 * single values and arrays under separate accessors.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class DoubleTypeMarshaller : AbstractPrimitiveTypeMarshaller
    {
        public override void marshal(string name, object arg, MessageDataBuilder data)
        {
            // The cast unboxes, so arg must be a boxed double; a boxed float or int throws
            // InvalidCastException.
            data.putDouble(name, (double) arg);
        }

        public override void marshalArray(string name, object arg, MessageDataBuilder data)
        {
            data.putDoubleArray(name, (double[]) arg);
        }

        public override object unmarshal(string name, MessageData data)
        {
            return data.getDouble(name);
        }

        public override object unmarshalArray(string name, MessageData data)
        {
            return data.getDoubleArray(name);
        }

        public override bool canMarshal(System.Type clazz)
        {
            // Matches double exactly, so float and int are not marshalled here.
            return typeof (double).Equals(clazz);
        }

        public override Type getPrimitiveClass()
        {
            return typeof (double);
        }

        public override bool isDataPresent(string name, MessageData data)
        {
            return data.containsDouble(name);
        }

        public override bool isArrayDataPresent(string name, MessageData data)
        {
            return data.containsDoubleArray(name);
        }
    }
}
