/*
 * Keeps a reference to the received MessageData and, when run, forwards it unparsed to
 * EntityManager.initializeEntity.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

public class InitializeEntityTask : AbstractUnityTask {

	//Public so ICE Core can serialize it.
	public MessageData messageData;

	public InitializeEntityTask(MessageData messageData) {
		this.messageData = messageData;
	}

	public override void Execute() {
		EntityManager.Instance.initializeEntity(messageData);
	}
}

}
