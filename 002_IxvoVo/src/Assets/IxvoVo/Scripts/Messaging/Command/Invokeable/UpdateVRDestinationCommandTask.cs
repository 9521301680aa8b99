/*
 * Holds one decoded VR destination and, when Execute runs, forwards it to
 * EntityManager.updateVRDestination. The arrays are kept by reference.
 */
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateVRDestinationCommandTask : UnigineApp.AbstractUnityTask
    {
        private string name;
        private long uid;
        private float[] eye;
        private float[] dir;
        private float floorHeight;
        private int destinationType;
        private int uiIndex;
        private bool isFirst;

        public UpdateVRDestinationCommandTask(string name, long uid, float[] eye, float[] dir, float floorHeight, int destinationType, int uiIndex, bool isFirst)
        {
            this.name = name;
            this.uid = uid;
            this.eye = eye;
            this.dir = dir;
            this.floorHeight = floorHeight;
            this.destinationType = destinationType;
            this.uiIndex = uiIndex;
            this.isFirst = isFirst;
        }

        public override void Execute()
        {
            // The trailing false is fixed for every destination that arrives through this task.
            global::IxvoVo.EntityManager.Instance.updateVRDestination(name, uid, eye, dir, floorHeight, destinationType, uiIndex, isFirst, false);
        }
    }
}
