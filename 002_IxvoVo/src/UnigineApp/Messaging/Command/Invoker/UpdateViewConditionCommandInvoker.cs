/*
 * Sends a VIEW_CONDITION command that reports, for one composite id, an integer occlusion score
 * and whether the foreground occludes the scene.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class UpdateViewConditionCommandInvoker : AbstractCommandInvoker
    {

        public UpdateViewConditionCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "VIEW_CONDITION";
        }

        public void updateViewCondition(string compositeId, int occlusionScore, bool foregroundOccludesScene)
        {
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putString("COMPID", compositeId);
            // The score goes out as passed, with no range check here.
            dataBuilder.putInt("O", occlusionScore);
            dataBuilder.putBoolean("F", foregroundOccludesScene);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }

}
