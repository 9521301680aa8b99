/*
 * Reads the command text from key C and schedules an ExecuteConsoleTask carrying it; the reply
 * stays empty.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using net.zalvevex.wellania.namedpipe.messaging.message;

public class ExecuteConsoleCommandCommandInvokeable : AbstractUnityCommandInvokeable {

	public const string TYPE = "EXEC_CON";

	public ExecuteConsoleCommandCommandInvokeable() : base(TYPE)
	{
	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {
		string command = args.getString("C");
		Execute(new ExecuteConsoleTask(command));
	}
}
}
