/*
 * Reads the double under "P" from a "LEV_CAM" message and executes a LevelCameraViewTask carrying
 * it; nothing is written to the reply.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {
    
    public class LevelCameraViewCommandInvokeable : AbstractUnityCommandInvokeable {
        
        public const string TYPE = "LEV_CAM";

        public LevelCameraViewCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            double pcnt = args.getDouble("P");
            Execute(new LevelCameraViewTask(pcnt));
        }
    }
}
