/*
 * Handles INIT_ENT by passing the whole incoming MessageData to an InitializeEntityTask, which
 * forwards it to EntityManager.initializeEntity. invoke reads none of the key constants below; the
 * message travels on unparsed.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

public class InitializeEntityCommandInvokeable : AbstractUnityCommandInvokeable {
    public const string TYPE = "INIT_ENT";

    //adjustable/regular data
    public const string UPDATE_IF_POSSIBLE = "U";

    //build time data
    public const string ENTITY_ID = "ID";
    public const string GROUP_ID = "GID";
    public const string LAYER_ID = "LY";
    public const string LIGHT_MASK = "LM";
    public const string RENDER_MODE = "RM";
    public const string NUM_MESHES = "NM";
    /// <summary>
    /// These drag keys use the same strings as in InitializeEntityDraggableCommandInvokeable.
    /// </summary>
    public const string DRAG_X = "DRAG_X";
    public const string DRAG_Y = "DRAG_Y";
    public const string DRAG_Z = "DRAG_Z";
    public const string CLASS = "CLASS";
    public const string ENTITY_PROCESSOR = "EP";
    public const string WORLD_MATRIX = "WM";

    public InitializeEntityCommandInvokeable() : base(TYPE) {
    }

    public override void invoke(MessageData args, MessageDataBuilder returned) {
        Execute(new InitializeEntityTask(args));
    }
}

}
