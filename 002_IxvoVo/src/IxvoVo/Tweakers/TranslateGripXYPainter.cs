/*
 * Draws and updates a grip that is dragged across a plane. It uses a cylinder, a cube grip box,
 * two measurement labels, and red measuring rods for the X and Z components of the move. Per-grip
 * objects live in a TranslateXYGripTweakerPainterData component on the grip's GameObject.
 * CreateGripGameObject builds them and stores the tool set, which SetDragPos later uses to resize
 * the cylinder. SetDragPos moves everything to the dragged position and rebuilds both rods.
 * CalculateDraggingPointAndDistance turns a world hit into a rounded local offset, which
 * UpdateMeasurementText splits into its X and Z labels.
 */
using System;
using UnityEngine;
using Assets.IxvoVo.Scripts.Utilities;

namespace IxvoVo.Tweakers {

    class TranslateGripXYPainter : AnchorBasedGripTweakerPainter
    {
        protected readonly float MEASURING_ROD_RADIUS = 0.33f* ConversionUtilities.INCHES_TO_METERS;

        /// <summary>
        /// Adds the second label and both measuring rods to the base data for this painter.
        /// </summary>
        protected class TranslateXYGripTweakerPainterData : DefaultGripTweakerPainterData
        {
            public GameObject measurementTextZ;
            public GameObject measureRodX;
            public GameObject measureRodZ;
        }
        /// <summary>
        /// Always returns this subtype, which is what makes the casts elsewhere in this class
        /// valid. It is added as a component the first time, and later calls return that same
        /// component.
        /// </summary>
        protected override DefaultGripTweakerPainterData GetOrCreateGripTweakerPainterData(GameObject gameObject)
        {
            TranslateXYGripTweakerPainterData gripTweakerPainterData = gameObject.GetComponent<TranslateXYGripTweakerPainterData>();
            if (gripTweakerPainterData == null)
            {
                gripTweakerPainterData = gameObject.AddComponent<TranslateXYGripTweakerPainterData>();
            }

            return gripTweakerPainterData;
        }

        public override GameObject CreateGripGameObject(Grip grip, GripTweakerToolSet toolSet)
	    {
            // Kept in a field because SetDragPos resizes the cylinder through it later.
            this.toolSet = toolSet;

            GameObject gripGameObject = new GameObject();
		    gripGameObject.name = "Grip " + grip.Id;

		    Vector3 p1 = new Vector3();
		    Vector3 p2 = new Vector3();

		    TranslateXYGripTweakerPainterData gripTweakerPainterData = (TranslateXYGripTweakerPainterData)GetOrCreateGripTweakerPainterData(gripGameObject);

		    CalculateCylinderP1P2(grip, ref p1, ref p2);

		    // A corner point with p1's X and p2's Y and Z. From p2 to it runs only the X
		    // difference; from it to p1 runs the rest. With p1 = (2,0,3) and p2 = (0,0,0), the
		    // corner is (2,0,0).
		    var xp2 = new Vector3(p1.x, p2.y, p2.z);

            gripTweakerPainterData.cylinder = CreateCylinderGameObject(gripGameObject, toolSet, p1, p2, grip.Color, CYLINDER_RADIUS);
		    gripTweakerPainterData.gripbox = CreateGripBox(gripGameObject, toolSet, grip);

            // The main label spans the X leg (corner to p2) and measurementTextZ spans the leg
            // from p1 to the corner.
            gripTweakerPainterData.measurementText = CreateMeasurement3DText(gripGameObject, toolSet, grip, xp2, p2, Color.black, 10);
		    gripTweakerPainterData.measurementTextZ = CreateMeasurement3DText(gripGameObject, toolSet, grip, p1, xp2, Color.black, 10);

            grip.GameObjectInsertionPoint = p1;
		    return gripGameObject;
	    }

        /// <summary>
        /// Returns null when the segment is shorter than 0.001. Otherwise a new child object gets
        /// three half-radius red cylinders: a tick from each end out 0.2 along norm, and a bar
        /// parallel to the segment at 0.1. For p1 = (0,0,0), p2 = (2,0,0) and norm = (0,0,1), the
        /// bar runs from (0,0,0.1) to (2,0,0.1).
        /// </summary>
        private GameObject createMeasuringRod(GripTweakerToolSet toolSet, GameObject gameObject, Vector3 p1, Vector3 p2, Vector3 norm)
        {
            const float offset = 0.1f;
            if ((p2 - p1).magnitude > 0.001)
            {
                Vector3 p1a = p1 + norm * (offset * 2);
                Vector3 p2a = p2 + norm * (offset * 2);

                Vector3 p1b = p1 + norm * offset;
                Vector3 p2b = p2 + norm * offset;

                GameObject measuringRodGameObject = new GameObject();
                measuringRodGameObject.transform.SetParent(gameObject.transform);

                CreateCylinderGameObject(measuringRodGameObject, toolSet, p1, p1a, Color.red, CYLINDER_RADIUS * 0.5f);
                CreateCylinderGameObject(measuringRodGameObject, toolSet, p2, p2a, Color.red, CYLINDER_RADIUS * 0.5f);
                CreateCylinderGameObject(measuringRodGameObject, toolSet, p1b, p2b, Color.red, CYLINDER_RADIUS * 0.5f);

                return measuringRodGameObject;
            }

            return null;
        }

        public override void UpdateCamera(Grip grip)
        {
            base.UpdateCamera(grip);

            TranslateXYGripTweakerPainterData gripTweakerPainterData = (TranslateXYGripTweakerPainterData)GetOrCreateGripTweakerPainterData(grip.gameObject);
            if (gripTweakerPainterData.measurementTextZ != null)
            {
                // Copies the main camera's rotation onto the second label so it faces the same way
                // as the view.
                gripTweakerPainterData.measurementTextZ.transform.rotation = ClientChooser.getMainCamera().transform.rotation;
            }
        }

        protected override GameObject CreateGripGameObjectPrimitive()
	    {
		    // Grip boxes for this painter are cubes.
		    return GameObject.CreatePrimitive(PrimitiveType.Cube);
	    }

	    public override void SetDragDist(Grip grip, float dragDist)
	    {

        }

        public override void SetDragPos(Grip grip, Vector3 pos)
        {
		    TranslateXYGripTweakerPainterData gripTweakerPainterData = (TranslateXYGripTweakerPainterData)GetOrCreateGripTweakerPainterData(grip.gameObject);
            Vector3 p1 = new Vector3();
            Vector3 p2 = new Vector3();

            CalculateCylinderP1P2(grip, ref p1, ref p2);
            // The drag offset moves only p1; p2 stays fixed, so the corner and both legs follow
            // the drag.
            p1 += pos;
            var xp2 = new Vector3(p1.x, p2.y, p2.z);

            // The X rod is pushed along the direction from p1 to the corner. If p1 sits on the
            // corner, it uses the X leg turned a quarter turn in the horizontal plane. For p1 =
            // (2,0,3), p2 = (0,0,0), the corner is (2,0,0) and this gives (0,0,-1).
            Vector3 xholdave = (xp2-p1).magnitude > 0.001f ? xp2 - p1 : new Vector3((xp2 - p2).z, 0, -(xp2 - p2).x);
            xholdave.Normalize();

            // The Z rod is pushed along the X leg, or along the other leg turned in the horizontal
            // plane when the X leg is empty; in the example above this gives (1,0,0).
            Vector3 zholdave = (xp2 - p2).magnitude > 0.001f ? xp2 - p2 : new Vector3(-(p1 - xp2).z, 0, (p1 - xp2).x);
            zholdave.Normalize();

            if (gripTweakerPainterData.gripbox != null)
            {
                gripTweakerPainterData.gripbox.transform.localPosition = p1;
            }
            if (gripTweakerPainterData.cylinder != null)
            {
                // Uses the tool set stored by CreateGripGameObject, so that must run first.
                toolSet.SizeAndScaleCylinder(gripTweakerPainterData.cylinder, p1, p2, CYLINDER_RADIUS);
            }
            if (gripTweakerPainterData.measurementText != null)
            {
                // Each label sits at the midpoint of the leg it measures.
                gripTweakerPainterData.measurementText.transform.localPosition = (xp2 + p2) / 2.0f;
            }

            if (gripTweakerPainterData.measurementTextZ != null)
            {
                gripTweakerPainterData.measurementTextZ.transform.localPosition = (p1 + xp2) / 2.0f;
            }

            // Rods are destroyed and rebuilt on every call rather than resized; a leg shorter than
            // 0.001 gets no new rod.
            if (gripTweakerPainterData.measureRodX != null)
            {
                GameObject.Destroy(gripTweakerPainterData.measureRodX);
            }
            if (gripTweakerPainterData.measureRodZ != null)
            {
                GameObject.Destroy(gripTweakerPainterData.measureRodZ);
            }

            if ((xp2-p2).magnitude > 0.001)
            {
               gripTweakerPainterData.measureRodX = createMeasuringRod(toolSet, grip.gameObject, p2, xp2, xholdave);
            }

            if ((p1 - xp2).magnitude > 0.001)
            {
                gripTweakerPainterData.measureRodZ = createMeasuringRod(toolSet, grip.gameObject, p1, xp2, zholdave);
            }
        }

        public override Plane CalculateDraggingPlane(Grip grip, GripTweakerToolSet gripTweakerToolSet)
        {
            // The plane passes through the grip position mapped into world space by the tool set's
            // transform. Its normal is the grip direction rotated and scaled the same way, then
            // normalized.
            Vector3 offset = grip.Position;
            offset = gripTweakerToolSet.transform.TransformPoint(offset);

            Vector3 direction = grip.Direction;
            direction = gripTweakerToolSet.transform.TransformVector(direction).normalized;

            return new Plane(direction, offset);
	    }

        public override Vector3 CalculateDraggingPointAndDistance(Grip grip, Vector3 worldPoint, ref float dragDist)
        {

            // Expressed in the local space of the ICEscapes origin object, the same space
            // CalculateCylinderP1P2 points are used in.
            Vector3 pos = ICEscapesManager.Instance.getIceScapesOriginObject().transform.InverseTransformPoint(worldPoint);

            Vector3 p1 = new Vector3();
            Vector3 p2 = new Vector3();
            CalculateCylinderP1P2(grip, ref p1, ref p2);
            Vector3 holdave = pos - p1;
            // Only X and Z are rounded through grip.RoundOffDimension; Y keeps the raw offset.
            holdave.x = (float) grip.RoundOffDimension(holdave.x);
            holdave.z = (float) grip.RoundOffDimension(holdave.z);

            // The distance uses the rounded X and Z and the unrounded Y.
            dragDist = holdave.magnitude;
            return holdave;
        }

        public override void UpdateMeasurementText(Grip grip, float offset, Vector3 dragPos)
	    {
		    TranslateXYGripTweakerPainterData gripTweakerPainterData = (TranslateXYGripTweakerPainterData)GetOrCreateGripTweakerPainterData(grip.gameObject);
            if (gripTweakerPainterData.measurementText != null)
            {
                gripTweakerPainterData.measurementText.SetActive(true);
                // The X and Z labels read their values from dragPos, not from offset; components
                // within 0.001 of zero show empty text.
                if (Math.Abs(dragPos.x) > 0.001)
                {
                    gripTweakerPainterData.measurementText.GetComponent<TextMesh>().text = grip.UpdateMeasurementText(dragPos.x);
                }
                else
                {
                    gripTweakerPainterData.measurementText.GetComponent<TextMesh>().text = "";
                }
            }
            if (gripTweakerPainterData.measurementTextZ != null)
            {
                if (Math.Abs(dragPos.z) > 0.001)
                {
                    gripTweakerPainterData.measurementTextZ.GetComponent<TextMesh>().text = grip.UpdateMeasurementText(dragPos.z);
                }
                else
                {
                    gripTweakerPainterData.measurementTextZ.GetComponent<TextMesh>().text = "";
                }

            }
        }
    }
}
