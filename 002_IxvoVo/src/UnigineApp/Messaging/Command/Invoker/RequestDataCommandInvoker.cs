/*
 * Asks the server for geometry and other data with a REQ_DATA command, optionally naming a layout.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    public class RequestDataCommandInvoker : AbstractCommandInvoker
    {

        public RequestDataCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "REQ_DATA";
        }

        public void requestData(string layoutId)
        {
            Debug.Log("Requesting geometry and other data from server");
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            // The L field is added only for a non-empty layout id; a null or zero-length id sends
            // a message with no fields.
            if (layoutId != null && layoutId.Length > 0) dataBuilder.putString("L", layoutId);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }
}
