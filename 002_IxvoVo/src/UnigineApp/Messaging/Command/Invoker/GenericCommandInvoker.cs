/*
 * Sends a GEN_CMD message that carries a numeric id, a command name and its argument string.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class GenericCommandInvoker : AbstractCommandInvoker
    {

        public GenericCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "GEN_CMD";
        }

        public void sendCommand(long uniqueId, string command, string arguments)
        {
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putLong("ID", uniqueId);
            dataBuilder.putString("C", command);
            // All three fields are always written, so null command or argument strings reach the
            // builder unchanged.
            dataBuilder.putString("A", arguments);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }

}
