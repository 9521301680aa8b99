/*
 * Draws and drags a grip whose cylinder joins the grip position (p1) to its anchor (p2) rather
 * than having a fixed length. The inherited creation code calls the overridden endpoint method, so
 * the box, label and insertion point all start at the grip position. Dragging measures from the
 * anchor and stretches the cylinder instead of moving it.
 */
using UnityEngine;
using IxvoVo.Tweakers;
using Assets.IxvoVo.Scripts.Utilities;

namespace IxvoVo.Tweakers
{
    class AnchorBasedGripTweakerPainter : DefaultGripTweakerPainter
    {
        protected override void CalculateCylinderP1P2(Grip grip, ref Vector3 p1, ref Vector3 p2)
        {
            p1 = grip.Position;
            p2 = grip.AnchorPosition;

        }

        public override void SetDragDist(Grip grip, float dragDist)
        {
            DefaultGripTweakerPainterData data = GetOrCreateGripTweakerPainterData(grip.gameObject);

            Vector3 moveToAdd = grip.Direction * dragDist;
            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;
            CalculateCylinderP1P2(grip, ref p1, ref p2);

            // The tip is rebuilt from the anchor, not shifted from the grip position: with anchor
            // (0,0,0), Direction (0,0,1) and dragDist 0.5, the box and label go to (0,0,0.5) and
            // the cylinder is resized to span from that point back to the anchor.
            p1 = p2 + moveToAdd;

            if (data.gripbox != null) { data.gripbox.transform.localPosition = p1; }

            if (data.cylinder != null)
            {
                toolSet.SizeAndScaleCylinder(data.cylinder, p1, p2, CYLINDER_RADIUS);
            }

            if (data.measurementText != null) { data.measurementText.transform.localPosition = p1; }
        }

        public override bool ContainsObject(Grip grip, GameObject draggingObject)
        {
            DefaultGripTweakerPainterData data = GetOrCreateGripTweakerPainterData(grip.gameObject);

            return draggingObject == grip.gameObject || draggingObject == data.gripbox;
        }

        public override Vector3 CalculateDraggingPointAndDistance(Grip grip, Vector3 worldPoint, ref float dragDist)
        {
            Transform wrkTransform = ICEscapesManager.Instance.getIceScapesOriginObject().transform;
            Vector3 localPoint = wrkTransform.InverseTransformPoint(worldPoint);

            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;
            CalculateCylinderP1P2(grip, ref p1, ref p2);

            Vector3 localPointInGripP2Space = localPoint - p2;
            dragDist = (float)grip.RoundOffDimension(Vector3.Dot(localPointInGripP2Space, grip.Direction));

            // The returned point adds dragDist to p2, the same point the distance is measured from.
            return wrkTransform.TransformPoint(p2 + grip.Direction * dragDist);
        }
    }
}
