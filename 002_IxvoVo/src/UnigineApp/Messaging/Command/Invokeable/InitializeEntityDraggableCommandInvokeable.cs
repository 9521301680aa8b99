/*
 * Decodes up to three drag axes for an entity from float arrays and schedules an
 * InitializeEntityDraggableTask with the resulting vectors.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

public class InitializeEntityDraggableCommandInvokeable : AbstractUnityCommandInvokeable {
    public const string TYPE = "INIT_ENT_DRAG";

    public const string ENTITY_ID = "ID";
    public const string DRAG_X = "DRAG_X";
    public const string DRAG_Y = "DRAG_Y";
    public const string DRAG_Z = "DRAG_Z";

    public InitializeEntityDraggableCommandInvokeable() : base(TYPE) {
    }

    public override void invoke(MessageData args, MessageDataBuilder returned) {
        long id = args.getLong(ENTITY_ID);
        // Each axis stays the zero vector when its key is absent.
        Vector3 xDragVector = new Vector3(0.0f, 0.0f, 0.0f), yDragVector = new Vector3(0.0f, 0.0f, 0.0f), zDragVector = new Vector3(0.0f, 0.0f, 0.0f);

        if (args.containsFloatArray(DRAG_X)) {
            var dragXArray = args.getFloatArray(DRAG_X);
            // Swaps the second and third components, so the array [1, 2, 3] becomes Vector3(1, 3,
            // 2). Each array needs at least three elements.
            xDragVector = new Vector3(dragXArray[0], dragXArray[2], dragXArray[1]);
        }

        if (args.containsFloatArray(DRAG_Y)) {
            var dragYArray = args.getFloatArray(DRAG_Y);
            // Same component swap as for the X axis.
            yDragVector = new Vector3(dragYArray[0], dragYArray[2], dragYArray[1]);
        }

        if (args.containsFloatArray(DRAG_Z)) {
            var dragZArray = args.getFloatArray(DRAG_Z);
            // Same component swap as for the X axis.
            zDragVector = new Vector3(dragZArray[0], dragZArray[2], dragZArray[1]);
        }

        Execute(new InitializeEntityDraggableTask(id, xDragVector, yDragVector, zDragVector));
    }
}

}
