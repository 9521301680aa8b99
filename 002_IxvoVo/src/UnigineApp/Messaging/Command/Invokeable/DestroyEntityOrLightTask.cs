namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using UnityEngine;

/// <summary>
/// The public id field and the empty constructor allow serialization.
/// </summary>
public class DestroyEntityOrLightTask : AbstractUnityTask {
	//Public so netjsonparse can serialize it.
	public long id;

	public DestroyEntityOrLightTask(long id) {
		this.id = id;
	}

	//needed for netJson deserialization
	public DestroyEntityOrLightTask() {
		
	}

	public override void Execute() {
		EntityManager.Instance.destroyEntityOrLight(id);
	}
}

}
