/*
 * Holds the GET_WIN_W type. Any invoke call throws InvalidOperationException before a reply field
 * is written.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using net.zalvevex.wellania.namedpipe.messaging.message;


public class GetWindowWidthCommandInvokeable : AbstractUnityCommandInvokeable {

	public const string TYPE = "GET_WIN_W";

	public GetWindowWidthCommandInvokeable() : base (TYPE)
	{
	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {
		throw new System.InvalidOperationException("Call not expected");
	}
}

}
