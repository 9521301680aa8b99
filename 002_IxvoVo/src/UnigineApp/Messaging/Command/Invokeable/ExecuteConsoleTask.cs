namespace UnigineApp.Messaging.Command.Invokeable {

using UnityEngine;

/// <summary>
/// The command is stored, but Execute has an empty body.
/// </summary>
public class ExecuteConsoleTask : AbstractUnityTask {

	//Public so ICE Core can serialize it.
	public string command;

	public ExecuteConsoleTask(string command)
	{
		this.command = command;
	}

	//Parameter-less constructor for netjson serialization
	public ExecuteConsoleTask()
	{
	}

	public override void Execute()
	{
	}
}

}
