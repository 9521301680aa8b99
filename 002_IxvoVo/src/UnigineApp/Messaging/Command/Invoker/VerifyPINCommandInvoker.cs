/*
 * Asks the host to verify the PIN by sending VER_PIN with the experience code under key EXP.
 */
namespace UnigineApp.Messaging.Command.Invoker {

using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

public class VerifyPINCommandInvoker : AbstractCommandInvoker {
	
	public VerifyPINCommandInvoker(net.zalvevex.wellania.namedpipe.messaging.MessageService<MessageServiceTransport> messageService) : base(messageService, false) {
	}

	public override string getType() {
		return "VER_PIN";
	}

	public void verifyPIN() {
		try {
			// Set before building and sending, and it stays true if sending throws, since the
			// catch does not reset it.
			IxvoVo.ConnectionManager.Instance.waitingToVerifyPin = true;
			MessageDataBuilder b = new MessageDataBuilder();
			b.putInt("EXP", IxvoVo.Settings.ExperienceCode);
			this.Proxy.Invoke(b.build());
		} catch (System.Exception e) {
			// Exceptions are only logged, so callers cannot tell that the request failed.
			Debug.Log("Caught an exception in verifyPIN: " + e.Message);
		}
	}
}
}
