/*
 * Handles WIN_FRONT by scheduling a BringWindowToFrontTask; the arguments are ignored and no reply
 * fields are written.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using net.zalvevex.wellania.namedpipe.messaging.message;

public class BringWindowToFrontCommandInvokeable : AbstractUnityCommandInvokeable {

	public const string TYPE = "WIN_FRONT";

	public BringWindowToFrontCommandInvokeable() : base(TYPE)
	{
	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {
		Execute(new BringWindowToFrontTask());
	}
}

}
