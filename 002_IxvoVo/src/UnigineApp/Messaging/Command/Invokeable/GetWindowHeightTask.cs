/*
 * Parameterless task type with no state to carry.
 */
namespace UnigineApp.Messaging.Command.Invokeable
{

public class GetWindowHeightTask : AbstractUnityTask {

	public GetWindowHeightTask()
	{
	}

	public override void Execute()
	{
	}
}
}
