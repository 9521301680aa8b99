namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    using MessageData = message.MessageData;
    using MessageDataBuilder = message.MessageDataBuilder;

    /// <summary>
    /// MethodSignaturePartType -- represents a type of a method signature that is part
    /// of a MethodSignature.  Method signatures can be made out of more than one parameter.
    /// </summary>
    public interface MethodSignaturePartType
    {
        /// <summary>
        /// The name is the key, so the same name must be used when adding and when retrieving.
        /// </summary>
        void addToData(string name, object arg, MessageDataBuilder data);
        object retrieveFromData(string name, MessageData data);
        System.Type getMethodSignaturePartTypeClass();
        /// <summary>
        /// Lets callers tell a missing argument from one present with a default value.
        /// </summary>
        bool isDataPresent(string name, MessageData data);
    }
}
