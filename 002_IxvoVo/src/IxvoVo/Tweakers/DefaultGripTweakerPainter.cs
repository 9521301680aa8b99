/*
 * Builds and updates the scene objects for one grip: a coloured cylinder, a cube handle and a
 * hidden 3D measurement label, all children of a new grip object. Endpoint placement comes from
 * CalculateCylinderP1P2, which subclasses override, and every create and drag method goes through
 * it. The parts are kept in a per-object data component and found again through grip.gameObject.
 * During a drag, a dragging plane and point give a rounded distance along the grip direction,
 * which SetDragDist and UpdateMeasurementText turn into moved parts and label text.
 */
using System;
using UnityEngine;
using IxvoVo.Tweakers;
using Assets.IxvoVo.Scripts.Utilities;

namespace IxvoVo.Tweakers
{
    internal class DefaultGripTweakerPainter : GripPainter
    {
        protected readonly float CYLINDER_RADIUS = 1 * ConversionUtilities.INCHES_TO_METERS;

        /// <summary>
        /// Length of the default grip from base to tip, 12 inches expressed in metres.
        /// </summary>
        protected static readonly float GRIP_LENGTH = 12 * ConversionUtilities.INCHES_TO_METERS;
        protected static readonly float HALF_GRIP_LENGTH = GRIP_LENGTH / 2;

        protected static readonly float BOX_SIZE = ConversionUtilities.INCHES_TO_METERS * 4;

        public GripTweakerToolSet toolSet { get; protected set; }

        /// <summary>
        /// Stores toolSet for later calls, such as the anchor-based painter's cylinder resizing
        /// during drags, so this must run before those drag methods.
        /// </summary>
        public virtual GameObject CreateGripGameObject(Grip grip, GripTweakerToolSet toolSet)
        {
            this.toolSet = toolSet;
            GameObject gripGameObject = new GameObject();
            gripGameObject.name = "Grip " + grip.Id;

            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;
            
            // The data component is attached before the parts exist and filled in below; later
            // lookups go through grip.gameObject, so they find these parts only when that is the
            // object returned here.
            DefaultGripTweakerPainterData data = GetOrCreateGripTweakerPainterData(gripGameObject);
            CalculateCylinderP1P2(grip, ref p1, ref p2);

            data.cylinder = CreateCylinderGameObject(gripGameObject, toolSet, p1, p2, grip.Color, CYLINDER_RADIUS);
            data.gripbox = CreateGripBox(gripGameObject, toolSet, grip);
            data.measurementText = CreateMeasurement3DText(gripGameObject, toolSet, grip, p1, p2, Color.black, 22);

            // The label stays hidden until UpdateMeasurementText first shows it.
            if (data.measurementText != null)
                data.measurementText.SetActive(false);

            // The insertion point is the tip p1 here, or the grip position in the anchor-based
            // painter.
            grip.GameObjectInsertionPoint = p1;

            return gripGameObject;
        }

        /// <summary>
        /// Returns an empty component when none exists, so every caller null-checks each part
        /// before using it.
        /// </summary>
        protected virtual DefaultGripTweakerPainterData GetOrCreateGripTweakerPainterData(GameObject gameObject)
        {
            DefaultGripTweakerPainterData data = gameObject.GetComponent<DefaultGripTweakerPainterData>();
            if (data == null)
                data = gameObject.AddComponent<DefaultGripTweakerPainterData>();
            return data;
        }

        protected virtual GameObject CreateMeasurement3DText(GameObject parent, GripTweakerToolSet toolSet, Grip grip, Vector3 p1, Vector3 p2, Color textColor, int fontSize)
        {            
            GameObject measurementText3D = new GameObject();
            MeshRenderer meshRenderer = measurementText3D.AddComponent<MeshRenderer>();
            meshRenderer.material = toolSet.textMaterial;

            TextMesh textMesh = measurementText3D.AddComponent<TextMesh>();
            textMesh.transform.localScale = new Vector3(.075f, .075f, 1);
            textMesh.name = "Measurement Text";
            // LowerCenter keeps the bottom edge of the text centred on its position, so the label
            // sits above the tip.
            textMesh.anchor = TextAnchor.LowerCenter;
            textMesh.characterSize = 2;
            textMesh.fontStyle = FontStyle.Bold;
            textMesh.color = textColor;
            textMesh.fontSize = fontSize;

            // The parent is set before localPosition, so p1 is read in the grip object's frame
            // rather than in world space.
            measurementText3D.transform.parent = parent.transform;
            measurementText3D.transform.localPosition = p1;

            return measurementText3D;
        }

        protected virtual void CalculateCylinderP1P2(Grip grip, ref Vector3 p1, ref Vector3 p2)
        {
            // Example: Position (0,0,0) and Direction (1,0,0) give tip p1 = (GRIP_LENGTH,0,0) and
            // base p2 = (0,0,0).
            p1 = grip.Position + grip.Direction * GRIP_LENGTH;
            p2 = grip.Position;             
        }

        protected virtual GameObject CreateGripBox(GameObject parent, GripTweakerToolSet toolSet, Grip grip)
        {
            GameObject gameObject = CreateGripGameObjectPrimitive(); 
            Material material = toolSet.GetOrCreateColorMaterial(grip.Color);
            MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
            meshRenderer.material = material;
            gameObject.transform.parent = parent.transform;
            gameObject.transform.localPosition = grip.Position;

            // Grip.Rotation is treated as radians, converted to degrees and negated about Y, so
            // π/2 becomes -90°.
            gameObject.transform.localRotation = Quaternion.Euler(0, -(float)(grip.Rotation * 180f / Math.PI), 0);

            // Scales from the primitive's own Y scale; a fresh Unity cube has scale 1, so each
            // side becomes BOX_SIZE.
            float newSize = gameObject.transform.localScale.y * BOX_SIZE;
            gameObject.transform.localScale = new Vector3(newSize, newSize, newSize);
            gameObject.layer = parent.layer;
            return gameObject;
        }

        protected virtual GameObject CreateGripGameObjectPrimitive()
        {
            return GameObject.CreatePrimitive(PrimitiveType.Cube);
        }

        protected virtual GameObject CreateCylinderGameObject(GameObject parent, GripTweakerToolSet toolSet, Vector3 p1, Vector3 p2, Color color, float radius)
        {
            GameObject cylinderGameObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Material material = toolSet.GetOrCreateColorMaterial(color);
            MeshRenderer meshRenderer = cylinderGameObject.GetComponent<MeshRenderer>();
            meshRenderer.material = material;
            // Parenting happens before sizing because p1 and p2 are in the grip object's local
            // frame.
            cylinderGameObject.transform.parent = parent.transform;
            toolSet.SizeAndScaleCylinder(cylinderGameObject, p1, p2, radius);
            return cylinderGameObject;
        }

        public virtual void SetDragDist(Grip grip, float dragDist)
        {
            DefaultGripTweakerPainterData data = GetOrCreateGripTweakerPainterData(grip.gameObject);

            // Parts are placed from the unmoved endpoints on each call, so dragDist is an absolute
            // offset, not an increment.
            Vector3 p1moveToAdd = grip.Direction * dragDist;
            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;
            CalculateCylinderP1P2(grip, ref p1, ref p2);

            // The box moves from the base (p2), the cylinder from its centre and the label from
            // the tip (p1), all by the same offset. The whole grip translates rigidly.
            if (data.gripbox != null)
                data.gripbox.transform.localPosition = p2 + p1moveToAdd;

            if (data.cylinder != null)
                data.cylinder.transform.localPosition = (p1 + p2) * 0.5f + p1moveToAdd;

            if (data.measurementText != null)
                data.measurementText.transform.localPosition = p1 + p1moveToAdd;
        }

        public virtual void SetDragPos(Grip grip, Vector3 pos)
        {
        }

        public virtual void UpdateMeasurementText(Grip grip, float offset, Vector3 dragPos)
        {
            DefaultGripTweakerPainterData data = GetOrCreateGripTweakerPainterData(grip.gameObject);
            if (data.measurementText != null)
            {
                // The label is shown on every update, and nothing in this class hides it again.
                data.measurementText.SetActive(true);
                data.measurementText.GetComponent<TextMesh>().text = grip.UpdateMeasurementText(offset);
            }
        }

        public virtual bool ContainsObject(Grip grip, GameObject draggingObject)
        {
            // GetComponentsInChildren includes the grip object itself but skips inactive children,
            // so the label cannot match before it is first shown.
            var childComponents = grip.gameObject.GetComponentsInChildren<Transform>();
            foreach (Transform child in childComponents)
            {
                if (draggingObject == child.gameObject)
                    return true;
            }

            return false;
        }

        public virtual Vector3 CalculateDraggingPointAndDistance(Grip grip, Vector3 worldPoint, ref float dragDist)
        {
            Transform wrkTransform = ICEscapesManager.Instance.getIceScapesOriginObject().transform;

            Vector3 localPoint = wrkTransform.InverseTransformPoint(worldPoint);

            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;
            CalculateCylinderP1P2(grip, ref p1, ref p2);

            // The distance is the projection onto Direction, measured from the tip p1. Example:
            // Direction (1,0,0), p1 (0.3,0,0) and local point (0.5,0.2,0) give 0.2 before
            // RoundOffDimension.
            Vector3 localPointInGripP2Space = localPoint - p1;
            dragDist = (float)grip.RoundOffDimension(Vector3.Dot(localPointInGripP2Space, grip.Direction));

            // The returned world point lies on the grip axis, dragDist from p1, so any sideways
            // offset of the pointer is dropped.
            return wrkTransform.TransformPoint(p1 + grip.Direction * dragDist);
        }

        public virtual void UpdateCamera(Grip grip)
        {            
            DefaultGripTweakerPainterData data = GetOrCreateGripTweakerPainterData(grip.gameObject);
            if (data.measurementText != null)
            {
                // Copies the camera's world rotation so the label stays parallel to the view
                // plane.
                data.measurementText.transform.rotation = ClientChooser.getMainCamera().transform.rotation;
            }
        }

        public virtual Plane CalculateDraggingPlane(Grip grip, GripTweakerToolSet gripTweakerToolSet)
        {
            Vector3 planePoint = grip.Position;
            planePoint = gripTweakerToolSet.transform.TransformPoint(planePoint);

            Vector3 gripDir = grip.Direction;
            gripDir = gripTweakerToolSet.transform.TransformVector(gripDir);
            gripDir.Normalize();

            Vector3 camForward = ClientChooser.getMainCamera().transform.forward;
            Vector3 planeTangent = Vector3.Cross(gripDir, camForward);
            // gripDir × (gripDir × camForward) is the part of the reversed view direction
            // perpendicular to the grip, so the plane contains the grip axis and faces the camera
            // as squarely as that allows.
            Vector3 planeNormal = Vector3.Cross(gripDir, planeTangent);
            var plane = new Plane(planeNormal, planePoint);

            return plane;
        }

        /// <summary>
        /// Sits on the grip object and holds the three parts made by CreateGripGameObject; callers
        /// treat any of them as possibly null.
        /// </summary>
        protected class DefaultGripTweakerPainterData : MonoBehaviour
        {
            public GameObject cylinder;
            public GameObject measurementText;
            public GameObject gripbox;
        }
    }
}
