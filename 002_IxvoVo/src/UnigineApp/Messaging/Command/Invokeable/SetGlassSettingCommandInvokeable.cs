/*
 * Reads an integer setting selector from "S" and a double from "V" in a "SET_GLASS" message and
 * executes a SetGlassSettingTask carrying the pair.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {
    public class SetGlassSettingCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "SET_GLASS";

        public SetGlassSettingCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            int setting = args.getInt("S");
            double value = args.getDouble("V");

            Execute(new SetGlassSettingTask(setting, value));
        }
    }
}
