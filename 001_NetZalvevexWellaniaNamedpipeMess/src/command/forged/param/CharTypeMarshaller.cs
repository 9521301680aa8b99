/*
 * Maps char and char[] onto string entries. A char becomes a one-character string, and a char
 * array becomes the string made of its characters.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class CharTypeMarshaller : AbstractPrimitiveTypeMarshaller
    {
        public override void marshal(string name, object arg, MessageDataBuilder data)
        {
            data.putString(name, new string(new[] {(char) arg}));
        }

        public override void marshalArray(string name, object arg, MessageDataBuilder data)
        {
            data.putString(name, new string((char[]) arg));
        }

        public override object unmarshal(string name, MessageData data)
        {
            // The value is the first character of the stored string; a stored "x" gives back 'x'.
            return data.getString(name).ToCharArray()[0];
        }

        public override object unmarshalArray(string name, MessageData data)
        {
            // ToCharArray returns a new array, so changes to it do not touch the message data.
            return data.getString(name).ToCharArray();
        }

        public override bool canMarshal(System.Type clazz)
        {
            return typeof (char).Equals(clazz);
        }

        public override Type getPrimitiveClass()
        {
            return typeof (char);
        }

        public override bool isDataPresent(string name, MessageData data)
        {
            return data.containsString(name);
        }

        public override bool isArrayDataPresent(string name, MessageData data)
        {
            // Single values and arrays are both strings, so presence is tested the same way for
            // both.
            return data.containsString(name);
        }
    }
}
