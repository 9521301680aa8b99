/*
 * Registered for "RESET_COMP_BACK" messages; invoke reads the "COMP_ID" string and neither
 * executes a task nor writes to the reply.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class ResetCompositeSubtractionBackgroundCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "RESET_COMP_BACK";

        public ResetCompositeSubtractionBackgroundCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            string compID = args.getString("COMP_ID");
        }
    }
}
