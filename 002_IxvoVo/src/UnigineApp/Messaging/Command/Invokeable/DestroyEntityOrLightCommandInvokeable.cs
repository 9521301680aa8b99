/*
 * Reads the id from key ID and schedules a DestroyEntityOrLightTask for it. The removal happens in
 * the task, not in invoke.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using net.zalvevex.wellania.namedpipe.messaging.message;

public class DestroyEntityOrLightCommandInvokeable : AbstractUnityCommandInvokeable {
    public const string TYPE = "DES_ENT";

    public DestroyEntityOrLightCommandInvokeable() : base(TYPE) {
    }

    public override void invoke(MessageData args, MessageDataBuilder returned) {
        long id = args.getLong("ID");

        Execute(new DestroyEntityOrLightTask(id));
    }
}

}
