/*
 * Returns the application window handle to the caller under key H as a 64-bit value.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;



public class GetWindowHandleCommandInvocable : AbstractUnityCommandInvokeable {

	public const string TYPE = "GET_HWND";

	private const string HANDLE_KEY = "H";

	public GetWindowHandleCommandInvocable() : base (TYPE)
	{

	}
	public override void invoke(MessageData args, MessageDataBuilder returned) {
		//Obtain the handle data
		if (ApplicationStateManager.Instance != null) {
			// Reached only when an instance exists; otherwise the reply carries no H key.
			System.IntPtr handle = ApplicationStateManager.Instance.GetWindowHandle ();
			// ToInt64 keeps the full pointer width on both 32- and 64-bit processes.
			returned.putLong (HANDLE_KEY, handle.ToInt64 ());
		}
	}
}

}
