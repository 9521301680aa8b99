/*
 * Parameterless task type with no state to carry.
 */
namespace UnigineApp.Messaging.Command.Invokeable
{

public class GetWindowWidthTask : AbstractUnityTask {

	public GetWindowWidthTask()
	{
	}

	public override void Execute()
	{
	}
}
}
