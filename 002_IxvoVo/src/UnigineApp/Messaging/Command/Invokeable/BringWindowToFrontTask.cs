/*
 * Parameterless task type scheduled for the WIN_FRONT command.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

public class BringWindowToFrontTask : AbstractUnityTask {

	public BringWindowToFrontTask()
	{
	}

	public override void Execute()
	{
	}
}

}
