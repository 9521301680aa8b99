/*
 * Sends a CAM_POS command with a camera position and a target point, each split into three
 * separate float fields rather than an array.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class ShowCameraPositionCommandInvoker : AbstractCommandInvoker
    {

        public ShowCameraPositionCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "CAM_POS";
        }

        public void sendCameraPosition(Vector3 position, Vector3 target)
        {
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            // Each field name joins a prefix with an axis, so position (1, 2, 3) gives posX=1,
            // posY=2 and posZ=3.
            dataBuilder.putFloat("posX", position.x);
            dataBuilder.putFloat("posY", position.y);
            dataBuilder.putFloat("posZ", position.z);
            dataBuilder.putFloat("tarX", target.x);
            dataBuilder.putFloat("tarY", target.y);
            dataBuilder.putFloat("tarZ", target.z);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }

}
