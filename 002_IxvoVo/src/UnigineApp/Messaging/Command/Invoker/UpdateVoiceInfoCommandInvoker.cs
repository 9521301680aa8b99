/*
 * Sends a VOICE_INFO message to the other end of the named pipe, carrying a voice name under key
 * NAME.
 */
namespace UnigineApp.Messaging.Command.Invoker {

using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

internal class UpdateVoiceInfoCommandInvoker : AbstractCommandInvoker {
	
	public UpdateVoiceInfoCommandInvoker(net.zalvevex.wellania.namedpipe.messaging.MessageService<MessageServiceTransport> messageService) : base(messageService, false) {
	}

	public override string getType() {
		return "VOICE_INFO";
	}

	public void updateVoiceInfo(string voiceName) {
		MessageDataBuilder b = new MessageDataBuilder();
		b.putString("NAME", voiceName);
		// There is no try/catch here, so exceptions from Proxy.Invoke reach the caller, unlike in
		// verifyPIN and updateWindowSize.
		Proxy.Invoke(b.build());
	}
}
}
