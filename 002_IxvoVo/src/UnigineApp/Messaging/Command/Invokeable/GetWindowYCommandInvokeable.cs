/*
 * Registers the GET_WIN_Y type but rejects direct invocation: invoke always throws
 * InvalidOperationException, so no task is scheduled and no reply is built.
 */
namespace UnigineApp.Messaging.Command.Invokeable
{

using net.zalvevex.wellania.namedpipe.messaging.message;

	// Cannot be invoked directly.
	public class GetWindowYCommandInvokeable : AbstractUnityCommandInvokeable {

		public const string TYPE = "GET_WIN_Y";

		public GetWindowYCommandInvokeable() : base (TYPE)
		{
		}

		public override void invoke(MessageData args, MessageDataBuilder returned) {
			throw new System.InvalidOperationException("Call not expected");
		}
	}

}
