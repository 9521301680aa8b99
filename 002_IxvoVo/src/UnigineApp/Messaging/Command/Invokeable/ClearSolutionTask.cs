/*
 * When run, clears the solution through EntityManager, but only if both the EntityManager and
 * UserInteractionManager instances exist.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using UnityEngine;

public class ClearSolutionTask : AbstractUnityTask {

	public override void Execute()
	{
		if (EntityManager.Instance != null && UserInteractionManager.Instance != null)
		{
			EntityManager.Instance.clearSolution();
		}
	}
}
}
