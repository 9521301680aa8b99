/*
 * Sends an EXE_MENU command with one argument string. Before sending, it passes the stored process
 * id to ApplicationStateManager.AllowSetForegroundWindow, so SetICEprocessID should be called
 * first.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using IxvoVo;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class ExecuteMenuCommandInvoker : AbstractCommandInvoker
    {
        /// <summary>
        /// Stays 0 until SetICEprocessID is called.
        /// </summary>
        private int ICEprocessID;

        public ExecuteMenuCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "EXE_MENU";
        }

        public void SetICEprocessID(int pid)
        {
            ICEprocessID = pid;
        }
        public void sendCommand(string arguments)
        {
            ApplicationStateManager.AllowSetForegroundWindow(ICEprocessID);

            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putString("A", arguments);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }

}
