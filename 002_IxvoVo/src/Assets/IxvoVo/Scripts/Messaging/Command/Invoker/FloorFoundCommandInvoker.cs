/*
 * Sends a FLOOR_FOUND command with no data fields through the inherited Proxy. It passes false as
 * the base response flag and does not read the result of Invoke.
 */
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    public class FloorFoundCommandInvoker : AbstractCommandInvoker {

        public FloorFoundCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, false) {}

        public override string getType() {
            return "FLOOR_FOUND";
        }

        public void floorFound() {
            MessageDataBuilder builder = new MessageDataBuilder();
            // The message is empty, so only the type string tells the receiver what happened.
            Proxy.Invoke(builder.build());
        }
    }
}
