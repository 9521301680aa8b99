using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    /// <summary>
    /// Allows a message to be sent to cause an entity to be moved.  The vector supplied in the message will cause
    /// the entity to be moved relative to the current position.
    /// </summary>
    internal class MoveEntityCommandInvoker : AbstractCommandInvoker {
        
        public MoveEntityCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, false) { }

        /// <inheritdoc />
        public override string getType() {
            return "MOVE_ENTITY";
        }

        /// <summary>
        /// Moves the supplied node (id) by the vector supplied.
        /// </summary>
        /// <param name="id">The node id to move.</param>
        /// <param name="moveVec">The vector to translate the entity by.</param>
        public void moveEntity(long id, Vector3 moveVec) {
            MessageDataBuilder builder = new MessageDataBuilder();
            builder.putLong("ID", id);
            // The vector is sent as three floats in x, y, z order, and it is a relative offset
            // rather than a position.
            builder.putFloatArray("V", new float[3] { moveVec.x, moveVec.y, moveVec.z });
            Proxy.Invoke(builder.build());
        }
    }
}
