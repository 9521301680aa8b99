/*
 * Sends a CREATE_BOOKMARK command that describes a camera view. It carries the type, identifier
 * and optional name, the position, up and forward vectors as three-element arrays, the field of
 * view, and the dof array.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class CreateBookmarkCommandInvoker : AbstractCommandInvoker
    {

        public CreateBookmarkCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "CREATE_BOOKMARK";
        }

        public void createBookmark(string type, string identifier, string name, Vector3 position, Vector3 up, Vector3 forward, float fov, float[] dof)
        {
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putString("T", type);
            dataBuilder.putString("ID", identifier);
            // A null name leaves out the NM field entirely instead of sending an empty value.
            if (name != null) { dataBuilder.putString("NM", name); }
            dataBuilder.putFloatArray("POS", toFloatArray(position));
            dataBuilder.putFloatArray("UP", toFloatArray(up));
            dataBuilder.putFloatArray("FWD", toFloatArray(forward));
            dataBuilder.putFloat("FOV", fov);
            dataBuilder.putFloatArray("DOF", dof);
            this.Proxy.Invoke(dataBuilder.build());
        }

        /// <summary>
        /// Flattens a vector in x, y, z order, so (1, 2, 3) becomes {1, 2, 3}.
        /// </summary>
        private static float[] toFloatArray(Vector3 vec)
        {
            return new float[] { vec.x, vec.y, vec.z };
        }

    }

}
