/*
 * Carries the texture id and name captured from the command and, when run, registers them through
 * EntityManager.addTexture.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using UnityEngine;

public class AddTextureByNameTask : AbstractUnityTask {

	long textureId;
	string name;

	public AddTextureByNameTask(long textureId, string name)
	{
		this.textureId = textureId;
		this.name = name;
	}

	public override void Execute()
	{
		EntityManager.Instance.addTexture(textureId, name);
	}
}
}
