/*
 * Switches the mobile app's screens by hiding every panel and then showing the ones that belong to
 * a requested UIState, and it records the current and previous state. Each non-Blank layout first
 * lays out Blank, then shows its own panels and may reset entities, start calibration steps, start
 * discovery or change the camera's background for AR or VR. Update plays the bar slide animations
 * queued in two static lists. It also switches between AR and ARFullscreen on a tap or after three
 * seconds without a touch, and keeps the screen awake while averaged accelerometer readings differ
 * from 1 g. Awake must run before any layout, because the masking objects it finds are used by the
 * Blank layout.
 */
using IxvoVo;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class MobileUIRootActions : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at whichever instance woke last; nothing stops a second instance
    /// from replacing it.
    /// </summary>
    public static MobileUIRootActions Instance { get; set; }

    public TitleBarUIActions TitleBarUI;
    public StatusBarUIActions StatusBarUI;
    public ExperienceCodeUIActions ExperienceCodeUI;
    public QRCodeUIActions QRCodeUI;
    public GameObject NoPermissionUI;
    public TutorialUIActions TutorialUI;
    public NewTutorialUIActions NewTutorialUI;
    public MarketingUIActions MarketingUI;
    public BaseBarUIActions BaseBarUI;
    public ViewpointsUIActions ViewpointsUI;
    public StagesUIActions StagesUI;
    public CalibrationUIActions CalibrationUI;
    public ParticipantsUIActions ParticipantsUI;
    public YesNoDialog YesNoDialog;
    public OKDialog OKDialog;
    public ThreeButtonDialog ThreeButtonDialog;
    public SixButtonDialog SixButtonDialog;
    public VirtualNavigationUIActions VirtualNavigationUI;
    public HeadTriangulationUIActions SpinHeadTriangulationUI;
    public IntenseHeadTriangulationUIActions TargetsHeadTriangulationUI;
    public DragNavigationController DragNavigation;
    public DiscoveryUI DiscoveryUI;
    public GameObject CrosshairUI;
    public IxvoVo.UserProfileUI UserProfileUI;
    public ScanEnvironmentUIActions ScanEnvironmentUI;
    public GoToSpaceUIActions GoToSpaceUI;
    public GameObject SwitchViewsDialog;
    public ToolsMenuUIActions ToolsMenuUI;
    public Text DebugText;
    public PerformanceOptionsUI PerformanceOptionsUI;
    /// <summary>
    /// Used as the display time when displayInfo is called with only a message.
    /// </summary>
    public float DefaultStatusShowSeconds;
    /// <summary>
    /// Found by name in Awake; if no object has that name this stays null and the Blank layout
    /// throws at SetActive.
    /// </summary>
    private GameObject maskingPlane;
    private GameObject maskingPointCloud;
    private bool arkitStarted;
    /// <summary>
    /// While true, the next touch that ends does not toggle fullscreen; Update clears it when any
    /// touch ends.
    /// </summary>
    internal bool ignoreTouchOnOtherUI;
    /// <summary>
    /// Set by ignoreThisTouch and cleared at the next touch end, so exactly one tap is kept from
    /// toggling fullscreen.
    /// </summary>
    private bool ignoreFirstTouch;
    /// <summary>
    /// Time.time of the last touch or forced refresh; Update goes from AR to ARFullscreen once more
    /// than 3 seconds have passed since it.
    /// </summary>
    private float lastTouchTime;

    /// <summary>
    /// Blank is the reset layout: every other layout starts from it, and it is never stored as
    /// CurrentState.
    /// </summary>
    public enum UIState
    {
        Blank = 0,
        ScanEnvironment,
        DiscoverConnections,
        ObtainConnection,
        OldTutorial,
        /// <summary>
        /// ARFullscreen is AR with the title, base, tools and status bars slid out of their normal
        /// places.
        /// </summary>
        AR, ARFullscreen,
        Calibration,
        Viewpoints,
        Stages,
        Participants,
        NoPermission, Crosshairs,
        InitializeCameras,
        Marketing,
        NewTutorial,
        AcceptTerms,
        UserProfile,
        EnterExperienceCode,
        ScanQRCode,
        GoToSpace
    }

    public enum AnimateInfoType { InsetAndSize };

    /// <summary>
    /// True for the two AR views and for the four screens shown over the connected experience
    /// (Participants, UserProfile, Stages, Viewpoints); false for every other state.
    /// </summary>
    public static bool isActiveConnectedAR(UIState state)
    {
        if (state == UIState.AR || state == UIState.ARFullscreen || state == UIState.Participants || state == UIState.UserProfile || state == UIState.Stages || state == UIState.Viewpoints)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Both are assigned only at the end of LayoutUIForState, so within a case CurrentState still
    /// holds the state being left; the AR and DiscoverConnections cases rely on this to detect a
    /// move away from ARFullscreen.
    /// </summary>
    public UIState CurrentState { get; private set; }
    public UIState PreviousState { get; private set; }

    /// <summary>
    /// Chooses in setupARorVRExperience between a see-through camera with masking (AR) and a skybox
    /// background (VR).
    /// </summary>
    public static bool IS_AR_EXPERIENCE = false;

    /// <summary>
    /// Each reading is stamped with UtcNow when Update reads it, and Update drops entries older
    /// than half a second.
    /// </summary>
    private Queue<KeyValuePair<DateTime, Vector3>> accelerationHistory = new Queue<KeyValuePair<DateTime, Vector3>>();
    /// <summary>
    /// Starts true, so the updateMovingState(true) call in Start returns early and leaves the sleep
    /// timeout unchanged until the first change to still.
    /// </summary>
    private bool isMoving = true;


    private void Awake()
    {
        Instance = this;

        // Both objects must exist in the scene; later layouts call SetActive on them without a
        // null check.
        maskingPlane = GameObject.Find("DepthMaskingPlane");
        maskingPointCloud = GameObject.Find("MaskingPointCloud");

        FloorScanFailed = false;
    }

    /// <summary>
    /// Every non-Blank case calls itself with Blank first, so panels from the previous screen are
    /// hidden before the new ones are shown. A state with no case here, such as AcceptTerms,
    /// changes no panels but is still recorded as CurrentState.
    /// </summary>
    public void LayoutUIForState(UIState state)
    {
        Debug.Log("LayoutUIForState = " + state);

        switch (state)
        {

            // Hides the panels and masking objects listed here. YesNoDialog, ThreeButtonDialog and
            // SixButtonDialog are not hidden, and the tools menu is hidden only if it is showing.
            case UIState.Blank:
                TitleBarUI.Hide();
                ExperienceCodeUI.Hide();
                QRCodeUI.Hide();
                DiscoveryUI.Hide();
                TutorialUI.Hide();
                BaseBarUI.Hide();
                ViewpointsUI.Hide();
                StagesUI.Hide();
                CalibrationUI.Hide();
                ParticipantsUI.Hide();
                StatusBarUI.Hide();
                SpinHeadTriangulationUI.Hide();
                TargetsHeadTriangulationUI.Hide();
                maskingPlane.SetActive(false);
                maskingPointCloud.SetActive(false);
                NoPermissionUI.SetActive(false);
                CrosshairUI.SetActive(false);
                DragNavigation.Hide();
                MarketingUI.Hide();
                NewTutorialUI.Hide();
                UserProfileUI.Hide();
                OKDialog.Hide();
                ScanEnvironmentUI.Hide();
                GoToSpaceUI.Hide();

                // The title is cleared here; the AR and ScanEnvironment layouts set it again
                // afterwards from Settings.IceFileName.
                ApplicationUIState.setTitleBarText("");

                ToolsMenuUI.hideIfNotHidden();

                break;

            case UIState.GoToSpace:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                GoToSpaceUI.Show();
                break;

            // Turns on the plane prefab and puts calibration into ScanningEnvironment. Background
            // alpha 0 selects the solid-colour, see-through camera.
            case UIState.ScanEnvironment:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                if (Settings.IceFileName != null)
                {
                    ApplicationUIState.setTitleBarText(Settings.IceFileName);
                }
                Calibration.Instance.planePrefab.SetActive(true);
                Calibration.CalibrationMethod calibMethod = Calibration.Instance.calibrationMethod;
                Calibration.Instance.setCalibrationState(Calibration.CalibrationState.ScanningEnvironment);
                StatusBarUI.Show(state);
                setBackgroundAlpha(0.0f);
                ScanEnvironmentUI.Show();
                break;

            // The stage delay time is set before the state moves to CalibratingStagePose, and the
            // planes found during scanning are hidden.
            case UIState.InitializeCameras:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                Calibration.CalibrationMethod calibMethod2 = Calibration.Instance.calibrationMethod;
                Calibration.Instance.setCalibratingStageDelayTime();
                Calibration.Instance.setCalibrationState(Calibration.CalibrationState.CalibratingStagePose);
                StatusBarUI.Show(state);
                setBackgroundAlpha(0.0f);
                Calibration.Instance.hideAllPlanes();
                Calibration.Instance.planePrefab.SetActive(false);
                break;

            // Clears entities and calibration, stops any QR scan and turns off landscape rotation.
            // It then starts server and broker discovery on ConnectionManager.
            case UIState.DiscoverConnections:
                LayoutUIForState(UIState.Blank);
                Debug.Log("DiscoverConnections: A");
                resetAppState();
                Debug.Log("DiscoverConnections: B");
                TitleBarUI.Show(state);
                Debug.Log("DiscoverConnections: C");
                if (QRCodeReader.Instance != null)
                {
                    QRCodeReader.Instance.Stop(UIState.Blank);
                }
                Debug.Log("DiscoverConnections: D");
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                // When leaving ARFullscreen the bars were slid away, so reset entries snap them
                // back to their end values on the next Update: title and base to 0, tools to 120,
                // status to statusBarNormalPosition.
                if (this.CurrentState == UIState.ARFullscreen)
                {
                    addUIElementToResetAnimation(createAnimateInfoForSlide(this.TitleBarUI.gameObject, RectTransform.Edge.Top, 0.25f, this.titleBarOffscreenPosition, 0.0f));
                    addUIElementToResetAnimation(createAnimateInfoForSlide(this.BaseBarUI.gameObject, RectTransform.Edge.Bottom, 0.25f, -120.0f, 0.0f));
                    addUIElementToResetAnimation(createAnimateInfoForSlide(this.ToolsMenuUI.gameObject, RectTransform.Edge.Bottom, 0.25f, 0.0f, 120.0f));
                    addUIElementToResetAnimation(createAnimateInfoForSlide(this.StatusBarUI.gameObject, RectTransform.Edge.Top, 0.25f, 0.0f, this.statusBarNormalPosition));
                }
                Debug.Log("DiscoverConnections: E");
                Debug.Log("DiscoverConnections: F");


                DiscoveryUI.Show();
                Debug.Log("DiscoverConnections: G");
                // Server discovery is started before broker discovery.
                IxvoVo.ConnectionManager.Instance.DoServerDiscovery();
                Debug.Log("DiscoverConnections: H");
                IxvoVo.ConnectionManager.Instance.DoBrokerDiscovery();
                Debug.Log("DiscoverConnections: I");
                setBackgroundAlpha(0.0f);
                Debug.Log("DiscoverConnections: J");
                break;

            case UIState.OldTutorial:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                TutorialUI.Show();
                StatusBarUI.Hide();
                break;

            case UIState.NewTutorial:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                NewTutorialUI.Show();
                StatusBarUI.Hide();
                break;

            // No title bar is shown here, and any running QR scan is stopped before the marketing
            // panel appears.
            case UIState.Marketing:
                LayoutUIForState(UIState.Blank);
                if (QRCodeReader.Instance != null)
                {
                    QRCodeReader.Instance.Stop(UIState.Blank);
                }
                MarketingUI.Show();
                StatusBarUI.Hide();
                break;

            // Allows landscape rotation, turns off the gyro and shows the loading indicator.
            // forceTouch restarts the idle timer so Update does not switch straight to fullscreen.
            case UIState.AR:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                if (Settings.IceFileName != null)
                {
                    ApplicationUIState.setTitleBarText(Settings.IceFileName);
                }
                BaseBarUI.Show();
                StatusBarUI.Show(state);
                setupARorVRExperience();
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                Input.gyro.enabled = false;
                // Without this, a last touch more than 3 seconds old would send AR to ARFullscreen
                // on the next frame.
                forceTouch();
                SceneManager.Instance.ShowLoadingIndicator();

                ToolsMenuUI.showIfNotShown();

                //If the user just clicked the hide button, Then slide the buttonbros back to their original positions.
                if (this.CurrentState == UIState.ARFullscreen)
                {
                    // Each slide is the reverse of the ARFullscreen one and takes 0.25 s; on a
                    // 19.5:9 device the title starts at -190 instead of -120.
                    addUIElementToAnimate(createAnimateInfoForSlide(this.TitleBarUI.gameObject, RectTransform.Edge.Top, 0.25f, this.titleBarOffscreenPosition, 0.0f));
                    addUIElementToAnimate(createAnimateInfoForSlide(this.BaseBarUI.gameObject, RectTransform.Edge.Bottom, 0.25f, -120.0f, 0.0f));
                    addUIElementToAnimate(createAnimateInfoForSlide(this.ToolsMenuUI.gameObject, RectTransform.Edge.Bottom, 0.25f, 0.0f, 120.0f));
                    addUIElementToAnimate(createAnimateInfoForSlide(this.StatusBarUI.gameObject, RectTransform.Edge.Top, 0.25f, 0.0f, this.statusBarNormalPosition));
                }
                break;

            // The bars are shown first and then slide over 0.25 s: title from 0 to
            // titleBarOffscreenPosition, base from 0 to -120, tools from 120 to 0 and status from
            // statusBarNormalPosition to 0.
            case UIState.ARFullscreen:
                LayoutUIForState(UIState.Blank);
                StatusBarUI.Show(state);
                setupARorVRExperience();
                TitleBarUI.Show(state);
                BaseBarUI.Show();
                ToolsMenuUI.showIfNotShown();
                addUIElementToAnimate(createAnimateInfoForSlide(this.TitleBarUI.gameObject, RectTransform.Edge.Top, 0.25f, 0.0f, this.titleBarOffscreenPosition));
                addUIElementToAnimate(createAnimateInfoForSlide(this.BaseBarUI.gameObject, RectTransform.Edge.Bottom, 0.25f, 0.0f, -120.0f));
                addUIElementToAnimate(createAnimateInfoForSlide(this.ToolsMenuUI.gameObject, RectTransform.Edge.Bottom, 0.25f, 120.0f, 0.0f));
                addUIElementToAnimate(createAnimateInfoForSlide(this.StatusBarUI.gameObject, RectTransform.Edge.Top, 0.25f, this.statusBarNormalPosition, 0.0f));
                break;

            case UIState.Viewpoints:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(UIState.Viewpoints);
                BaseBarUI.Show();
                ViewpointsUI.Show();
                StatusBarUI.Show(state);
                // Shows the message for 1 second with force set to true.
                displayInfo("Loading Stages and Viewpoints...", 1, true);
                break;

            case UIState.Stages:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                BaseBarUI.Show();
                StagesUI.Show();
                StatusBarUI.Show(state);
                displayInfo("Loading Stages and Viewpoints...", 1, true);
                break;

            case UIState.Calibration:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                CalibrationUI.Show();
                StatusBarUI.Show(state);
                break;

            case UIState.Participants:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                BaseBarUI.Show();
                ParticipantsUI.Show();
                StatusBarUI.Hide();
                break;

            // The no-permission screen is a plain GameObject, so it is activated directly rather
            // than through a Show method.
            case UIState.NoPermission:
                LayoutUIForState(UIState.Blank);
                NoPermissionUI.SetActive(true);
                break;

            case UIState.Crosshairs:
                LayoutUIForState(UIState.Blank);
                TitleBarUI.Show(state);
                StatusBarUI.Show(state);
                CrosshairUI.SetActive(true);
                break;
            case UIState.UserProfile:

                // The Blank layout runs only inside this branch, so when there is no multiplayer
                // id the screen already showing stays as it is.
                if ((IxvoVo.Multiplayer.MultiplayerManager.Instance != null) && (IxvoVo.Multiplayer.MultiplayerManager.Instance.getUniqueSelfId() != 0))
                {
                    LayoutUIForState(UIState.Blank);
                    TitleBarUI.Show(state);
                    BaseBarUI.Show();
                    UserProfileUI.Show();
                }
                else
                {
                    // With no multiplayer id the profile screen is not shown. CurrentState and
                    // PreviousState are left as they were.
                    return;
                }
                break;

            // Like DiscoverConnections, this clears entities and calibration, but it starts no
            // discovery.
            case UIState.EnterExperienceCode:
                LayoutUIForState(UIState.Blank);
                resetAppState();
                TitleBarUI.Show(state);
                ExperienceCodeUI.Show();
                setBackgroundAlpha(0.0f);
                break;
            case UIState.ScanQRCode:
                LayoutUIForState(UIState.Blank);
                resetAppState();
                TitleBarUI.Show(state);
                QRCodeUI.Show();
                setBackgroundAlpha(0.0f);
                break;
        }
        // Skipping Blank keeps the nested Blank calls from overwriting the history; going from AR
        // to ARFullscreen leaves PreviousState as AR and CurrentState as ARFullscreen.
        if (state != UIState.Blank)
        {

            this.PreviousState = this.CurrentState;
            this.CurrentState = state;
        }

    }

    /// <summary>
    /// Restarts the 3-second idle countdown that Update uses to enter fullscreen.
    /// </summary>
    public void forceTouch()
    {
        lastTouchTime = Time.time;
    }

    /// <summary>
    /// The idle timer is also restarted, so the ignored tap does not leave an old timestamp behind.
    /// </summary>
    public void ignoreThisTouch()
    {
        forceTouch();
        ignoreFirstTouch = true;
    }

    /// <summary>
    /// The start and end times come from Time.time now, so the slide begins on the next Update. The
    /// size is fixed at the current height for top or bottom edges, or the current width for left
    /// or right edges, so only the inset moves. For any other edge both sizes stay 0.
    /// </summary>
    private AnimateInfo createAnimateInfoForSlide(GameObject go, RectTransform.Edge edge, float duration, float startInset, float endInset)
    {
        AnimateInfo ai = new AnimateInfo();
        ai.rect = go.GetComponent<RectTransform>();
        ai.edge = edge;
        ai.startTime = Time.time;
        ai.endTime = Time.time + duration;
        ai.type = AnimateInfoType.InsetAndSize;

        if (edge == RectTransform.Edge.Top || edge == RectTransform.Edge.Bottom)
        {
            ai.startSize = ai.rect.rect.height;
            ai.endSize = ai.rect.rect.height;
        }
        else if (edge == RectTransform.Edge.Left || edge == RectTransform.Edge.Right)
        {
            ai.startSize = ai.rect.rect.width;
            ai.endSize = ai.rect.rect.width;
        }
        ai.startInset = startInset;
        ai.endInset = endInset;

        return ai;
    }

    /// <summary>
    /// Destroys all entities, resets calibration, clears the title and turns the
    /// SemiTransparentPass on the main camera back on, in that order.
    /// </summary>
    private void resetAppState()
    {
        Debug.Log("resetAppState: A");
        EntityManager.Instance.DestroyEverything();
        Debug.Log("resetAppState: B");
        Calibration.Instance.resetCalibration();
        Debug.Log("resetAppState: C");
        ApplicationUIState.setTitleBarText("");
        Debug.Log("resetAppState: D");
        ClientChooser.getMainCamera().GetComponent<SemiTransparentPass>().enabled = true;
        Debug.Log("resetAppState: E");
    }
    /// <summary>
    /// True gives alpha 0, the see-through AR background; false gives alpha 1, the skybox.
    /// </summary>
    public void enableARCamera(bool enable)
    {
        if (enable == true)
        {
            setBackgroundAlpha(0.0f);
        }
        else
        {
            setBackgroundAlpha(1.0f);
        }
    }
    /// <summary>
    /// The point cloud is turned off first and turned back on only for an AR experience with the
    /// bubble mask setting on. A VR experience leaves the masking plane as it was.
    /// </summary>
    public void setupARorVRExperience()
    {
        maskingPointCloud.SetActive(false);
        if (IS_AR_EXPERIENCE)
        {
            maskingPlane.SetActive(true);
            if(Settings.isBubbleMaskEnabled)
            {
                maskingPointCloud.SetActive(true);
            }
            setBackgroundAlpha(0.0f);
        }
        else
        {
            setBackgroundAlpha(1.0f);
        }
    }

    /// <summary>
    /// Only exactly 1.0 selects the skybox; any other value selects a solid colour with that alpha,
    /// so 0.5 would still log "AR Experience".
    /// </summary>
    private void setBackgroundAlpha(float a)
    {
        Debug.Log(a == 1.0f ? "VR Experience" : "AR Experience");
        var cam = ClientChooser.getMainCamera().GetComponent<Camera>();
        if (a == 1.0f)
        {
            cam.clearFlags = CameraClearFlags.Skybox; //VR Experience
        }
        else
        {
            cam.clearFlags = CameraClearFlags.SolidColor; //AR Experience
        }
        var color = cam.backgroundColor;
        color.a = a;
        cam.backgroundColor = color;
    }

    /// <summary>
    /// Starts in portrait only, in full screen and with the keyboard input field hidden. The notch
    /// adjustment runs before the first layout, because the slide offsets are read when each slide
    /// is created.
    /// </summary>
    void Start()
    {
        Screen.fullScreen = true;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.orientation = ScreenOrientation.AutoRotation;
        TouchScreenKeyboard.hideInput = true;

        if (Settings.aspectRatio == ClientChooser.AspectRatioDevice.Mobile_AspectRatio_19Point5x9)
        {
            AdjustForIPhoneX();
        }

        updateMovingState(true);

        SetInitialState();

        // The offline warning is skipped for the Android VR client, and its OK callback does
        // nothing.
        if ((ClientChooser.GetClientType() != ClientChooser.ClientType.ANDROID_VR) && (Application.internetReachability == NetworkReachability.NotReachable))
        {
            ApplicationUIState.showOKDialog("No Internet Detected", @"Please connect to the internet, then relaunch IxvoVo", () => { return; });
        }
    }

    void OnEnable()
    {
    }

    private void SetInitialState()
    {
        // If marketing has already been completed, the first screen is DiscoverConnections;
        // otherwise it is Marketing.
        if (MarketingUI.HasCompletedMarketing() == true)
        {
            // Skip marketing, we've already done it
            SetTutorialState();
        }
        else
        {
            // No marketing, go ahead and show it
            LayoutUIForState(UIState.Marketing);
        }
    }

    /// <summary>
    /// Only lays out DiscoverConnections.
    /// </summary>
    public void SetTutorialState()
    {
        LayoutUIForState(UIState.DiscoverConnections);
    }

    /// <summary>
    /// Defaults for the notch offset and the bar positions; AdjustForIPhoneX changes the bar
    /// positions from -120 to -190 and from 120 to 190.
    /// </summary>
    private float notchSize = 70;
    private float titleBarOffscreenPosition = -120;
    private float statusBarNormalPosition = 120;
    /// <summary>
    /// Runs once, from Start. A second call would shift every value and panel by another 70.
    /// </summary>
    private void AdjustForIPhoneX()
    {
        //offsets for notch on iphone x
        titleBarOffscreenPosition = titleBarOffscreenPosition - notchSize;
        statusBarNormalPosition = statusBarNormalPosition + notchSize;
        TitleBarUI.AdjustForIPhoneX(notchSize);
        RectTransform sbTransform = StatusBarUI.GetComponent<RectTransform>();
        if (sbTransform != null)
        {
            // Puts the status bar 190 from the top edge and keeps its height.
            sbTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 120 + notchSize, sbTransform.rect.height);
        }
        ShiftDown(DiscoveryUI.gameObject, notchSize);
        ShiftDown(ExperienceCodeUI.gameObject, notchSize);
        ShiftDown(QRCodeUI.gameObject, notchSize);
        ShiftDown(ParticipantsUI.gameObject, notchSize);
        ShiftDown(StagesUI.gameObject, notchSize);
        ShiftDown(ViewpointsUI.gameObject, notchSize);
    }

    /// <summary>
    /// Lowers only the top edge by the amount, leaving the bottom where it is; objects without a
    /// RectTransform are left alone.
    /// </summary>
    private void ShiftDown(GameObject go, float amount)
    {
        RectTransform rt = go.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.offsetMax = new Vector2(rt.offsetMax.x, rt.offsetMax.y - amount);
        }
    }

    /// <summary>
    /// Static, so the queue outlives any instance and is shared by all of them; add and remove are
    /// both done under a lock on the list.
    /// </summary>
    private static List<AnimateInfo> uiElementsToAnimate = new List<AnimateInfo>();

    public static void addUIElementToAnimate(AnimateInfo info)
    {
        lock (uiElementsToAnimate)
        {
            uiElementsToAnimate.Add(info);
        }
    }

    /// <summary>
    /// One queued slide for a RectTransform, moved with SetInsetAndSizeFromParentEdge from a start
    /// inset and size to an end inset and size between two Time.time values.
    /// </summary>
    public class AnimateInfo
    {
        internal RectTransform rect;
        internal float startTime;
        internal float endTime;
        internal AnimateInfoType type;
        internal RectTransform.Edge edge;
        internal float startInset;
        internal float endInset;
        internal float startSize;
        internal float endSize;

        public AnimateInfo() { }

        /// <summary>
        /// Returns true once finished. For a slide from 10.0 to 10.25, at time 10.1 t is 0.4 and
        /// inset and size are eased with SmoothStep. At t of 1 or more the exact end values are
        /// set, so the last frame lands on the target.
        /// </summary>
        internal bool animate()
        {
            bool completed = false;

            float t = (Time.time - startTime) / (endTime - startTime);
            if (t >= 1.0f)
            {
                completed = true;
            }

            switch (type)
            {
                case AnimateInfoType.InsetAndSize:
                    if (t >= 1.0f)
                    {
                        rect.SetInsetAndSizeFromParentEdge(edge, endInset, endSize);
                    }
                    else
                    {
                        float inset = Mathf.SmoothStep(startInset, endInset, t);
                        float size = Mathf.SmoothStep(startSize, endSize, t);
                        rect.SetInsetAndSizeFromParentEdge(edge, inset, size);
                    }
                    break;

            }
            return completed;
        }
        /// <summary>
        /// Jumps straight to the end values and always returns true, so each entry is removed after
        /// one Update.
        /// </summary>
        internal bool reset()
        {
            bool completed = true;
            switch (type)
            {
                case AnimateInfoType.InsetAndSize:
                    rect.SetInsetAndSizeFromParentEdge(edge, endInset, endSize);
                    break;

            }

            return completed;
        }
    }

    private static List<AnimateInfo> uiElementsToReset = new List<AnimateInfo>();

    /// <summary>
    /// Entries here skip the animation, and Update applies them in the same frame.
    /// </summary>
    public static void addUIElementToResetAnimation(AnimateInfo info)
    {
        lock (uiElementsToReset)
        {
            uiElementsToReset.Add(info);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The list is walked backwards so RemoveAt does not skip the entry after a removed one.
        // Reset entries are handled after animated ones, so for the same RectTransform the reset
        // wins that frame.
        if (uiElementsToAnimate.Count > 0)
        {
            lock (uiElementsToAnimate)
            {
                for (int i = uiElementsToAnimate.Count - 1; i >= 0; i--)
                {
                    if (uiElementsToAnimate[i].animate() == true)
                    {
                        uiElementsToAnimate.RemoveAt(i);
                    }
                }
            }
        }
        if (uiElementsToReset.Count > 0)
        {
            lock (uiElementsToReset)
            {
                for (int i = uiElementsToReset.Count - 1; i >= 0; i--)
                {
                    if (uiElementsToReset[i].reset() == true)
                    {
                        uiElementsToReset.RemoveAt(i);
                    }
                }
            }
        }
        // Nuanced: there are situations where we noticed we're not getting touches
        // We handle this slightly differently based upon the current state
        // The idea is do whatever allows us to back out of those situations and
        // get back to a stable state where we are getting touches

        //If none of the following screens are currently open- TitleBar, OKDialog, SixButtonDialog, YesNoDialog, ThreeButtonDialog, DragNavigation
        if (TitleBarUI.optionsOpen==false && this.OKDialog.isActiveAndEnabled==false && this.SixButtonDialog.isActiveAndEnabled==false && this.YesNoDialog.isActiveAndEnabled==false && this.ThreeButtonDialog.isActiveAndEnabled==false && !DragNavigation.isEngaged())
        {
            //If the Debug Menu is OPEN and we are currently on an AR screen, or the debug menu is CLOSED
            if ((PerformanceOptionsUI.isActiveAndEnabled && CurrentState == UIState.AR) || !PerformanceOptionsUI.isActiveAndEnabled)
            {
                bool oculus = false;
                if (Input.touchCount > 0 || oculus)
                {

                    // Only the first touch is examined; other fingers are ignored.
                    Touch touch = Input.GetTouch(0);

                    if (touch.phase == TouchPhase.Ended)
                    {
                        if (ignoreFirstTouch == false)
                        {
                            if (!ignoreTouchOnOtherUI)
                            {
                                Vector2 p = touch.position;
                                // Unity touch positions start at the bottom left. On a
                                // 2436-pixel-high display only taps with y between 120 and 2316 go
                                // fullscreen, so taps on the top and bottom 120-pixel bands do
                                // not.
                                if (this.CurrentState == UIState.AR && p.y > 120.0f && p.y < Screen.currentResolution.height - 120)
                                {
                                    this.LayoutUIForState(UIState.ARFullscreen);
                                }
                                else if (this.CurrentState == UIState.ARFullscreen)
                                {
                                    this.LayoutUIForState(UIState.AR);
                                }
                            }
                        }
                        // Both flags are cleared at every touch end, whether or not they blocked
                        // the toggle.
                        ignoreFirstTouch = false;
                        ignoreTouchOnOtherUI = false;
                    }

                    // Any frame with a touch, in any phase, restarts the idle timer.
                    forceTouch();
                }
                else if (Time.time > lastTouchTime + 3.00f)
                {
                    if (this.CurrentState == UIState.AR)
                    {
                        this.LayoutUIForState(UIState.ARFullscreen);
                    }
                }
            }
            else
            {
                // Refreshing the timer while the performance options are open outside AR means the
                // 3-second countdown starts again only after they close.
                forceTouch();
            }
        }
        else
        {
            // The same applies while any dialog, the title bar options or drag navigation is
            // engaged.
            forceTouch();
        }

        try
        {
            // If reading the events throws ArgumentException, the rest of this frame's readings
            // are dropped.
            foreach (AccelerationEvent e in Input.accelerationEvents)
            {
                accelerationHistory.Enqueue(
                    new KeyValuePair<DateTime, Vector3>(DateTime.UtcNow, e.acceleration));
            }
        }
        catch (System.ArgumentException)
        {
        }

        // Keeps only readings from the last 0.5 s.
        while (accelerationHistory.Count > 0 && (DateTime.UtcNow - accelerationHistory.Peek().Key).TotalSeconds > 0.5)
        {
            accelerationHistory.Dequeue();
        }

        Vector3 avgAcceleration = Vector3.zero;
        foreach (var e in accelerationHistory)
        {
            avgAcceleration += e.Value;
        }
        Vector3 avgAcc = Vector3.zero;
        if (accelerationHistory.Count > 0)
        {
            avgAcc = avgAcceleration / accelerationHistory.Count;
        }
        // At rest the accelerometer reads about 1 g. An average of magnitude 1.005 counts as still
        // and 1.02 as moving. With no samples the average is zero and |0 − 1| = 1, so it counts as
        // moving.
        updateMovingState(Math.Abs(avgAcc.magnitude - 1.0f) > 0.01f);
    }

    /// <summary>
    /// Acts only on a change. Moving sets the screen to never sleep, and still hands the sleep
    /// timeout back to the system setting.
    /// </summary>
    private void updateMovingState(bool isMoving)
    {
        if (this.isMoving == isMoving)
        {
            return;
        }
        this.isMoving = isMoving;
        Screen.sleepTimeout = isMoving ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }


    /// <summary>
    /// All three overloads pass force as true; only the last one lets the caller choose it.
    /// </summary>
    public void displayInfo(string infoTextString, float secs)
    {
        displayInfo(infoTextString, secs, true);
    }

    public void displayInfo(string infoTextString)
    {
        displayInfo(infoTextString, DefaultStatusShowSeconds, true);
    }

    public void displayInfo(string infoTextString, float secs, bool force)
    {
        StatusBarUI.displayInfo(infoTextString, secs, force);
    }

    public void SetTitleBarText(string newText)
    {
        TitleBarUI.SetTitleText(newText);
    }

    public void refreshExperienceConnectionsList()
    {
        DiscoveryUI.refreshExperienceConnectionsList();
    }

    /// <summary>
    /// Reset to false in Awake; when true, ScenePartiallyReady shows the switch-views dialog.
    /// </summary>
    public bool FloorScanFailed { get; set; }

    /// <summary>
    /// Scene processing starts only after the OK dialog is dismissed. The coroutine runs on this
    /// MonoBehaviour, so it stops if this object is disabled or destroyed.
    /// </summary>
    public void FinishHeadTriangulation(string title, string message)
    {
        this.displayInfo("Finished");
        ApplicationUIState.showOKDialog(title, message, () =>
        {
            StartCoroutine(Calibration.Instance.processQueueAndShowScene());
        });
    }

    public void ScenePartiallyReady()
    {
        if (FloorScanFailed == true)
        {
            SwitchViewsDialog.SetActive(true);
        }
    }
}
