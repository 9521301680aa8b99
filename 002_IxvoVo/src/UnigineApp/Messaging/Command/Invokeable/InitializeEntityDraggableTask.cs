/*
 * Holds an entity id and three drag vectors, already converted by the command, and passes them
 * unchanged to EntityManager.InitializeEntityDraggable when run.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using UnityEngine;

public class InitializeEntityDraggableTask : AbstractUnityTask {
    private long id;
    /// <summary>
    /// Vector3 is a struct, so these are copies independent of the caller's variables.
    /// </summary>
    private Vector3 xDragVector, yDragVector, zDragVector;

    public InitializeEntityDraggableTask(long id, Vector3 xDragVector, Vector3 yDragVector, Vector3 zDragVector) {
        this.id = id;
        this.xDragVector = xDragVector;
        this.yDragVector = yDragVector;
        this.zDragVector = zDragVector;
    }

    public override void Execute() {
        EntityManager.Instance.InitializeEntityDraggable(id, xDragVector, yDragVector, zDragVector);
    }
}

}
