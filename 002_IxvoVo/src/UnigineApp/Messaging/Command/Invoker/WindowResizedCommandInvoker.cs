/*
 * Reports the window's position and new size to the other end as a WIN_RES message with keys X, Y,
 * W and H.
 */
namespace UnigineApp.Messaging.Command.Invoker {

using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

public class WindowResizedCommandInvoker : AbstractCommandInvoker {
	
	public WindowResizedCommandInvoker(net.zalvevex.wellania.namedpipe.messaging.MessageService<MessageServiceTransport> messageService) : base(messageService, false) {
	}

	public override string getType() {
		return "WIN_RES";
	}

	public void updateWindowSize(int x, int y, int newWidth, int newHeight) {
		try {
			MessageDataBuilder b = new MessageDataBuilder();
			b.putInt("X", x);
			b.putInt("Y", y);
			b.putInt("W", newWidth);
			b.putInt("H", newHeight);
			// Any exception while building or sending is logged and swallowed, so a failed update
			// is neither retried nor reported to the caller.
			Proxy.Invoke(b.build());
		} catch (System.Exception e) {
			Debug.Log("Caught an exception in updateWindowSize: " + e.Message);
		}
	}
}

}
