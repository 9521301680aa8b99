namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    using MessageData = message.MessageData;
    using MessageDataBuilder = message.MessageDataBuilder;

    /// <summary>
    /// MethodSignaturePart -- represents a part of a method's signature.
    /// 
    /// Methods in Java can have more than one parameter.  You can think of this class
    /// as representing one of those parameters.
    /// </summary>
    public interface MethodSignaturePart
    {
        /// <summary>
        /// Writes the argument under this part's name into the builder; retrieveFromData reads it
        /// back by the same name.
        /// </summary>
        void addToData(object arg, MessageDataBuilder data);
        object retrieveFromData(MessageData data);
        string getName();
        MethodSignaturePartType getMethodSignaturePartType();
    }
}
