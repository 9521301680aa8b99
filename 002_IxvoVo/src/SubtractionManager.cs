/*
 * Captures a reference background on the compositing machine, then each frame aligns the cameras
 * and planes that build a low-resolution foreground mask around the tracked player. Update steps
 * through a state machine: Begin, a short initial capture, about a hundred frames that alternate
 * two pairs of capturers, a reference debug view, then SubtractionViewing. Key 4 opens a
 * calibration window whose controls (HSV color groups, debug views, per-orientation body offsets
 * and scales, blend-shape weights, telemetry delay, heat-map settings and image paths) are written
 * to shader materials as they are drawn. Its Finished button saves everything to a key=value
 * settings file and restarts an automatic telemetry-delay search. That search sets trial delays on
 * MultiplayerManager, waits for each to take effect, samples mask coverage over ten frames and
 * narrows a delay range. Start loads the saved settings before hiding the planes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using IxvoVo;
using IxvoVo.Multiplayer;
using Assets.IxvoVo.Scripts.Multiplayer;

/// <summary>
/// Unity component whose inspector fields supply the capturers, planes, cameras, render textures
/// and mask materials. Update reads and changes these objects every frame, and OnGUI changes them
/// while the calibration window is open.
/// </summary>
public class SubtractionManager : MonoBehaviour {

    /// <summary>
    /// Current phase of the capture state machine. It starts at Begin, the first enum value, and
    /// End sends it back to Begin.
    /// </summary>
    private State state;
    /// <summary>
    /// Starts at PrelimAdjusting_Begin, the first enum value. So the delay search runs as soon as
    /// adjustTelemetryDelay is first called with the head on screen, and the Finished button sets
    /// it back to restart the search.
    /// </summary>
    private TelemetryAdjustState telemetryAdjustState;
    /// <summary>
    /// Per-measurement step used by handleTelemetryCoveragePcnt (Begin, Waiting, TestFrame). It
    /// returns to Begin when each measurement completes.
    /// </summary>
    private TelemetryAdjustSubState telemetryAdjustSubState;

    /// <summary>
    /// Cached uniqueId of the tracked player. DEFAULT_PLAYER_ID (-1) means no player has been
    /// resolved yet, which makes getTrackedPlayer search by identifier.
    /// </summary>
    private long playerId = DEFAULT_PLAYER_ID;
    /// <summary>
    /// When true, Begin and DebugDisplayRefFrame move on without waiting for keys 1 and 2. Begin
    /// still moves on only on the composite-machine client type.
    /// </summary>
    public bool subtractionAutoBegin = true;
    /// <summary>
    /// The plain capturers come in two pairs (1 and 2) that CaptureAverageRefFrame switches on in
    /// alternate frames. The Init capturers are on only from CaptureInitialRefFrame1 until the
    /// first CaptureAverageRefFrame frame.
    /// </summary>
    public GameObject referenceMinCapturer1;
    public GameObject referenceMinCapturer2;
    public GameObject referenceMaxCapturer1;
    public GameObject referenceMaxCapturer2;
    public GameObject referenceMinInitCapturer1;
    public GameObject referenceMinInitCapturer2;
    public GameObject referenceMaxInitCapturer1;
    public GameObject referenceMaxInitCapturer2;
    /// <summary>
    /// Shown only while the state is DebugDisplayRefFrame, and hidden again on entry to
    /// SubtractionViewing.
    /// </summary>
    public GameObject debugSubtractionReferenceViewer;
    public GameObject subtractionForegroundPlane;
    public GameObject greenScreenCompositeMaskPlane;
    public GameObject foregroundMaskPlane;
    public Camera subtractionCamera;
    public Camera mainCamera;

    /// <summary>
    /// Planes whose material _RefTex is swapped between texture set 1 and set 2 on every averaging
    /// frame.
    /// </summary>
    public GameObject referenceTextureMinPlane;
    public GameObject referenceTextureMaxPlane;

    public Camera lowResMaskCamera;
    public GameObject lowResMaskPlane;

    public Camera morphErosionCamera;
    public GameObject morphErosionPlane;

    public Camera morphDilationCamera;
    public GameObject morphDilationPlane;

    public Camera heatMapCamera;
    public GameObject heatMapPlane;

    /// <summary>
    /// One of five debug-view flags that BuildUI keeps mutually exclusive. When it is false,
    /// UpdateDebugShaderUniforms sets _Debug to 1 on the foreground plane.
    /// </summary>
    private bool debugForegroundPlaneNormal = true;

    /// <summary>
    /// Counts averaging frames. Its parity picks the active capturer pair and the texture set
    /// shown, and the count decides when averaging ends.
    /// </summary>
    private int refFrameCount;
    /// <summary>
    /// Two sets of min/max textures used in turn during averaging. Only set 1 is saved to PNG.
    /// </summary>
    public RenderTexture renderTexMin1;
    public RenderTexture renderTexMin2;
    public RenderTexture renderTexMax1;
    public RenderTexture renderTexMax2;
    public RenderTexture lowResMaskTex;
    public RenderTexture morphErosionTex;
    public RenderTexture morphDilationTex;

    private const long DEFAULT_PLAYER_ID = -1L;

    /// <summary>
    /// Calibration window size. windowRect centres it using the screen size at construction: on a
    /// 1920x1080 screen, x = (1920-640)/2 = 640 and y = (1080-650)/2 = 215.
    /// </summary>
    private static int w = 640;
    private static int h = 650;
    Rect windowRect = new Rect((Screen.width - w) / 2, (Screen.height - h) / 2, w, h);

    /// <summary>
    /// Key prefixes for the settings file. For example, the first color group's minimum is stored
    /// under ColorGroup_MinHSV0, and the group total under ColorGroup_Count.
    /// </summary>
    private static string COLORGROUP_PREFIX = "ColorGroup_";
    private static string COLOREXGROUP_PREFIX = "ColorExGroup_";

    private static string COUNT = "Count";
    private static string MINHSV = "MinHSV";
    private static string MAXHSV = "MaxHSV";
    private static string NAME = "Name";

    private static string COLORGROUP_SETTINGS_FILE = "ColorGroupSettings.txt";
    /// <summary>
    /// LoadColorGroupListFromData fills these lists to exactly five inclusion groups and four
    /// exclusion groups.
    /// </summary>
    List<ColorGroup> colorGroups = new List<ColorGroup>();
    List<ColorGroup> colorExGroups = new List<ColorGroup>();

    /// <summary>
    /// Turns the foreground mask plane on during SubtractionViewing. UpdateForegroundMask sets it
    /// from whether the configured PNG loaded.
    /// </summary>
    public bool useForegroundMask = false;
    /// <summary>
    /// Turns on the PNG dump of reference set 1 in DebugDisplayRefFrame, and the camera-feed dump
    /// on key P during viewing.
    /// </summary>
    public bool saveReferenceTextures = false;

    public GameObject compositingPlane;
    public Material redMaskMaterial;
    public Material blueMaskMaterial;

    /// <summary>
    /// True while the calibration window is open. Key 4 toggles it and the Finished button clears
    /// it.
    /// </summary>
    private bool doSliderGUI = false;
    /// <summary>
    /// Shared by both color-group lists. BuildUI clamps it to the list currently shown.
    /// </summary>
    private int currentColorGroupIndex = 0;

    private bool debugForegroundPlaneSource = false;
    private bool debugForegroundPlaneLowResMask = false;
    private bool debugForegroundPlaneDilationMask = false;

    /// <summary>
    /// Blend-shape weights in the 0..100 range of their sliders. They are applied to the skeleton
    /// head mesh (four weights) and body mesh (five weights).
    /// </summary>
    private float maskHeadBig = 0f;
    private float maskHeadSmall = 0f;
    private float maskHeadShort = 0f;
    private float maskHeadTall = 0f;
    private float maskBodyShoulders = 0f;
    private float maskBodyBack = 0f;
    private float maskBodyStomach = 0f;
    private float maskBodyArms = 0f;
    private float maskBodyHands = 0f;
    /// <summary>
    /// Becomes true only after the body mesh weights have been applied. Until then Update calls
    /// UpdateMaskModelBlendShapes every frame, so weights reach a skeleton that appears later.
    /// </summary>
    private bool maskModelBlendShapesInitialized = false;

    private bool colorGroupToggle = true; // false means exclusion group is toggled

    /// <summary>
    /// Telemetry delay in seconds. It is loaded from settings, replaced by MultiplayerManager's
    /// value when capture begins, and changed by the slider (0..2) and by the automatic search.
    /// </summary>
    private float telemetryDelay = 0.15f;
    /// <summary>
    /// Lower and upper delay bounds of the automatic search. They start at 0 and 1 second and close
    /// in until they are less than 0.025 apart.
    /// </summary>
    private float telemetryDelayAdjustLow = 0;
    private float telemetryDelayAdjustHigh = 1;
    /// <summary>
    /// Start of the current wait in DateTime ticks (100 ns each), and the wait length in seconds.
    /// </summary>
    private long telemetryDelayWaitStartTime;
    private double telemetryDelayWaitTime = 0.15;
    /// <summary>
    /// Together with a skeleton head being found, allows adjustTelemetryDelay to run from
    /// SubtractionViewing.
    /// </summary>
    public bool telemetryDelayAutoAdjust = false;

    /// <summary>
    /// Mask render texture that is read back to the CPU to measure coverage during the delay
    /// search.
    /// </summary>
    public RenderTexture subtractionLowResMaskTexture;
    private const int NUM_COVERAGE_PCNT_SAMPLES = 10;
    /// <summary>
    /// Ten coverage ratios from consecutive test frames. lowResMaskCoverageCalcFrame indexes into
    /// the array and is reset to 0 when each waiting period ends.
    /// </summary>
    private float[] lowResMaskCoveragePcnt = new float[NUM_COVERAGE_PCNT_SAMPLES];
    private int lowResMaskCoverageCalcFrame;

    /// <summary>
    /// Averaged coverage measured at the current low and high delay bounds. The search keeps the
    /// bound whose coverage is higher.
    /// </summary>
    private float telemetryLowCoveragePcnt;
    private float telemetryHighCoveragePcnt;

    private bool colorExGroupToggle = false;

    /// <summary>
    /// Heat-map settings. Their initial values match the defaults used by
    /// LoadForegroundOcclusionSettings when a key is missing.
    /// </summary>
    private bool debugSubtractionHeatMap = false;
    private bool useSubtractionHeatMap = true;
    private int subtractionHeatMapFillPixels = 30;
    private float heatMapNoiseReduction = 0.4f;
    private float subtractionThreshold = 0.01f;
    private float degreenifier = 0f;

    /// <summary>
    /// Each path has an old copy so that its texture is reloaded only when the path text has
    /// changed since the last update.
    /// </summary>
    private string garbageMaskPath = "";
    private string oldGarbageMaskPath = "";
    private string foregroundMaskPath = "";
    private string oldForegroundMaskPath = "";
    private string backplatePath = "";
    private string oldBackplatePath = "";

    private int currentBodyTweaker = 0;
    /// <summary>
    /// Four body tweaks, one per 90 degrees of body yaw. UpdateBodyTweaker blends the two
    /// neighbours of the current yaw.
    /// </summary>
    private BodyTweaker[] bodyTweakers = new BodyTweaker[4];

    /// <summary>
    /// Keys for blend shapes, heat map, delay, paths and body tweaks. Body tweak keys get the tweak
    /// index appended, for example Body_X_Offset2.
    /// </summary>
    private static string MASKHEAD_BIG = "MaskHead_Big";
    private static string MASKHEAD_SMALL = "MaskHead_Small";
    private static string MASKHEAD_SHORT = "MaskHead_Short";
    private static string MASKHEAD_TALL = "MaskHead_Tall";
    private static string MASKBODY_SHOULDERS = "MaskBody_Shoulders";
    private static string MASKBODY_BACK = "MaskBody_Back";
    private static string MASKBODY_STOMACH = "MaskBody_Stomach";
    private static string MASKBODY_ARMS = "MaskBody_Arms";
    private static string MASKBODY_HANDS = "MaskBody_Hands";

    private static string HEATMAP_USE = "HeatMap_Use";
    private static string HEATMAP_FILLPIXELS = "HeatMap_FillPixels";
    private static string SUBTRACTION_THRESHOLD = "Subtraction_Threshold";
    private static string HEATMAP_NOISEREDUCTION = "HeatMap_NoiseReduction";
    private static string TELEMETRY_TIME_DELAY = "Telemetry_Time_Delay";

    private static string BODY_X_OFFSET = "Body_X_Offset";
    private static string BODY_Y_OFFSET = "Body_Y_Offset";
    private static string BODY_Z_OFFSET = "Body_Z_Offset";
    private static string BODY_X_SCALE = "Body_X_Scale";
    private static string BODY_Y_SCALE = "Body_Y_Scale";
    private static string BODY_Z_SCALE = "Body_Z_Scale";

    private static string DEGREENIFIER = "Degreenifier";
    private static string GARBAGE_MASK_PATH = "Garbage_Mask_Path";
    private static string FOREGROUND_MASK_PATH = "Foreground_Mask_Path";
    private static string BACKPLATE_PATH = "Backplate_Path";

    /// <summary>
    /// One body tweak: offset and scale vectors sent to the red and blue mask materials. rotation
    /// is the yaw in degrees that the entry stands for, and it is only displayed.
    /// </summary>
    public class BodyTweaker
    {
        public Vector4 offset;
        public Vector4 scale;
        public double rotation;

        /// <summary>
        /// Linear blend of two tweaks. For example, offset.x 0 and 0.2 at t = 0.25 gives 0.05, and
        /// rotations 90 and 180 at t = 0.5 give 135.
        /// </summary>
        internal void Interpolate(BodyTweaker bt0, BodyTweaker bt1, float t)
        {
            offset = Vector4.Lerp(bt0.offset, bt1.offset, t);
            scale = Vector4.Lerp(bt0.scale, bt1.scale, t);
            rotation = bt0.rotation * (1 - t) + bt1.rotation * t;
        }
    }

    /// <summary>
    /// Named HSV range for a color group. All components start at -1, the bottom of the sliders'
    /// range, until loaded or edited.
    /// </summary>
    private class ColorGroup
    {
        public string name;
        public Vector3 minHSV;
        public Vector3 maxHSV;

        public ColorGroup(string name, SubtractionManager subtractionManager)
        {
            this.name = name;
            minHSV = new Vector3(-1f, -1f, -1f);
            maxHSV = new Vector3(-1f, -1f, -1f);
        }
    }

    /// <summary>
    /// Capture phases. Update moves through them in order, and End returns to Begin.
    /// </summary>
    private enum State
    {
        Begin,
        CaptureInitialRefFrame1,
        CaptureInitialRefFrame2,
        CaptureAverageRefFrame,
        DebugDisplayRefFrame,
        SubtractionViewing,
        End
    };

    // Use this for initialization
    void Start() {
        // Gives each tweak a neutral scale and offset, with rotation i*90 for the four entries (0,
        // 90, 180, 270).
        for (int i = 0; i < bodyTweakers.Length; ++i)
        {
            bodyTweakers[i] = new BodyTweaker();
            bodyTweakers[i].scale = new Vector4(1, 1, 1, 1);
            bodyTweakers[i].offset = new Vector4(0, 0, 0, 0);
            bodyTweakers[i].rotation = i * 360.0 / bodyTweakers.Length;
        }

        // Settings are loaded before anything else so that shader uniforms, masks and the
        // backplate are set before the first Update.
        LoadForegroundOcclusionSettings();

        debugSubtractionReferenceViewer.SetActive(false);
        subtractionForegroundPlane.SetActive(false);
        greenScreenCompositeMaskPlane.SetActive(false);

        referenceMinCapturer1.SetActive(false);
        referenceMaxCapturer1.SetActive(false);
        referenceMinCapturer2.SetActive(false);
        referenceMaxCapturer2.SetActive(false);

        referenceMinInitCapturer1.SetActive(false);
        referenceMaxInitCapturer1.SetActive(false);
        referenceMinInitCapturer2.SetActive(false);
        referenceMaxInitCapturer2.SetActive(false);

        referenceTextureMinPlane.SetActive(false);
        referenceTextureMaxPlane.SetActive(false);
    }

    // Update is called once per frame
    void Update() {
        // Green-screen client types turn a different mask plane on and off. The positioning code
        // in SubtractionViewing still moves lowResMaskPlane.
        var lowResMask = lowResMaskPlane;
        if (ClientChooser.GetClientType() == ClientChooser.ClientType.GREEN_SCREEN_COMPOSITER ||
            ClientChooser.GetClientType() == ClientChooser.ClientType.DOUBLE_COMPOSITE_SOURCE_GREENSCREEN)
        {
            lowResMask = greenScreenCompositeMaskPlane;
        }

        Renderer renderer;

        // Each case runs for one frame and may set the state for the next frame, so every
        // transition takes effect one Update later.
        switch (state) {
            case State.Begin:
                    // Only the composite-machine client leaves Begin, so the other client types
                    // never capture a reference background here.
                    if (ClientChooser.GetClientType() == ClientChooser.ClientType.COMPOSITE_MACHINE) {
                        if (InputUtilities.KeyPressed(KeyCode.Alpha1) || subtractionAutoBegin) {
                        subtractionCamera.gameObject.SetActive(false);
                        debugSubtractionReferenceViewer.SetActive(false);
                        subtractionForegroundPlane.SetActive(false);
                        greenScreenCompositeMaskPlane.SetActive(false);
                        referenceTextureMinPlane.SetActive(false);
                        referenceTextureMaxPlane.SetActive(false);
                        referenceMinCapturer1.SetActive(false);
                        referenceMaxCapturer1.SetActive(false);

                        state = State.CaptureInitialRefFrame1;
                        refFrameCount = 0;

                        // Starts from the live delay on MultiplayerManager, so the slider and the
                        // search begin from the value actually in use.
                        MultiplayerManager multiplayerManager = MultiplayerManager.Instance;
                        if (multiplayerManager != null) {
                            telemetryDelay = (float)multiplayerManager.telemetryTimeDelayInSeconds;
                        }
                    }
                }
                break;
            // Shows the reference planes and starts the initial capturers, which stay on through
            // the next state so they get at least one rendered frame.
            case State.CaptureInitialRefFrame1:
                referenceTextureMinPlane.SetActive(true);
                referenceTextureMaxPlane.SetActive(true);

                referenceMinInitCapturer1.SetActive(true);
                referenceMaxInitCapturer1.SetActive(true);
                referenceMinInitCapturer2.SetActive(true);
                referenceMaxInitCapturer2.SetActive(true);
                refFrameCount = 0;
                state = State.CaptureInitialRefFrame2;
                break;
            // Passes through one frame so the initial capturers render before
            // CaptureAverageRefFrame turns them off.
            case State.CaptureInitialRefFrame2:
                    state = State.CaptureAverageRefFrame;
                break;
            case State.CaptureAverageRefFrame:
                referenceMinInitCapturer1.SetActive(false);
                referenceMaxInitCapturer1.SetActive(false);
                referenceMinInitCapturer2.SetActive(false);
                referenceMaxInitCapturer2.SetActive(false);

                // After the increment, odd counts turn on the 2 capturers and show set 1, and even
                // counts turn on the 1 capturers and show set 2. For example, frame 1 shows set 1
                // while pair 2 is active, and frame 2 shows set 2 while pair 1 is active.
                refFrameCount++;
                referenceMinCapturer1.SetActive(refFrameCount % 2 == 0);
                referenceMinCapturer2.SetActive(refFrameCount % 2 == 1);

                referenceMaxCapturer1.SetActive(refFrameCount % 2 == 0);
                referenceMaxCapturer2.SetActive(refFrameCount % 2 == 1);

                Renderer minRenderer = referenceTextureMinPlane.GetComponent<Renderer>();
                Renderer maxRenderer = referenceTextureMaxPlane.GetComponent<Renderer>();
                if (minRenderer != null && maxRenderer != null)
                {
                    if (refFrameCount % 2 == 1)
                    {
                        minRenderer.material.SetTexture("_RefTex", renderTexMin1);
                        maxRenderer.material.SetTexture("_RefTex", renderTexMax1);
                    }
                    else
                    {
                        minRenderer.material.SetTexture("_RefTex", renderTexMin2);
                        maxRenderer.material.SetTexture("_RefTex", renderTexMax2);
                    }
                }

                // Leaves after the 101st averaging frame.
                if (refFrameCount > 100) // the wait creates a chance for the background to be there
                {
                    state = State.DebugDisplayRefFrame;
                }
                break;
            case State.DebugDisplayRefFrame:
                // Only set 1 is written to disk. This state repeats every frame until key 2 is
                // pressed or auto-begin is on, so with saving on and no auto-begin the files are
                // rewritten each frame.
                if (saveReferenceTextures) {
                    SavePNG(renderTexMin1, "refmin.png");
                    SavePNG(renderTexMax1, "refmax.png");
                }
                referenceMinCapturer1.SetActive(false);
                referenceMinCapturer2.SetActive(false);
                referenceMaxCapturer1.SetActive(false);
                referenceMaxCapturer2.SetActive(false);
                referenceTextureMinPlane.SetActive(false);
                referenceTextureMaxPlane.SetActive(false);
                debugSubtractionReferenceViewer.SetActive(true);
                if (InputUtilities.KeyPressed(KeyCode.Alpha2) || subtractionAutoBegin) {
                    state = State.SubtractionViewing;
                }
                break;
            // Runs every frame while viewing: turns on the mask pipeline, places the foreground
            // plane at the player, aligns the mask cameras and planes with the main camera, and
            // applies body tweaks.
            case State.SubtractionViewing:
                foregroundMaskPlane.SetActive(useForegroundMask);

                lowResMaskCamera.gameObject.SetActive(true);
                lowResMask.SetActive(true);

                morphErosionCamera.gameObject.SetActive(true);
                morphErosionPlane.SetActive(true);

                morphDilationCamera.gameObject.SetActive(true);
                morphDilationPlane.SetActive(true);

                heatMapCamera.gameObject.SetActive(true);
                heatMapPlane.SetActive(true);

                debugSubtractionReferenceViewer.SetActive(false);
                subtractionForegroundPlane.SetActive(true);
                // These shader flags are only ever set to 1 here. Which ones are set depends on
                // the client type.
                renderer = subtractionForegroundPlane.GetComponent<Renderer>();
                if (renderer != null) {
                    if (ClientChooser.GetClientType() == ClientChooser.ClientType.GREEN_SCREEN_COMPOSITER ||
                        ClientChooser.GetClientType() == ClientChooser.ClientType.DOUBLE_COMPOSITE_SOURCE_GREENSCREEN) {
                        renderer.material.SetInt("_UseGreenAsAlpha", 1);
                    }
                    if (ClientChooser.GetClientType() == ClientChooser.ClientType.DOUBLE_COMPOSITE_SOURCE ||
                        ClientChooser.GetClientType() == ClientChooser.ClientType.DOUBLE_COMPOSITE_SOURCE_GREENSCREEN) {
                        renderer.material.SetInt("_GreenScreenBackground", 1);
                    }
                }

                // With saving on, key P writes the current camera feed from CompositingPlane, if
                // one exists.
                if (saveReferenceTextures && InputUtilities.KeyPressed(KeyCode.P)) {
                    WebCamTexture webCamTex = CompositingPlane.GetCameraTexture();
                    if (webCamTex != null) {
                        SavePNG(webCamTex, "compositefeed.png");
                    }
                }

                Vector3 mainCameraForwardVector = mainCamera.transform.forward;

                // Simple avatars give the head object's position and a blue mask background.
                // Skeleton avatars give the animator's head position and a black background. With
                // no player, or avatar None, headPos stays at the origin.
                Player player = getTrackedPlayer();
                Vector3 headPos = Vector3.zero;
                bool useSkeletonHeadRotation = false;
                if (player != null && player.playerDescription.avatarChoice != AvatarChoice.None)
                {
                    if (player.playerDescription.avatarChoice == AvatarChoice.Simple)
                    {
                        headPos = player.head.transform.position;
                        lowResMaskCamera.backgroundColor = Color.blue;

                    }
                    else if (player.playerDescription.avatarChoice == AvatarChoice.Skeleton)
                    {
                        lowResMaskCamera.backgroundColor = Color.black;

                        OptitrackToFlurryStreamingClient flurryClient = OptiTrackManager.Instance.getFlurryClientForPlayer(player);
                        if (flurryClient != null) {
                            FlurrySkeletonAnimator flurrySkeletonAnimator = flurryClient.avatarObject.GetComponent<FlurrySkeletonAnimator>();
                            if (flurrySkeletonAnimator != null && flurrySkeletonAnimator.Head != null) {
                                headPos = flurrySkeletonAnimator.Head.transform.position;
                                useSkeletonHeadRotation = true;
                            }
                        }
                    }
                }

                float fudgeOutOnASillyTPoseGuy = 0.5f;
                // The plane stands on the ground under the head, lowered by 0.5. For example, a
                // plane with localScale.y 2 gets y = 2*0.5 - 0.5 = 0.5.
                var finalPos = new Vector3(headPos.x, subtractionForegroundPlane.transform.localScale.y * 0.5f - fudgeOutOnASillyTPoseGuy, headPos.z); 

                subtractionForegroundPlane.transform.rotation = mainCamera.transform.rotation;

                // keep the plane rotation horizontal
                var rEuler = subtractionForegroundPlane.transform.rotation.eulerAngles;
                rEuler.x = 0;
                rEuler.z = 0;
                // Only the yaw is kept from the main camera, so the plane stays upright while
                // facing the camera.
                subtractionForegroundPlane.transform.rotation = Quaternion.Euler(rEuler);

                subtractionForegroundPlane.transform.position = finalPos;

                // Key 3 moves to End, which tears the pipeline down and returns to Begin on the
                // following frame, starting a new reference capture.
                if (InputUtilities.KeyPressed(KeyCode.Alpha3)) {
                    state = State.End;
                }

                // The mask camera copies the main camera's pose and field of view each frame, so
                // the mask lines up with the main view.
                lowResMaskCamera.transform.position = mainCamera.transform.position;
                lowResMaskCamera.transform.rotation = mainCamera.transform.rotation;
                lowResMaskCamera.fieldOfView = mainCamera.fieldOfView;

                lowResMaskPlane.transform.rotation = lowResMaskCamera.transform.rotation;
                // Places the plane 100 units ahead and sizes it to fill the view there. fov/360*PI
                // is half the field of view in radians, so height = 200*tan(fov/2). With fov 60
                // that gives 200*0.577 = 115.5, and at 16:9 the width is 205.3.
                lowResMaskPlane.transform.position = lowResMaskCamera.transform.position + mainCameraForwardVector * 100f;
                float hh = 200f*Mathf.Tan(mainCamera.fieldOfView / 360f * Mathf.PI);
                float ww = hh*Screen.width/Screen.height;
                lowResMaskPlane.transform.localScale = new Vector3(ww, hh, 1f);

                if (!maskModelBlendShapesInitialized) {
                    UpdateMaskModelBlendShapes();
                }

                // Key 4 opens or closes calibration and locks camera movement while it is open.
                // Opening also resets the debug view to Normal.
                if (InputUtilities.KeyPressed(KeyCode.Alpha4)) {
                    doSliderGUI = !doSliderGUI;

                    if (doSliderGUI)
                    {
                        UserInteractionManager.Instance.LockCameraMovement();
                    }
                    else
                    {
                        UserInteractionManager.Instance.UnlockCameraMovement();
                    }

                    if (doSliderGUI)
                    {
                        debugForegroundPlaneSource = false;
                        debugForegroundPlaneNormal = true;
                        debugForegroundPlaneLowResMask = false;
                        debugForegroundPlaneDilationMask = false;
                        debugSubtractionHeatMap = false;
                    }

                }

                // With the window closed, the tweak is blended from the body's yaw. With it open,
                // BuildUI applies the selected entry directly instead.
                if (!doSliderGUI)
                {
                    UpdateBodyTweaker();
                }

                // The search needs the skeleton head position, so it runs only for skeleton
                // avatars whose head was found this frame.
                if (useSkeletonHeadRotation && telemetryDelayAutoAdjust)
                {
                    adjustTelemetryDelay(headPos);
                }

                // The foreground mask plane sits 0.48 ahead of the camera and fills the view
                // there: height = 0.96*tan(fov/2), width = height times the aspect ratio.
                if (useForegroundMask) {
                    float hhFG = 0.48f;
                    foregroundMaskPlane.transform.rotation = mainCamera.transform.rotation;
                    foregroundMaskPlane.transform.position = mainCamera.transform.position + mainCameraForwardVector * hhFG;
                    hh = 2 * hhFG*Mathf.Tan(mainCamera.fieldOfView / 360f * Mathf.PI);
                    ww = hh*Screen.width/Screen.height;
                    foregroundMaskPlane.transform.localScale = new Vector3(ww, hh, 1f);
                }
                
                break;

            // Hides the viewer, foreground plane and mask pipeline, and returns to Begin. Begin
            // then restarts capture, at once if auto-begin is on.
            case State.End:
                state = State.Begin;
                debugSubtractionReferenceViewer.SetActive(false);
                subtractionForegroundPlane.SetActive(false);
                subtractionCamera.gameObject.SetActive(false);
                lowResMaskCamera.gameObject.SetActive(false);
                lowResMask.SetActive(false);
                morphErosionCamera.gameObject.SetActive(false);
                morphErosionPlane.SetActive(false);
                morphDilationCamera.gameObject.SetActive(false);
                morphDilationPlane.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Stages of the delay search. adjustTelemetryDelay has cases only for the Prelim stages, so
    /// once PostAdjusting_Running is reached it does nothing until the Finished button resets the
    /// state.
    /// </summary>
    private enum TelemetryAdjustState
    {
        PrelimAdjusting_Begin,
        PrelimInit_Low,
        PrelimInit_High,
        PrelimAdjusting,
        PostAdjusting_Running,
        PostAdjusting_Waiting,
        PostAdjusting_TestFrame
    };

    private enum TelemetryAdjustSubState
    {
        Begin,
        Waiting,
        TestFrame
    };

    /// <summary>
    /// Searches for the delay with the best coverage, measuring only while the head projects inside
    /// the viewport (x and y in 0..1, z in front of the camera). It measures at 0 s and 1 s, then
    /// keeps measuring midpoints. The bound with higher coverage is kept and the other moves to the
    /// midpoint. Halving from 1 s reaches 0.015625 after six midpoints, which is under 0.025, so
    /// the search then stops.
    /// </summary>
    private void adjustTelemetryDelay(Vector3 headPos)
    {

        Vector3 headScreenPos = mainCamera.WorldToViewportPoint(headPos);
        const float START_TELEMETRY = 0f;
        const float END_TELEMETRY = 1f;

        if ((headScreenPos.z > 0) && ((headScreenPos.x >= START_TELEMETRY) && (headScreenPos.y >= START_TELEMETRY)) &&
            ((headScreenPos.x < END_TELEMETRY) && (headScreenPos.y < END_TELEMETRY)))
        {
            // adjust during running
            switch (telemetryAdjustState)
            {
                // Resets the range to 0..1 s and tries the low bound first.
                // handleTelemetryCoveragePcnt applies this delay in its Begin step.
                case TelemetryAdjustState.PrelimAdjusting_Begin:

                    telemetryDelayAdjustLow = 0;
                    telemetryDelayAdjustHigh = 1;
                    telemetryDelay = telemetryDelayAdjustLow;

                    telemetryAdjustState = TelemetryAdjustState.PrelimInit_Low;
                    telemetryAdjustSubState = TelemetryAdjustSubState.Begin;

                    Debug.Log("TelemetryAdjustState.PrelimAdjusting_Begin");

                    break;

                // Each case calls handleTelemetryCoveragePcnt once per frame and advances only on
                // the frame it reports that ten samples are done.
                case TelemetryAdjustState.PrelimInit_Low:
                    Debug.Log("TelemetryAdjustState.PrelimInit_Low");
                    if (handleTelemetryCoveragePcnt(telemetryAdjustState))
                    {
                       
                        // record percent ourselves
                        telemetryLowCoveragePcnt = calculateIntervalAveragePercentageForLowResMaskFrame();

                        telemetryAdjustState = TelemetryAdjustState.PrelimInit_High;
                        telemetryDelay = telemetryDelayAdjustHigh;
                    }
                    break;

                case TelemetryAdjustState.PrelimInit_High:
                    Debug.Log("TelemetryAdjustState.PrelimInit_High");
                    if (handleTelemetryCoveragePcnt(telemetryAdjustState))
                    {
                     
                        // record percent ourselves
                        telemetryHighCoveragePcnt = calculateIntervalAveragePercentageForLowResMaskFrame();

                        telemetryAdjustState = TelemetryAdjustState.PrelimAdjusting;
                    }
                    break;


                // Here handleTelemetryCoveragePcnt has already set the delay to the midpoint
                // before the measurement, so percentage is the midpoint's coverage.
                case TelemetryAdjustState.PrelimAdjusting:
                    Debug.Log("TelemetryAdjustState.PrelimAdjusting");
                    if (handleTelemetryCoveragePcnt(telemetryAdjustState))
                    {
                        // record percent
                        const float TELEMETRY_DELAY_THRESHOLD = 0.025f;

                        // range adjustment loop
                        float percentage = calculateIntervalAveragePercentageForLowResMaskFrame();

                        Debug.Log("Low, High Percentages:\t" + telemetryDelayAdjustLow + "\t" + telemetryDelayAdjustHigh);

                        {

                            // For example, if low (0 s) covers 0.3 and high (1 s) covers 0.6, and
                            // the midpoint 0.5 s covers 0.7, then low becomes 0.5 s with 0.7. The
                            // next comparison then keeps the low bound and moves high to 0.75 s.
                            if (telemetryHighCoveragePcnt > telemetryLowCoveragePcnt)
                            {
                                telemetryDelayAdjustLow = telemetryDelay;
                                telemetryLowCoveragePcnt = percentage;
                                Debug.Log("Taking High.  New Low:\t" + telemetryDelayAdjustLow);
                            }
                            else {
                                telemetryDelayAdjustHigh = telemetryDelay;
                                telemetryHighCoveragePcnt = percentage;
                                Debug.Log("Taking Low.  New High:\t" + telemetryDelayAdjustHigh);
                            }

                            float diff = telemetryDelayAdjustHigh - telemetryDelayAdjustLow;
                            // The final delay is whichever bound has the higher coverage, and it
                            // is also written to MultiplayerManager.
                            if (diff < TELEMETRY_DELAY_THRESHOLD)
                            {
                                // adjust if we are close enough
                                if (telemetryHighCoveragePcnt > telemetryLowCoveragePcnt)
                                {
                                    telemetryDelay = telemetryDelayAdjustHigh;
                                }
                                else
                                {
                                    telemetryDelay = telemetryDelayAdjustLow;
                                }

                                Debug.Log("Settled:\t" + telemetryDelay);

                                // unlock for maintenance
                                telemetryAdjustState = TelemetryAdjustState.PostAdjusting_Running;
                                MultiplayerManager multiplayerManager = MultiplayerManager.Instance;
                                if (multiplayerManager != null)
                                {
                                    multiplayerManager.telemetryTimeDelayInSeconds = telemetryDelay;
                                }
                            }
                        }
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Runs one measurement in three frame-driven steps: apply the delay, wait for it to take
    /// effect, then sample ten test frames. It returns true only on the frame the tenth sample is
    /// stored. The parameter hides the field of the same name. If MultiplayerManager is missing,
    /// the step stays at Begin and no measurement happens.
    /// </summary>
    bool handleTelemetryCoveragePcnt(TelemetryAdjustState telemetryAdjustState)
    {
        switch (telemetryAdjustSubState)
        {
            case TelemetryAdjustSubState.Begin:

                MultiplayerManager multiplayerManager = MultiplayerManager.Instance;
                Debug.Log("TelemetryAdjustSubState.Begin");
                if (multiplayerManager != null)
                {                
                    // In the midpoint stage the trial delay is the middle of the current bounds.
                    // In the two init stages it is the bound already placed in telemetryDelay.
                    if (telemetryAdjustState == TelemetryAdjustState.PrelimAdjusting)
                    {
                        telemetryDelay =  (telemetryDelayAdjustLow + telemetryDelayAdjustHigh) / 2;
                    }
                    Debug.Log("telemetryDelay:\t" + telemetryDelay);
                    double telemetryDelayDiffInSecs = (telemetryDelay - multiplayerManager.telemetryTimeDelayInSeconds);

                    multiplayerManager.telemetryTimeDelayInSeconds = telemetryDelay;

                    // Raising the delay needs that much extra wait before frames reflect it, plus
                    // 0.1 s. Going from 0 to 1 s waits 1.1 s, and any decrease waits 0.1 s.
                    telemetryDelayWaitTime = Math.Max(telemetryDelayDiffInSecs, 0) + 0.1;
                    telemetryDelayWaitStartTime = DateTime.Now.Ticks;
                    telemetryAdjustSubState = TelemetryAdjustSubState.Waiting;
                }

                break;

            case TelemetryAdjustSubState.Waiting:
                long currentTime = DateTime.Now.Ticks;

                Debug.Log("TelemetryAdjustSubState.Waiting");
                // DateTime ticks are 100 ns, so multiplying by 100e-09 gives seconds elapsed.
                if (((currentTime - telemetryDelayWaitStartTime) * 100e-09) > telemetryDelayWaitTime)
                {
                    telemetryAdjustSubState = TelemetryAdjustSubState.TestFrame;

                    lowResMaskCoverageCalcFrame = 0;
                }

                break;

            case TelemetryAdjustSubState.TestFrame:
                Debug.Log("TelemetryAdjustSubState.TestFrame");
                if (calculateCoveragePcntForLowResMaskFrame())
                {
                    telemetryAdjustSubState = TelemetryAdjustSubState.Begin;
                    return (true);
                }

                break;
        }
        return (false);

    }

    /// <summary>
    /// Plain mean of all ten stored ratios.
    /// </summary>
    private float calculateIntervalAveragePercentageForLowResMaskFrame()
    {
        float intervalAveragePcnt = 0;

        for (int i = 0; i < NUM_COVERAGE_PCNT_SAMPLES; i++) 
        {
            intervalAveragePcnt += lowResMaskCoveragePcnt[i];
        }
        intervalAveragePcnt /= NUM_COVERAGE_PCNT_SAMPLES;

        return (intervalAveragePcnt);
    }

    /// <summary>
    /// Samples 3000 random pixels of the low-res mask and stores one coverage ratio per call. It
    /// returns true once NUM_COVERAGE_PCNT_SAMPLES ratios are stored.
    /// </summary>
    bool calculateCoveragePcntForLowResMaskFrame()
    {

        Texture2D capturedFrame = new Texture2D(subtractionLowResMaskTexture.width, subtractionLowResMaskTexture.height, TextureFormat.RGB24, false);
        // ReadPixels copies from the currently active render target, so the mask texture is made
        // active for the read and the previous target is restored afterwards.
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = subtractionLowResMaskTexture;
        capturedFrame.ReadPixels(new Rect(0, 0, subtractionLowResMaskTexture.width, subtractionLowResMaskTexture.height), 0, 0);
        RenderTexture.active = previousActive;

        // A new generator on each call. The 3000 positions are drawn at random and may repeat.
        System.Random rnd = new System.Random();

        int pixCount = 0, subPixCount = 0;

        int maxLoop = 3000;
        for (int i = 0; i < maxLoop; i++)
        {
            // Coordinates are drawn from the captured texture's own size, so every sample lies
            // inside the low-res mask.
            int x = rnd.Next(capturedFrame.width);
            int y = rnd.Next(capturedFrame.height);
            Color pixColor = capturedFrame.GetPixel(x, y);
            // Pixels with red or blue above half count as mask pixels, and those that are also
            // green above half count as covered. For example, 1200 mask pixels of which 900 are
            // green gives 0.75.
            if (((pixColor.r > 0.5) || (pixColor.b > 0.5)))
            {
                pixCount++;
                if ((pixColor.g > 0.5))
                {
                    subPixCount++;
                }
            }
        }

        // Stores this frame's ratio and advances the index that handleTelemetryCoveragePcnt reset
        // to 0 after the wait.
        lowResMaskCoveragePcnt[lowResMaskCoverageCalcFrame++] = (float)subPixCount / pixCount;

        return (lowResMaskCoverageCalcFrame >= NUM_COVERAGE_PCNT_SAMPLES);
    }

    /// <summary>
    /// Returns the player whose identifier equals Settings.compositingTrackedPlayerId. The uniqueId
    /// is cached after a lookup by identifier. If the cached player's identifier no longer matches
    /// the setting, the cache is cleared and the lookup runs again.
    /// </summary>
    Player getTrackedPlayer ()
    {
        Player player = MultiplayerManager.Instance.GetPlayer(playerId);
        if (playerId == DEFAULT_PLAYER_ID ||
            player == null)
        {
            player = MultiplayerManager.Instance.findPlayerByIdentifier(Settings.compositingTrackedPlayerId);
            if (player != null)
            {
                playerId = player.playerDescription.uniqueId;
            }
        }
        if (player == null)
        {
            player = MultiplayerManager.Instance.GetPlayer(playerId);
        }

        if (player != null && !player.playerDescription.identifier.Equals(Settings.compositingTrackedPlayerId))
        {
            // Let's reset the playerId in case it changes
            playerId = DEFAULT_PLAYER_ID;
            return getTrackedPlayer();
        }

        return player;
    }


    /// <summary>
    /// Reads the whole render texture into a temporary RGB24 texture, leaves RenderTexture.active
    /// at null, saves it, then destroys the copy.
    /// </summary>
    private void SavePNG(RenderTexture renderTex, string filename) {
        RenderTexture.active = renderTex;
        Texture2D refImg = new Texture2D(renderTex.width, renderTex.height, TextureFormat.RGB24, false);
        refImg.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
        RenderTexture.active = null;
        SavePNG(refImg, filename);
        Destroy(refImg);
    }

    /// <summary>
    /// Writes the PNG into a fixed subfolder of the user's application-data folder, creating the
    /// folder if needed and overwriting any file of the same name.
    /// </summary>
    private void SavePNG(Texture2D tex, string filename) {
        var bytes = tex.EncodeToPNG();
        string denpaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Geisha")
                            + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(denpaFolder);
        File.WriteAllBytes(denpaFolder + filename, bytes);
    }

    /// <summary>
    /// Copies the camera frame's pixels into a temporary texture so it can be encoded, then
    /// destroys the copy.
    /// </summary>
    private void SavePNG(WebCamTexture webTex, string filename) {
        Texture2D tex = new Texture2D(webTex.width, webTex.height);
        tex.SetPixels(webTex.GetPixels());
        tex.Apply();
        SavePNG(tex, filename);
        Destroy(tex);
    }

    /// <summary>
    /// GUI.Window returns the rectangle after any drag, and keeping it in windowRect makes the
    /// window stay where it was moved.
    /// </summary>
    void OnGUI() {
        if (doSliderGUI) {
            windowRect = GUI.Window(0, windowRect, BuildUI, "Calibration Marker Setup");
        }
    }

    
    /// <summary>
    /// Immediate-mode window body, run on every GUI event while open. Each control draws its value
    /// and returns the possibly edited one, and the matching update method pushes it to materials
    /// or managers straight away. The left column runs down from y = 20, and the right column
    /// starts again at x = 330.
    /// </summary>
    void BuildUI(int windowID)
    {
        // Makes the top 20 pixels the drag handle.
        GUI.DragWindow(new Rect(0, 0, 10000, 20));

        float h = 21;
        float y = 20;
        float yStep = 5;

        // Color group toggle
        colorGroupToggle = GUI.Toggle(new Rect(10, y, 110, h), colorGroupToggle, "Color Groups");
        colorExGroupToggle = !colorGroupToggle;
        colorExGroupToggle = GUI.Toggle(new Rect(120, y, 150, h), colorExGroupToggle, "Color Exclusion Groups");
        colorGroupToggle = !colorExGroupToggle;
        y += h + yStep;

        // choose which color group we will be displaying
        List<ColorGroup> curColorGroups;
        string curColorGroupName;
        if (colorGroupToggle) {
            curColorGroups = colorGroups;
            curColorGroupName = "Color Group";
        } else {
            curColorGroups = colorExGroups;
            curColorGroupName = "Color Exclusion Group";
        }

        // Clamps the shared index when switching lists. For example, index 4 on the five-entry
        // inclusion list becomes 3 on the four-entry exclusion list.
        if (currentColorGroupIndex > curColorGroups.Count - 1)
        {
            currentColorGroupIndex = curColorGroups.Count - 1;
        }

        // Adding 0.5 before the int cast rounds the slider's float to the nearest group, for
        // example 2.6 becomes 3.
        currentColorGroupIndex = (int)(GUI.HorizontalSlider(new Rect(10, y, 300, h), currentColorGroupIndex, 0.0f, curColorGroups.Count - 1) + 0.5);
        y += h + yStep;

        // draw color group
        const int GROUP_HEIGHT = 240;
        float groupStartY = y;
        GUI.BeginGroup(new Rect(10, groupStartY, 300, GROUP_HEIGHT));
        y = 0;

        // Display color group name and group it belongs to
        ColorGroup g = null;
        if (curColorGroups.Count > 0) {
            g = curColorGroups[currentColorGroupIndex];
        }
        GUI.Box(new Rect(0, 0, 300, GROUP_HEIGHT), curColorGroupName + " " + (g != null ? g.name : ""));

        if (curColorGroups.Count > 0) 
        {
            y += h + yStep;
            GUI.Label(new Rect(10, y, 120, h), curColorGroupName + ": ");
            g.name = GUI.TextField(new Rect(150, y, 130, h), g.name);
            y += h + yStep;

            // Display Hue, Saturation, and Value sliders
            GUI.Label(new Rect (10, y, 300, h), "HSV Ranges");
            y += h + yStep;

            GUI.Label(new Rect (10, y, 70, h), "Hue Min:");
            // Sliders allow -1 to 256. The unset value -1 that new groups start with sits at the
            // far left.
            g.minHSV.x = GUI.HorizontalSlider(new Rect (90, y, 200, h), g.minHSV.x, -1.0f, 256.0f);
            y += h + yStep;

            GUI.Label(new Rect (10, y, 70, h), "Hue Max:");
            g.maxHSV.x = GUI.HorizontalSlider(new Rect (90, y, 200, h), g.maxHSV.x, -1.0f, 256.0f);
            y += h + yStep;

            GUI.Label(new Rect (10, y, 70, h), "Sat Min:");
            g.minHSV.y = GUI.HorizontalSlider(new Rect (90, y, 200, h), g.minHSV.y, -1.0f, 256.0f);
            y += h + yStep;

            GUI.Label(new Rect (10, y, 70, h), "Sat Max:");
            g.maxHSV.y = GUI.HorizontalSlider(new Rect (90, y, 200, h), g.maxHSV.y, -1.0f, 256.0f);
            y += h + yStep;

            GUI.Label(new Rect (10, y, 70, h), "Val Min:");
            g.minHSV.z = GUI.HorizontalSlider(new Rect (90, y, 200, h), g.minHSV.z, -1.0f, 256.0f);
            y += h + yStep;

            GUI.Label(new Rect (10, y, 70, h), "Val Max:");
            g.maxHSV.z = GUI.HorizontalSlider(new Rect (90, y, 200, h), g.maxHSV.z, -1.0f, 256.0f);
            y += h + yStep;
        }

        GUI.EndGroup();
        // Rows after the box continue below its fixed height, whatever was drawn inside it.
        y = groupStartY + GROUP_HEIGHT + yStep;

        // Each of the five view toggles clears the other four when it is on, so at most one stays
        // set. Because the toggles are drawn in sequence, the one just clicked is on when the
        // frame ends.
        debugForegroundPlaneNormal = GUI.Toggle(new Rect(10, y, 200, h), debugForegroundPlaneNormal, "Normal");
        if (debugForegroundPlaneNormal) {
            debugForegroundPlaneLowResMask = false;
            debugForegroundPlaneDilationMask = false;
            debugForegroundPlaneSource = false;
            debugSubtractionHeatMap = false;
        }
        y += h + yStep;

        debugForegroundPlaneLowResMask = GUI.Toggle(new Rect(10, y, 200, h), debugForegroundPlaneLowResMask, "Debug Low Res Mask");
        if (debugForegroundPlaneLowResMask) {
            debugForegroundPlaneNormal = false;
            debugForegroundPlaneDilationMask = false;
            debugForegroundPlaneSource = false;
            debugSubtractionHeatMap = false;
        }
        y += h + yStep;

        debugForegroundPlaneDilationMask = GUI.Toggle(new Rect(10, y, 200, h), debugForegroundPlaneDilationMask, "Debug Dilation Mask");
        if (debugForegroundPlaneDilationMask) {
            debugForegroundPlaneNormal = false;
            debugForegroundPlaneLowResMask = false;
            debugForegroundPlaneSource = false;
            debugSubtractionHeatMap = false;
        }
        y += h + yStep;

        debugForegroundPlaneSource = GUI.Toggle(new Rect(10, y, 200, h), debugForegroundPlaneSource, "Debug Source");
        if (debugForegroundPlaneSource) {
            debugForegroundPlaneNormal = false;
            debugForegroundPlaneLowResMask = false;
            debugForegroundPlaneDilationMask = false;
            debugSubtractionHeatMap = false;
        }
        y += h + yStep;

        debugSubtractionHeatMap = GUI.Toggle(new Rect(10, y, 200, h), debugSubtractionHeatMap, "Debug Subtraction Heat Map");
        if (debugSubtractionHeatMap) {
            debugForegroundPlaneNormal = false;
            debugForegroundPlaneLowResMask = false;
            debugForegroundPlaneDilationMask = false;
            debugForegroundPlaneSource = false;
        }
        y += h + yStep;

        // Only the group shown is pushed to the shader, which is enough because only that group
        // can have been edited.
        UpdateColorGroupShaderUniforms(curColorGroups, g);

        UpdateDebugShaderUniforms();

        // Body offsets and scales
        const int BODY_OFFSET_GROUP_HEIGHT = 145;
        float bodyOffsetGroupStartY = y;
        GUI.BeginGroup(new Rect(10, bodyOffsetGroupStartY, 300, BODY_OFFSET_GROUP_HEIGHT));
        y = 0;
        GUI.Box(new Rect(0, 0, 300, BODY_OFFSET_GROUP_HEIGHT), "Body Offsets");
        y += h + yStep;

        // Body Offsets
        BodyTweaker bodyTweaker = bodyTweakers[currentBodyTweaker];

        GUI.Label(new Rect(10, y, 15, h), "X");
        bodyTweaker.offset.x = GUI.HorizontalSlider(new Rect(25, y + 4, 75, h), bodyTweaker.offset.x, -0.2f, 0.2f);
        GUI.Label(new Rect(105, y, 15, h), "Y");
        bodyTweaker.offset.y = GUI.HorizontalSlider(new Rect(120, y + 4, 75, h), bodyTweaker.offset.y, -0.2f, 0.2f);
        GUI.Label(new Rect(200, y, 15, h), "Z");
        bodyTweaker.offset.z = GUI.HorizontalSlider(new Rect(220, y + 4, 75, h), bodyTweaker.offset.z, -0.2f, 0.2f);

        y += h + yStep;

        GUI.Label(new Rect(10, y, 150, h), "Body Scales");
        y += h + yStep;

        GUI.Label(new Rect(10, y, 15, h), "X");
        bodyTweaker.scale.x = GUI.HorizontalSlider(new Rect(25, y + 4, 75, h), bodyTweaker.scale.x, 0.8f, 1.2f);
        GUI.Label(new Rect(105, y, 15, h), "Y");
        bodyTweaker.scale.y = GUI.HorizontalSlider(new Rect(120, y + 4, 75, h), bodyTweaker.scale.y, 0.8f, 1.2f);
        GUI.Label(new Rect(200, y, 15, h), "Z");
        bodyTweaker.scale.z = GUI.HorizontalSlider(new Rect(220, y + 4, 75, h), bodyTweaker.scale.z, 0.8f, 1.2f);

        y += h + yStep;

        double currentBodyRotation = calculateMaskModelCurrentRotation();
        // Rounds the live yaw to one decimal place for display next to the selected entry's
        // nominal rotation.
        currentBodyRotation = Math.Round(currentBodyRotation * 10) / 10.0;

        GUI.Label(new Rect(10, y, 200, h), "Current Rotation: " + currentBodyRotation);
        GUI.Label(new Rect(200, y, 100, h), "Rotation: " + bodyTweaker.rotation);
        y += h + yStep;

        // The int cast truncates, so the last entry is selected only at the right end of the
        // slider.
        currentBodyTweaker = (int)GUI.HorizontalSlider(new Rect(10, y, 280, h), currentBodyTweaker, 0, bodyTweakers.Length - 1);
        y += h + yStep;
        GUI.EndGroup();

        // While the window is open the selected entry is applied directly, so its effect shows
        // whatever way the body faces.
        UpdateBodyTweaker(bodyTweaker);

        y = bodyOffsetGroupStartY + BODY_OFFSET_GROUP_HEIGHT + yStep * 2;

        // Closes the window, unlocks the camera and saves every setting. Resetting the search
        // state makes the next skeleton frame start a new delay search.
        if (GUI.Button(new Rect(10, y, 300, h), "Finished")) {
            doSliderGUI = false;
            UserInteractionManager.Instance.UnlockCameraMovement();
            SaveForegroundOcclusionSettings();

            // this forces the calculation
            telemetryAdjustState = TelemetryAdjustState.PrelimAdjusting_Begin;

        }
        // The right column starts again at the top of the window, just below the drag strip.
        y = h + yStep;

        // blend shape targets
        const int BLEND_TARGET_GROUP_HEIGHT = 260;
        float blendTargetGroupStartY = y;
        GUI.BeginGroup(new Rect(330, blendTargetGroupStartY, 300, BLEND_TARGET_GROUP_HEIGHT));
        y = 0;
        GUI.Box(new Rect(0, 0, 300, BLEND_TARGET_GROUP_HEIGHT), "Mask Blend Targets");
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Head Big");
        maskHeadBig = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskHeadBig, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Head Small");
        maskHeadSmall = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskHeadSmall, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Head Short");
        maskHeadShort = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskHeadShort, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Head Tall");
        maskHeadTall = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskHeadTall, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Body Shoulders");
        maskBodyShoulders = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskBodyShoulders, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Body Back");
        maskBodyBack = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskBodyBack, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Body Stomach");
        maskBodyStomach = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskBodyStomach, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Body Arms");
        maskBodyArms = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskBodyArms, 0.0f, 100.0f);
        y += h + yStep;

        GUI.Label (new Rect (10, y, 100, h), "Body Hands");
        maskBodyHands = GUI.HorizontalSlider (new Rect (120, y, 170, h), maskBodyHands, 0.0f, 100.0f);
        y += h + yStep;

        GUI.EndGroup();
        // Weights are applied every GUI pass, and this also marks them initialized once the body
        // mesh exists.
        UpdateMaskModelBlendShapes();

        // Telemetry Delay
        y = blendTargetGroupStartY + BLEND_TARGET_GROUP_HEIGHT + yStep * 2;
        const int TELEMETRY_DELAY_TARGET_GROUP_HEIGHT = 50;
        float telemetryTimeDelayGroupStartY = y;
        GUI.BeginGroup(new Rect(330, telemetryTimeDelayGroupStartY, 300, TELEMETRY_DELAY_TARGET_GROUP_HEIGHT));
        y = 0;
        GUI.Box(new Rect(0, 0, 300, TELEMETRY_DELAY_TARGET_GROUP_HEIGHT), "Telemetry Delay");
        y += h + yStep;

        GUI.Label(new Rect(10, y, 150, h), "Telemetry Delay (Sec)");
        // Sending the value to MultiplayerManager straight away makes the slider take effect while
        // it is dragged.
        telemetryDelay = GUI.HorizontalSlider(new Rect(160, y, 130, h), telemetryDelay, 0f, 2f);
        y += h + yStep;
        GUI.EndGroup();

        UpdateTelemetryDelay();

        // Subtraction Heat Map
        y = telemetryTimeDelayGroupStartY + TELEMETRY_DELAY_TARGET_GROUP_HEIGHT + yStep * 2;
        const int SUBTRACTION_HEAT_MAP_TARGET_GROUP_HEIGHT = 135;
        float subtractionHeatMapStartY = y;
        GUI.BeginGroup(new Rect(330, subtractionHeatMapStartY, 300, SUBTRACTION_HEAT_MAP_TARGET_GROUP_HEIGHT));
        y = 0;
        GUI.Box(new Rect(0, 0, 300, SUBTRACTION_HEAT_MAP_TARGET_GROUP_HEIGHT), "Subtraction Heat Map");
        y += h + yStep;

        useSubtractionHeatMap = GUI.Toggle(new Rect(10, y, 150, h), useSubtractionHeatMap, "Use Subtraction Heat Map");
        y += h + yStep;

        GUI.Label(new Rect(10, y, 150, h), "Fill Pixels");
        // The int cast truncates the slider value, so fill pixels range from 0 to 50 in whole
        // steps.
        subtractionHeatMapFillPixels = (int)GUI.HorizontalSlider(new Rect(160, y, 130, h), subtractionHeatMapFillPixels, 0, 50);
        y += h + yStep;
        GUI.Label(new Rect(10, y, 150, h), "Noise Reduction");
        heatMapNoiseReduction = GUI.HorizontalSlider(new Rect(160, y, 130, h), heatMapNoiseReduction, 0f, 1f );
        y += h + yStep;
        GUI.Label(new Rect(10, y, 150, h), "Subtraction Threshold");
        subtractionThreshold = GUI.HorizontalSlider(new Rect(160, y, 130, h), subtractionThreshold, 0.0f, 0.2f);
        y += h + yStep;

        GUI.EndGroup();

        UpdateSubtractionHeatMapUniforms();

        y = subtractionHeatMapStartY + SUBTRACTION_HEAT_MAP_TARGET_GROUP_HEIGHT + yStep * 2;

        // De-Green-ifier 
        GUI.Label(new Rect(320, y, 100, h), "De-green-ifier™");
        // The shader receives 1 minus this value (see UpdateDegreenifierUniform).
        degreenifier = GUI.HorizontalSlider(new Rect(420, y, 190, h), degreenifier, 0f, 1f);
        y += h + yStep;

        UpdateDegreenifierUniform();

        // Garbage Mask 
        GUI.Label(new Rect(320, y, 120, h), "Garbage Mask Path");
        // Each path edit changes the text, so a load is tried after every keystroke. Incomplete
        // paths name no file and give a null texture.
        garbageMaskPath = GUI.TextField(new Rect(440, y, 160, h), garbageMaskPath);

        y += h + yStep;

        UpdateGarbageMask();

        GUI.Label(new Rect(320, y, 120, h), "Foreground Mask Path");
        foregroundMaskPath = GUI.TextField(new Rect(440, y, 160, h), foregroundMaskPath);

        y += h + yStep;

        UpdateForegroundMask();

        GUI.Label(new Rect(320, y, 120, h), "Backplate Path");
        backplatePath = GUI.TextField(new Rect(440, y, 160, h), backplatePath);

        y += h + yStep;

        UpdateBackplate();
    }

    /// <summary>
    /// Returns the pelvis's forward direction projected onto the ground plane, as an angle from +X
    /// toward +Z in 0..360 degrees. Forward (0,0,1) gives 90, and (-1,0,0) gives 180. Without a
    /// skeleton pelvis it returns 0.
    /// </summary>
    private double calculateMaskModelCurrentRotation()
    {
        Player player = getTrackedPlayer();

        if (player != null && player.playerDescription.avatarChoice == AvatarChoice.Skeleton)
        {
            OptitrackToFlurryStreamingClient flurryClient = OptiTrackManager.Instance.getFlurryClientForPlayer(player);
            if (flurryClient != null)
            {
                FlurrySkeletonAnimator flurrySkeletonAnimator = flurryClient.avatarObject.GetComponent<FlurrySkeletonAnimator>();
                if (flurrySkeletonAnimator != null && flurrySkeletonAnimator.Pelvis != null)
                {
                    Vector3 lookVec = flurrySkeletonAnimator.Pelvis.transform.forward;
                    Vector3 lookRis = new Vector3(lookVec.x, 0, lookVec.z);
                    lookRis.Normalize();
                    double currentBodyRotation = Math.Atan2(lookRis.z, lookRis.x) * 180.0 / Math.PI;
                    if (currentBodyRotation < 0)
                    {
                        currentBodyRotation += 360.0;
                    }
                    return currentBodyRotation;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Writes every calibration value as key=value lines, color groups first, and replaces the
    /// whole file. bool values are written as True or False. The body tweak keys carry their index,
    /// from 0 to 3.
    /// </summary>
    private void SaveForegroundOcclusionSettings () 
    {
        List<string> lines = new List<string> ();

        addLinesForColorGroupList(COLORGROUP_PREFIX, colorGroups, lines);
        addLinesForColorGroupList(COLOREXGROUP_PREFIX, colorExGroups, lines);

        lines.Add(MASKHEAD_BIG + "=" + maskHeadBig);
        lines.Add(MASKHEAD_SMALL + "=" + maskHeadSmall);
        lines.Add(MASKHEAD_SHORT + "=" + maskHeadShort);
        lines.Add(MASKHEAD_TALL + "=" + maskHeadTall);
        lines.Add(MASKBODY_SHOULDERS + "=" + maskBodyShoulders);
        lines.Add(MASKBODY_BACK + "=" + maskBodyBack);
        lines.Add(MASKBODY_STOMACH + "=" + maskBodyStomach);
        lines.Add(MASKBODY_ARMS + "=" + maskBodyArms);
        lines.Add(MASKBODY_HANDS + "=" + maskBodyHands);
        lines.Add(HEATMAP_USE + "=" + useSubtractionHeatMap);
        lines.Add(HEATMAP_FILLPIXELS+"="+subtractionHeatMapFillPixels);
        lines.Add(SUBTRACTION_THRESHOLD + "=" + subtractionThreshold);
        lines.Add(HEATMAP_NOISEREDUCTION + "=" + heatMapNoiseReduction);
        lines.Add(TELEMETRY_TIME_DELAY + "=" + telemetryDelay);
        lines.Add(DEGREENIFIER + "=" + degreenifier);
        lines.Add(GARBAGE_MASK_PATH + "=" + garbageMaskPath);
        lines.Add(FOREGROUND_MASK_PATH + "=" + foregroundMaskPath);
        lines.Add(BACKPLATE_PATH + "=" + backplatePath);

        for (int i = 0; i < bodyTweakers.Length; ++i)
        {
            BodyTweaker bodyTweaker = bodyTweakers[i];
            lines.Add(BODY_X_OFFSET + i + "=" + bodyTweaker.offset.x);
            lines.Add(BODY_Y_OFFSET + i + "=" + bodyTweaker.offset.y);
            lines.Add(BODY_Z_OFFSET + i + "=" + bodyTweaker.offset.z);
            lines.Add(BODY_X_SCALE + i + "=" + bodyTweaker.scale.x);
            lines.Add(BODY_Y_SCALE + i + "=" + bodyTweaker.scale.y);
            lines.Add(BODY_Z_SCALE + i + "=" + bodyTweaker.scale.z);
        }

        string colorGroupsPath = GetColorGroupsSettingsFile();
        File.WriteAllLines(colorGroupsPath, lines.ToArray());
    }

    /// <summary>
    /// Writes the group total, then MinHSV and MaxHSV as comma-separated x,y,z plus Name, each key
    /// suffixed with the group's position. It returns the number of groups written.
    /// </summary>
    private int addLinesForColorGroupList(string colorGroupXMLPrefix, List<ColorGroup> colorGroups, List<string> lines) {
        int index = 0;
        lines.Add(colorGroupXMLPrefix + COUNT + "=" + colorGroups.Count);
        foreach (ColorGroup group in colorGroups) {
            lines.Add(colorGroupXMLPrefix + MINHSV + index + "=" + group.minHSV.x + "," + group.minHSV.y + "," +group.minHSV.z);
            lines.Add(colorGroupXMLPrefix + MAXHSV + index + "=" + group.maxHSV.x + "," + group.maxHSV.y + "," +group.maxHSV.z);
            lines.Add(colorGroupXMLPrefix + NAME + index + "=" + group.name);
            index++;
        }
        return index;
    }

    /// <summary>
    /// Creates the settings folder if needed, so both saving and loading can assume it exists.
    /// </summary>
    private static string GetColorGroupsSettingsFile() {
        string geishaDocsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Geisha")
                                + Path.DirectorySeparatorChar;
        System.IO.Directory.CreateDirectory(geishaDocsPath);
        return geishaDocsPath + COLORGROUP_SETTINGS_FILE;
    }

    /// <summary>
    /// Reads the settings file and applies every value, using each key's default when it is
    /// missing. Any exception clears only the inclusion group list, and the values already assigned
    /// before the failure stay in place.
    /// </summary>
    private void LoadForegroundOcclusionSettings () 
    {
        try {
            Dictionary<string, string> data =
                SettingsManager.ReadDictionaryFromPropertiesFile(GetColorGroupsSettingsFile() );

            colorGroups.Clear();
            // Caps and pads the inclusion list at five groups and the exclusion list at four.
            LoadColorGroupListFromData("Color Group", COLORGROUP_PREFIX, colorGroups, data, 5);
            LoadColorGroupListFromData("Color Exclusion Group", COLOREXGROUP_PREFIX, colorExGroups, data, 4);

            UpdateColorGroupShaderUniforms();

            maskHeadBig = SettingsManager.GetFloatValue(data, MASKHEAD_BIG, 0);
            maskHeadSmall = SettingsManager.GetFloatValue(data, MASKHEAD_SMALL, 0);
            maskHeadShort = SettingsManager.GetFloatValue(data, MASKHEAD_SHORT, 0);
            maskHeadTall = SettingsManager.GetFloatValue(data, MASKHEAD_TALL, 0);
            maskBodyShoulders = SettingsManager.GetFloatValue(data, MASKBODY_SHOULDERS, 0);
            maskBodyBack = SettingsManager.GetFloatValue(data, MASKBODY_BACK, 0);
            maskBodyStomach = SettingsManager.GetFloatValue(data, MASKBODY_STOMACH, 0);
            maskBodyArms = SettingsManager.GetFloatValue(data, MASKBODY_ARMS, 0);
            maskBodyHands = SettingsManager.GetFloatValue(data, MASKBODY_HANDS, 0);
            useSubtractionHeatMap = SettingsManager.GetBooleanValue(data, HEATMAP_USE, true);
            subtractionHeatMapFillPixels = SettingsManager.GetIntValue(data, HEATMAP_FILLPIXELS, 30);
            subtractionThreshold = SettingsManager.GetFloatValue(data, SUBTRACTION_THRESHOLD, 0.01f);
            heatMapNoiseReduction = SettingsManager.GetFloatValue(data, HEATMAP_NOISEREDUCTION, 0.4f);
            telemetryDelay = SettingsManager.GetFloatValue(data, TELEMETRY_TIME_DELAY, 0.15f);
            degreenifier = SettingsManager.GetFloatValue(data, DEGREENIFIER, 0f);
            garbageMaskPath = SettingsManager.GetStringValue(data, GARBAGE_MASK_PATH, "");
            foregroundMaskPath = SettingsManager.GetStringValue(data, FOREGROUND_MASK_PATH, "");
            backplatePath = SettingsManager.GetStringValue(data, BACKPLATE_PATH, "");

            for (int i = 0; i < bodyTweakers.Length; ++i)
            {
                BodyTweaker bodyTweaker = bodyTweakers[i];
                bodyTweaker.offset.x = SettingsManager.GetFloatValue(data, BODY_X_OFFSET + i, 0f);
                bodyTweaker.offset.y = SettingsManager.GetFloatValue(data, BODY_Y_OFFSET + i, 0f);
                bodyTweaker.offset.z = SettingsManager.GetFloatValue(data, BODY_Z_OFFSET + i, 0f);
                bodyTweaker.scale.x = SettingsManager.GetFloatValue(data, BODY_X_SCALE + i, 1f);
                bodyTweaker.scale.y = SettingsManager.GetFloatValue(data, BODY_Y_SCALE + i, 1f);
                bodyTweaker.scale.z = SettingsManager.GetFloatValue(data, BODY_Z_SCALE + i, 1f);
            }

            // Cleared so that Update keeps retrying the blend shapes until a skeleton body mesh is
            // there to take them.
            maskModelBlendShapesInitialized = false;
            UpdateMaskModelBlendShapes();

            UpdateDegreenifierUniform();
            UpdateGarbageMask();
            UpdateForegroundMask();
            UpdateBackplate();
            UpdateSubtractionHeatMapUniforms();

        } catch (Exception) {
            colorGroups.Clear();
        }
    }

    /// <summary>
    /// Loads up to maxGroups stored groups, using a zero vector for a missing range and an empty
    /// name for a missing name. It then pads the list to maxGroups with groups named from the
    /// prefix and their index, whose ranges stay at -1. For example, a stored total of 2 with
    /// maxGroups 5 adds Color Group 2, 3 and 4.
    /// </summary>
    private void LoadColorGroupListFromData(String defaultNamePrefix, String colorGroupXMLPrefix, List<ColorGroup> colorGroups, Dictionary<string, string> data, int maxGroups) 
    {
        int groupCount = SettingsManager.GetIntValue(data, colorGroupXMLPrefix + COUNT, 0);

        for (int i = 0; i < groupCount && i < maxGroups; i++) {
            ColorGroup colorGroup = new ColorGroup ("", this);
            colorGroups.Add(colorGroup);
            colorGroup.minHSV = SettingsManager.GetVector3Value(data, colorGroupXMLPrefix + MINHSV + i, Vector3.zero);
            colorGroup.maxHSV = SettingsManager.GetVector3Value(data, colorGroupXMLPrefix + MAXHSV + i, Vector3.zero);
            colorGroup.name = SettingsManager.GetStringValue(data, colorGroupXMLPrefix + NAME + i, "");
        }
        for (int i = colorGroups.Count; i < maxGroups; i++) {
            ColorGroup colorGroup = new ColorGroup (defaultNamePrefix + " " + i, this);
            colorGroups.Add(colorGroup);
        }    
    }

    /// <summary>
    /// Pushes every group of both lists, so the shader matches the loaded settings.
    /// </summary>
    private void UpdateColorGroupShaderUniforms () 
    {
        foreach (ColorGroup group in colorGroups) {
            UpdateColorGroupShaderUniforms(colorGroups, group);
        }  

        foreach (ColorGroup group in colorExGroups) {
            UpdateColorGroupShaderUniforms(colorExGroups, group);
        }  
    }

    /// <summary>
    /// Sets the foreground plane's debug flags from the view toggles. When the heat-map view is on,
    /// it also forces the foreground plane into its low-res-mask debug view, and turns on the
    /// heat-map debug view on the mask plane.
    /// </summary>
    private void UpdateDebugShaderUniforms()
    {
        Material lowPlanMat = subtractionForegroundPlane.GetComponent<MeshRenderer>().material;
        if (lowPlanMat != null) {
            lowPlanMat.SetInt("_Debug", debugForegroundPlaneNormal ? 0 : 1);
            lowPlanMat.SetInt("_DebugSource", debugForegroundPlaneSource ? 1 : 0);
            lowPlanMat.SetInt("_DebugLowResMask", debugForegroundPlaneLowResMask ? 1 : 0);
            lowPlanMat.SetInt("_DebugDilationMask", debugForegroundPlaneDilationMask ? 1 : 0);
        }

        Material lowMat = lowResMaskPlane.GetComponent<MeshRenderer>().material;
        if (lowMat != null) {
            if (debugSubtractionHeatMap)
            {
                lowPlanMat.SetInt("_Debug", 1);
                lowPlanMat.SetInt("_DebugLowResMask", 1);
            }
            lowMat.SetInt("_Debug", debugSubtractionHeatMap ? 1 : 0);
            lowMat.SetInt("_DebugSubtractionHeatMap", debugSubtractionHeatMap ? 1 : 0);
        }
    }

    /// <summary>
    /// Fill pixels and the on/off switch go to the mask plane. Noise reduction (as _LowCap) and the
    /// threshold go to the heat-map plane.
    /// </summary>
    private void UpdateSubtractionHeatMapUniforms()
    {
        Material lowMat = lowResMaskPlane.GetComponent<MeshRenderer>().material;
        if (lowMat != null)
        {
            lowMat.SetInt("_UseSubtractionHeatMap", useSubtractionHeatMap ? 1 : 0);
            lowMat.SetInt("_SubtractionHeatMapFillPixels", subtractionHeatMapFillPixels);
        }

        Material heatMapMat = heatMapPlane.GetComponent<MeshRenderer>().material;
        if (heatMapMat != null)
        {
            heatMapMat.SetFloat("_LowCap", heatMapNoiseReduction);
            heatMapMat.SetFloat("_Threshold", subtractionThreshold);
        }
    }

    private void UpdateDegreenifierUniform()
    {
        Material lowPlanMat = subtractionForegroundPlane.GetComponent<MeshRenderer>().material;
        if (lowPlanMat != null)
        {
            // The slider's value is inverted for the shader, so 0 sends 1 and 0.8 sends 0.2.
            lowPlanMat.SetFloat("_Degreenifier", 1f-degreenifier);
        }
    }

    /// <summary>
    /// Reloads only when the path changed. A path with no file sets a null texture on _GarbageMask.
    /// </summary>
    private void UpdateGarbageMask()
    {
        Material lowPlanMat = subtractionForegroundPlane.GetComponent<MeshRenderer>().material;

        if (lowPlanMat != null)
        {
            if (!garbageMaskPath.Equals(oldGarbageMaskPath))
            {
                lowPlanMat.SetTexture("_GarbageMask", LoadPNG(garbageMaskPath));
            }
            oldGarbageMaskPath = (string)garbageMaskPath.Clone();
        }
    }

    /// <summary>
    /// A successful load sets the mask texture and turns on the foreground mask plane for
    /// SubtractionViewing. A failed load turns it off.
    /// </summary>
    private void UpdateForegroundMask()
    {

        Material mat = foregroundMaskPlane.GetComponent<MeshRenderer>().material;

        if (mat != null)
        {
            if (!foregroundMaskPath.Equals(oldForegroundMaskPath))
            {
                Texture2D tex = LoadPNG(foregroundMaskPath);
                if (tex)
                {
                    useForegroundMask = true;
                    mat.SetTexture("_ForegroundMaskTex", tex);
                }
                else
                {
                    useForegroundMask = false;
                }

            }
            oldForegroundMaskPath = (string)foregroundMaskPath.Clone();
        }
    }


    /// <summary>
    /// Only a successful load replaces the backplate, so a path with no file keeps the previous
    /// one.
    /// </summary>
    private void UpdateBackplate()
    {
        if (!backplatePath.Equals(oldBackplatePath))
        {
            Texture2D tex = LoadPNG(backplatePath);
            if (tex)
            {
                CompositingPlane.BackplateTexture = tex;
            }

        }
        oldBackplatePath = (string)backplatePath.Clone();
    }


    /// <summary>
    /// Returns null when the file does not exist. Otherwise the 2x2 placeholder is replaced by the
    /// decoded image.
    /// </summary>
    private static Texture2D LoadPNG(string filePath)
    {
        Texture2D tex = null;

        if (File.Exists(filePath))
        {
            byte[] fileData = File.ReadAllBytes(filePath);
            tex = new Texture2D(2, 2);
            tex.LoadImage(fileData); // auto-resizes the texture
        } 

        return tex;
    }


    /// <summary>
    /// Shader property names use the group's position in its list plus one, and exclusion groups
    /// get an Ex prefix. For example, the second exclusion group sets _HSVExMinHue2 through
    /// _HSVExMaxVal2. Nothing is set when no group is given.
    /// </summary>
    private void UpdateColorGroupShaderUniforms (List<ColorGroup> colorGroups, ColorGroup g) 
    {

        string paramNamePrefixMin = "_HSVMin";
        string paramNamePrefixMax = "_HSVMax";
        if (colorGroups == colorExGroups) {
            paramNamePrefixMin = "_HSVExMin";
            paramNamePrefixMax = "_HSVExMax";
        }

        int minParamIndex = colorGroups.IndexOf(g) + 1;

        Material mat = lowResMaskPlane.GetComponent<MeshRenderer>().material;

        if (g != null && mat != null) {
            mat.SetFloat(paramNamePrefixMin + "Hue" + minParamIndex, g.minHSV.x);
            mat.SetFloat(paramNamePrefixMin + "Sat" + minParamIndex, g.minHSV.y);
            mat.SetFloat(paramNamePrefixMin + "Val" + minParamIndex, g.minHSV.z);
            mat.SetFloat(paramNamePrefixMax + "Hue" + minParamIndex, g.maxHSV.x);
            mat.SetFloat(paramNamePrefixMax + "Sat" + minParamIndex, g.maxHSV.y);
            mat.SetFloat(paramNamePrefixMax + "Val" + minParamIndex, g.maxHSV.z);
        }
    }

    /// <summary>
    /// Applies the saved weights to blend shapes 0 to 3 of the skeleton head mesh and 0 to 4 of the
    /// body mesh. It does nothing unless the tracked player has a skeleton avatar.
    /// </summary>
    private void UpdateMaskModelBlendShapes () 
    {
        Player player = getTrackedPlayer();

        if (player != null && player.playerDescription.avatarChoice == AvatarChoice.Skeleton)
        {
            OptitrackToFlurryStreamingClient flurryClient = OptiTrackManager.Instance.getFlurryClientForPlayer(player);
            if (flurryClient != null)
            {
                FlurrySkeletonAnimator flurrySkeletonAnimator = flurryClient.avatarObject.GetComponent<FlurrySkeletonAnimator>();
                if (flurrySkeletonAnimator != null)
                {
                    if (flurrySkeletonAnimator.HeadMesh != null)
                    {
                        SkinnedMeshRenderer headMesh = flurrySkeletonAnimator.HeadMesh.GetComponent<SkinnedMeshRenderer>();
                        headMesh.SetBlendShapeWeight(0, maskHeadBig);
                        headMesh.SetBlendShapeWeight(1, maskHeadSmall);
                        headMesh.SetBlendShapeWeight(2, maskHeadShort);
                        headMesh.SetBlendShapeWeight(3, maskHeadTall);
                    }

                    if (flurrySkeletonAnimator.BodyMesh != null)
                    {
                        SkinnedMeshRenderer bodyMesh = flurrySkeletonAnimator.BodyMesh.GetComponent<SkinnedMeshRenderer>();
                        bodyMesh.SetBlendShapeWeight(0, maskBodyShoulders);
                        bodyMesh.SetBlendShapeWeight(1, maskBodyBack);
                        bodyMesh.SetBlendShapeWeight(2, maskBodyStomach);
                        bodyMesh.SetBlendShapeWeight(3, maskBodyArms);
                        bodyMesh.SetBlendShapeWeight(4, maskBodyHands);

                        maskModelBlendShapesInitialized = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// With no argument, blends the two tweak entries on either side of the body's yaw. Yaw 135
    /// gives 135*4/360 = 1.5, so entries 1 and 2 are blended at t = 0.5. Yaw 315 gives 3.5, so
    /// entry 3 is blended with entry 0 because the upper index wraps. The result's offset and scale
    /// go to both mask materials.
    /// </summary>
    private void UpdateBodyTweaker(BodyTweaker bodyTweaker = null)
    {
        if (bodyTweaker == null)
        {
            // calculate interpolated offset, scale based on correct body orientation

            double rotations = calculateMaskModelCurrentRotation() * bodyTweakers.Length / 360.0;
            int index0 = (int)Math.Floor(rotations);
            int index1 = (int)Math.Ceiling(rotations) % bodyTweakers.Length;
            float t = (float)(rotations - index0);

            BodyTweaker bt0 = bodyTweakers[index0];
            BodyTweaker bt1 = bodyTweakers[index1];

            bodyTweaker = new BodyTweaker();
            bodyTweaker.Interpolate(bt0, bt1, t);
        }

        if (redMaskMaterial != null)
        {
            redMaskMaterial.SetVector("_Offset", bodyTweaker.offset);
            redMaskMaterial.SetVector("_Scale", bodyTweaker.scale);
        }

        
        if (blueMaskMaterial != null)
        {
            blueMaskMaterial.SetVector("_Offset", bodyTweaker.offset);
            blueMaskMaterial.SetVector("_Scale", bodyTweaker.scale);
        }
    }

    /// <summary>
    /// Writes the current delay to MultiplayerManager when one exists.
    /// </summary>
    private void UpdateTelemetryDelay()
    {
        MultiplayerManager multiplayerManager = MultiplayerManager.Instance;
        if (multiplayerManager != null)
        {
            multiplayerManager.telemetryTimeDelayInSeconds = telemetryDelay;
        }
    }

    
}
