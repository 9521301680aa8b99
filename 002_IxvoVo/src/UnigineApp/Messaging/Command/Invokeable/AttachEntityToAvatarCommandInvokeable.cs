/*
 * Decodes an attach request and schedules an AttachEntityTask. The entity id fills the task's
 * group id slot, and the player id passed is always 0.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

public class AttachEntityToAvatarCommandInvokeable : AbstractUnityCommandInvokeable {
	public const string TYPE = "ATTACH_ENT";

	public AttachEntityToAvatarCommandInvokeable() : base(TYPE)
	{
	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {
		// Overwrites the shared static callId with CID.
		callId = args.getLong("CID");
		long entityId = args.getLong("EID");
		string playerId = args.getString("PID");
		bool attach = args.getBoolean("ON");

		Execute(new AttachEntityTask(entityId, 0, attach));
	}
}

}
