/*
 * Drawing side of a grip tweaker. It creates a grip's GameObject and updates its drag distance,
 * drag position, measurement text and camera. CalculateDraggingPointAndDistance returns a point
 * and writes a distance back through its ref argument, and CalculateDraggingPlane returns a Plane
 * for a grip and tool set.
 */
using UnityEngine;

namespace IxvoVo.Tweakers
{
    public interface GripPainter
    {
        GameObject CreateGripGameObject(Grip grip, GripTweakerToolSet toolSet);
        void SetDragDist(Grip grip, float dragDist);
        void SetDragPos(Grip grip, Vector3 pos);
        bool ContainsObject(Grip grip, GameObject draggingObject);
        Vector3 CalculateDraggingPointAndDistance(Grip grip, Vector3 worldPoint, ref float dragDist);
        void UpdateMeasurementText(Grip grip, float offset, Vector3 dragPos);
        void UpdateCamera(Grip grip);
        Plane CalculateDraggingPlane(Grip grip, GripTweakerToolSet gripTweakerToolSet);
    }
}
