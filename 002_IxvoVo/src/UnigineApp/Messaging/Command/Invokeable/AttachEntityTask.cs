namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

/// <summary>
/// Attaches an entity group to the active avatar, or detaches it.
/// </summary>
public class AttachEntityTask : AbstractUnityTask {

	// these are public, so netjson parse can serialize them when the object is returned as a response to a net query
	public long groupId;
	public long playerId;
	public bool attach;

	/// <summary>
	/// The parameterless constructor allows deserialization.
	/// </summary>
	public AttachEntityTask()
	{
	}

	public AttachEntityTask(long groupId, long playerId, bool attach)
	{
		this.groupId = groupId;
		this.playerId = playerId;
		this.attach = attach;
	}

	public override void Execute()
	{
		EntityManager.Instance.AttachEntityToActiveAvatar(groupId, playerId, attach);
	}
}
}
