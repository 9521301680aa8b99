/*
 * Notifies the other end that a video recording has finished by sending a VID_FINISHED message
 * with no fields.
 */
namespace UnigineApp.Messaging.Command.Invoker {

using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

internal class VideoRecordingFinishedCommandInvoker : AbstractCommandInvoker {
	
	public VideoRecordingFinishedCommandInvoker(net.zalvevex.wellania.namedpipe.messaging.MessageService<MessageServiceTransport> messageService) : base(messageService,false ) {
	}

	public override string getType() {
		return "VID_FINISHED";
	}

	public void videoFinished() {
		MessageDataBuilder b = new MessageDataBuilder();
		// The payload is empty; the message type alone carries the event.
		Proxy.Invoke(b.build());
	}
}
}
