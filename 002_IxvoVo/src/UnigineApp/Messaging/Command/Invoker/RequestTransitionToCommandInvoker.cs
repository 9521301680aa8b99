/*
 * Sends a REQ_TRN_TO command that carries a single stage id under the ID field, logging the
 * request first.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    public class RequestTransitionToCommandInvoker : AbstractCommandInvoker
    {

        public RequestTransitionToCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "REQ_TRN_TO";
        }

        public void requestTransitionTo(long stageId)
        {
            Debug.Log("Requesting stage transition for all players to " + stageId);
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            // The id goes out as a long unchanged, so no range check happens here.
            dataBuilder.putLong("ID", stageId);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }
}
