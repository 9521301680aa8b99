/*
 * Reads x, y and z and a rotation float under "R" from a "SET_ICE_ORIG" message and executes a
 * SetIceWorldOriginTask with all four values unchanged.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetIceWorldOriginCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "SET_ICE_ORIG";

        public SetIceWorldOriginCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            float x = args.getFloat("X");
            float y = args.getFloat("Y");
            float z = args.getFloat("Z");
            float rotation = args.getFloat("R");

            Execute(new SetIceWorldOriginTask(x, y, z, rotation));
        }
    }
}
