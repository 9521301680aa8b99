namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    using Operation = message.Operation;
    using MessageData = message.MessageData;

    /// <summary>
    /// A DataMessageable
    /// </summary>
    public interface DataMessageable : MessageCreateable
    {
        /// <summary>
        /// Receive instructions from the remote proxy.  
        /// </summary>
        /// <param name="operation">the operation that the remote proxy
        /// wants to execute</param>
        /// <param name="data">the data that holds the information about the operation</param>
        void receiveData(Operation operation, MessageData data);
    }
}
