/*
 * Painter that draws nothing, mapped to NULL_PAINTER, which GripData returns when it has no
 * CLIENT_TYPE_3D entry. It creates no game object and claims no picked object, so such grips can't
 * be dragged.
 */
using UnityEngine;

namespace IxvoVo.Tweakers {
    class NullGripTweakerPainter : GripPainter {
        public GameObject CreateGripGameObject(Grip grip, GripTweakerToolSet toolSet) {
            return null;
        }

        public void SetDragDist(Grip grip, float dragDist) {

        }

        public bool ContainsObject(Grip grip, GameObject draggingObject) {
            return false;
        }

        /// <summary>
        /// The drag distance is forced to zero and the point passes through unchanged.
        /// </summary>
        public Vector3 CalculateDraggingPointAndDistance(Grip grip, Vector3 worldPoint, ref float dragDist) {
            dragDist = 0;
            return worldPoint;
        }

        public void UpdateMeasurementText(Grip grip, float offset, Vector3 dragPos) {
        }

        public void UpdateCamera(Grip grip) {
        }

        public void SetDragPos(Grip grip, Vector3 pos) {
        }

        public Plane CalculateDraggingPlane(Grip grip, GripTweakerToolSet gripTweakerToolSet) {
            return new Plane();
        }
    }
}
