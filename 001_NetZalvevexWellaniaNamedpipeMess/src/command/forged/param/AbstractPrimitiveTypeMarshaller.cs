/*
 * Contract for a marshaller of one primitive type. Single values and arrays are written, read and
 * tested for presence under a given name, and canMarshal and getPrimitiveClass identify which type
 * the marshaller serves.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public abstract class AbstractPrimitiveTypeMarshaller : PrimitiveTypeMarshaller
    {
        public abstract void marshal(string name, Object arg, MessageDataBuilder data);

        public abstract void marshalArray(string name, Object arg, MessageDataBuilder data);

        public abstract Object unmarshal(string name, MessageData data);

        public abstract Object unmarshalArray(string name, MessageData data);

        public abstract bool canMarshal(Type clazz);

        public abstract Type getPrimitiveClass();

        public abstract bool isDataPresent(string name, MessageData data);

        public abstract bool isArrayDataPresent(string name, MessageData data);
    }
}
