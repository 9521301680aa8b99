/*
 * Reads three doubles under "X", "Y" and "Z" from a "SET_HOLOLENS_CAMERA" message and executes a
 * SetHololensCameraOffsetTask with them in that order; the class is internal to its assembly.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    internal class SetHololensCameraOffsetCommandInvokeable : AbstractUnityCommandInvokeable {
        
        public const string TYPE = "SET_HOLOLENS_CAMERA";

        public SetHololensCameraOffsetCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            double x = args.getDouble("X");
            double y = args.getDouble("Y");
            double z = args.getDouble("Z");
            Execute(new SetHololensCameraOffsetTask(x, y, z));
        }
    }
}
