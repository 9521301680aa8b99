using System;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnigineApp;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    /// <summary>
    /// Allows a message to be sent to request a specific mesh from the server.
    /// </summary>
    internal class RequestMeshCommandInvoker : AbstractCommandInvoker {

        public RequestMeshCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, false) { }

        /// <summary>
        /// Called to request a mesh based on its meshId.
        /// </summary>
        /// <param name="meshId">The id of the mesh being requested</param>
        public void requestMesh(long meshId) {
            try {
                MessageDataBuilder builder = new MessageDataBuilder();
                builder.putLong("ID", meshId);
                // This is sent without waiting for a response, so the mesh itself must arrive
                // through some other message.
                Proxy.Invoke(builder.build());
            }
            catch(Exception e) {
                // Any failure, including one in the transport, is logged and swallowed, so the
                // caller never finds out that a request failed.
                Debug.LogError("Error requesting mesh: " + e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public override string getType() {
            return "REQUEST_MESH";
        }
    }
}
