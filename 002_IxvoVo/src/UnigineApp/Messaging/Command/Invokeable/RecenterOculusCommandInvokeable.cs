/*
 * Registered under the type string "ADD_TEX"; for each such message it executes a new
 * RecenterOculusTask without reading any field.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class RecenterOculusCommandInvokeable : AbstractUnityCommandInvokeable {
        public const string TYPE = "ADD_TEX";

        public RecenterOculusCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            Execute(new RecenterOculusTask());
        }
    }
}
