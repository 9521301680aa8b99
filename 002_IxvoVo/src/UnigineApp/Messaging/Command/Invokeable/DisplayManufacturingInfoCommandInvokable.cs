/*
 * Shows manufacturing details for an entity. The command reads the entity id, the text and an
 * optional image given as width, height and raw bytes, and packs them into a
 * DisplayManufacturingInfoTask. That task's Execute highlights the entity and passes the text and
 * image to UserInteractionManager. The task does nothing unless both manager instances exist.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

public class DisplayManufacturingInfoCommandInvocable : AbstractUnityCommandInvokeable {

	public const string TYPE = "DISPMANUINFO";

	public const string ENTITY_ID = "ID";
	public const string INFORMATION = "I";
	public const string HAS_IMAGE = "H";
	public const string WIDTH = "W";
	public const string HEIGHT = "H";
	public const string IMAGE_DATA = "D";

	public DisplayManufacturingInfoCommandInvocable() : base(TYPE)
	{

	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {

		long entityId = args.getLong (ENTITY_ID);
		string textInfo = args.getString (INFORMATION);

		bool hasImage = args.getBoolean (HAS_IMAGE);

		// Image fields are read only when the flag is set. Otherwise the text-only constructor
		// leaves width and height at 0 and imageData null, and those values still reach
		// DisplayManufacturingInfo.
		if (hasImage) {

			int imageWidth = args.getInt ("W");
			int imageHeight = args.getInt ("H");
			byte[] imageData = args.getBytes ("D");

			Execute (new DisplayManufacturingInfoTask (entityId, textInfo, imageWidth, imageHeight, imageData));
						
		} else {
			Execute (new DisplayManufacturingInfoTask (entityId, textInfo));
		}
	}
}

public class DisplayManufacturingInfoTask : AbstractUnityTask {

	private long entityId;
	private string textInfo;
	private int imageWidth, imageHeight;
	private byte[] imageData;

	// For when there is no image
	public DisplayManufacturingInfoTask(long entityId, string textInfo) {

		this.entityId = entityId;
		this.textInfo = textInfo;
		this.imageData = null;
	}

	// For when there is an image
	public DisplayManufacturingInfoTask(long entityId, string textInfo, int imageWidth, int imageHeight, byte[]imageData) {

		this.entityId = entityId;
		this.textInfo = textInfo;
		this.imageHeight = imageHeight;
		this.imageWidth = imageWidth;
		this.imageData = imageData;
	}

	public override void Execute () {

		// Both managers are checked because Execute calls into each of them.
		if (EntityManager.Instance != null && UserInteractionManager.Instance != null) {

			EntityManager.Instance.highlightEntity (entityId);
			UserInteractionManager.Instance.DisplayManufacturingInfo (textInfo, imageWidth, imageHeight, imageData);
		}
	}
}

}
