/*
 * Makes command handling blocking: invoke schedules the task a subclass builds in getTask, then
 * waits on an event that the task must Set before invoke can return.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.message;

public abstract class AbstractSynchronousUnityCommandInvokeable : AbstractUnityCommandInvokeable {


	public AbstractSynchronousUnityCommandInvokeable(string type) : base(type)
	{
	}


	public override void invoke(MessageData args, MessageDataBuilder returned)
	{
		AutoResetEvent continueSignal = new AutoResetEvent(false);
		Execute(getTask(args, returned, continueSignal));
		continueSignal.WaitOne();
	}


	/// <summary>
	/// The returned task must call Set on done, or invoke never returns.
	/// </summary>
	protected abstract UnityTask getTask(MessageData args, MessageDataBuilder returned, AutoResetEvent done);
}
}
