/*
 * Base for handlers of commands arriving over named-pipe messaging. The MessageData-level invoke
 * creates an empty reply builder, lets the subclass's invoke fill it and returns the built result.
 * Execute hands work to SceneManager.ScheduleTask until close is called.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

public abstract class AbstractUnityCommandInvokeable : net.zalvevex.wellania.namedpipe.messaging.proxy.AbstractCommandInvokeable {


	private string type;
	/// <summary>
	/// Static, so one value is shared by every subclass instance.
	/// </summary>
	protected static long callId = 0;
	private bool closed = false;


	public AbstractUnityCommandInvokeable(string type)
	{
		this.type = type;
	}

	public override void invoke(MessageData args, out MessageData result) {
		MessageDataBuilder returned = new MessageDataBuilder();
		invoke(args, returned);
		result = returned.build();
	}

	public abstract void invoke(MessageData args, MessageDataBuilder resultBuilder);

	public void close() {
		closed = true;
	}

	protected void Execute(UnityTask task) {
		if (!closed) {
			SceneManager.ScheduleTask(task);
		}
	}

	public override string getType() {
		return type;
	}
}

}
