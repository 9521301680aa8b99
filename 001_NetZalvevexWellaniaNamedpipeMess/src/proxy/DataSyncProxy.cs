namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    using Message = message.Message;
    using Operation = message.Operation;
    using MessageData = message.MessageData;
    using MessageServiceTransport = connection.transport.MessageServiceTransport;

    /// <summary>
    /// A Proxy class for a DataMessagable object. 
    /// </summary>
    public class DataSyncProxy : AbstractProxy<DataMessageable>
    {
        /// <summary>
        /// Constructor for the DataSyncProxy
        /// </summary>
        public DataSyncProxy() : base() { }

        /// <summary>
        /// Constructor fo the DataSyncProxy
        /// </summary>
        /// <param name="messageService">Reference to the MessageService</param>
        /// <param name="id">Id of the proxy</param>
        /// <param name="dataMessageable">Underlying DataMessageable of the proxy</param>
        public DataSyncProxy(MessageService<MessageServiceTransport> messageService, 
            string id, DataMessageable dataMessageable) 
            : base(messageService, id, dataMessageable) { }

        /// <summary>
        /// Sends an update operation passing in the given data
        /// </summary>
        /// <param name="data">MessageData holding the new data</param>
        public void sendUpdate(MessageData data)
        {
            // Passes no metadata; the proxy identity and UPDATE operation are all the remote side
            // needs to route the new data to its counterpart.
            this.sendMessage(Operation.UPDATE, data, null);
        }

        /// <summary>
        /// Sends the destroy operation signalling the other side of the proxy
        /// to destroy the object.
        /// </summary>
        public void sendDelete()
        {
            // DELETE carries no payload, so MessageData.Empty is sent rather than null to keep the
            // data argument populated.
            this.sendMessage(Operation.DELETE, MessageData.Empty, null);
        }

        /// <summary>
        /// Takes in a incoming Message and passes it off the underlining DataMessagable
        /// </summary>
        /// <param name="message">Incoming Message</param>
        protected override void process(Message message)
        {
            // Hands the operation and data straight to the wrapped DataMessageable, so all
            // interpretation of incoming operations happens there.
            Messageable.receiveData(message.Payload.Operation, message.Payload.Data);
        }
    }
}
