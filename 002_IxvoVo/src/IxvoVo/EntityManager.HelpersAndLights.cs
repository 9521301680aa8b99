/*
 * Holds EntityManager's shared state along with its animation helpers, light bookkeeping, client
 * toggle handlers, selection clearing and reflection probe updates. AnimatingHelper components sit
 * on entities and, each frame, turn elapsed time into a smoothstepped 0–1 progress value. They
 * drive start, in-progress and end hooks, then queue the controlling entity in clearPending and
 * destroy themselves on a later frame. Lights are registered in Lights and parented under the
 * light root object, and removing a shadowed light raises updateLightsWithShadows so the shadow
 * set is rebuilt. Reflection probes are created or updated by a coroutine that lets only one probe
 * render at a time, using the oneAtATime flag.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using IxvoVo;
using IxvoVo.Multiplayer;
using Assets.IxvoVo.Scripts.Utilities;
using Assets.IxvoVo.Scripts.Camera;
using Assets;
using UnityEngine.ProBuilder;
using UnityEngine.Profiling;

namespace IxvoVo
{
    /// <summary>
    /// the main behavior class for the
    /// visualization system, this handles
    /// updating the scenegraph, preparing the system
    /// for a different selection or the like.
    /// </summary>
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {
        /// <summary>
        /// Debugging task.
        /// Turn this on if you want to record statistics about the types of messages
        /// sent across the ICE system.
        /// </summary>
        public static bool recordMessageTimingStatistics = false;
        private System.Diagnostics.Stopwatch timeSinceLastMessage = new System.Diagnostics.Stopwatch();
        private List<string> messageTimingStatistics = new List<string>();

        /// <summary>
        /// Static, so every EntityManager instance shares this one string-keyed map, as it does
        /// entityProcessors below.
        /// </summary>
        private static Dictionary<string, EntityMeshDataProcessor> entityMeshDataProcessors = new Dictionary<string, EntityMeshDataProcessor>();
        private static Dictionary<string, EntityProcessor> entityProcessors = new Dictionary<string, EntityProcessor>();
        private HashSet<GameObject> gameObjectsToDestroy = new HashSet<GameObject>();
        
        internal static List<GenericCommand_struct> updateInteractiveQueue = new List<GenericCommand_struct>();

        private static readonly long ID_TO_MOVE = 4605565952510238442;
        public Dictionary<long, float> lockedDraggables = new Dictionary<long, float>();

        internal static readonly string MaterialExtension = "";
        internal static int MaxNumberOfLightsWithShadows = 8;
        public static long avatarEntityId = -1;
        public static string[] avatarParts = new string[5];
        public static Dictionary<long, long> avatarTextureIds = new Dictionary<long, long>();
        private static Dictionary<long, long> uniformLights = new Dictionary<long, long>();

        /// <summary>
        /// Pairs an InteractiveObject with a filename; fileChoices holds these keyed by string.
        /// </summary>
        internal class FileMenuButton
        {
            internal InteractiveObject interactiveObject;
            internal string filename;
        }
        internal Dictionary<string, FileMenuButton> fileChoices = new Dictionary<string, FileMenuButton>();
        internal string floatingDebugMessage = "";
        internal string floatingDebugCommandName = "";
        internal string floatingDebugTasksCount = "";
        internal string floatingDebugIsLoading = "";
        internal string[] floatingDebugIceSignal = new string[] { "", "", "", "" };

        private Dictionary<long, VideoPlaybackState> videoPlaybackStates = new Dictionary<long, VideoPlaybackState>();

        internal Color solidColor = Color.white;
        private Color gradientColor1 = Color.white;
        private Color gradientColor2 = Color.white;
        private Color gradientColor3 = Color.white;
        private int totalBackgroundImageChoices = 7;
        private long backgroundImageSpriteId = -1;

        private List<GameObject> dissolveList = new List<GameObject>();
        /// <summary>
        /// Filled by AnimatingHelper.Update when an animation finishes, keyed by the controlling
        /// entity id; a ContainsKey check there keeps each id in it at most once.
        /// </summary>
        private Dictionary<long, InteractiveObjectBehavior> clearPending = new Dictionary<long, InteractiveObjectBehavior>();
        //info to populate entities with textures
        private Dictionary<long, List<string>> textureRequests = new Dictionary<long, List<string>>();
        internal Dictionary<long, List<SpriteRequester>> iconRequests = new Dictionary<long, List<SpriteRequester>>();
        private Dictionary<long, List<GameObject>> meshRequests = new Dictionary<long, List<GameObject>>();

        private List<string> mLoadingMaterials = new List<string>();
        private float SlideSpeed = 0.2f;
        public long transitionDestinationEntityId = -1;

        /// <summary>
        /// A plain data holder for start/end positions and timing; it is not a component, unlike
        /// AnimatingHelper below.
        /// </summary>
        private class AnimateHelper
        {
            public Vector3 startPosition;
            public Vector3 endPosition;
            public float startTime;
            public float duration;
        }

        public enum AdditionalTextureType
        {
            Default,
            Normal,
            Parallax,
            Reflection,
            Occlusion,
            Emission
        }

        /// <summary>
        /// Base component for per-entity animations. Each Update turns elapsed time into progress
        /// and calls animateToStart, animateToPercent or animateToEnd, which subclasses override.
        /// When done, it queues the controlling entity in clearPending and destroys itself through
        /// doFinish on the next frame.
        /// </summary>
        private class AnimatingHelper : MonoBehaviour
        {
            public float startTime;
            public float duration;
            public long controllingEntityId;
            public int goToState;

            /// <summary>
            /// While true, determineIfAnimating checks the controller's state; it is cleared after
            /// the first check that finds the controller, so the check runs only once.
            /// </summary>
            public bool needToDetermineIfAnimating = true; 

            public GameObject entity;
            
            public bool animate = false;
            /// <summary>
            /// Defaults to true, so a helper whose creator never sets finished to false calls
            /// doFinish and destroys itself on its first Update.
            /// </summary>
            public bool finished = true;

            /// <summary>
            /// Set in Awake and cleared at the end of any Update that does not return early, so it
            /// is true only up to the first full Update.
            /// </summary>
            public bool justAwoke = false;

            void Awake()
            {
                justAwoke = true;
            }

            /// <summary>
            /// Decides whether to animate, overridden by helper types that decide differently.
            /// </summary>
            /// <returns>false if the controlling entity is gone, true otherwise.</returns>
            public virtual bool determineIfAnimating()
            {
                if (needToDetermineIfAnimating == true)
                {
                    //Look up the state of our controller.
                    InteractiveObjectBehavior iob = null;
                    // Entities is shared, so it is read under a lock on the dictionary itself, as
                    // the rest of this class does.
                    lock (EntityManager.Instance.Entities)
                    {
                        if (EntityManager.Instance.Entities.ContainsKey(controllingEntityId))
                        {
                            iob = EntityManager.Instance.Entities[controllingEntityId].GetComponent<InteractiveObjectBehavior>();
                        }
                        // Returning inside the lock releases it. needToDetermineIfAnimating stays
                        // true, so Update returns early and the lookup is retried every frame
                        // until the controller reappears.
                        if (iob == null)
                        {
                            // it has been removed somehow!
                            return false;
                        }
                    }

                    // The animation runs only if the controller already reached goToState.
                    // Otherwise finished is set, animate stays false, and Update ends the helper
                    // without moving anything.
                    if (iob.stateIndex == goToState)
                    {
                        animate = true;
                    }
                    else if (iob.stateIndex != goToState)
                    {
                        UnityEngine.Debug.LogError("Invalid state " + iob.stateIndex + " " + goToState + " for " + controllingEntityId);
                        finished = true;
                    }

                    needToDetermineIfAnimating = false;
                }

                return true;
            }

            public virtual void animateToStart()
            {
            }

            /// <summary>
            /// Determine how far along you should be and update the transform accordingly.
            /// </summary>
            /// <param name="percent">Percentage you should be along. 0 is the beginning, 1 is the end.</param>
            public virtual void animateToPercent(float percent)
            {
            }

            public virtual void animateToEnd()
            {
            }

            public virtual void doFinish()
            {
                Destroy(this);
            }

            /// <summary>
            /// Order per frame: end if finished, verify the controller, apply progress, then on
            /// completion queue the controller in clearPending.
            /// </summary>
            void Update()
            {
                if (finished)
                {
                    doFinish();
                    return;
                }

                if(!determineIfAnimating())
                {
                    return;
                }

                if (animate)
                {
                    // Unity's SmoothStep clamps t to 0..1 and eases it. Example: startTime 10,
                    // duration 2, Time.time 10.5 gives t 0.25 and percent 0.25²·(3−2·0.25) =
                    // 0.15625; at 11 percent is 0.5.
                    float delta = Time.time - startTime;
                    float percent = Mathf.SmoothStep(0.0f, 1.0f, delta / duration);

                    // Reached when Time.time is at or before startTime, so a future startTime
                    // holds the start pose until the delay passes.
                    if (percent <= 0.0f)
                    {
                       animateToStart();
                    }
                    else if (percent < 1.0f)
                    {
                        animateToPercent(percent);
                    }
                    else
                    {
                        // The end pose is applied exactly here rather than by interpolation, and
                        // finished makes the next Update call doFinish.
                        animateToEnd();
                        animate = false;
                        finished = true;

                    }
                }
                else
                {
                    finished = true;
                }

                // Queues the controlling entity for clearing only while it still has an
                // InteractiveObjectBehavior and is not already queued.
                if (finished)
                {
                    lock (EntityManager.Instance.Entities)
                    {
                        if (EntityManager.Instance.Entities.ContainsKey(controllingEntityId))
                        {
                            InteractiveObjectBehavior iob = EntityManager.Instance.Entities[controllingEntityId].GetComponent<InteractiveObjectBehavior>();
                            if (iob != null && !EntityManager.Instance.clearPending.ContainsKey(controllingEntityId))
                            {
                                EntityManager.Instance.clearPending.Add(controllingEntityId, iob);
                            }
                        }
                    }
                }
                this.justAwoke = false;
            }

            // for when the controlling Entity changes goToState before the animation completes.
            internal void halt()
            {
                animate = false;
                finished = true;
                doFinish();
            }
        }

        /// <summary>
        /// Fades the alpha of each material's "_Color" from startAlpha to endAlpha, leaving RGB
        /// untouched.
        /// </summary>
        private class AnimatingMaterialHelper : AnimatingHelper
        {
            public float startAlpha;
            public float endAlpha;
            public Material[] materials;


            public override void animateToStart()
            {
                foreach (Material m in materials)
                {
                    Color c = m.GetColor("_Color");
                    c.a = startAlpha;
                    m.SetColor("_Color", c);
                }
            }
            public override void animateToPercent(float percent)
            {

                foreach (Material m in materials)
                {
                    Color c = m.GetColor("_Color");
                    // Linear blend of the already smoothstepped percent. Example: startAlpha 1,
                    // endAlpha 0, percent 0.25 gives alpha 0.75.
                    c.a = (1.0f - percent) * startAlpha + percent * endAlpha;
                    m.SetColor("_Color", c);
                }
            }

            public override void animateToEnd()
            {
                foreach (Material m in materials)
                {
                    Color c = m.GetColor("_Color");
                    c.a = endAlpha;
                    m.SetColor("_Color", c);
                }
            }

            public override void doFinish()
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Skips the controller state check and forces animate on every call, so it always plays;
        /// Update still queues the controller in clearPending when it finishes.
        /// </summary>
        private class AnimatingArticulatingHelper : AnimatingTransformHelper
        {
            public override bool determineIfAnimating()
            {
                animate = true;
                return true;
            }

            public override void doFinish()
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Arc paths use points[0] as the circle centre and points[1] or points[2] as the start
        /// point; angle is in degrees, as Transform.RotateAround expects.
        /// </summary>
        private class AnimatingPathData
        {
            internal List<Vector3> points;
            internal float angle;
            internal AnimatingPathType pathType;
        }

        /// <summary>
        /// Animates position, a path, scale and rotation about a pivot. Each flag is independent,
        /// and doLocal picks local rather than world transform values.
        /// </summary>
        private class AnimatingTransformHelper : AnimatingHelper
        {
            public Vector3 startPosition;
            public Vector3 endPosition;
            public Vector3 startScale;
            public Vector3 endScale;
            public Vector3 pivot;
            public Vector3 rotAxis;
            public float rotAngle;

            public Quaternion startRotation;
            public Quaternion endRotation;

            public bool doLocal = false;

            public bool animatePosition;
            public bool animatePositionAlongPath;
            public bool animateScale;
            public bool animateRotateAroundPivot;

            public AnimatingPathData path;
            public GameObject pathHelper;

            /// <summary>
            /// Added to world-space positions on arc paths and on leading-entity rotations; it is
            /// not applied in local mode.
            /// </summary>
            internal Vector3 offsetStart = Vector3.zero;

            /// <summary>
            /// When set, the rotation pivot is the midpoint between the leader's current position
            /// and leadingPivot, recomputed every frame so it follows a moving leader.
            /// </summary>
            internal EntityComponent leadingEntity;
            internal Vector3 leadingPivot;
            /// <summary>
            /// Rotation about a pivot starts from startPosition and startRotation, the same base
            /// pose that animateToPercent rotates from.
            /// </summary>
            public override void animateToStart()
            {
                if (animatePosition || animatePositionAlongPath)
                {
                    if (!doLocal)
                    {
                        entity.transform.position = startPosition;
                    }
                    else
                    {
                        entity.transform.localPosition = startPosition;
                    }
                }
                if (animateScale)
                {
                    entity.transform.localScale = startScale;
                }
                if (animateRotateAroundPivot)
                {
                    if (!doLocal)
                    {
                        entity.transform.position = startPosition;
                        entity.transform.rotation = startRotation;
                    }
                    else
                    {
                        entity.transform.localPosition = startPosition;
                        entity.transform.localRotation = startRotation;
                    }
                }
            }
            public override void animateToPercent(float percent)
            {
                if (animatePositionAlongPath)
                {
                    if (pathHelper == null)
                    {
                        // A scratch object whose transform does the arc maths. It is created
                        // lazily once and destroyed in animateToEnd.
                        pathHelper = new GameObject();
                    }
                    switch (path.pathType)
                    {
                        case AnimatingPathType.Arc:
                            // The start point depends on goToState: state 1 uses points[1], any
                            // other uses points[2]. Position and rotation are reset before
                            // RotateAround because that call accumulates; resetting makes each
                            // frame absolute. Example: angle 90 at percent 0.5 gives 45 degrees
                            // about points[0].
                            pathHelper.transform.position = goToState == 1 ? path.points[1] : path.points[2];
                            pathHelper.transform.rotation = Quaternion.identity;
                            Vector3 circleSubtraction = Vector3.zero;
                            pathHelper.transform.RotateAround(path.points[0] + circleSubtraction, rotAxis, percent * path.angle);

                            // The helper has no parent, so its localPosition equals its world
                            // position. The local branch copies it without offsetStart.
                            if (!doLocal)
                                entity.transform.position = pathHelper.transform.position + offsetStart;
                            else
                                entity.transform.localPosition = pathHelper.transform.localPosition;
                            break;
                        // Curve and unknown types leave the position unchanged during progress;
                        // animateToEnd still snaps to endPosition.
                        case AnimatingPathType.Curve:
                            break;
                        default:
                            break;
                    }

                }
                // If both this and animatePositionAlongPath are set, this straight lerp runs after
                // the arc and overwrites its position.
                if (animatePosition)
                {
                    Vector3 position = Vector3.Lerp(startPosition, endPosition, percent);
                    if (!doLocal)
                    {
                        entity.transform.position = position;
                    }
                    else
                    {
                        entity.transform.localPosition = position;
                    }
                }
                if (animateScale)
                {
                    entity.transform.localScale = Vector3.Lerp(startScale, endScale, percent);
                }
                if (animateRotateAroundPivot)
                {
                    // The entity is reset to its start pose and then rotated by percent·rotAngle
                    // about the pivot, so rotation never compounds across frames. Example:
                    // rotAngle 90 at percent 0.5 gives 45 degrees.
                    Vector3 pivotToUse = startPosition;
                    Quaternion startRotationToUse = startRotation;
                    Vector3 pivotPointToUse = Vector3.zero;
                    if (leadingEntity != null)
                    {
                        // Midpoint of leader and leadingPivot. Example: leader at (2,0,0) and
                        // leadingPivot (0,0,4) give (1,0,2).
                        pivotPointToUse = (leadingEntity.transform.position + leadingPivot) * 0.5f;
                        pivotToUse = pivotPointToUse;
                    }
                    if (!doLocal)
                    {
                        if (leadingEntity != null)
                        {
                            entity.transform.position = pivotToUse + offsetStart;
                            entity.transform.rotation = startRotationToUse;
                            entity.transform.RotateAround(pivotPointToUse, rotAxis, percent * rotAngle);
                        }
                        else
                        {
                            entity.transform.position = pivotToUse;
                            entity.transform.rotation = startRotationToUse;
                            entity.transform.RotateAround(pivot, rotAxis, percent * rotAngle);
                        }
                    }
                    else
                    {
                        // Local mode ignores pivot and rotAngle while in progress; it slerps from
                        // startRotation to endRotation while holding the position at pivotToUse.
                        Quaternion rotation = Quaternion.Slerp(startRotation, endRotation, percent);
                        entity.transform.localPosition = pivotToUse;
                        entity.transform.localRotation = rotation;
                    }
                }
            }

            /// <summary>
            /// Applies the final pose for every enabled flag, matching animateToPercent at percent
            /// 1 in world mode.
            /// </summary>
            public override void animateToEnd()
            {
                if (animatePosition || animatePositionAlongPath)
                {
                    if (!doLocal)
                    {
                        entity.transform.position = endPosition;
                    }
                    else
                    {
                        entity.transform.localPosition = endPosition;
                    }

                    if (animatePositionAlongPath)
                    {
                        // The scratch path object is released only here, at the normal end of a
                        // path animation.
                        Destroy(pathHelper);
                    }
                }
                if (animateScale)
                {
                    entity.transform.localScale = endScale;
                }
                if (animateRotateAroundPivot)
                {
                    Vector3 pivotToUse = startPosition;
                    Quaternion startRotationToUse = startRotation;
                    Vector3 pivotPointToUse = Vector3.zero;
                    if (leadingEntity != null)
                    {
                        pivotPointToUse = (leadingEntity.transform.position + leadingPivot) * 0.5f;
                        pivotToUse = pivotPointToUse;
                    }
                    if (!doLocal)
                    {
                        if (leadingEntity != null)
                        {
                            entity.transform.position = pivotToUse + offsetStart;
                            entity.transform.rotation = startRotationToUse;
                            entity.transform.RotateAround(pivotPointToUse, rotAxis, (1.0f) * rotAngle);
                        }
                        else
                        {
                            entity.transform.position = pivotToUse;
                            entity.transform.rotation = startRotationToUse;
                            entity.transform.RotateAround(pivot, rotAxis, (1.0f) * rotAngle);
                        }
                    }
                    else
                    {
                        // Local mode ends by resetting to the start pose and rotating rotAngle
                        // degrees about rotAxis with Transform.Rotate, which uses the object's
                        // local space by default.
                        entity.transform.localPosition = startPosition;
                        entity.transform.localRotation = startRotation;
                        entity.transform.Rotate(rotAxis, (1.0f) * rotAngle);
                    }
                }
            }
        }

        /// <summary>
        /// Bundles a mesh with a scale vector and a flag so they can be passed together.
        /// </summary>
        public class MeshAndScale
        {
            internal Mesh mesh;
            internal Vector3 negativeScale;
            internal bool negative;

            public MeshAndScale(Mesh mesh, Vector3 negativeScale, bool negative)
            {
                this.mesh = mesh;
                this.negativeScale = negativeScale;
                this.negative = negative;
            }
        }

        /// <summary>
        /// Pairs a texture id with a strength value for an additional texture.
        /// </summary>
        internal class AdditionalTextureTransferData
        {
            internal long textureId;
            internal float textureStrength;
            public AdditionalTextureTransferData(long textureId, float textureStrength)
            {
                this.textureId = textureId;
                this.textureStrength = textureStrength;
            }
        }

        //Keep track of the entities that are selected
        internal class SelectedEntity
        {
            internal GameObject gameObject;
            internal GameObject additionalBoundingBoxGameObject;
            internal bool forceDrawBoundingBox;
            internal double[] bbMin;
            internal double[] bbMax;
            internal string backupName;
            internal bool markToDestroy;
            internal GameObject axes;
        }

        private class TransformUpdateInfo
        {
            public long groupId;
            public Vector3 position;
            public Quaternion rotation;

            public TransformUpdateInfo(long groupId, Vector3 position, Quaternion rotation)
            {
                this.groupId = groupId;
                this.position = position;
                this.rotation = rotation;
            }
        }

        /// <summary>
        /// Keyed by entity id; the clearing methods below change it only while holding the lock on
        /// Entities.
        /// </summary>
        internal Dictionary<long, SelectedEntity> selectedEntityShapes = new Dictionary<long, SelectedEntity>();

        internal bool visibleClouds = true;

        #region LIGHTS
        // lights
        internal float sunIntensity = 1.0f;

        /// <summary>
        /// Tracks one light with its materials, pulsing settings and quadtree cell; CompareTo
        /// orders nearer lights (smaller distanceToCam) first, and equal distances compare as 0.
        /// </summary>
        public class IceLight : IComparable<IceLight>
        {
            internal long id;
            internal UnityEngine.Light light;
            internal List<Material> materials;
            internal List<Color> albedos;
            internal bool isUniform;
            internal float randomStart;
            internal float pulsePeriod = 1;
            internal float maxIntensity = 1;
            /// <summary>
            /// The quadtree cell currently holding this light, or null when it is in none.
            /// </summary>
            internal QuadTreeCell cell;

            internal float distanceToCam;

            public int CompareTo(IceLight other)
            {
                if (distanceToCam < other.distanceToCam)
                {
                    return -1;
                }
                else if (distanceToCam > other.distanceToCam)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Removes the light from its cell and clears the reference, so a second call does
            /// nothing.
            /// </summary>
            internal void removeFromGrid()
            {
                if (cell != null)
                {
                    cell.remove(this);
                }
                cell = null;
            }
        }
        /// <summary>
        /// Creates the light GameObject and registers it in Lights. Dictionary.Add throws if the id
        /// is already registered, so callers must check Lights first.
        /// </summary>
        private IceLight CreateLight(long id, bool isGridLight)
        {
            GameObject go = new GameObject("Light " + id);
            IceLight iceLight = new IceLight();
            iceLight.id = id;
            iceLight.light = go.AddComponent<UnityEngine.Light>();
            Lights.Add(id, iceLight);

            if (isGridLight)
            {
                // Grid lights get a trigger collider, a LightMover carrying the id and a
                // kinematic, gravity-free Rigidbody; Unity needs a Rigidbody for trigger events,
                // and kinematic keeps physics from moving the light.
                SphereCollider sphereCollider = go.AddComponent<SphereCollider>();
                sphereCollider.radius = LightMover.COLLIDER_RADIUS;
                sphereCollider.isTrigger = true;
                LightMover lightMover = go.AddComponent<LightMover>();
                lightMover.Id = id;

                Rigidbody rigidbody = go.AddComponent<Rigidbody>();
                rigidbody.isKinematic = true;
                rigidbody.useGravity = false;
            }

            GameObject container = getIceLightsRootObject();
            // worldPositionStays false keeps the new object's local transform values under the
            // root container.
            go.transform.SetParent(container.transform, false);

            return iceLight;
        }

        /// <summary>
        /// Acts only on lights in LightsWithShadows; it raises updateLightsWithShadows so the
        /// shadowed set is rebuilt and takes the light out of its grid cell.
        /// </summary>
        private void removeLightWithShadows(long id, IceLight iceLight)
        {
            if (LightsWithShadows.ContainsKey(id))
            {
                LightsWithShadows.Remove(id);

                updateLightsWithShadows = true;

                // remove from grid, too.
                iceLight.removeFromGrid();
            }
        }
        #endregion LIGHTS

        private List<IxvoVo.Multiplayer.EntityDragDatum> entityDragPreviewData = new List<Multiplayer.EntityDragDatum>();

        private Vector3 lastCameraPosition = new Vector3(-999, -999, -999);
        private Vector3 lastFrameCameraPosition = Vector3.zero;
        private float[] velocitySamples = new float[12];

        private SortedValuesList<IceLight> closestLightsList = new SortedValuesList<IceLight>();

        private long currentParentEntityId = -1;
        private bool transitionSetDirection = true;
        private Vector3 transitionDir = new Vector3(0, 0, -1);

        private Dictionary<GameObject, Material> rememberMaterials = new Dictionary<GameObject, Material>();

        private Dictionary<string, Stopwatch> stopwatches = new Dictionary<string, Stopwatch>();
        

        private List<long> hiddenEntities = new List<long>();

        #region Toggles from Client

        /// <summary>
        /// Casts nodeType to NodeType and paramIndex to that node's parameter enum, then
        /// dispatches; unmatched combinations do nothing.
        /// </summary>
        internal void updateNodeParameter(int nodeType, int paramIndex, double value, double[] arrayValue, string stringValue)
        {
            NodeType nt = (NodeType)nodeType;
            switch (nt)
            {
                case NodeType.Sun:
                    // The sun is found by name, first "Enviro Directional Light" and then
                    // "Directional Light", and cached in sun, so searches repeat only while it is
                    // still null.
                    if (sun == null)
                    {
                        sun = GameObject.Find("Enviro Directional Light");
                    }
                    if (sun == null)
                    {
                        sun = GameObject.Find("Directional Light");
                    }
                    LightParameters lve = (LightParameters)paramIndex;
                    switch (lve)
                    {
                        case LightParameters.ENABLED:
                            if (sun != null)
                            {
                                // Any non-zero value means visible. The Light is enabled only if
                                // iceScapesEnabled is also true; sunVisible records the request
                                // either way. Example: value 1 with iceScapes disabled leaves the
                                // light off but sunVisible true.
                                sunVisible = (value == 0) ? false : true;
                                bool haveSunVisible = false;
                                if (iceScapesEnabled)
                                    haveSunVisible = sunVisible;
                                sun.GetComponent<Light>().enabled = haveSunVisible;
                            }
                            break;
                        case LightParameters.INTENSITY:
                            if (sun != null)
                            {
                                // sunIntensity is updated even when no sun object was found.
                                sun.GetComponent<Light>().intensity = (float)value;
                            }
                            // keep track of sun intensity while switching weather states.
                            sunIntensity = (float)value;
                            break;
                        default:
                            break;
                    }
                    break;
                case NodeType.Sky:
                    SkyValuesEnum skyValueEnum = (SkyValuesEnum)paramIndex;
                    switch (skyValueEnum)
                    {
                        case SkyValuesEnum.WEATHER_CHOICE:
                            // The double is truncated to an int; updateWeatherBasedOnCurrentChoice
                            // checks the range.
                            CurrentWeatherChoice = (int)value;
                            updateWeatherBasedOnCurrentChoice();
                            break;
                        default:
                            break;
                    }
                    break;
                case NodeType.Grid:
                    GridValuesEnum gridValuesEnum = (GridValuesEnum)paramIndex;
                    switch (gridValuesEnum)
                    {
                        case GridValuesEnum.Spacing:
                            // Writes to each grid's sharedMaterial, which changes the material for
                            // every renderer using it. The value is converted from inches to
                            // metres first.
                            InfiniteGrid[] gridScripts = FindObjectsOfType<InfiniteGrid>();
                            foreach (InfiniteGrid gridScript in gridScripts)
                            {
                                gridScript.gameObject.GetComponent<Renderer>().sharedMaterial.SetFloat("_Spacing", (float)(value * ConversionUtilities.INCHES_TO_METERS));
                            }
                            break;
                        case GridValuesEnum.Color:
                            gridScripts = FindObjectsOfType<InfiniteGrid>();
                            foreach (InfiniteGrid gridScript in gridScripts)
                            {
                                // Builds a grey from the single value (r = g = b = value, alpha
                                // 1). Example: 0.5 gives mid grey.
                                gridScript.gameObject.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", new Color((float)value, (float)value, (float)value));
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Allows client to disable clouds for performance
        /// </summary>
        /// <param name="value"></param>
        internal void updateCloudVisibility(bool value)
        {
            // Stores the choice, then activates or deactivates each Move_Cloud object found.
            visibleClouds = value;
            Move_Cloud[] cloudsArray = FindObjectsOfType<Move_Cloud>();
            foreach (Move_Cloud c in cloudsArray)
            {
                c.gameObject.SetActive(visibleClouds);
            }
        }

        /// <summary>
        /// Only acts when Enviro provides a preset list. It adjusts camera settings for the client
        /// type, then changes the weather if CurrentWeatherChoice indexes a valid preset.
        /// </summary>
        private void updateWeatherBasedOnCurrentChoice()
        {
            List<EnviroWeatherPreset> weatherList = null;
            if (EnviroSkyMgr.instance != null)
            {
                weatherList = EnviroSkyMgr.instance.GetCurrentWeatherPresetList();
            }

            if (weatherList != null)
            {
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
                {
                    // The normal 3D client reapplies the anti-aliasing choice to the main camera's
                    // PostProcessLayer.
                    PostProcessLayer ppl = ClientChooser.getMainCamera().GetComponent<PostProcessLayer>();
                    applyAAMethod(ppl);
                }
                else if (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT
                    || ClientChooser.GetClientType() == ClientChooser.ClientType.RIFT_OPTITRACK)
                {
                    RenderSettings.fog = false;
                    List<Camera> riftCameras = ClientChooser.getMainCameras();
                    // An out-of-range choice gives an empty name, which takes the else branch
                    // below; the name is lower-cased so the keyword test ignores case.
                    string weatherName = (CurrentWeatherChoice >= 0 && CurrentWeatherChoice < weatherList.Count) ? weatherList[CurrentWeatherChoice].name.ToLower() : "";
                    // Rain, snow and storm presets set TemporalStability to 1 on every Rift
                    // camera; all others set 8.
                    if (weatherName.Contains("rain") || weatherName.Contains("snow") || weatherName.Contains("storm"))
                    {
                        foreach (Camera riftCamera in riftCameras)
                        {
                            riftCamera.GetComponent<CTAAVR_OCULUS>().TemporalStability = 1;
                        }
                    }
                    else
                    {
                        foreach (Camera riftCamera in riftCameras)
                        {
                            riftCamera.GetComponent<CTAAVR_OCULUS>().TemporalStability = 8;
                        }
                    }
                }
                // Out-of-range choices leave the current weather unchanged.
                if (CurrentWeatherChoice >= 0 && CurrentWeatherChoice < weatherList.Count)
                {
                    EnviroSkyMgr.instance.ChangeWeather(weatherList.ToArray()[CurrentWeatherChoice]);
                }
            }
        }

        public void applyAAMethod(PostProcessLayer ppl)
        {
            // favorReflections picks FXAA; otherwise anti-aliasing is turned off.
            if (favorReflections)
            {
                ppl.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
            }
            else
            {
                ppl.antialiasingMode = PostProcessLayer.Antialiasing.None;
            }
        }

        /// <summary>
        /// iceScapes is allowed if not told to be disabled
        /// and either connected directly to ICE or allowed for this client.
        /// </summary>
        internal bool iceScapesEnabled
        {
            get
            {
                // All three must hold: not disabled locally, allowed by ICE, and either a direct
                // ICE connection or allowed for this client. Example: connectDirectlyToICE true
                // makes iceScapesAllowedForIxvoVo irrelevant.
                return _iceScapesEnabled && iceScapesAllowedFromIce && (Settings.connectDirectlyToICE || iceScapesAllowedForIxvoVo);
            }
            set
            {
                _iceScapesEnabled = value;
            }
        }
        internal float gridSpacing = 0.9144f; // 3 feet in meters
        internal bool iceScapesAllowedFromIce = true;
        internal bool favorReflections = true;
        #endregion Toggles from Client

        internal void requestUpdateLightsWithShadows()
        {
            // Only raises the flag; the rebuild happens wherever updateLightsWithShadows is read.
            this.updateLightsWithShadows = true;
        }

        public void DragObjectPreview(EntityDragDatum datum)
        {
            // Locking the list serializes additions with any other code that locks the same list.
            lock (entityDragPreviewData)
			{
                entityDragPreviewData.Add(datum);
            }
        }

        internal void clearSolution()
        {
            clearSelectedEntities();
        }

        private void clearSelectedEntities()
        {
            lock (this.Entities)
            {
                // Ids are copied out first so selectedEntityShapes is not being enumerated while
                // DestroySelectedEntity runs, which would throw if that call changed the
                // dictionary.
                List<long> nameList = new List<long>();

                foreach (long id in this.selectedEntityShapes.Keys)
                {
                    this.selectedEntityShapes[id].markToDestroy = true;
                    nameList.Add(id);
                }

                foreach (long id in nameList)
                {
                    DestroySelectedEntity(id);
                }
            }
        }

        internal void SelectionChanged(long[] ids)
        {
            // A set makes duplicate ids harmless and membership checks fast.
            HashSet<long> keepHash = new HashSet<long>();
            foreach (long id in ids)
            {
                keepHash.Add(id);
            }

            lock (this.Entities)
            {
                List<long> nameList = new List<long>();

                // Only deselects: entities not in ids are destroyed, kept ones stay, and new ids
                // are not added here. An empty array destroys all of them, without setting
                // markToDestroy as clearSelectedEntities does.
                foreach (long id in selectedEntityShapes.Keys)
                {
                    if (!keepHash.Contains(id))
                    {
                        nameList.Add(id);
                    }
                }

                foreach (long id in nameList)
                {
                    DestroySelectedEntity(id);
                }
            }
        }

        /// <summary>
        /// Creates or updates a reflection probe, rendering one probe at a time
        /// and waiting while the camera is being moved.
        /// </summary>
        private IEnumerator updateReflectionProbe(long id, bool allowCreate, double[] parameters, double[] position)
        {
            // Counted before waiting, so the counter includes probes queued behind the one
            // rendering; the finally block decrements it.
            numReflectionProbesRendering++;
            // Coroutines run on the main thread, so the check here and the set after the loop
            // cannot interleave with another coroutine. A random wait of up to 0.05 s spreads out
            // the waiting coroutines' wake-ups.
            while (oneAtATime)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.05f));
            }
            oneAtATime = true;
            // The finally block clears oneAtATime and the counter whether the body ends normally
            // or throws, so later probes are not blocked forever.
            try
            {
                if (RenderingManager.Instance.reflectionsEnabled)
                {
                    // Waits until the camera stops moving, then one more frame, before changing or
                    // rendering the probe.
                    while (MoveCamera.Instance != null && MoveCamera.Instance.isCameraInteracting())
                    {
                        yield return new WaitForSeconds(0.01f);
                    }
                    yield return null;
                }

                lock (reflectionProbes)
                {
                    ReflectionProbe probe = null;
                    // A missing id creates a probe only when allowCreate is set; otherwise probe
                    // stays null and nothing is updated.
                    if (!reflectionProbes.ContainsKey(id))
                    {
                        if (allowCreate)
                        {
                            GameObject go = new GameObject("RP " + id);
                            probe = go.AddComponent<ReflectionProbe>();
                            GameObject container = getIceRPRootObject();
                            go.transform.SetParent(container.transform, false);
                            reflectionProbes.Add(id, probe);
                        }
                    }
                    else
                    {
                        probe = reflectionProbes[id];
                    }

                    if (probe != null)
                    {
                        // Uses parameters[0], [3], [4] and [5]; intensity is capped at 2. Example:
                        // 3.5 becomes 2.
                        probe.intensity = Mathf.Min(2f, (float)parameters[0]);
                        probe.hdr = true;
                        probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
                        probe.mode = ReflectionProbeMode.Realtime;
                        probe.blendDistance = 5f;
                        probe.resolution = (int)parameters[3];
                        probe.nearClipPlane = (float)parameters[4];
                        probe.farClipPlane = (float)parameters[5];
                        probe.shadowDistance = probe.farClipPlane;
                        probe.clearFlags = ReflectionProbeClearFlags.SolidColor;
                        probe.backgroundColor = Color.black;
                        // Indices 1 and 2 are swapped, so the incoming second coordinate becomes
                        // Unity's z and the third becomes Unity's up axis y.
                        probe.gameObject.transform.localPosition = new Vector3((float)position[0], (float)position[2], (float)position[1]);
                        // Only objects on the "Default" layer appear in the probe.
                        probe.cullingMask = 1 << LayerMask.NameToLayer("Default");
                        if (RenderingManager.Instance.reflectionsEnabled)
                        {
                            // ViaScripting means the probe never renders on its own. With
                            // reflections disabled, the settings are stored but nothing is
                            // rendered.
                            probe.RenderProbe();
                        }
                    }
                }
            }
            finally
            {
                oneAtATime = false;
                numReflectionProbesRendering--;
            }
        }
    }
}
