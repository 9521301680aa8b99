/*
 * Maps byte and byte[] onto the byte-array entries of message data. A single byte is stored as a
 * one-element array, so both forms share one kind of entry.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class ByteTypeMarshaller : AbstractPrimitiveTypeMarshaller
    {
        public override void marshal(string name, object arg, MessageDataBuilder data)
        {
            // Wrapping the value in an array lets putBytes carry a single byte.
            data.putBytes(name, new[] { (byte)arg });
        }

        public override void marshalArray(string name, object arg, MessageDataBuilder data)
        {
            data.putBytes(name, (byte[])arg);
        }

        public override object unmarshal(string name, MessageData data)
        {
            // Element 0 of the stored array is returned as the single value.
            return data.getBytes(name)[0];
        }

        public override object unmarshalArray(string name, MessageData data)
        {
            return data.getBytes(name);
        }

        public override bool canMarshal(System.Type clazz)
        {
            return typeof(byte).Equals(clazz);
        }

        public override Type getPrimitiveClass()
        {
            return typeof(byte);
        }

        public override bool isDataPresent(string name, MessageData data)
        {
            return data.containsBytes(name);
        }

        public override bool isArrayDataPresent(string name, MessageData data)
        {
            // This is the same check as isDataPresent, since single values and arrays are stored
            // alike.
            return data.containsBytes(name);
        }
    }
}
