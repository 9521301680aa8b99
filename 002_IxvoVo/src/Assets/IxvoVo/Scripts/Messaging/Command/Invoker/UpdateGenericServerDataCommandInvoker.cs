/*
 * Sends one key-value pair as the string fields K and V in an UPD_GSD message. Each call logs the
 * pair before sending, passes false as the base response flag and ignores the Invoke result.
 */
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    /// <summary>
    /// Allows a message to be sent to update a key-value pair in the message service's
    /// generic server data.
    /// </summary>
    internal class UpdateGenericServerDataCommandInvoker : AbstractCommandInvoker {

        public UpdateGenericServerDataCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, false) { }

        /// <inheritdoc />
        public override string getType() {
            return "UPD_GSD";
        }

        public void updateGenericServerData(string key, string value) {
            // Both the key and the value are written to the Unity log on every call, before the
            // message is built.
            Debug.Log("Send to server: generic server data " + key + "=" + value);
            MessageDataBuilder builder = new MessageDataBuilder();
            builder.putString("K", key);
            builder.putString("V", value);

            Proxy.Invoke(builder.build());
        }
    }
}
