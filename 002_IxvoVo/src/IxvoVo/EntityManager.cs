/*
 * Turns incoming entity and environment messages into Unity objects: reflection probes that are
 * created, re-rendered and destroyed by id, sprite requests served from a shared cache or queued
 * for a texture fetch, VR destinations (stages) kept by uid, and a list of game objects waiting to
 * be destroyed. Probe work runs in coroutines that first wait for the end of the frame. The
 * reflectionProbes dictionary is the shared registry, and both the message entry point and the
 * refresh pass lock it. Changes to VR destinations drive firstStageReceived, and each update also
 * sends a multiplayer stage notification. SendIceLoadingStats drains the loading stopwatches and
 * the optional timing log into one comma-separated report, sent through the generic command
 * channel.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Assets.IxvoVo.Scripts.Camera;
using IxvoVo.Multiplayer;
using UnigineApp;
using UnigineApp.Messaging;
using UnigineApp.Messaging.Command.Invoker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Valve.VR;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions.ColorPicker;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {
        /// <summary>
        ///     Provides access to the SteamVR_ControllerManager component, which contains compnents for controllers:
        ///     - SteamVR_TrackedController
        ///     - GazeButtonManager
        /// </summary>
        public SteamVR_ControllerManager ControllerManager;

        public GameObject CenterMarkerPrefab;

        public Material HighlightMaterial;
        public Material OcclusionMaterial;
        public Material WireFrameMaterial;
        public Shader TileShader;

        public GameObject WorldCalibrationMarkerPrefab;

        public GameObject TrailLinePrefab;
        private bool wireframe;
        /// <summary>
        /// This is the prefab to use for most linerenderers, in place of
        /// the prebuilt ones, as it is a FastLineRenderer.
        /// </summary>
        public GameObject FastLineRendererPrefab;
        /// <summary>
        /// This is the prefab to use for most linerenderers, in place of
        /// the prebuilt ones, as it is a FastCircleRenderer.
        /// </summary>
        public GameObject FastCircleRendererPrefab;
        /// <summary>
        /// The longest time, in seconds, to wait after
        /// the gameobject is told to disappear before actually
        /// destroying it.
        /// </summary>
        private const float GAMEOBJECT_DESTRUCTION_WAIT_TIME = 10.0f;

        /// <summary>
        /// Signature shared by the two static calibration-marker events: the marker's id and its
        /// game object.
        /// </summary>
        public delegate void WorldCalibrationMarkerEvent(long id, GameObject gameObject);

        /// <summary>
        /// Static, so subscribers hear about markers from every EntityManager instance;
        /// NotifyMarkerCreated and NotifyMarkerDestroyed below raise these events.
        /// </summary>
        public static event WorldCalibrationMarkerEvent WorldCalibrationMarkerCreated;
        public static event WorldCalibrationMarkerEvent WorldCalibrationMarkerDestroyed;
        // Special number that tells VR that an object that is off stage.
        public const long OFF_STAGE_ID = -999;
        /// <summary>
        /// Companion sentinel to OFF_STAGE_ID; the two values differ so that callers can tell the
        /// two off-stage cases apart.
        /// </summary>
        public const long OTHERS_OFF_STAGE_ID = -998;
        private const float WAIT_TIME = 1.0f;

        public static int ICEProcessID { get; set; }

        public static void NotifyMarkerCreated(long id, GameObject marker)
        {
            // The event is null when nothing has subscribed, and invoking a null delegate would
            // throw NullReferenceException.
            if (WorldCalibrationMarkerCreated != null)
            {
                WorldCalibrationMarkerCreated(id, marker);
            }
        }

        public Dictionary<long, CachedEntityDraggableData> CachedEntityDraggableData { get; internal set; }
        public bool ReceivedMeshes { get; private set; }
        public float SafeTimeToRender { get; private set; }

        internal GameObject currentHighlightedObjectRH;
        private GameObject currentHighlightedObjectRHClone;
        internal GameObject currentHighlightedObjectLH;
        private GameObject currentHighlightedObjectLHClone;
        private SpecialLoadFileState currentSpecialLoadFileState;
        
        private Text floatingDebugText;

        internal int numReflectionProbesRendering;
        private bool oneAtATime;
        internal bool firstStageReceived;

        private const string VIDEO_PLAYBACK_KEY_STRING = "videoPlayback";
        private const string ICESCAPES_LEVEL_STRING = "iceScapesLevel";
        private const string USER_CONFIG_ALLOW_ICESCAPES = "UserConfig_Allow_ICEscapes";
        private const string ICESCAPES_MODE_STRING = "iceScapesMode";
        private const string ICESCAPES_SITE_STRING = "iceScapesSite";
        private const string ICESCAPES_ORIGIN_STRING = "iceScapesOrigin";
        private const string ENVIRONMENT_SOUND = "iceScapesSound";
        private const string VIDEO_360_KEY_STRING = "360videoParams";
        private const string STAGE_CONTROL = "stageControl";
        private const string STAGE_CONTROL_HOST = "host_only";
        private const string STAGE_CONTROL_ALL = "all";
        private const string GENERIC_COMMAND_STRING = "GenericCommand";
        private const string CHANGE_FINISH = "CHANGE FINISH";
        private const string CHANGE_STYLE = "CHANGE STYLE";
        private const string REPLACE_OBJECT = "REPLACE OBJECT";
        private const string LOAD_FILE = "LOAD FILE";
        private const string MOTION_LIGHT = "MOTION LIGHT";
        private const string ANIMATE_DOOR_BY_HANDLE_STRING = "ANIMATE DOOR BY HANDLE";
        private const string ANIMATE_MILLWORK_DOOR = "ANIMATE MILLWORK DOOR";
        private const string ANIMATE_BY_PATH = "ANIMATE BY PATH";
        private const string ANIMATE_BIFOLD = "ANIMATE BIFOLD";
        public const string ANIMATE_MILLWORK_DRAWER = "ANIMATE MILLWORK DRAWER";
        private const string ANIMATE_OPACITY = "ANIMATE OPACITY";
        private const string LEAF_WALL = "leaf wall";
        private const string LEAF_WALL_HEALTH = "leaf wall health";
        private const string SIT_STAND = "sit stand";
        private const string CURTAIN = "curtain";
        private const string LIGHT_SWITCH = "light switch";
        private const string HOSPITAL_BED = "hospital bed";
        private const string HEART_MONITOR = "heart monitor";
        private const string ARTICULATING_ARM_WITH_MONITOR = "heart monitor on arm";
        private const string TV_SCREEN = "tv screen";
        private const string TV = "tv";
        private const string ARTICULATING_ARM_WITH_TOOL = "medical tool on arm";
        private const string MONITOR_ON_ARM = "monitor on arm";
        private const string CLOCK = "clock";
        private const string MILLWORK_CABINET_A = "millwork cabinet a";
        private const string MILLWORK_CABINET_B = "millwork cabinet b";
        private const string CONFERENCE_TABLE = "conference table";
        private const string CONTAINMENT_AUDIO_SOURCE = "containment audio source";
        private const string GOBO_LIGHTS = "gobo lights";
        private const string SERVER_AUDIO_1 = "server audio source 1";
        private const string SERVER_AUDIO_2 = "server audio source 2";
        private const string SERVER_ROOM_AUDIO_SOURCE = "server room audio source";
        private const string THEATER_ASSETS = "theater assets";
        private const string CONTAINMENT_DOORS = "containment doors";
        private const string DOUBLE_SERVER_DOOR = "double server door";
        private const string DOUBLE_SERVER_DOOR_IPAD = "double server door ipad";
        private const string SERVER_DOOR = "server door";
        private const string SKINNY_SERVER_DOOR_W_LH = "skinny server door white left";
        private const string SKINNY_SERVER_DOOR_W_RH = "skinny server door white right";
        private const string SKINNY_SERVER_DOOR_B_LH = "skinny server door black left";
        private const string SKINNY_SERVER_DOOR_B_RH = "skinny server door black right";
        private const string SIDE_DOUBLE_DOOR = "side double door";
        private const string POE_STATION = "poe station";
        private const string INDUSTRIAL_WALL = "industrial wall";
        private const string ICEFILE = "icefile";
        private const string REALTIME_RENDER_MODE = "realtimeRenderMode";
        private const string CAMERAFILTER_TINT = "CameraFilter-tint";
        private const string CAMERAFILTER_BRIGHTNESS = "CameraFilter-brightness";
        private const string CAMERAFILTER_CONTRAST = "CameraFilter-contrast";
        private const string CAMERAFILTER_SATURATION = "CameraFilter-saturation";
        private const string CAMERAFILTER_SHOWWARNING = "CameraFilter-showwarning";
        private const string CAMERAFILTER_FILTERID = "CameraFilter-filterId";
        private const string BACKGROUND_PAINT_TYPE = "backgroundType";
        private const string SOLID_COLOR = "solidBackgroundColor";
        private int backgroundImageChoice;
        private const string GRADIENT_COLOR_1 = "gradientColor1";
        private const string GRADIENT_COLOR_2 = "gradientColor2";
        private const string GRADIENT_COLOR_3 = "gradientColor3";
        private const string PREDEF_CHOICE = "backgroundImageChoice";
        private const string MENU_STRING = "MENUS";
        private const string MENU_LARGE_BAR_STRING = "MENU BAR LARGE";
        private const string MENU_SMALL_BAR_STRING = "MENU BAR SMALL";
        private const string MENU_FLOATING_STRING = "MENU FLOATING";
        private const string UPDATE_MENU_ITEM = "UPDATE MENU ITEM";
        private const string ROTATE_AROUND_SELECTED_STRING = "rotView90";
        private const string LEVEL_ON_SELECTED_STRING = "levelOnSelected";
        private const string LEVEL_VIEW_STRING = "levelView";
        private const string RESET_VIEW_STRING = "resetView";
        private const string OVERHEAD_VIEW_STRING = "overheadView";
        private const string START_3D_MOUSE_STRING = "S3DM";
        private const string TOGGLE_CAMERA_CONTROLS = "TCC";
        private const string TOGGLE_WIREFRAME = "TWF";
        private const string PLAY_BACKGROUND_MUSIC = "PLAY BGM";
        private const string PAUSE_BACKGROUND_MUSIC = "PAUSE BGM";
        private const string STOP_BACKGROUND_MUSIC = "STOP BGM";
        private const string CAPTURE_BOOKMARK_STRING = "CAPTURE_BOOKMARK";
        private const string USER_CONFIG_QUALITY_LEVEL = "UserConfig_Quality_Level";
        private const string USER_CONFIG_REFLECTIONS = "UserConfig_Glass_and_Other_Reflections";
        private const string USER_CONFIG_DRAW_EXTRA_NODES = "UserConfig_Draw_Extra_Nodes";
        private const string USER_CONFIG_REFLECTIONS_VS_AA = "UserConfig_Reflections_vs_AA";
        private const string USER_CONFIG_PERFORMANCE_MODE = "UserConfig_Performance_Mode";
        private const string USER_CONFIG_LIMIT_VIEW_DISTANCE = "UserConfig_Limit_View_Distance";
        private const string USER_CONFIG_LIMIT_VIEW_DISTANCE_VALUE = "UserConfig_Limit_View_Distance_Value";
        private const string USER_CONFIG_CAMERA_HEIGHT_LIMIT = "UserConfig_Camera_Height_Limit";
        private const string USER_CONFIG_SHARPEN = "UserConfig_Sharpen";
        private const string USER_CONFIG_ENHANCE_TILE_REVEALS = "UserConfig_Enhance_Tile_Reveals";
        private const string FLOOR_REFLECTIVITY = "floorReflectivity";
        private const string AMBIENT_LIGHT = "ambientLight";
        private const string ICE_PROCESS_ID = "ICEpid";
        private const string USER_CONFIG_ALLOW_INTERACTIVITY = "UserConfig_Allow_Interaction";
        private const string USER_CONFIG_ENABLE_SHADOWS = "UserConfig_Enable_Shadows";
        private const string SCENEGRAPH_TRANSFER_BEGIN = "SceneGraphTransfer begin";
        private const string RECORD_MESSAGE_TIMING_STATS = "recordMessageTimingStatistics";
        private const string BACKDROP_VISIBILITY = "Backdrop_Visibility";
        private const string GRID_VISIBILITY = "Floor_Grid_Visibility";
        private const string SHOW_PERFORMANCE_SUGGESTIONS = "ShowPerformanceSuggestions";
        private const string UPDATE_WINDOW_RESOLUTION = "Update_Window_Resolution";
        private const string MEASURE_TOOL_STATE = "measureToolState";
        private const string VIDEO_CARDS = "videoCards";

        private AldeVan.ZoomToEntityAction zoomToAction;
        private int floatingDebugIceSignalIndex;
        private bool changeStageAfterLoadNewFile;
        /// <summary>
        /// VR destinations keyed by uid, with at most one entry per uid; the dictionary is also the
        /// lock object for updateVRDestination and destroyVRDestination.
        /// </summary>
        private Dictionary<long, VRDestination> vrDestinations;
        private Dictionary<long, IceEntityGroup> mParentEntities;
        private Vector3 mLastMousePosition;
        private IceEntityGroup mSelectedGroup;
        private EntityComponent mSelectedEntity;
        private Vector3 mStartingPosition;
        private long mAttachedAvatarId;
        private List<TransformUpdateInfo> transformsToUpdate;
        private bool mBothGripsPressed;
        private bool mDraggingAnEntity;
        private Vector3 mPushStartPosition;
        private GameObject mCenterMarkerInstance;
        private Vector3 worldMin;
        private Vector3 worldMax;
        private const float LIGHT_GRID_DIMENSION = 500f;
        internal string lastLevelSentByIce;
        internal string lastSiteSentByIce;
        internal string tryToLoadLevel;
        public float CameraVelocity;
        public float ChaperoneCameraVelocity;
        private int velocityIndex;
        private cakeslice.OutlineEffect outlineEffect;
        private bool transitioning;
        private int transitionDestinationType;
        private int currentParentType;
        private bool transitionUpdatedCamera;
        private float transitioningStartTime;
        private float transitionFloorHeight;
        private Vector3 transitionEye;
        private GameObject CamCalibrateToWSAdvanced;
        private GameObject CamCalibrationMarker;
        private GameObject CamCalibrateToWS;
        private GameObject CamCalibrateToSpinLocation;
        private GameObject CamCenterReposition;
        private GameObject CamYardstickCorrection;
        private GameObject virtualCameraTransform;
        private GameObject viewpointObject;
        private GameObject stageObject;
        private GameObject icePlayersRoot;
        private GameObject icInteractiveTokensRoot;
        private GameObject iceLightsRoot;
        private GameObject iceRPRoot;
        private GameObject iceEntitiesRoot;
        private Material selectedMaterial;
        private Material redAxisMaterial;
        private Material greenAxisMaterial;
        private Material blueAxisMaterial;
        private Material fullyTransparent;
        private bool successfullyAddedOneMesh;
        private QuadTreeCell lightCellRoot;
        internal Vector3 lastOffStageLocation;
        internal Quaternion lastOffStageRotation;
        internal bool sunVisible;
        private bool _iceScapesEnabled;
        internal bool iceScapesAllowedForIxvoVo;
        private GameObject sun;
        private int CurrentWeatherChoice;
        private bool updateLightsWithShadows;

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers share and can change the manager's
        /// processor table; EntityProcessors below behaves the same way.
        /// </summary>
        internal Dictionary<string, EntityMeshDataProcessor> EntityMeshDataProcessors
        {
            get { return entityMeshDataProcessors; }
        }

        internal Dictionary<string, EntityProcessor> EntityProcessors
        {
            get { return entityProcessors; }
        }

        /// <summary>
        /// Works with IsMarkedForDestruction and ReclaimGameObjectMarkedForDestruction. The object
        /// is hidden at once but kept in gameObjectsToDestroy, so it can be brought back intact
        /// instead of being rebuilt.
        /// </summary>
        internal void MarkForDestruction(GameObject gameObject)
        {
            gameObjectsToDestroy.Add(gameObject);
            gameObject.SetActive(false);
        }

        internal bool IsMarkedForDestruction(GameObject gameObject)
        {
            return gameObjectsToDestroy.Contains(gameObject);
        }

        /// <summary>
        /// Takes the object off the pending list and reactivates it; the reactivation happens
        /// whether or not the object was on the list.
        /// </summary>
        internal void ReclaimGameObjectMarkedForDestruction(GameObject gameObject)
        {
            gameObjectsToDestroy.Remove(gameObject);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Passing true to GetComponentsInChildren also reaches colliders on inactive children, so
        /// the whole hierarchy is switched, including parts that are hidden right now.
        /// </summary>
        internal static void setCollidersUsability(GameObject go, bool value)
        {
            foreach (var c in go.GetComponentsInChildren<Collider>(true))
            {
                c.enabled = value;
            }
        }

        /// <summary>
        /// Entry point for environment-probe messages. Only the windowed and standard VR clients
        /// handle them, and neither does while ClientChooser.intelWarning is set. Destroy removes
        /// the probe at once, Create schedules renderReflectionProbe, and any other message code is
        /// ignored.
        /// </summary>
        internal void updateEnvironmentProbes(long id, int message, double[] position, double[] parameters)
        {
            if (!ClientChooser.isWindowedClient() && !ClientChooser.isStandardVR())
                return;
            if (ClientChooser.intelWarning)
                return;
            // The lock keeps this path from changing the dictionary while
            // refreshAllReflectionProbes is enumerating it under the same lock.
            lock (reflectionProbes)
            {
                if (message == (int)IceMessageCodes.IceMessageDestroy)
                {//IceMessageDestroy is the end of the lifecycle of this reflection probe
                    destroyReflectionProbe(id);
                    return;
                }
                if (message == (int)IceMessageCodes.IceMessageCreate)
                {
                    //IceMessageCreate is the beginning of the lifecycle of this reflection probe
                    StartCoroutine(renderReflectionProbe(id, position, parameters));
                }
            }
        }

        /// <summary>
        /// An unknown id does nothing. The probe is deactivated at once because Object.Destroy only
        /// takes effect later in the frame, and the __Destroy__ suffix marks the object in the
        /// hierarchy until then.
        /// </summary>
        private void destroyReflectionProbe(long id)
        {
            if (reflectionProbes.ContainsKey(id))
            {
                var probeToDestory = reflectionProbes[id];
                probeToDestory.gameObject.SetActive(false);
                probeToDestory.name += "__Destroy__";
                UnityEngine.Object.Destroy(probeToDestory.gameObject);
                reflectionProbes.Remove(id);
            }
        }

        /// <summary>
        /// Rerender all reflection probes in the scene.  Prevents reflection probes from being seen in the wrong places
        /// if the user changes floors/stages
        /// </summary>
        internal void refreshAllReflectionProbes()
        {
            lock(reflectionProbes)
            {
                // Probes on other client types are left as they are on refresh.
                if (ClientChooser.isWindowedClient() || ClientChooser.isStandardVR())
                {
                    foreach (long probeId in reflectionProbes.Keys)
                    {
                        ReflectionProbe probe = reflectionProbes[probeId];
                        Vector3 probePosition = probe.gameObject.transform.localPosition;
                        // Sized to the number of EnvironmentProbeParameters members so that every
                        // index used below is in range; entries not set here stay 0, which the
                        // re-render branch never reads.
                        double[] currentParameters = new double[Enum.GetNames(typeof(EnvironmentProbeParameters)).Length];
                        currentParameters[(int)EnvironmentProbeParameters.Intensity] = probe.intensity;
                        // Resolution follows the current quality level: null or Low gives 256,
                        // Medium gives 512 and High gives 1024; any other name leaves it at 0.
                        if (RenderingManager.currentQualityLevel == null || RenderingManager.currentQualityLevel.Equals("Low"))
                        {
                            currentParameters[(int)EnvironmentProbeParameters.BackgroundQuality] = 256;
                        }
                        else if (RenderingManager.currentQualityLevel.Equals("Medium"))
                        {
                            currentParameters[(int)EnvironmentProbeParameters.BackgroundQuality] = 512;
                        }
                        else if (RenderingManager.currentQualityLevel.Equals("High"))
                        {
                            currentParameters[(int)EnvironmentProbeParameters.BackgroundQuality] = 1024;
                        }
                        currentParameters[(int)EnvironmentProbeParameters.NearClip] = probe.nearClipPlane;
                        currentParameters[(int)EnvironmentProbeParameters.FarClip] = probe.farClipPlane;
                        // Position is packed with y and z exchanged, but with allowCreate false
                        // the re-render branch never reads it. The coroutine's first step waits
                        // for the end of the frame, so it does not touch the dictionary while this
                        // loop is still enumerating it.
                        StartCoroutine(renderReflectionProbe(probeId, new double[] { probePosition.x, probePosition.z, probePosition.y }, currentParameters, false));
                    }
                }
            }
        }

        /// <summary>
        /// Creates or re-renders the probe for id. position and parameters are doubles in the
        /// sender's layout and are converted with floatArrayFromDouble and floatArrayToVector;
        /// parameters is indexed by EnvironmentProbeParameters. There are three outcomes: a build
        /// for the universal client, a build for the windowed client capped by
        /// numReflectionProbesRendering, or a plain re-render when allowCreate is false and the id
        /// already exists.
        /// </summary>
        private IEnumerator renderReflectionProbe(long id, double[] position, double[] parameters, bool allowCreate = true)
        {
            // Waiting for the end of the frame lets the caller finish first, so the key checks
            // below see the registry as it stands then.
            yield return new WaitForEndOfFrame();
            // Only ids with no probe yet are built, in both branches. The universal client also
            // needs a live mainUniversalCamera. allowCreate affects only the windowed branch; when
            // false, an existing probe is rendered again.
            if(!reflectionProbes.ContainsKey(id) && ClientChooser.isUniversalClient() && mainUniversalCamera != null)
            {
                // Universal-client build: apart from size, clip planes and resolution, the
                // settings are fixed here rather than taken from parameters.
                var probeGameObject = new GameObject("ICE Reflection Probe " + id);

                var probe = probeGameObject.AddComponent<ReflectionProbe>();
                // With ViaScripting, Unity never refreshes this probe by itself; it updates only
                // when RenderProbe is called, as at the end of this branch.
                probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
                probe.timeSlicingMode = ReflectionProbeTimeSlicingMode.IndividualFaces;
                probe.cullingMask = -1;
                probe.size = floatArrayToVector(floatArrayFromDouble((double[])parameters.Clone())); // vector aspect ratio should be equivalent to that of cluster image
                probe.nearClipPlane = (float)parameters[(int)EnvironmentProbeParameters.NearClip];
                probe.farClipPlane = (float)parameters[(int)EnvironmentProbeParameters.FarClip];
                probe.shadowDistance = 0.01f;
                probe.resolution = (int)parameters[(int)EnvironmentProbeParameters.BackgroundQuality];
                probe.boxProjection = false;
                probe.transform.SetParent(transform);
                probe.hdr = false;
                probe.backgroundColor = new UnityEngine.Color(0, 0, 0, 0);
                probe.clearFlags = UnityEngine.Rendering.ReflectionProbeClearFlags.SolidColor;
                probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
                probe.importance = 0;
                probe.intensity = 1;
                probe.blendDistance = 0;
                probe.renderDynamicObjects = true;
                probe.transform.localPosition = floatArrayToVector(floatArrayFromDouble(position));

                // Registering before the next wait means any later request for the same id skips
                // creation.
                reflectionProbes[id] = probe;
                yield return new WaitForEndOfFrame();
                probe.RenderProbe();
            }
            else if (!reflectionProbes.ContainsKey(id) && ClientChooser.isWindowedClient() && allowCreate)
            {
                // Reserves a rendering slot first and gives it back if the cap is passed. With
                // MAX_NUM_ENVIRONMENT_PROBES builds already counted, the next request raises the
                // count one past the cap, undoes the increment and only records its position in
                // lastReflectionProbesRequested; no probe is built for it now.
                numReflectionProbesRendering++;
                if(numReflectionProbesRendering > ReflectionProbeManager.MAX_NUM_ENVIRONMENT_PROBES)
                {
                    numReflectionProbesRendering--;
                    lastReflectionProbesRequested[id] = position;
                    yield break;
                }
                lock (reflectionProbes)
                {
                    // Checked again under the lock, so a probe that another lock holder registered
                    // since the outer test is not created twice.
                    if (!reflectionProbes.ContainsKey(id))
                    {
                        // Collects exactly the probes switched off below, so only those are
                        // switched back on after this probe renders.
                        List<GameObject> disabledReflectionProbes = new List<GameObject>();
                        //workaround for bug in unity where all other reflection probes must be disabled before rendering to
                        //prevent mirror repetition in reflections.  Inefficient until the updated Unity version is released.
                        if (!ClientChooser.isCAVE())
                        {
                            foreach (long key in reflectionProbes.Keys)
                            {
                                reflectionProbes[key].gameObject.SetActive(false);
                                disabledReflectionProbes.Add(reflectionProbes[key].gameObject);
                            }
                        }
                        // Gives the deactivation one end of frame to take effect before the new
                        // probe is built and rendered.
                        yield return new WaitForEndOfFrame();
                        
                        var probeGameObject = new GameObject("ICE Reflection Probe " + id);
                        probeGameObject.SetActive(false);
                        var probe = probeGameObject.AddComponent<ReflectionProbe>();
                        // Unlike the universal branch, the refresh mode comes from the sender's
                        // parameters and is cast directly to the enum, so the value must be a
                        // valid ReflectionProbeRefreshMode member.
                        probe.refreshMode = (ReflectionProbeRefreshMode)parameters[(int)EnvironmentProbeParameters.RefreshMode];
                        probe.timeSlicingMode = ReflectionProbeTimeSlicingMode.IndividualFaces;
                        probe.cullingMask = -1;
                        probe.size = floatArrayToVector(floatArrayFromDouble((double[])parameters.Clone())); //vector aspect ratio should be equivalent to that of cluster image
                        probe.nearClipPlane = (float)parameters[(int)EnvironmentProbeParameters.NearClip];
                        probe.farClipPlane = (float)parameters[(int)EnvironmentProbeParameters.FarClip];
                        probe.shadowDistance = 0.01f;
                        // BackgroundQuality sets the cubemap resolution, for example 256, 512 or
                        // 1024 when refreshAllReflectionProbes supplies it.
                        probe.resolution = (int)parameters[(int)EnvironmentProbeParameters.BackgroundQuality];

                        //intensity range is 0 to 8
                        probe.intensity = (float) parameters[(int)EnvironmentProbeParameters.Intensity];

                        probe.boxProjection = parameters[(int)EnvironmentProbeParameters.EnableBlending] > 0; // enables bounds constraints
                        if (ClientChooser.isCAVE())
                        {
                            probe.boxProjection = false; //CAVE doesn't support box projection
                        }
                        probe.transform.SetParent(this.transform);
                        probe.hdr = false;
                        probe.backgroundColor = new UnityEngine.Color(0, 0, 0, 0);
                        probe.clearFlags = UnityEngine.Rendering.ReflectionProbeClearFlags.SolidColor;
                        probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
                        probe.importance = 1;
                        probe.intensity = 1;
                        probe.blendDistance = 0;
                        probe.renderDynamicObjects = true;
                        probe.transform.localPosition = floatArrayToVector(floatArrayFromDouble((double[])position.Clone()));
                        // The slot is released once the probe exists and before it renders, so the
                        // counter tracks probes being set up, not frames spent rendering.
                        numReflectionProbesRendering--;

                        reflectionProbes[id] = probe;
                        yield return new WaitForEndOfFrame();
                        probe.RenderProbe();

                        //workaround for issue with reflection probes.
                        if (!ClientChooser.isCAVE())
                        {
                            // Re-enables the probes hidden at the start of this build, after
                            // RenderProbe has been issued while they were out of the scene.
                            foreach (GameObject probeToEnable in disabledReflectionProbes)
                            {
                                probeToEnable.gameObject.SetActive(true);
                            }
                        }
                    }
                }
                yield break;
            }
            else if (!allowCreate && reflectionProbes.ContainsKey(id))
            {
                // Refresh path from refreshAllReflectionProbes: the existing probe keeps its
                // settings and is simply rendered again.
                reflectionProbes[id].RenderProbe();
            }
            yield break;
        }


        /// <summary>
        /// Puts the sprite for textureId into ic when the shared Instance.Sprites cache has it. On
        /// a miss, spriteRequester is queued under iconRequests. Only the first requester for an id
        /// schedules a texture request, so the fetch is not repeated while one is pending. ic
        /// itself is set only on a cache hit.
        /// </summary>
        internal void requestSprite(long textureId, SpriteRequester spriteRequester, UnityEngine.UI.Image ic)
        {
            // -1 marks no texture, so nothing is looked up or requested.
            if (textureId == -1)
                return;

            bool spriteFound = false;
            // Instance.Textures is the lock object for reading the sprite cache as well.
            lock (Instance.Textures)
            {
                if (Instance.Sprites.ContainsKey(textureId))
                {
                    spriteFound = true;
                    ic.sprite = Instance.Sprites[textureId];
                }
            }

            if (!spriteFound)
            {
                List<SpriteRequester> requesters;
                if (!Instance.iconRequests.ContainsKey(textureId))
                {
                    requesters = new List<SpriteRequester>();
                    Instance.iconRequests.Add(textureId, requesters);
                    SceneManager.Instance.ScheduleRequestTextureInvoker(textureId);
                }
                else
                {
                    requesters = Instance.iconRequests[textureId];
                }
                requesters.Add(spriteRequester);
            }
        }

        /// <summary>
        /// Builds one comma-separated report and sends it through GenericCommandInvoker as
        /// "Finished Transfer" with id 0. Every stopwatch is reset. If timing statistics were being
        /// recorded, they are cleared and recording is turned off, so each call reports one round
        /// and the next round starts from zero.
        /// </summary>
        internal void SendIceLoadingStats()
        {
            var command = (GenericCommandInvoker)ConnectionManager.Instance.getCommand(typeof(GenericCommandInvoker));
            var time = DateTime.Now;
            // Backdates the timestamp by the elapsed time of timeSinceLastMessage, so the reported
            // time is that much earlier than now.
            time = time.Subtract(timeSinceLastMessage.Elapsed);
            var message = "Client Finished Scene Transfer Timestamp: " + time.ToString("HH:mm:ss.fff");
            foreach (var stopwatchName in stopwatches.Keys)
            {
                var stopwatch = stopwatches[stopwatchName];
                TimeSpan ts = stopwatch.Elapsed;
                // Each stopwatch adds a field in seconds; for example, 1500 ms appends
                // ",name:\t1.5".
                message = message + "," + stopwatchName + ":\t" + (ts.TotalMilliseconds / 1000.0);
                stopwatch.Reset();
            }
            //Send back timestamps.
            if (recordMessageTimingStatistics)
            {
                // With more than 5000 entries, only the first 2500 and the last 2500 are kept. For
                // 6000 entries skipper is 3500, so indices 0 to 2499 and 3500 to 5999 are sent and
                // 2500 to 3499 are dropped. At 5000 or fewer, skipper stays -1 and every index
                // passes the test below.
                int skipper = -1;
                int finalCount = messageTimingStatistics.Count;
                if (messageTimingStatistics.Count > 5000)
                {
                    finalCount = 2500;
                    skipper = messageTimingStatistics.Count - 2500;
                }

                int whiteSpaceDepritifier = 0; //a means of maintaining the summary data added in at the beginning of the send 
                foreach (string entry in messageTimingStatistics)
                {
                    if ((whiteSpaceDepritifier < finalCount) | whiteSpaceDepritifier >= skipper)
                        message = message + "," + entry;
                    ++whiteSpaceDepritifier;
                }
                UnityEngine.Debug.Log("Finished statistics.  Clearing for next round");
                messageTimingStatistics.Clear();
                recordMessageTimingStatistics = false;
            }
            command.sendCommand(0, "Finished Transfer", message);
        }

        public static void NotifyMarkerDestroyed(long id, GameObject marker)
        {
            if (WorldCalibrationMarkerDestroyed != null)
            {
                WorldCalibrationMarkerDestroyed(id, marker);
            }
        }

        /// <summary>
        /// Adds or replaces the destination for uid; removing an existing entry first keeps
        /// Dictionary.Add from throwing on a repeated uid. The first entry with uiIndex 0 or
        /// isFirst sets firstStageReceived, which stays set until destroyVRDestination empties the
        /// table. Each call notifies MultiplayerManager of the stage change while it still holds
        /// the lock.
        /// </summary>
        internal void updateVRDestination(string name, long uid, float[] eye, float[] dir, float floorHeight, int destinationType, int uiIndex, bool isFirst, bool teleportPad=false)
        {
            UnityEngine.Debug.Log("Adding " + name + " with id " + uid + " to VRdestinations");
            lock (vrDestinations)
            {
                if (vrDestinations.ContainsKey(uid))
                {
                    vrDestinations.Remove(uid);
                }
                vrDestinations.Add(uid, new VRDestination(name, uid, eye, dir, floorHeight, destinationType, uiIndex, teleportPad));
                if (!firstStageReceived && ((uiIndex == 0)|isFirst))
                {
                    firstStageReceived = true;
                }

                MultiplayerManager.Instance.stagesUpdated();
            }
        }

        /// <summary>
        /// An unknown uid is ignored. If the removed uid was the current parent entity,
        /// currentParentEntityId falls back to -1.
        /// </summary>
        internal void destroyVRDestination(long uid)
        {
            lock (vrDestinations)
            {
                if (vrDestinations.ContainsKey(uid))
                {
                    vrDestinations.Remove(uid);
                }

                if (currentParentEntityId == uid)
                {
                    currentParentEntityId = -1L;
                }

                // Removing the last destination clears firstStageReceived, so the next
                // updateVRDestination can set it again.
                if (vrDestinations.Count == 0)
                {
                    firstStageReceived = false;
                }
            }
        }
    }
}
