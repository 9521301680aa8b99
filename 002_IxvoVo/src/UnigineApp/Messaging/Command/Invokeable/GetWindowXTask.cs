/*
 * Parameterless task type with no state to carry.
 */
namespace UnigineApp.Messaging.Command.Invokeable
{

public class GetWindowXTask : AbstractUnityTask {

	public GetWindowXTask()
	{
	}

	public override void Execute()
	{
	}
}

}
