/*
 * Command handler that accepts whatever type name its constructor gets and ignores the message, so
 * the base invoke returns an empty reply.
 */
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace UnigineApp.Messaging.Command.Invokeable {

	class DummyCommandInvokeable : AbstractUnityCommandInvokeable {

	    public DummyCommandInvokeable(string type) : base (type)
	    {
	    }

		public override void invoke(MessageData args, MessageDataBuilder returned) {
		}
	}

}
