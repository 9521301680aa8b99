/*
 * Sends a request for the player lock as an ACQ_PLYR_LK command with no payload fields, logging
 * the request first.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    public class AcquirePlayerLockCommandInvoker : AbstractCommandInvoker
    {

        public AcquirePlayerLockCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "ACQ_PLYR_LK";
        }

        public void acquireLock()
        {
            Debug.Log("Requesting player lock");
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            // The builder gets no fields, so the message carries only its type.
            this.Proxy.Invoke(dataBuilder.build());
        }

    }
}
