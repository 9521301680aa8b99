/*
 * Holds one decoded selection update and, when Execute runs, passes every value unchanged to
 * EntityManager.updateSelection. The arrays are kept by reference, not copied.
 */
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateSelectionCommandTask : UnigineApp.AbstractUnityTask
    {
        private long id;
        private bool value;
        private double[] bbMin;
        private double[] bbMax;
        private double[] entityWorldMat;
        private bool drawSelectionBox;
        private bool forceDrawBoundingBox;

        public UpdateSelectionCommandTask(long id, bool value, double[] bbMin, double[] bbMax, bool drawSelectionBox, double[] entityWorldMat, bool forceDrawBoundingBox)
        {
            this.id = id;
            this.value = value;
            this.bbMin = bbMin;
            this.bbMax = bbMax;
            this.entityWorldMat = entityWorldMat;
            this.drawSelectionBox = drawSelectionBox;
            this.forceDrawBoundingBox = forceDrawBoundingBox;
        }

        public override void Execute()
        {
            // entityWorldMat is null when the message carried no world matrix.
            global::IxvoVo.EntityManager.Instance.updateSelection(id, value, bbMin, bbMax, drawSelectionBox, entityWorldMat, forceDrawBoundingBox);
        }
    }
}
