/*
 * Asks the other side for information about one entity by sending a REQ_MANU_INFO message whose
 * only field, ID, is the entity id. Any exception thrown while building or invoking is caught and
 * logged, so callers never see a failure.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnigineApp;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    public class RequestManufacturingInfoCommandInvoker : AbstractCommandInvoker {

        public RequestManufacturingInfoCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, false) { }

        public void requestInfo(long entityId) {
            try {
                MessageDataBuilder builder = new MessageDataBuilder();
                builder.putLong("ID", entityId);
                Proxy.Invoke(builder.build());
            }
            catch(Exception e) {
                // The exception message and stack trace are joined with a newline into one Unity
                // error entry.
                Debug.LogError("Error requesting texture: " + e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public override string getType() {
            return "REQ_MANU_INFO";
        }
    }
}
