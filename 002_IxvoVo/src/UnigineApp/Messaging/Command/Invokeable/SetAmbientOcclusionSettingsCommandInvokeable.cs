/*
 * Reads an integer index from "P" and a double from "V" in a "SET_AMB_OCC" message and executes a
 * SetAmbientOcclusionSettingsTask carrying both; the reply is left untouched.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {
    public class SetAmbientOcclusionSettingsCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "SET_AMB_OCC";

        public SetAmbientOcclusionSettingsCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            int parameterIndex = args.getInt("P");
            double value = args.getDouble("V");

            Execute(new SetAmbientOcclusionSettingsTask(parameterIndex, value));
        }
    }
}
