/*
 * Reads a camera id string, position and target float arrays and the float under "F" from a
 * "SET_CAM_PARAMS" message; invoke then returns without executing a task or writing a reply.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetCameraParametersCommandInvokeable : AbstractUnityCommandInvokeable {
        
        public const string TYPE = "SET_CAM_PARAMS";

        public SetCameraParametersCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {

            String cameraId = args.getString("Id");
            float[] pos = args.getFloatArray("C");
            float[] target = args.getFloatArray("T");
            float fov = args.getFloat("F");

        }
    }
}
