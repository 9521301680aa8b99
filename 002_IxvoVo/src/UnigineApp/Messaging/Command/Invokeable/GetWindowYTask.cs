/*
 * Parameterless task type with no state to carry.
 */
namespace UnigineApp.Messaging.Command.Invokeable
{

public class GetWindowYTask : AbstractUnityTask {

	public GetWindowYTask()
	{
	}

	public override void Execute()
	{
	}
}

}
