/*
 * Shows and drags the grips of a selection. Init or UpdateGripData turns each GripData into a Grip
 * and lets its painter build a game object under this object. A drag then runs in order:
 * InitializeDrag finds the grip whose painter owns the picked object and fixes a plane,
 * MouseDragged raycasts onto that plane to set dragDist and dragPoint, Update pushes changed
 * values to that grip's painter each frame, and DragFinished takes a last reading and sends the
 * result in inches. The drag fields are shared across these calls, so they rely on that order.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo.Tweakers;
using net.zalvevex.wellania.namedpipe.messaging.command.forged;

namespace IxvoVo.Tweakers {
    public class GripTweakerToolSet : MonoBehaviour, TweakerToolSet {
        /// <summary>
        /// IsDragging is true only in Dragging; FinishedDragging lasts from DragFinished until the
        /// next InitializeDrag.
        /// </summary>
        private enum DraggingState {
            NotDragging,
            Dragging,
            FinishedDragging
        }

        /// <summary>
        /// Locked while being cleared or rebuilt.
        /// </summary>
        private List<Grip> grips = new List<Grip>();
        private long selectedUniqueId;
        private Vector3 min;
        private Vector3 max;

        public long Id {
            get {
                // Derived from the type name only, so every instance reports the same Id.
                return typeof(GripTweakerToolSet).Name.GetHashCode();
            }
        }

        public long SenderId { get; set; }

				private const string MSG_UPDATE = "Update";
				public const string GRIP_RESIZE = "GripResize";

        public TweakerManager TweakerManager { get; set; }

        private GripPainterFactory gripPainterFactory;
        private Vector3 previousMousePosition;
        public Material[] baseMaterials;
        public Material textMaterial;
        private DraggingState draggingState = DraggingState.NotDragging;
        private GameObject draggingObject = null;
        private Grip draggingGrip = null;
        private Plane draggingPlane = new Plane();
        private float dragDist;
        private Vector3 dragPoint;
        /// <summary>
        /// Cache of materials by exact Color value; Awake seeds it with the base materials, and
        /// GetOrCreateColorMaterial adds clones for new colors.
        /// </summary>
        private Dictionary<Color, Material> materials = new Dictionary<Color, Material>();
        private GameObject selectionBox;
        private const float epsilon = 0.001f;

        /// <summary>
        /// Makes the next ray query raycast even if the mouse hasn't moved; set by InitializeDrag
        /// and cleared after the first hit.
        /// </summary>
        private bool forceRayCast = true;
        /// <summary>
        /// MinValue is a sentinel that no real distance equals, so the next changed dragDist is
        /// pushed to the painter.
        /// </summary>
        private float oldDragDist = float.MinValue;

        GameObject[] selectionBoxCylinders = new GameObject[12];  // Box has 12 edges

        /// <summary>
        /// Creates the painter factory that UpdateGripData needs. If two base materials share a
        /// color, the later one wins.
        /// </summary>
        private void Awake() {
            gripPainterFactory = new GripPainterFactory(this);
            for (int i = 0; i < baseMaterials.Length; ++i) {
                Material baseMaterial = baseMaterials[i];
                materials[baseMaterial.color] = baseMaterial;
            }
        }

        public void CleanUp() {
            ClearGrips();
        }

        /// <summary>
        /// Destroys each grip's game object before dropping the grips from the list.
        /// </summary>
        private void ClearGrips() {
            lock (grips) {
                foreach (Grip grip in grips) {
                    grip.Clear();
                }
                grips.Clear();
            }
        }

        /// <summary>
        /// The grips are built before the created message is sent back with this tool set's Id.
        /// </summary>
        public void Init(long receiverId, long senderId, List<GripTweakerData> data) {
            this.SenderId = senderId;
            this.UpdateGripData(data);

            // Send back a created message since messaging is hard to coordinate in native
            ConnectionManager.Instance.connection.messageService.getForgedCommand<net.zalvevex.icecad.tweaker.GripTweakerAction>().created(receiverId, Id);
        }

        /// <summary>
        /// Replaces all grips. Each grip is tagged with its tweaker data's unique id, and a grip
        /// with no painter entry gets NULL_PAINTER. Bounds come from the first item only; an empty
        /// list keeps the previous min and max.
        /// </summary>
        public void UpdateGripData(List<GripTweakerData> data) {

            ClearGrips();

            lock (grips) {
                foreach (GripTweakerData rcd in data) {
                    foreach (GripData cdata in rcd.getGripData()) {
                        Grip grip = new Grip(rcd, cdata, rcd.getUniqueId());
                        grips.Add(grip);
                        grip.CreatePainter(this.gameObject, gripPainterFactory, cdata.getGripPainter());
                    }
                }
            }

            if (data.Count > 0) {
                this.min = data[0].getMin();
                this.max = data[0].getMax();
            }
        }

        /// <summary>
        /// True only when there is exactly one item; it stays true with selectedEntity null when
        /// that id isn't in EntityManager.
        /// </summary>
        private bool HasSingleSelectedEntity(List<GripTweakerData> data, out EntityComponent selectedEntity, out long selectedUniqueId) {
            selectedEntity = null;
            selectedUniqueId = -1;

            if (data.Count == 1) {
                if (EntityManager.Instance.Entities.ContainsKey(data[0].getUniqueId())) {
                    selectedEntity = EntityManager.Instance.Entities[data[0].getUniqueId()];
                } else {
                    selectedEntity = null;
                }
                selectedUniqueId = data[0].getUniqueId();

            }

            return (selectedUniqueId != -1);
        }

        /// <summary>
        /// Centers the cylinder between p1 and p2, points its local y axis along the segment and
        /// sets y scale to half the length, which fits a mesh two units tall along y. LookRotation
        /// needs a forward axis not parallel to dir, so left replaces up when they nearly align.
        /// Example: p1 (0,0,0), p2 (0,2,0) gives halfHeight 1, axis left, position (0,1,0) and
        /// scale (radius, 1, radius).
        /// </summary>
        internal void SizeAndScaleCylinder(GameObject cylinder, Vector3 p1, Vector3 p2, float radius) {
            Vector3 dir = p2 - p1;
            float halfHeight = dir.magnitude * 0.5f;
            dir = dir.normalized;
            Vector3 axis = Vector3.up;
            if (Math.Abs(Vector3.Dot(axis, dir)) > 0.999) {
                axis = Vector3.left;
            }
            cylinder.transform.localRotation = Quaternion.LookRotation(axis, dir);
            cylinder.transform.localPosition = p1 + dir * halfHeight;
            cylinder.transform.localScale = new Vector3(radius, halfHeight, radius);
        }

        /// <summary>
        /// New colors clone baseMaterials[0], so at least one base material must be assigned.
        /// </summary>
        internal Material GetOrCreateColorMaterial(Color color) {
            Material result;
            if (materials.ContainsKey(color)) {
                result = materials[color];
            } else {
                result = new Material(baseMaterials[0]);
                result.color = color;
                materials[color] = result;
            }
            return result;
        }

        /// <summary>
        /// Reads the matrix under "transform" plus the id and converts its position from inches to
        /// meters; without that key it copies the entity's transform, and with neither it leaves
        /// the transform alone.
        /// </summary>
        private void UpdateTransformFromMessage(EntityComponent entity, Dictionary<string, object> data, long selectedUniqueId) {
			string key = "transform" + selectedUniqueId;

            if (data.ContainsKey(key)) {
                Vector3 pos, rot, scale;
                bool isLeftHanded;
                Vector3 boundingBoxCenter;
                TransformationUtilities.evaluateMatrix((Matrix4x4)data[key], out pos, out rot, out scale, out isLeftHanded, out boundingBoxCenter);
                this.gameObject.transform.position = pos * ConversionUtilities.INCHES_TO_METERS;
                this.gameObject.transform.rotation = Quaternion.Euler(rot);
                this.gameObject.transform.localScale = boundingBoxCenter * ConversionUtilities.INCHES_TO_METERS;
            } else if (entity != null) {
                this.gameObject.transform.position = entity.gameObject.transform.position;
                this.gameObject.transform.rotation = entity.gameObject.transform.rotation;
                this.gameObject.transform.localScale = entity.gameObject.transform.localScale;
            }
        }

        /// <summary>
        /// Marks the drag as active even when the raycast misses; dragDist then keeps its last
        /// value.
        /// </summary>
        public void MouseDragged(Ray ray, Vector3 mousePosition) {
            dragDist = GetDraggingPointAndDistanceForRay(ray, mousePosition);
            draggingState = DraggingState.Dragging;
        }

        /// <summary>
        /// Skips the raycast when the mouse hasn't moved unless forced. previousMousePosition
        /// changes only on a hit, so a miss is retried on the next call, and without a grip or a
        /// hit dragDist and dragPoint stay as they were.
        /// </summary>
        private float GetDraggingPointAndDistanceForRay(Ray ray, Vector3 mousePosition) {
            if (forceRayCast || !mousePosition.Equals(previousMousePosition)) {
                float t;
                if (draggingGrip != null && draggingPlane.Raycast(ray, out t)) {
                    previousMousePosition = mousePosition;
                    Vector3 worldPoint = ray.origin + ray.direction * t;
                    dragPoint = draggingGrip.CalculateDraggingPointAndDistance(worldPoint, ref dragDist);
                    forceRayCast = false;
                }
            }
            return dragDist;
        }

        /// <summary>
        /// The plane is computed once per drag from the grip chosen here; dragDist is reset only
        /// when a grip is found, and a null grip leaves later drag calls without effect.
        /// </summary>
        public void InitializeDrag(Vector3 point, GameObject pickedObj) {
            forceRayCast = true;
            draggingState = DraggingState.NotDragging;
            draggingObject = pickedObj;
            draggingGrip = findDraggingGrip();
            if (draggingGrip != null) {
                draggingPlane = draggingGrip.CalculateDraggingPlane(this);
                dragDist = 0;
            }
        }

        /// <summary>
        /// Zero vector when no grip is being dragged.
        /// </summary>
        private Vector3 getDragVector() {
            Vector3 dir = new Vector3();
            if (draggingGrip != null) {
                dir = draggingGrip.Direction;
            }
            return dir;
        }

        /// <summary>
        /// First match in list order wins; grips on the null painter never match because it claims
        /// no object.
        /// </summary>
        private Grip findDraggingGrip() {
            foreach (Grip grip in this.grips) {
                if (grip.ContainsObject(draggingObject)) {
                    return grip;
                }
            }
            return null;
        }

        /// <summary>
        /// The final query uses the stored mouse position, so it raycasts only if no hit happened
        /// since InitializeDrag. The message must be sent before draggingGrip is cleared, since
        /// sending checks it.
        /// </summary>
        public void DragFinished(Ray ray) {
            GetDraggingPointAndDistanceForRay(ray, previousMousePosition);
            draggingState = DraggingState.FinishedDragging;
            SendDragFinishedMessage();
            draggingGrip = null;
            draggingObject = null;
            oldDragDist = float.MinValue;
        }

        /// <summary>
        /// Converts meters to inches and maps Unity (x, y, z) to (x, z, -y); example: dragPoint (1,
        /// 2, 3) is sent as (1, 3, -2) times METERS_TO_INCHES. Distance and point go in two
        /// separate messages.
        /// </summary>
        private void SendDragFinishedMessage() {
            if (draggingGrip != null) {
                ApplicationStateManager.AllowSetForegroundWindow(EntityManager.ICEProcessID);
                ConnectionManager.Instance.connection.messageService.getForgedCommand<net.zalvevex.icecad.tweaker.GripTweakerAction>().gripDragged(dragDist * ConversionUtilities.METERS_TO_INCHES, draggingGrip.Id, draggingGrip.SelectedEntityId);
                ConnectionManager.Instance.connection.messageService.getForgedCommand<net.zalvevex.icecad.tweaker.GripTweakerAction>().gripMoved(dragPoint.x * ConversionUtilities.METERS_TO_INCHES, dragPoint.z * ConversionUtilities.METERS_TO_INCHES, -dragPoint.y * ConversionUtilities.METERS_TO_INCHES, draggingGrip.Id, draggingGrip.SelectedEntityId);
            }
        }

        /// <summary>
        /// Only the dragged grip gets drag updates, and only in frames where dragDist changed;
        /// every grip refreshes its camera-dependent parts each frame.
        /// </summary>
        void Update() {
            foreach (Grip grip in this.grips) {
                if ((draggingState == DraggingState.Dragging) && (draggingGrip == grip) && (dragDist != oldDragDist)) {
                    grip.SetDragDistAndPos(dragDist, dragPoint);

                }
                grip.UpdateCamera();
            }
            oldDragDist = dragDist;
        }

        public bool IsDragging() {
            return (draggingState == DraggingState.Dragging);
        }
    }
}
