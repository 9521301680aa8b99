/*
 * Reads a texture name from key N and an id from key T, then schedules an AddTextureByNameTask
 * with them; no reply fields are written.
 */
namespace UnigineApp.Messaging.Command.Invokeable {


using net.zalvevex.wellania.namedpipe.messaging.message;

public class AddTextureByNameCommandInvokeable : AbstractUnityCommandInvokeable {

	public const string TYPE = "ADD_TEX_NAME";

	public AddTextureByNameCommandInvokeable() : base(TYPE)
	{
	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {
		string name = args.getString("N");
		long textureId = args.getLong("T");
		this.Execute(new AddTextureByNameTask(textureId, name));
	}
}
}
