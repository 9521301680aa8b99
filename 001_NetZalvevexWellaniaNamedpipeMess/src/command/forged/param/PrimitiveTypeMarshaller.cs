namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    using MessageData = message.MessageData;
    using MessageDataBuilder = message.MessageDataBuilder;

    /// <summary>
    /// PrimitiveTypeMarshaller -- interface to marshal/unmarshal data for primitive types that are
    /// sent inside a forged command.
    /// </summary>
    public interface PrimitiveTypeMarshaller
    {
        void marshal(string name, object arg, MessageDataBuilder data);
        /// <summary>
        /// Array forms are separate because arrays are written differently from single values.
        /// </summary>
        void marshalArray(string name, object arg, MessageDataBuilder data);
        object unmarshal(string name, MessageData data);
        object unmarshalArray(string name, MessageData data);
        /// <summary>
        /// Decides whether this marshaller handles a given class.
        /// </summary>
        bool canMarshal(System.Type clazz);
        System.Type getPrimitiveClass();
        bool isDataPresent(string name, MessageData data);
        /// <summary>
        /// Array presence is checked apart from single-value presence.
        /// </summary>
        bool isArrayDataPresent(string name, MessageData data);
    }
}
