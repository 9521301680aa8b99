/*
 * Aligns the device camera with the shared world through a calibration state machine.
 * setupCameraHierarchy nests a chain of transform objects from EntityManager: the camera's root,
 * then the calibrate-to-WS, yardstick-correction, center-reposition, virtual-camera, viewpoint and
 * stage objects, under the ICEscapes origin. Calibration then rotates and translates the
 * calibrate-to-WS object so the captured camera pose becomes the origin. setCalibrationState runs
 * each state's entry actions and stamps the change time. Update polls the current state every
 * frame, reading the compass, touches and camera pose, and most branches queue one next state that
 * is applied at the end of the frame. Once a position is captured, the spin-offset step starts
 * scene processing and waits for stage data before it places the stage object and returns to
 * NormalRunning. The class also fills scroll lists of stages and calibration markers with
 * thumbnail buttons.
 */
using System.Collections;
using System.Collections.Generic;
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class Calibration : MonoBehaviour {
    /// <summary>
    /// Instantiated once per stage, viewpoint or marker in captureThumbnails. Its children must
    /// hold at least two Text components (name, then index) and a Button.
    /// </summary>
    public GameObject GenericCalibrationButtonPrefab;
    /// <summary>
    /// Activated on entering ScanningEnvironment and deactivated in foundFloorButtonClicked.
    /// </summary>
    public GameObject planePrefab;
    /// <summary>
    /// Instantiated lazily the first time fillVRDestinationsList runs, then reused for the "none
    /// available" message.
    /// </summary>
    public GameObject NoneAvailableTextPrefab;
    /// <summary>
    /// Instantiated lazily and parented to the camera on entering CalibratingFeatureLine.
    /// </summary>
    public GameObject featureLineGuidePrefab;
    public GameObject crosshairsGuidePrefab;
    public GameObject calibrationMarkerPrefab;
    /// <summary>
    /// Used for the pulsing warning arrow placed 4 units in front of the camera during feature-line
    /// calibration.
    /// </summary>
    public GameObject ArrowPrefab;
    public GameObject clickCircleMarkerPrefab;
    public GameObject clickArrowMarkerPrefab;
    public GameObject PointerStickPrefab;
    public GameObject VRUICanvasPrefab;
    /// <summary>
    /// Shown on entering ScanningEnvironment. Start hides it on iOS and Android AR clients.
    /// </summary>
    public GameObject scanEnvPanel;

    /// <summary>
    /// Scroll for the calibration-marker list (type -1 in fillVRDestinationsList). Shown on
    /// CalibratingListOfMarkers and hidden on the info and start screens.
    /// </summary>
    public GameObject calibrationScroll;
    public GameObject calibrationInfoStart;

    /// <summary>
    /// Parent for the marker buttons. fillVRDestinationsList destroys its children and resizes its
    /// height for each rebuild.
    /// </summary>
    public GameObject calibrationScrollPane;

    public GameObject debugHeading;

    private GameObject foundFloorButton;
    private Vector3 hitPosition = Vector3.zero;
    private Quaternion hitRotation = Quaternion.identity;
    private string dump = "";

    /// <summary>
    /// Stage and viewpoint scroll objects. fillVRDestinationsList looks them up by name only while
    /// they are null, then keeps them cached.
    /// </summary>
    private GameObject vpDestScroll;
    private GameObject vpDestScrollPane;
    private GameObject stDestScroll;
    private GameObject stDestScrollPane;
    private GameObject noStagesOrViewpointsObject;
    internal const string RECALIBRATE_MESSAGE = "Would you like to recalibrate?\n\nIf you are with other people, use the same points when prompted.";

    /// <summary>
    /// Singleton reference assigned in Awake through publicAwake. If several instances wake, the
    /// last one wins.
    /// </summary>
    public static Calibration Instance {
        get;
        private set;
    }

    /// <summary>
    /// Yaw-only camera heading stored by captureCurrentPositionAsOrigin.
    /// assignCalibrationDirectionBasedOnVector applies its inverse again, so the capture must run
    /// before it.
    /// </summary>
    private Quaternion cameraQ = Quaternion.identity;
    /// <summary>
    /// Negated camera x and z plus the negated floor height, stored by
    /// captureCurrentPositionAsOrigin and re-applied as the translation in
    /// assignCalibrationDirectionBasedOnVector.
    /// </summary>
    private Vector3 originPosition = Vector3.zero;
    /// <summary>
    /// Camera world position recorded right after the origin is captured.
    /// </summary>
    private Vector3 firstPosition = Vector3.zero;
    public Vector3 LAST_CALIBRATION_POS = Vector3.zero;
    public Quaternion LAST_CALIBRATION_ROT = Quaternion.identity;
    private List<GameObject> planes = new List<GameObject>();
    /// <summary>
    /// SetCalibrationStateFromCalibrationMethod maps each method to its first state. Stand2Places
    /// and both OnePlaceDirection methods go to CalibratingStandOrigin, and FloorOnly goes to
    /// CalibratingOnePositionAndFloor. OnePlaceCrosshairs is not mapped there;
    /// foundFloorButtonClicked switches it to CalibratingCrosshairs.
    /// </summary>
    public enum CalibrationMethod {
        OnePlaceDirectionPicture, OnePlaceDirectionFeatureLine, Click2Points, Stand2Places, OnePlaceMagneticNorth, OnePlaceCrosshairs, ClickYardstick, FloorOnly, RedoZOnly
    }
    public CalibrationMethod calibrationMethod = CalibrationMethod.OnePlaceDirectionFeatureLine;
    /// <summary>
    /// Key into EntityManager's yardsticks, and the yardstick name sent to the server.
    /// </summary>
    public const string DEFAULT_FIRST_YARDSTICK = "#FIRST_YARDSTICK#";
    /// <summary>
    /// Used when the floor scan failed: findLowestPlane returns -1.5, so the capture adds 1.5 to
    /// the camera's height. Windowed clients also place the camera 1.5 up after the stage pose is
    /// set.
    /// </summary>
    private const float DEFAULT_HEIGHT = 1.5f;
    /// <summary>
    /// Set by FloorScanFinished(false) and cleared on entering ScanningEnvironment. While set, the
    /// floor height and the direction fall back to fixed values.
    /// </summary>
    private bool floorScanFailed = false;
    /// <summary>
    /// Camera world position recorded when a calibration position is fixed. The spin-offset step
    /// reads it for magnetic-north calibration.
    /// </summary>
    public static Vector3 CALIBRATION_POSITION = Vector3.zero;
    /// <summary>
    /// One-shot flag raised by setCalibrationWorldPosition. Update stays in
    /// CalibratingSpinPositionOffset until it is true, then clears it.
    /// </summary>
    private static bool spinLocationCaptured = false;

    /// <summary>
    /// Seconds to wait for stage data, counted both from ConnectionManager's request time and from
    /// setCalibratingStageDelayTime.
    /// </summary>
    private const float WaitForStageToComeTime = 3.0f;
    /// <summary>
    /// Deadline (Time.time plus 3 s) for the stage-pose step. It is only honoured while
    /// calibratingStageUseDelay is set.
    /// </summary>
    private static float calibratingStagePoseTime = (float)0.0;
    private static bool calibratingStageUseDelay = false;

    /// <summary>
    /// Update handles only some of these states each frame. States such as CalibratingClickOrigin
    /// or CalibratingYardstickStart get only their entry actions in setCalibrationState.
    /// </summary>
    public enum CalibrationState {
        NormalRunning,
        ScanningEnvironment,
        CalibratingOnePositionAndFloor,
        CalibratingListOfMarkers,
        CalibratingStartInfoScreen,
        CalibratingOnePositionAndMagneticNorthStart,
        CalibratingOnePositionAndMagneticNorthReading,
        CalibratingOnePositionAndMagneticNorthStartQuick,
        CalibratingOnePositionAndMagneticNorthReadingQuick,
        CalibratingOnePositionAndMagneticNorth,
        CalibratingSpinPositionOffset,
        CalibratingStagePose,
        CalibratingStandOrigin,
        CalibratingStand2ndPoint,
        CalibratingClickOrigin,
        CalibratingClick2ndPoint,
        CalibratingFeatureLine,
        CalibratingCapturePicture,
        CalibratingUsePicture,
        CalibratingCrosshairs,
        CalibratingYardstickStart,
        CalibratingYardstickEnd,
        CalibratingZHeight,
        WaitingToConnect
    };

    /// <summary>
    /// Static, so every instance and outside code share one state. Within this class it is written
    /// only by setCalibrationState.
    /// </summary>
    public static CalibrationState calibrationState = CalibrationState.NormalRunning;
    private static int CALIBRATING_SAMPLES = 1;


    /// <summary>
    /// On entering ScanningEnvironment, setCalibrationState uses this phase to choose
    /// calibrationMethod, or, for Reconnecting, to start showing the scene straight away.
    /// </summary>
    public enum CalibrationEngagementPhase {
        EngageCalibrationFromComputerMonitor,
        EngageCalibrationFromYardstickPosition,
        ChooseYourOwnCalibrationMethod,
        LoadingOfflineFile,
        Reconnecting
    }
    public static CalibrationEngagementPhase calibrationPhase = CalibrationEngagementPhase.EngageCalibrationFromComputerMonitor;


    public static bool hasEverCalibrated = false;
    private GameObject yardstickMarkerOrigin;
    private GameObject yardstickMarker2ndPoint;
    private GameObject calibrationMarkerOrigin;
    private GameObject calibrationMarker2ndPoint;
    private float calibrateStartTime;
    private bool sceneHasBeenLoaded;
    /// <summary>
    /// Skybox saved in Start and restored by connectToRelayToReceiveData.
    /// </summary>
    private Material DefaultSkyBox;
    /// <summary>
    /// Time until which recaptureMagneticNorth keeps re-reading the compass before it returns to
    /// NormalRunning; it is 1 s after the call.
    /// </summary>
    private float recaptureQuickReadingTime;
    /// <summary>
    /// Set by foundFloorButtonClicked while magnetic-north calibration is running. On the next
    /// magnetic-north frame it makes Update parent the camera, finish the read and clear the flag.
    /// </summary>
    private bool lastQuickRead;
    private bool recaptureQuickRead;

    /// <summary>
    /// Registers this instance as the singleton; Awake also calls it.
    /// </summary>
    public void publicAwake() {
        Instance = this;
    }

    /// <summary>
    /// Records the position and raises spinLocationCaptured, which unblocks the spin-offset step in
    /// Update.
    /// </summary>
    public static void setCalibrationWorldPosition(Vector3 calibrationPosition) {
        CALIBRATION_POSITION = calibrationPosition;
        spinLocationCaptured = true;
    }

    private void Awake() {
        publicAwake();
    }

    /// <summary>
    /// After a successful scan it returns the camera's own y, so the capture cancels it exactly.
    /// For example, camera y 1.2 gives an offset of -1.2. After a failed scan it returns -1.5
    /// whatever the input is.
    /// </summary>
    private float findLowestPlane(float initialY) {
        if (floorScanFailed) {
            return -DEFAULT_HEIGHT;
        } else {
            float height = initialY;
            return height;
        }
    }

    /// <summary>
    /// Picks the horizontal direction to calibrate to: world +Z after a failed scan, otherwise the
    /// camera's forward. It drops y and normalizes before passing the result to the public
    /// overload.
    /// </summary>
    void assignCalibrationDirectionBasedOnVector(CalibrationState nextState = CalibrationState.CalibratingSpinPositionOffset) {
        Vector3 calibrationDirection;
        if (floorScanFailed) {
            calibrationDirection = Vector3.forward;
        } else {
            calibrationDirection = ClientChooser.getMainCamera().transform.forward;
        }
        calibrationDirection.y = 0;
        calibrationDirection.Normalize();
        assignCalibrationDirectionBasedOnVector( calibrationDirection, nextState);
    }

    /// <summary>
    /// Rebuilds the calibrate-to-WS transform from the stored cameraQ and originPosition plus the
    /// yaw of the given vector. The vector is first expressed in the ICEscapes origin's local
    /// space. The heading is the angle from +Z, negated when x is positive. For example, (1,0,0)
    /// gives acos(0) = π/2, and x &gt; 0 makes it -90°. It then fixes the world position and
    /// changes state.
    /// </summary>
    public void assignCalibrationDirectionBasedOnVector(Vector3 vector, CalibrationState nextState = CalibrationState.CalibratingSpinPositionOffset) {
        vector = ICEscapesManager.Instance.getIceScapesOriginObject().transform.InverseTransformDirection(vector);

        float vectorHeading = Mathf.Acos(Vector3.Dot(new Vector3(0, 0, 1), vector));
        if (Vector3.Dot(new Vector3(1, 0, 0), vector) > 0) {
            vectorHeading = -vectorHeading;
        }


        GameObject camCalObject = EntityManager.Instance.getCamCalibrateToWSObject();

        // The object is zeroed first so repeated calls do not stack rotations and translations.
        camCalObject.transform.localPosition = Vector3.zero;
        camCalObject.transform.localRotation = Quaternion.identity;

        Debug.Log("vectorHeading = "+ vectorHeading +" "+ vector);
        camCalObject.transform.Rotate(new Vector3(0, vectorHeading * Mathf.Rad2Deg, 0));

        // Undoes the camera yaw captured at origin time. The translation below is then applied in
        // the rotated local frame.
        camCalObject.transform.Rotate(Quaternion.Inverse(cameraQ).eulerAngles);

        camCalObject.transform.Translate(originPosition);

        // Raising the spin flag and changing to CalibratingSpinPositionOffset in the same call
        // lets Update's spin block act in that same frame.
        setCalibrationWorldPosition(ClientChooser.getMainCamera().transform.position);

        setCalibrationState(nextState);
    }

    /// <summary>
    /// Zeroes the local position and rotation of the eight hierarchy objects. Parenting is left
    /// unchanged, so it undoes every calibration offset at once.
    /// </summary>
    public void resetCameraObjects() {
        Debug.Log("Reseting camera objects.");

        GameObject camCalToWS = EntityManager.Instance.getCamCalibrateToWSObject();
        GameObject VCT_GO = EntityManager.Instance.getVirtualCameraTransformGameObject();
        GameObject SGO = EntityManager.Instance.getStageGameObject();
        GameObject VP_GO = EntityManager.Instance.getViewpointGameObject();
        GameObject camYardstickCorrectionObject = EntityManager.Instance.getCamYardstickCorrectionObject();
        GameObject camCenterRepositionObject = EntityManager.Instance.getCamCenterRepositionObject();
        GameObject camCalibrateToWSAdvancedObject = EntityManager.Instance.getCamCalibrateToWSAdvancedObject();
        GameObject camCalibrationMarkerObject = EntityManager.Instance.getCamCalibrationMarkerObject();

        VCT_GO.transform.localPosition = Vector3.zero;
        VCT_GO.transform.localRotation = Quaternion.identity;

        camCalToWS.transform.localPosition = Vector3.zero;
        camCalToWS.transform.localRotation = Quaternion.identity;

        VP_GO.transform.localPosition = Vector3.zero;
        VP_GO.transform.localRotation = Quaternion.identity;

        SGO.transform.localPosition = Vector3.zero;
        SGO.transform.localRotation = Quaternion.identity;

        camYardstickCorrectionObject.transform.localPosition = Vector3.zero;
        camYardstickCorrectionObject.transform.localRotation = Quaternion.identity;

        camCenterRepositionObject.transform.localPosition = Vector3.zero;
        camCenterRepositionObject.transform.localRotation = Quaternion.identity;

        camCalibrateToWSAdvancedObject.transform.localPosition = Vector3.zero;
        camCalibrateToWSAdvancedObject.transform.localRotation = Quaternion.identity;

        camCalibrationMarkerObject.transform.localPosition = Vector3.zero;
        camCalibrationMarkerObject.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Logs each transform from the camera up to the root with its local pose.
    /// </summary>
    public void printCameraHierarchy() {
        Transform current = ClientChooser.getMainCamera().transform;
        while (current != null) {
            Debug.Log(current.gameObject.name + " " + current.localPosition + " " + current.localRotation);
            current = current.parent;
        }
    }

    /// <summary>
    /// Zeroes every link first, then nests them bottom-up. Because SetParent uses
    /// worldPositionStays false, each object keeps its zeroed local pose and the camera starts with
    /// no offset.
    /// </summary>
    public void setupCameraHierarchy() {
        resetCameraObjects();

        GameObject camCalToWS = EntityManager.Instance.getCamCalibrateToWSObject();
        GameObject VCT_GO = EntityManager.Instance.getVirtualCameraTransformGameObject();
        GameObject SGO = EntityManager.Instance.getStageGameObject();
        GameObject VP_GO = EntityManager.Instance.getViewpointGameObject();
        GameObject camYardstickCorrectionObject = EntityManager.Instance.getCamYardstickCorrectionObject();
        GameObject camCenterRepositionObject = EntityManager.Instance.getCamCenterRepositionObject();

        // It is the camera's topmost ancestor that is reparented, so any rig above the camera
        // moves with it.
        ClientChooser.getMainCamera().transform.root.SetParent(camCalToWS.transform, false);
        camCalToWS.transform.SetParent(camYardstickCorrectionObject.transform, false);

        camYardstickCorrectionObject.transform.SetParent(camCenterRepositionObject.transform, false);

        camCenterRepositionObject.transform.SetParent(VCT_GO.transform, false);

        VCT_GO.transform.SetParent(VP_GO.transform, false);

        VP_GO.transform.SetParent(SGO.transform, false);


        GameObject iceScapesOrigin = ICEscapesManager.Instance.getIceScapesOriginObject();
        SGO.transform.SetParent(iceScapesOrigin.transform, false);
    }    

    /// <summary>
    /// Returns a yaw-only rotation for where the device points. If the camera's up is more vertical
    /// than its forward, the device is held upright and forward is used. Otherwise the device is
    /// tipped toward flat and its up vector stands in for the heading. For example, a phone lying
    /// face-up has forward (0,-1,0), so its up is used.
    /// </summary>
    private Quaternion calculateCameraQuaternion() {
        Transform mainCameraTransform = ClientChooser.getMainCamera().transform;
        Vector3 direction;
        if (Mathf.Abs(mainCameraTransform.up.y) > Mathf.Abs(mainCameraTransform.forward.y)) {
            direction = mainCameraTransform.forward;
        } else {
            direction = mainCameraTransform.up;
        }
        direction.y = 0f;
        direction.Normalize();
        Quaternion quaternionNotFlat = Quaternion.LookRotation(direction, Vector3.up);

        return quaternionNotFlat;
    }


    GameObject arrowWarning = null;
    /// <summary>
    /// Creates the arrow under the camera on first use and activates it on every call.
    /// hideArrowWarning therefore creates it too if it does not exist yet.
    /// </summary>
    private GameObject getArrowWarning() {
        if (arrowWarning == null) {
            arrowWarning = GameObject.Instantiate(ArrowPrefab);

            arrowWarning.transform.SetParent(ClientChooser.getMainCamera().transform, false);
            arrowWarning.transform.localPosition = new Vector3(0f, 0f, 4f);
            arrowWarning.transform.localRotation = Quaternion.identity;
        }
        arrowWarning.SetActive(true);
        return arrowWarning;
    }
    private void hideArrowWarning() {
        getArrowWarning().SetActive(false);
    }
    /// <summary>
    /// Prefix of the genericDataFromServer key read by setCenterRepositioningData.
    /// </summary>
    public const string CENTER_REPOSITION_KEY_STRING = "CENTER_REPOSITION";

    /// <summary>
    /// Prefers the destination whose uid is EntityManager's transitionDestinationEntityId, but only
    /// when a stage was remembered and the id is not -1. Otherwise, or if the id is not found, it
    /// takes the first sorted destination and makes it the transition target and starting stage. If
    /// the list is empty, the remembered stage is returned, which may be null.
    /// </summary>
    private VRDestination getLastUsedOrFirstStage() {
        VRDestination stageDestination = this.rememberLastCalibrationStage;
        bool getFirst = false;
        if (this.rememberLastCalibrationStage == null ||
            EntityManager.Instance.transitionDestinationEntityId == -1) {
            getFirst = true;
        } else {
            VRDestination vr = IxvoVo.EntityManager.Instance.getVRDestination(EntityManager.Instance.transitionDestinationEntityId);
            if (vr != null) {
                stageDestination = vr;
            } else { 
                getFirst = true;
            }
        }
        if (getFirst) {
            List<VRDestination> stagesList = getSortedVRDestinationList();
            // The loop ends after its first pass, so only element 0 is ever used.
            for (int n = 0; n < stagesList.Count; n++) {
                stageDestination = stagesList[n];
                EntityManager.Instance.transitionDestinationEntityId = stageDestination.uid;
                EntityManager.Instance.setStartingStage(stageDestination.destinationType, stageDestination.uid);
                break;
            }
        }

        return stageDestination;
    }
    /// <summary>
    /// Reads pos1 of the DEFAULT_FIRST_YARDSTICK entry; startIndex does not affect the lookup.
    /// </summary>
    private Vector3 getServerYardstickPosition(int startIndex = 0) {
        return IxvoVo.EntityManager.Instance.yardsticks[DEFAULT_FIRST_YARDSTICK].pos1;
    }

    Vector3 getServerYardstick2ndPosition() {
        return IxvoVo.EntityManager.Instance.yardsticks[DEFAULT_FIRST_YARDSTICK].pos2;
    }

    /// <summary>
    /// Horizontal unit direction from pos1 to pos2. For example, (0,0,0) to (3,1,4) gives (3,0,4),
    /// normalized to (0.6,0,0.8).
    /// </summary>
    Vector3 getServerYardstickVector() {
        Vector3 alpha = getServerYardstickPosition();
        Vector3 beta = getServerYardstick2ndPosition();

        Vector3 line = new Vector3();
        line = beta - alpha;
        line.y = 0;
        line.Normalize();

        return line;
    }
    /// <summary>
    /// Sends the entry under the current tracking area name and DEFAULT_FIRST_YARDSTICK, whatever
    /// name is passed.
    /// </summary>
    private void sendYardstickToServer(string name, Vector3 pos1, Vector3 pos2) {
        Assets.IxvoVo.Scripts.Messaging.Command.Invoker.UpdateYardstickCommandInvoker uyci = (Assets.IxvoVo.Scripts.Messaging.Command.Invoker.UpdateYardstickCommandInvoker)IxvoVo.ConnectionManager.Instance.getCommand(typeof(Assets.IxvoVo.Scripts.Messaging.Command.Invoker.UpdateYardstickCommandInvoker));
        uyci.updateYardstick(IxvoVo.Settings.getTrackingAreaName(), DEFAULT_FIRST_YARDSTICK, pos1, pos2);
    }

    /// <summary>
    /// Arms the stage-pose delay: the stage step also waits until 3 s after this call unless the
    /// first stage arrives sooner.
    /// </summary>
    public void setCalibratingStageDelayTime() {
        Debug.Log("Calibration: Calibrating to Stage: start time=" + Time.time);
        calibratingStagePoseTime = Time.time + WaitForStageToComeTime;
        calibratingStageUseDelay = true;
    }

    /// <summary>
    /// Runs one step of the calibration state machine each frame. Most branches record
    /// nextCalibrationState and doChangeState, and the change is applied once at the end. Some
    /// helpers, such as assignCalibrationDirectionBasedOnVector, change the state directly, so
    /// later blocks in the same frame see the new state.
    /// </summary>
    void Update() {
        GameObject camera = ClientChooser.getMainCamera();
        bool doChangeState = false;
        CalibrationState nextCalibrationState = calibrationState;
        // This first block is skipped while a method has been chosen, no quick read is pending,
        // and the state is scanning or magnetic north. In that case only the later blocks run.
        if (triangulationMethodChosen
            && !lastQuickRead
            && (calibrationState == CalibrationState.ScanningEnvironment
            || calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorth
            || calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthStartQuick
            || calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthReadingQuick)) {
        } else {
            // FloorOnly path: capture and direction finish in a single frame and move straight on
            // to the spin-offset step.
            if (calibrationState == CalibrationState.CalibratingOnePositionAndFloor) {
                captureCurrentPositionAsOrigin();
                assignCalibrationDirectionBasedOnVector();
            } else if (calibrationState == CalibrationState.CalibratingZHeight) {
                Transform parent = camera.transform.parent;
                // Detaching with worldPositionStays false keeps the camera's local numbers, which
                // are then read as its tracked pose. The saved parent is restored afterwards.
                camera.transform.SetParent(null, false);

                Vector3 cameraLocalPos = camera.transform.localPosition;
                float height = findLowestPlane(cameraLocalPos.y);

                GameObject camCalObject = EntityManager.Instance.getCamCalibrateToWSObject();

                Vector3 pos = camCalObject.transform.localPosition;
                pos.y = -height;
                camCalObject.transform.localPosition = pos;

                camera.transform.SetParent(parent, false);

                setCalibrationWorldPosition(camera.transform.position);

                nextCalibrationState = CalibrationState.CalibratingSpinPositionOffset;
                doChangeState = true;
            } else if (calibrationState == CalibrationState.CalibratingClickOrigin
                || calibrationState == CalibrationState.CalibratingClick2ndPoint
                || calibrationState == CalibrationState.CalibratingYardstickStart
                || calibrationState == CalibrationState.CalibratingYardstickEnd
                || calibrationState == CalibrationState.CalibratingStandOrigin) {
            } else if (calibrationState == CalibrationState.CalibratingFeatureLine) {
                // lean is 1 minus |dot(forward, up)|, so it is near 0 when the camera points
                // almost straight up or down. Below 0.15 the flag is cleared, the arrow pulses and
                // taps are ignored. Otherwise the flag stays set and the arrow is hidden.
                bool upsideDown = true;
                float forwardUpness = Vector3.Dot(camera.transform.forward, Vector3.up);
                float lean = 1 - Mathf.Abs(forwardUpness);
                if (lean < 0.15) {
                    upsideDown = false;
                    GameObject arrowWarning = getArrowWarning();
                    MeshRenderer[] childrenRenderers = arrowWarning.GetComponentsInChildren<MeshRenderer>();
                    Color currentColor = childrenRenderers[0].material.color;
                    float strengthOfDisplay = 1f;
                    // Full strength below 0.1, fading linearly to 0 at 0.15. For example, lean
                    // 0.125 gives 1 - 0.025/0.05 = 0.5.
                    if (lean < 0.1) {
                        strengthOfDisplay = 1f;
                    } else {
                        strengthOfDisplay = Mathf.Clamp(1f - ((lean - 0.1f) / 0.05f), 0, 1);
                    }
                    // Alpha pulses with sin(10t) between 0 and the strength.
                    currentColor.a = (Mathf.Sin(Time.time * 10.0f) * 0.5f + 0.5f) * strengthOfDisplay;
                    childrenRenderers[0].material.SetColor("_Color", currentColor);
                    Vector3 angles = camera.transform.rotation.eulerAngles;

                    // The arrow follows the camera's rotation, with roll flipped 180° when the
                    // camera points upward.
                    arrowWarning.transform.rotation = Quaternion.Euler(angles.x, angles.y, (angles.z + (forwardUpness > 0 ? 180 : 0)));
                } else {
                    upsideDown = true;
                    hideArrowWarning();
                }
                if (featureLineGuide != null) {
                    MeshRenderer mr = featureLineGuide.GetComponent<MeshRenderer>();
                    Color currentColor = mr.material.color;
                    // The guide pulses between 0.25 and 1.0 at sin(3t) and is hidden (alpha 0)
                    // while the arrow shows. Its rotation keeps the camera's pitch and yaw but
                    // drops the roll.
                    float strengthOfDisplay = (Mathf.Sin(Time.time * 3f) * 0.5f + 0.5f) * 0.75f + 0.25f;
                    if (!upsideDown) {
                        strengthOfDisplay = 0;
                    }
                    currentColor.a = strengthOfDisplay;
                    mr.material.SetColor("_Color", currentColor);
                    Vector3 angles = camera.transform.rotation.eulerAngles;

                    featureLineGuide.transform.rotation = Quaternion.Euler(angles.x, angles.y, 0f);
                }

                // A tap counts only if exactly one touch ends more than 1 s after the state was
                // entered. This branch reuses the cameraQ and originPosition already stored and
                // does not capture new ones.
                if (upsideDown && Time.time > lastCalibrationStateChangeTime + 1f) {
                    if (Input.touchCount == 1) {
                        Touch touch = Input.GetTouch(0);
                        if (touch.phase == TouchPhase.Ended) {
                            assignCalibrationDirectionBasedOnVector();
                        }
                    }
                }
            } else if (calibrationState == CalibrationState.CalibratingCrosshairs) {
                // Same 1 s guard. Here the tap captures the origin first and then sets the
                // direction from the camera.
                if (Time.time > this.lastCalibrationStateChangeTime + 1f) { 
                    if (Input.touchCount == 1) {
                        Touch touch = Input.GetTouch(0);
                        if (touch.phase == TouchPhase.Ended) {
                            captureCurrentPositionAsOrigin();
                            assignCalibrationDirectionBasedOnVector();
                        }
                    }
                }
            }

        }

        // Rebuilds the calibration every frame from the compass heading. It resets all hierarchy
        // objects, rotates by the heading, undoes the camera's flat yaw and translates by the
        // negated camera x and z and the floor height. The camera stays detached until
        // lastQuickRead is set.
        if (calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorth) {
            calibrationStartTime = Time.time;
            startToCalibrate = true;

            // The heading is in degrees from magnetic north and is applied as a yaw about y.
            float heading = Input.compass.magneticHeading;

            camera.transform.SetParent(null, false);

            Vector3 cameraLocalPos = camera.transform.localPosition;

            Transform mainCameraTransform = camera.transform;
            Vector3 direction;
            // Same upright-or-flat choice as calculateCameraQuaternion, done inline.
            if (Mathf.Abs(mainCameraTransform.up.y) > Mathf.Abs(mainCameraTransform.forward.y)) {
                direction = mainCameraTransform.forward;
            } else {
                direction = mainCameraTransform.up;
            }
            direction.y = 0f;
            direction.Normalize();
            Quaternion quaternionNotFlat = Quaternion.LookRotation(direction, Vector3.up);

            float height = findLowestPlane(cameraLocalPos.y);

            resetCameraObjects();

            GameObject camCalObject = EntityManager.Instance.getCamCalibrateToWSObject();
            GameObject VCT_GO = EntityManager.Instance.getVirtualCameraTransformGameObject();
            GameObject SGO = EntityManager.Instance.getStageGameObject();
            GameObject camCalToSpinObject = EntityManager.Instance.getCamCalibrateToSpinLocationObject();


            camCalObject.transform.Rotate(new Vector3(0, heading, 0));
            camCalObject.transform.Rotate(Quaternion.Inverse(quaternionNotFlat).eulerAngles);
            camCalObject.transform.Translate(new Vector3(-cameraLocalPos.x, -height, -cameraLocalPos.z));


            // Only once the floor button has been pressed is the camera reattached under the
            // calibrated object, so its world position below includes the calibration.
            if (lastQuickRead) {
                camera.transform.SetParent(camCalObject.transform, false);
            }
            // Here the calibrated object is nested under the spin-location object, which the
            // spin-offset step later shifts.
            camCalObject.transform.SetParent(camCalToSpinObject.transform, false);
            camCalToSpinObject.transform.SetParent(VCT_GO.transform, false);
            VCT_GO.transform.SetParent(SGO.transform, false);

            if (lastQuickRead) {
                lastQuickRead = false;
                setCalibrationWorldPosition(camera.transform.position);
                nextCalibrationState = CalibrationState.CalibratingSpinPositionOffset;
                doChangeState = true;
            }

        }

        // Waits for the flag set by setCalibrationWorldPosition. Because
        // assignCalibrationDirectionBasedOnVector sets both the flag and this state, this block
        // can run in the same frame as the capture.
        if (calibrationState == CalibrationState.CalibratingSpinPositionOffset
            && spinLocationCaptured) {
            spinLocationCaptured = false;
            // apply the captured position to the spin location object when calibrating by magnetic north
            GameObject camCalToSpinObject = EntityManager.Instance.getCamCalibrateToSpinLocationObject();
            // For magnetic north, shifting by the negated captured x and z moves the captured spot
            // to the origin of the spin object's parent. Height is left unchanged.
            if (calibrationMethod == CalibrationMethod.OnePlaceMagneticNorth) {
                Vector3 lposition = new Vector3(-CALIBRATION_POSITION.x, 0, -CALIBRATION_POSITION.z);
                camCalToSpinObject.transform.localPosition = lposition;
            }

            // Scene processing starts after its own 1 s wait. The stage-pose step then waits for
            // stage data.
            StartCoroutine(processQueueAndShowScene());
            // Now, wait for data to come in...
            setCalibratingStageDelayTime();

            nextCalibrationState = CalibrationState.CalibratingStagePose;
            doChangeState = true;
        }


        // Runs only after data has been requested. It needs 3 s since the request or the first
        // stage. If the delay is armed, it also needs 3 s since setCalibratingStageDelayTime or
        // the first stage. For example, a request at t=10 and a delay armed at t=12 with no stage
        // received proceed once t > 15.
        if (calibrationState == CalibrationState.CalibratingStagePose
                && ConnectionManager.Instance.dataRequestedTime != 0) {
            if (Time.time > ConnectionManager.Instance.dataRequestedTime + WaitForStageToComeTime
                || EntityManager.Instance.firstStageReceived) {
                if (!calibratingStageUseDelay ||
                   (calibratingStageUseDelay && (Time.time > calibratingStagePoseTime
                   || EntityManager.Instance.firstStageReceived))) {
                    calibratingStageUseDelay = false;
                    // Center reposition data is applied before the stage pose, onto its own object
                    // one level above the stage.
                    setCenterRepositioningData();
                    VRDestination stageDestination = getLastUsedOrFirstStage();

                    GameObject SGO = EntityManager.Instance.getStageGameObject();

                    Vector3 stageLocalPosition = Vector3.zero;
                    // With a destination, the stage object sits at the stage's eye x and z and at
                    // its floor height, facing the stage direction. Without one, it sits at the
                    // center of geometry with no rotation.
                    if (stageDestination != null) {
                        Debug.Log("Calibration: Calibrating to Stage: " + stageDestination.uid + " [" + stageDestination.uiIndex + "] time=" + Time.time);
                        stageLocalPosition.x = stageDestination.getUnityEye().x;
                        stageLocalPosition.y = stageDestination.floorHeight; 
                        stageLocalPosition.z = stageDestination.getUnityEye().z;
                        SGO.transform.localPosition = stageLocalPosition;
                        SGO.transform.localRotation = Quaternion.LookRotation(stageDestination.getUnityDirection());
                    } else {
                        SGO.transform.localPosition = Vector3.zero;
                        SGO.transform.localRotation = Quaternion.identity;

                        Vector3 stageCenterOfGeo = EntityManager.Instance.getCenterOfGeometry();
                        SGO.transform.localPosition = stageCenterOfGeo;
                        Debug.Log("Calibration: Calibrating to COG: " + stageCenterOfGeo + " time=" + Time.time);
                    }

                    // Windowed clients reset the camera to 1.5 m above the stage origin, looking
                    // along it.
                    if (ClientChooser.isWindowedClient()) {
                        GameObject cam = ClientChooser.getMainCamera();
                        cam.transform.localPosition = new Vector3(0, DEFAULT_HEIGHT, 0);
                        cam.transform.localRotation = Quaternion.identity;
                    }

                    // Remembered so later calls to getLastUsedOrFirstStage can return it.
                    rememberLastCalibrationStage = stageDestination;

                    nextCalibrationState = CalibrationState.NormalRunning;
                    doChangeState = true;
                }
            }
        }

        // The Start states last one frame and then move to the matching Reading state.
        if (calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthStart ||
            calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthStartQuick) {
            if (calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthStart) {
                nextCalibrationState = CalibrationState.CalibratingOnePositionAndMagneticNorthReading;
            } else {
                nextCalibrationState = CalibrationState.CalibratingOnePositionAndMagneticNorthReadingQuick;
            }
            doChangeState = true;
        }
        // Re-reads the compass and repositions every frame while in a Reading state, so the
        // calibration tracks the latest heading.
        if (calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthReading ||
            calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthReadingQuick) {
            float heading = Input.compass.magneticHeading;
            string statusString = "" + Input.compass.magneticHeading +" deg\n";

            camera.transform.SetParent(null, false);

            Vector3 cameraLocalPos = camera.transform.localPosition;

            Transform mainCameraTransform = camera.transform;
            Vector3 direction;
            if (Mathf.Abs(mainCameraTransform.up.y) > Mathf.Abs(mainCameraTransform.forward.y)) {
                direction = mainCameraTransform.forward;
            } else {
                direction = mainCameraTransform.up;
            }
            direction.y = 0f;
            direction.Normalize();
            Quaternion quaternionNotFlat = Quaternion.LookRotation(direction, Vector3.up);

            float height = findLowestPlane(cameraLocalPos.y);

            // An explicitly chosen marker wins. Otherwise, unless Center of Layout was chosen, the
            // first sorted marker is taken. That list always ends with a null-marker entry, so
            // with no markers it yields null and the center of geometry is used.
            finalCalibrationMarkerGameObject = calibrationMarkerGameObject;
            if (finalCalibrationMarkerGameObject == null && !centerOfGeometryPicked) {
                    List<MarkerPair> markers = getSortedMarkersList(IxvoVo.EntityManager.Instance.WorldCalibrationMarkers.Keys);
                    if (markers.Count > 0) {
                        finalCalibrationMarkerGameObject = markers[0].marker;
                }
            }
            // Stage destination first, then the marker, then the center of geometry. Unlike the
            // stage-pose step, y stays 0 here.
            VRDestination stageDestination = getLastUsedOrFirstStage();

            GameObject SGO = EntityManager.Instance.getStageGameObject();
            Vector3 stageLocalPosition = Vector3.zero;
            if (stageDestination != null) {
                stageLocalPosition.x = stageDestination.getUnityEye().x;
                stageLocalPosition.z = stageDestination.getUnityEye().z;
                SGO.transform.localPosition = stageLocalPosition;
                SGO.transform.localRotation = Quaternion.LookRotation(stageDestination.getUnityDirection());
            } else if (finalCalibrationMarkerGameObject != null) {
                stageLocalPosition.x = finalCalibrationMarkerGameObject.transform.localPosition.x;
                stageLocalPosition.z = finalCalibrationMarkerGameObject.transform.localPosition.z;
                statusString += "cm.x=" + finalCalibrationMarkerGameObject.transform.localPosition.x + "\n";
                statusString += "cm.z=" + finalCalibrationMarkerGameObject.transform.localPosition.z + "\n";
                SGO.transform.localPosition = stageLocalPosition;
                SGO.transform.localRotation = finalCalibrationMarkerGameObject.transform.localRotation;
            } else {
                SGO.transform.localPosition = Vector3.zero;
                SGO.transform.localRotation = Quaternion.identity;
                Vector3 stageCenterOfGeo = EntityManager.Instance.getCenterOfGeometry();
                SGO.transform.localPosition = stageCenterOfGeo;
            }

            GameObject camCalObject = EntityManager.Instance.getCamCalibrateToWSObject();
            GameObject VCT_GO = EntityManager.Instance.getVirtualCameraTransformGameObject();

            VCT_GO.transform.localPosition = Vector3.zero;
            VCT_GO.transform.localRotation = Quaternion.identity;

            camCalObject.transform.localPosition = Vector3.zero;
            camCalObject.transform.localRotation = Quaternion.identity;

            camCalObject.transform.Rotate(new Vector3(0, heading, 0));
            camCalObject.transform.Rotate(Quaternion.Inverse(quaternionNotFlat).eulerAngles);
            camCalObject.transform.Translate(new Vector3(-cameraLocalPos.x, -height, -cameraLocalPos.z));

            // In the Quick state the camera is reattached only on the final quick read or during a
            // recapture. The non-quick state always reattaches it.
            if (calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorthReading ||
                lastQuickRead || recaptureQuickRead) {
                camera.transform.SetParent(camCalObject.transform, false);
            }
            camCalObject.transform.SetParent(VCT_GO.transform, false);
            VCT_GO.transform.SetParent(SGO.transform, false);

            // The camera-to-floor distance in metres converted to inches (×100 ÷ 2.54). After a
            // successful scan it is 0.
            statusString += "" + Mathf.Round(Mathf.Abs(cameraLocalPos.y - height) * 100 / 2.54f) + " \" to floor";
            // A finished quick read waits for a connection.
            // ConnectionManager_Instance_ConnectionStateChanged continues from WaitingToConnect.
            if (lastQuickRead) {
                lastQuickRead = false;

                nextCalibrationState = CalibrationState.WaitingToConnect;
                doChangeState = true;
                rememberLastCalibrationStage = stageDestination;
            }
            // recaptureMagneticNorth keeps re-reading for one second, then returns to
            // NormalRunning.
            if (recaptureQuickRead) {
                if (Time.time > this.recaptureQuickReadingTime) {
                    recaptureQuickRead = false;
                    nextCalibrationState = CalibrationState.NormalRunning;
                    doChangeState = true;
                }
            }
        }


        if (doChangeState) {
            setCalibrationState(nextCalibrationState);
        }
    }

    /// <summary>
    /// Re-reads magnetic north for one second using the non-quick Reading state, which reattaches
    /// the camera every frame.
    /// </summary>
    public void recaptureMagneticNorth() {
        recaptureQuickReadingTime = Time.time + 1.0f;
        recaptureQuickRead = true;
        setCalibrationState(CalibrationState.CalibratingOnePositionAndMagneticNorthReading);
    }
    /// <summary>
    /// Applies the stored offset to the center-reposition object, unless the tracking area hash is
    /// UNIQUE_TRACKING_AREA_LOCATION_HASH. For example, "123,1.5,0,-2,90" gives local position
    /// (1.5,0,-2) and a yaw of 90°.
    /// </summary>
    public static void setCenterRepositioningData() {
        if (IxvoVo.Settings.getTrackingAreaHash() != IxvoVo.Settings.UNIQUE_TRACKING_AREA_LOCATION_HASH) {
            Debug.Log("Updating center reposition data...");
            // Lookup key is "CENTER_REPOSITION,<tracking area hash>". The value is
            // "timestamp,x,y,z,yawDegrees".
            string key = "" + CENTER_REPOSITION_KEY_STRING + "," + IxvoVo.Settings.getTrackingAreaHash();
            if (IxvoVo.EntityManager.Instance.genericDataFromServer.ContainsKey(key)) {
                string data = IxvoVo.EntityManager.Instance.genericDataFromServer[key];
                string[] components = data.Split(',');
                // Data with fewer than 5 comma-separated fields is ignored. A field that does not
                // parse as a number throws FormatException, and float.Parse uses the invariant
                // culture's decimal separator.
                if (components.Length >= 5) {
                    long timestamp = long.Parse(components[0], System.Globalization.CultureInfo.InvariantCulture);
                    float x = float.Parse(components[1], System.Globalization.CultureInfo.InvariantCulture);
                    float y = float.Parse(components[2], System.Globalization.CultureInfo.InvariantCulture);
                    float z = float.Parse(components[3], System.Globalization.CultureInfo.InvariantCulture);
                    float rot = float.Parse(components[4], System.Globalization.CultureInfo.InvariantCulture);
                    Debug.Log("center reposition data = " + data);

                    GameObject camCenterRepositionObject = EntityManager.Instance.getCamCenterRepositionObject();
                    camCenterRepositionObject.transform.localPosition = new Vector3(x, y, z);
                    camCenterRepositionObject.transform.localRotation = Quaternion.Euler(0f, rot, 0f);
                }
            }
        }
    }
    /// <summary>
    /// Resets every hierarchy object, then gives the calibrate-to-WS object the inverse camera yaw
    /// and a translation that carries the current camera point to the origin. For example, camera
    /// local (2,1.2,3) gives originPosition (-2,-1.2,-3). It stores cameraQ and originPosition for
    /// assignCalibrationDirectionBasedOnVector.
    /// </summary>
    public void captureCurrentPositionAsOrigin() {
        GameObject camera = ClientChooser.getMainCamera();
        Transform parent = camera.transform.parent;
        camera.transform.SetParent(null, false);

        Vector3 cameraLocalPos = camera.transform.localPosition;

        cameraQ = calculateCameraQuaternion();
        float height = findLowestPlane(cameraLocalPos.y);

        resetCameraObjects();

        GameObject camCalObject = EntityManager.Instance.getCamCalibrateToWSObject();
        camCalObject.transform.Rotate(Quaternion.Inverse(cameraQ).eulerAngles);
        originPosition = new Vector3(-cameraLocalPos.x, -height, -cameraLocalPos.z);
        camCalObject.transform.Translate(originPosition);

        camera.transform.SetParent(parent, false);

        firstPosition = camera.transform.position;
    }

    /// <summary>
    /// Both outcomes choose the first state before pressing the found-floor action. That order lets
    /// foundFloorButtonClicked see the magnetic-north state and set lastQuickRead. A failure also
    /// turns the camera toward world +Z and sets floorScanFailed.
    /// </summary>
    public void FloorScanFinished(bool succeeded) {
        if (succeeded) {
            SetCalibrationStateFromCalibrationMethod();
            foundFloorButtonClicked();
        } else {
            floorScanFailed = true;
            ClientChooser.getMainCamera().transform.LookAt(ClientChooser.getMainCamera().transform.position + Vector3.forward);
            SetCalibrationStateFromCalibrationMethod();
            foundFloorButtonClicked();
        }
    }
    /// <summary>
    /// Hides the scan planes. Crosshairs calibration moves to its state here. During magnetic north
    /// it requests the final quick read instead.
    /// </summary>
    public void foundFloorButtonClicked() {
        hideAllPlanes();
        planePrefab.SetActive(false);

        if (calibrationMethod == CalibrationMethod.OnePlaceCrosshairs) {
            setCalibrationState(CalibrationState.CalibratingCrosshairs);
        } else if (calibrationState == CalibrationState.CalibratingOnePositionAndMagneticNorth) {
            this.lastQuickRead = true;
        }

    }

    /// <summary>
    /// GameObject.Find returns only active objects, so deactivating each match guarantees the loop
    /// ends.
    /// </summary>
    public void hideAllPlanes() {
        GameObject hidePlane = null;
        while (true) {
            hidePlane = GameObject.Find("Plane");
            if (hidePlane == null) break;
            hidePlane.SetActive(false);
        }
    }

    public void showAllHiddenPlanes() {
    }

    public void calibrationButtonToggled() {

    }
    /// <summary>
    /// Starts the non-quick magnetic-north sequence from the info screen.
    /// </summary>
    public void calibrationInfoStartButtonClicked() {
        setCalibrationState(CalibrationState.CalibratingOnePositionAndMagneticNorthStart);
    }
    private void sortMarkers(List<MarkerPair> markers) {
        int i;
        int j;

        for (i = 0; i < markers.Count; i++) {
            int lowest = i;
            for (j = i; j < markers.Count; j++) {
                if (markers[j].marker.name.Length > 0 && markers[lowest].marker.name.Length == 0) {
                    lowest = j;
                } else if (markers[j].marker.name.Length > 0 && markers[lowest].marker.name.Length > 0 &&
                  markers[j].marker.name.ToLower().CompareTo(markers[lowest].marker.name) < 0) {
                    lowest = j;
                }
            }
            if (lowest != i) {
                MarkerPair tmp = markers[lowest];
                markers[lowest] = markers[i];
                markers[i] = tmp;
            }
        }
    }

    /// <summary>
    /// Sorts the destination list in place with VRDestination's own comparison.
    /// </summary>
    public static List<VRDestination> getSortedVRDestinationList() {
        List<VRDestination> vrList = EntityManager.Instance.getVRDestinationList();
        vrList.Sort();
        return vrList;
    }
    /// <summary>
    /// Orders markers with names before unnamed ones, comparing names case-insensitively through
    /// ToLower; Equals follows CompareTo. CompareTo dereferences marker, so a null-marker entry
    /// must never be sorted.
    /// </summary>
    private class MarkerPair : System.IEquatable<MarkerPair>, System.IComparable<MarkerPair> {
        public long key;
        public GameObject marker;
        public MarkerPair(long key, GameObject marker) {
            this.key = key;
            this.marker = marker;
        }

        public bool Equals(MarkerPair other) {
            return CompareTo(other) == 0;
        }

        public int CompareTo(MarkerPair other) {
            if (this.marker.name.Length == 0 && other.marker.name.Length == 0) return 0;
            else if (this.marker.name.Length > 0 && other.marker.name.Length == 0) return -1;
            else if (this.marker.name.Length == 0 && other.marker.name.Length > 0) return 1;
            return this.marker.name.ToLower().CompareTo(other.marker.name.ToLower());
        }
    }
    /// <summary>
    /// Builds pairs for every world calibration marker and sorts them. A (-1, null) entry is
    /// appended after the sort, and the list shows it as "Center of Layout". The result therefore
    /// always has at least one element.
    /// </summary>
    private List<MarkerPair> getSortedMarkersList(Dictionary<long, GameObject>.KeyCollection markerKeys) {
        List<MarkerPair> markers = new List<MarkerPair>();
        for (int m = 0; m < markerKeys.Count; m++) {
            GameObject marker = null;
            long worldCalibrationMarkersKey = System.Linq.Enumerable.ElementAt<long>(markerKeys, m);
            marker = IxvoVo.EntityManager.Instance.WorldCalibrationMarkers[worldCalibrationMarkersKey];
            markers.Add(new MarkerPair(worldCalibrationMarkersKey, marker));
        }
        markers.Sort();
        markers.Add(new MarkerPair(-1, null));
        return markers;
    }

    /// <summary>
    /// Set while captureThumbnails runs. fillVRDestinationsList does nothing but log while it is
    /// true.
    /// </summary>
    private bool capturingThumbnails = false;
    /// <summary>
    /// Waits, polling every 0.5 s, until the scene is loaded and no mesh or texture requests
    /// remain. Then it creates one button per destination (type ≥ 0) or per marker (type -1), 0.05
    /// s apart, and requests a 300×300 thumbnail for each. The loading indicator appears only when
    /// not connecting directly to ICE and not on an HMD.
    /// </summary>
    private System.Collections.IEnumerator captureThumbnails(int type, List<VRDestination> vrList, List<MarkerPair> markers, GameObject vrDestScrollPane) {
        if (!IxvoVo.Settings.connectDirectlyToICE &&
            !ClientChooser.isHMD(false)) {
            IxvoVo.SceneManager.Instance.ShowLoadingIndicator();
        }
        capturingThumbnails = true;
        UnityEngine.Debug.Log("Capturing thumbnails for Stages and Viewpoints. " + ((type >= 0) ? vrList.Count : markers.Count));

        while (IxvoVo.SceneManager.Instance.IsLoading || (IxvoVo.EntityManager.Instance.AreAnyMeshOrTextureRequestsOutstanding())) {
            yield return new WaitForSeconds(0.5f);
        }
        UnityEngine.Debug.Log("Done waiting for scene to Load.  Now, going to capture Stages and Viewpoints, one by one.");
        System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
        watch.Start();
        for (int m = 0; ((type >= 0) && m < vrList.Count) || ((type == -1) && m < markers.Count); m++) {
            UnityEngine.Debug.Log("Going to create object for vr destination " + m + " and capture image for it.");

            VRDestination vrDest = null;
            GameObject marker = null;
            long key = -1;
            if (type == -1) {
                key = markers[m].key;
                marker = markers[m].marker;

            } else {
                vrDest = vrList[m];
                key = vrDest.uid;
            }

            GameObject button = GameObject.Instantiate(Calibration.Instance.GenericCalibrationButtonPrefab);
            button.transform.SetParent(vrDestScrollPane.transform, false);
            RectTransform rt = button.GetComponent<RectTransform>();

            UnityEngine.UI.Text[] uiText = button.GetComponentsInChildren<UnityEngine.UI.Text>();
            uiText[0].fontSize = 20;
            // A null marker is the appended Center of Layout entry. The second label is the
            // 1-based position.
            uiText[0].text = ((type == -1) ? ((marker != null) ? marker.name : "Center of Layout") : vrDest.name);
            uiText[1].fontSize = 20;
            uiText[1].text = "" + (m + 1);
            UnityEngine.UI.Button actButton = button.GetComponentInChildren<UnityEngine.UI.Button>();
            // marker and vrDest are declared inside the loop body, so each listener captures its
            // own item.
            if (type == -1) {
                actButton.onClick.AddListener(() => Calibration.Instance.CalibrationMarkerButtonClick(marker));
            } else {
                actButton.onClick.AddListener(() => Calibration.Instance.VRDestinationButtonClicked(vrDest));
            }
            if (ClientChooser.isHMD(false)) {
                IxvoVo.HMDUIManager.addTouchableToAllComponents(button.transform);
            }

            if (ClientChooser.isStandardVR() ||
                ClientChooser.isMobileHMD()) {
                // Setup Button press handlers
                if (button.GetComponent<VRStandardAssets.Utils.VRInteractiveItem>() == null) {
                    VRStandardAssets.Utils.VRInteractiveItem ii = button.AddComponent<VRStandardAssets.Utils.VRInteractiveItem>();
                    ii.item = button;

                    // A collider 300×300, offset by (150,-150), is added so gaze or pointer input
                    // can hit the button.
                    BoxCollider bc = button.AddComponent<BoxCollider>();
                    RectTransform rtl = button.GetComponent<RectTransform>();
                    bc.center = new Vector3(150f, -150, 0);
                    bc.size = new Vector3(300f, 300f, 0);
                }
            }
            IxvoVo.Thumbnails.Instance.captureImage(key, marker, vrDest, button, null,
                IxvoVo.Thumbnails.ThumbnailDestination.Button,
                300, 300, 55f);
            // Hidden after the first button's capture is requested, so it does not wait for the
            // whole list.
            if (!IxvoVo.Settings.connectDirectlyToICE &&
                !ClientChooser.isHMD(false)) {
                IxvoVo.SceneManager.Instance.HideLoadingIndicator();
            }
            yield return new WaitForSeconds(0.05f);
        }
        capturingThumbnails = false;
        UnityEngine.Debug.Log("Time requesting thumbnails: " + watch.ElapsedMilliseconds);
    }
    /// <summary>
    /// Rebuilds one list. Type 0 or 1 fills the Stages pane with all VR destinations, and type -1
    /// fills the calibration-marker pane. Other values leave scrollPane null. Old buttons are
    /// destroyed, the "none available" text is toggled, thumbnail capture starts, and the pane
    /// height is sized for the grid.
    /// </summary>
    public void fillVRDestinationsList(int type) {
        if (capturingThumbnails) {
            UnityEngine.Debug.Log("Still capturing thumbnails: " + IxvoVo.EntityManager.Instance.getVRDestinationList().Count);
        } else {
            if (vpDestScroll == null) {
                vpDestScroll = GameObject.Find("Viewpoints Scroll");
            }
            if (vpDestScrollPane == null) {
                vpDestScrollPane = GameObject.Find("Viewpoints Scroll Content");
            }
            if (stDestScroll == null) {
                stDestScroll = GameObject.Find("Stages Scroll");
            }
            if (stDestScrollPane == null) {
                stDestScrollPane = GameObject.Find("Stages Scroll Content");
            }

            if (noStagesOrViewpointsObject == null) {
                noStagesOrViewpointsObject = GameObject.Instantiate(NoneAvailableTextPrefab);
            }

            GameObject scroll = null;
            GameObject scrollPane = null;
            string debugHeadingString = "";
            if (type == 0 || type == 1) {
                scroll = stDestScroll;
                scrollPane = stDestScrollPane;
                debugHeadingString = "Stages or Viewpoints";
            } else if (type == -1) {
                string listName = "Calibration Point";
                scroll = calibrationScroll;
                scrollPane = calibrationScrollPane;
                debugHeadingString = listName + "s";
            }
            UnityEngine.Debug.Log("Reset Stages and Viewpoints list...");
            // A marker list rebuild clears any earlier marker or Center of Layout choice.
            if (type == -1) {
                this.calibrationMarkerGameObject = null;
                this.centerOfGeometryPicked = false;
            }
            // Children are renamed before Destroy because Destroy takes effect only at the end of
            // the frame.
            for (int n = 0; n < scrollPane.transform.childCount; n++) {
                Component c = scrollPane.transform.GetChild(n);
                c.gameObject.name = c.gameObject.name + "__Destroy__";
                GameObject.Destroy(c.gameObject);
            }

            UnityEngine.Debug.Log("Populate Stages and Viewpoints list...");

            float buttonSize = 300;
            float buttonGap = 40;

            float paneX = buttonGap;
            float buttonUsedSize = buttonSize;
            float paneNextLine = buttonGap;

            List<MarkerPair> markers = new List<MarkerPair>();
            if (type == -1) {
                Dictionary<long, GameObject>.KeyCollection markerKeys = IxvoVo.EntityManager.Instance.WorldCalibrationMarkers.Keys;
                markers = getSortedMarkersList(markerKeys);
            }
            List<VRDestination> vrList = new List<VRDestination>();
            if (type == 0 || type == 1) {
                vrList = getSortedVRDestinationList();
                UnityEngine.Debug.Log("VR Destinations Count = " + vrList.Count);
                UnityEngine.Debug.Log("VR " + debugHeadingString + " Count = " + vrList.Count);
            }
            float availableWidth = 400f;
            if (ClientChooser.isWindowedARClient()) {
                availableWidth = MobileUIRootActions.Instance.gameObject.GetComponent<CanvasScaler>().referenceResolution.x;
            }
            string outString = "";
            // The message appears only for an empty destination list. A marker list is never empty
            // because of the appended Center of Layout entry.
            if ((type == 0 || type == 1) && vrList.Count == 0) {
                noStagesOrViewpointsObject.transform.SetParent(scroll.transform.parent, false);
                UnityEngine.UI.Text uiText = noStagesOrViewpointsObject.GetComponent<UnityEngine.UI.Text>();
                uiText.text = "There are currently no " + debugHeadingString + " available for this experience.";
                uiText.fontSize = 48;
                noStagesOrViewpointsObject.SetActive(true);
            } else {
                noStagesOrViewpointsObject.SetActive(false);
            }

            if (vrList.Count > 0 ||
                markers.Count > 0) {
                StartCoroutine(captureThumbnails(type, vrList, markers, scrollPane));
            }
            // Simulates the grid to size the pane. Each item advances x by 340 and wraps when x
            // exceeds the width minus 340. With width 400 every item wraps, so two items give a
            // row offset of 40+340+340 = 720 and a height of 1020.
            for (int m = 0; ((type >= 0) && m < vrList.Count) || ((type == -1) && m < markers.Count); m++) {
                paneX += (buttonUsedSize + buttonGap);
                outString += ", " + paneX + "\n";
                if (paneX > (availableWidth - (buttonUsedSize + buttonGap))) {
                    paneX = buttonGap;
                    paneNextLine += (buttonUsedSize + buttonGap);
                }
            }
            RectTransform srt = scrollPane.GetComponent<RectTransform>();
            srt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, paneNextLine + buttonSize);

        }

    }
    /// <summary>
    /// Windowed AR switches the layout to AR and shows the name. WMR and HoloLens finish
    /// calibration. The stage change itself happens only when connected directly to ICE, when
    /// everyone may change stages, or when only the host may and this client is the host.
    /// </summary>
    private void VRDestinationButtonClicked(VRDestination vrDest) {
        if (ClientChooser.isWindowedARClient()) {
            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.AR);
            MobileUIRootActions.Instance.displayInfo(vrDest.name);
        } else if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR ||
                ClientChooser.GetClientType() == ClientChooser.ClientType.HOLOLENS) {
            IxvoVo.CalibrationManager.Instance.CleanupAndFinish();
        }
        IxvoVo.ApplicationUIState.setUIState(IxvoVo.UIState.Running);
        if (IxvoVo.Settings.connectDirectlyToICE ||
            IxvoVo.Settings.stageChangeControl == IxvoVo.Settings.StageChangeControl.All ||
            (IxvoVo.Settings.stageChangeControl == IxvoVo.Settings.StageChangeControl.Host && IxvoVo.Settings.isHost)) {
            IxvoVo.EntityManager.Instance.goToStage(vrDest, IxvoVo.Settings.isHost);
        }
    }
    /// <summary>
    /// Set by chooseAvatarOffsetMethod and cleared by SetCalibrationStateFromCalibrationMethod.
    /// While set, Update skips its per-method block in scanning and magnetic-north states.
    /// </summary>
    bool triangulationMethodChosen = false;
    /// <summary>
    /// Contains no wait, so StartCoroutine runs it to completion before returning and the flag is
    /// set immediately.
    /// </summary>
    private IEnumerator chooseAvatarOffsetMethod() {
        IxvoVo.Settings.activeHeadTriangulationMethod = Settings.HeadTriangulationMethod.CONSTANT;
        triangulationMethodChosen = true;
        yield break;
    }
    /// <summary>
    /// Runs the entry actions for newState, then stamps the time and stores the state. The 1 s
    /// touch guards in Update measure from that stamp. The compass is on in every state except
    /// NormalRunning.
    /// </summary>
    public void setCalibrationState(CalibrationState newState) {
        Debug.Log("Going to new state: " + newState);
        if (newState != CalibrationState.NormalRunning) {
            Debug.Log("Enabling Compass");
            Input.compass.enabled = true;

        }
        // Hides the feature-line guide on entering any other state.
        if (newState != CalibrationState.CalibratingFeatureLine &&
                featureLineGuide != null) {
            featureLineGuide.SetActive(false);
        }

        if (newState == CalibrationState.NormalRunning) {
            Debug.Log("Disabling Compass");
            Input.compass.enabled = false;
        } else if (newState == CalibrationState.ScanningEnvironment) {
            // RedoZOnly keeps the existing hierarchy offsets and yardstick markers, because the
            // Z-height step adjusts only y.
            if (calibrationMethod != CalibrationMethod.RedoZOnly) {
                resetCameraObjects();
            }
            if (calibrationMarkerOrigin != null) {
                GameObject.Destroy(calibrationMarkerOrigin);
                calibrationMarkerOrigin = null;
            }
            if (calibrationMarker2ndPoint != null) {
                GameObject.Destroy(calibrationMarker2ndPoint);
                calibrationMarker2ndPoint = null;
            }
            if (calibrationMethod != CalibrationMethod.RedoZOnly) {
                resetYardstickPrefabs();
            }
            planePrefab.SetActive(true);

            showAllHiddenPlanes();

            scanEnvPanel.SetActive(true);
            ScanEnvironmentUIActions.Instance.currentAreaOfPlanes = 0f;
            floorScanFailed = false;
            // The engagement phase picks the method: FFA Target gives crosshairs and TwoPoint
            // gives FloorOnly (otherwise the method is unchanged). The yardstick phase keeps
            // RedoZOnly or else uses Click2Points. An offline file gives FloorOnly. Reconnecting
            // shows the scene without choosing a method.
            if (calibrationPhase == CalibrationEngagementPhase.EngageCalibrationFromComputerMonitor) {
                if (Settings.FFA_Mode == IxvoVo.Settings.FFA_Mode_Type.Target) {
                    Calibration.Instance.calibrationMethod = CalibrationMethod.OnePlaceCrosshairs;
                } else if (IxvoVo.Settings.FFA_Mode == IxvoVo.Settings.FFA_Mode_Type.TwoPoint) {
                    Calibration.Instance.calibrationMethod = CalibrationMethod.FloorOnly;
                }
                StartCoroutine(chooseAvatarOffsetMethod());
            } else if (calibrationPhase == CalibrationEngagementPhase.EngageCalibrationFromYardstickPosition) {
                if (this.calibrationMethod == CalibrationMethod.RedoZOnly) {
                    Calibration.Instance.calibrationMethod = CalibrationMethod.RedoZOnly;
                    StartCoroutine(chooseAvatarOffsetMethod());
                } else {
                    Calibration.Instance.calibrationMethod = CalibrationMethod.Click2Points;
                    StartCoroutine(chooseAvatarOffsetMethod());
                }
            } else if (calibrationPhase == CalibrationEngagementPhase.LoadingOfflineFile) {
                Calibration.Instance.calibrationMethod = CalibrationMethod.FloorOnly;
                StartCoroutine(chooseAvatarOffsetMethod());
            } else if (calibrationPhase == CalibrationEngagementPhase.Reconnecting) {
                StartCoroutine(processQueueAndShowScene());
            }
        } else if (newState == CalibrationState.CalibratingFeatureLine) {
            if (featureLineGuide == null) {
                featureLineGuide = GameObject.Instantiate(featureLineGuidePrefab);
            }
            featureLineGuide.SetActive(true);
            featureLineGuide.transform.SetParent(ClientChooser.getMainCamera().transform, false);
        } else if (newState == CalibrationState.CalibratingCrosshairs) {
            calibrationStartTime = Time.time;
            startToCalibrate = true;
        } else if (newState == CalibrationState.CalibratingListOfMarkers) {
            // The marker list is rebuilt every time this state is entered.
            calibrationScroll.SetActive(true);
            calibrationInfoStart.SetActive(false);
            fillVRDestinationsList(-1);
        } else if (newState == CalibrationState.CalibratingStartInfoScreen) {
            calibrationScroll.SetActive(false);
            calibrationInfoStart.SetActive(true);
        } else if (newState == CalibrationState.CalibratingOnePositionAndMagneticNorthStart) {
            calibrationScroll.SetActive(false);
            calibrationInfoStart.SetActive(false);
        } else if (newState == CalibrationState.CalibratingStandOrigin) {
            calibrationStartTime = Time.time;
            startToCalibrate = true;
        } else if (newState == CalibrationState.CalibratingClickOrigin) {
            calibrationStartTime = Time.time;
            startToCalibrate = true;
        } else if (newState == CalibrationState.CalibratingYardstickStart) {
            calibrationStartTime = Time.time;
            startToCalibrate = true;
            resetYardstickPrefabs();
        } else if (newState == CalibrationState.CalibratingOnePositionAndFloor) {
            calibrationStartTime = Time.time;
            startToCalibrate = true;
        }
        lastCalibrationStateChangeTime = Time.time;
        calibrationState = newState;
    }
    /// <summary>
    /// Clears triangulationMethodChosen so Update's per-method block runs for the state chosen
    /// here. OnePlaceCrosshairs sets no state here.
    /// </summary>
    private void SetCalibrationStateFromCalibrationMethod() {
        triangulationMethodChosen = false;
        if (calibrationMethod == CalibrationMethod.Stand2Places ||
            calibrationMethod == CalibrationMethod.OnePlaceDirectionFeatureLine ||
            calibrationMethod == CalibrationMethod.OnePlaceDirectionPicture) {
            setCalibrationState(CalibrationState.CalibratingStandOrigin);
        } else if (calibrationMethod == CalibrationMethod.Click2Points) {
            setCalibrationState(CalibrationState.CalibratingClickOrigin);
        } else if (calibrationMethod == CalibrationMethod.ClickYardstick) {
            Debug.LogError("Yardstick: this is incompatible with resetting the camera...");
            setCalibrationState(CalibrationState.CalibratingYardstickStart);
        } else if (calibrationMethod == CalibrationMethod.RedoZOnly) {
            setCalibrationState(CalibrationState.CalibratingZHeight);
        } else if (calibrationMethod == CalibrationMethod.FloorOnly) {
            setCalibrationState(CalibrationState.CalibratingOnePositionAndFloor);
        } else if (calibrationMethod == CalibrationMethod.OnePlaceMagneticNorth) {
            setCalibrationState(CalibrationState.CalibratingOnePositionAndMagneticNorth);
        }
    }

    /// <summary>
    /// Marks yardstick markers with a suffix before the deferred Destroy and clears the references.
    /// </summary>
    private void resetYardstickPrefabs() {
        if (yardstickMarkerOrigin != null) {
            yardstickMarkerOrigin.name = yardstickMarkerOrigin.name + "__Destroy__";
            GameObject.Destroy(yardstickMarkerOrigin);
            yardstickMarkerOrigin = null;
        }
        if (yardstickMarker2ndPoint != null) {
            yardstickMarker2ndPoint.name = yardstickMarker2ndPoint.name + "__Destroy__";
            GameObject.Destroy(yardstickMarker2ndPoint);
            yardstickMarker2ndPoint = null;
        }
    }
    /// <summary>
    /// Forgets the remembered stage, so the next getLastUsedOrFirstStage resolves again. It also
    /// returns to NormalRunning (which turns the compass off), turns the gyro on and resets the
    /// phase to EngageCalibrationFromComputerMonitor.
    /// </summary>
    public void resetCalibration() {
        rememberLastCalibrationStage = null;
        setCalibrationState(CalibrationState.NormalRunning);
        Input.gyro.enabled = true;
        calibrationPhase = CalibrationEngagementPhase.EngageCalibrationFromComputerMonitor;
    }
    public bool isNormalRunning() {
        return calibrationState == CalibrationState.NormalRunning;
    }

    public IEnumerator potentiallyConnectAndReceiveScene() {
        yield break;
    }
    /// <summary>
    /// Waits 1 s, connects to the host, switches the camera's post-processing to the simple profile
    /// and restores the skybox saved in Start.
    /// </summary>
    public IEnumerator connectToRelayToReceiveData() {
        yield return new WaitForSeconds(1);
        ConnectionManager.Instance.connectWithHost();
        ClientChooser.getMainCamera().GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile = SettingsManager.Instance.SimplePostProcessingProfile;
        RenderSettings.skybox = DefaultSkyBox;
    }
    /// <summary>
    /// Activates the entity and player roots and the current ICEscape; hideVisibleGeometry does the
    /// reverse.
    /// </summary>
    public static void showHiddenGeometry() {
        EntityManager em = EntityManager.Instance;
        em.getIceEntitiesRootObject().SetActive(true);
        em.getIcePlayersRootObject().SetActive(true);
        ICEscapesManager.Instance.showCurrentIceScape();
    }
    public static void hideVisibleGeometry() {
        EntityManager em = EntityManager.Instance;
        em.getIceEntitiesRootObject().SetActive(false);
        em.getIcePlayersRootObject().SetActive(false);
        ICEscapesManager.Instance.hideCurrentIceScape();
    }
    /// <summary>
    /// Waits 1 s, then shows the geometry, completes the connection handshake and starts the scene
    /// queue. It is started by the spin-offset step, by Reconnecting and on connection.
    /// </summary>
    public IEnumerator processQueueAndShowScene() {
        yield return new WaitForSeconds(1f);

        showHiddenGeometry();
        ConnectionManager.Instance.ConnectionHandshakeComplete();
        IxvoVo.SceneManager.startProcessingQueue();

    }
    /// <summary>
    /// Saves the default skybox and subscribes to connection state changes. iOS and Android AR
    /// clients enable the gyro and hide the scan panel.
    /// </summary>
    private void Start() {
        Debug.Log("Calibration started. 1 of 2.");
        if (ClientChooser.GetClientType() == ClientChooser.ClientType.IOS ||
           ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_AR) {
            Input.gyro.enabled = true;
            scanEnvPanel.SetActive(false);
        }

        DefaultSkyBox = RenderSettings.skybox;

        ConnectionManager.Instance.ConnectionStateChanged += ConnectionManager_Instance_ConnectionStateChanged;

        Debug.Log("Calibration started. 2 of 2.");
    }
    void OnDestroy() {

    }
public void ResetAnchors () {
	}
	float lastTime = 0;
	int calibrateHeadingIndex = 0;
	float[] calibrateHeadingValues;
	bool pressing = false;

	/// <summary>
	/// Acts only on a change into CONNECTED from another state while a quick magnetic-north read
	/// waits in WaitingToConnect. Windowed AR shows the scan layout; other clients start showing
	/// the scene. The calibration state itself is not changed here.
	/// </summary>
	void ConnectionManager_Instance_ConnectionStateChanged(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource source) {
        if (newState == ConnectionState.CONNECTED  && oldState != ConnectionState.CONNECTED &&
                    calibrationState == CalibrationState.WaitingToConnect) {
            if (ClientChooser.isWindowedARClient()) {
                MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.ScanEnvironment);
            } else {
                StartCoroutine(processQueueAndShowScene());
            }
		}
	}
    /// <summary>
    /// A null marker means Center of Layout was chosen. That flag stops the Reading state from
    /// falling back to the first marker.
    /// </summary>
    public void CalibrationMarkerButtonClick(GameObject marker) {
        calibrationMarkerGameObject = marker;
        if (marker == null) {
            this.centerOfGeometryPicked = true;
        }
        setCalibrationState(CalibrationState.CalibratingStartInfoScreen);
    }
    /// <summary>
    /// Larger of the screen width and height in pixels; shortestDimension returns the smaller.
    /// </summary>
    public static float longestDimension () {
		float max;
		if (Screen.width > Screen.height) {
			max = Screen.width;
		} else {
			max = Screen.height;
		}
		return max;
	}

	public static float shortestDimension() {
		float max;
		if (Screen.width < Screen.height) {
			max = Screen.width;
		} else {
			max = Screen.height;
		}
		return max;
	}
	GameObject featureLineGuide = null;


	/// <summary>
	/// Set by setCalibrationState and used by Update's 1 s touch guards.
	/// </summary>
	float lastCalibrationStateChangeTime;

	float calibrationStartTime;
	float calibrationEndTime;
	bool startToCalibrate;

	public const float UI_LABEL_GAP_Y = 3;
	public const float UI_BUTTON_SIZE_X = 250;
	public const float UI_BUTTON_SIZE_Y = 130;
	/// <summary>
	/// Three button widths, 750.
	/// </summary>
	public const float UI_LABEL_SIZE = UI_BUTTON_SIZE_X * 3;
	public const float UI_BUTTON_GAP_X = 5;
	/// <summary>
	/// Unity rich-text size tags; CLOSE_SIZE closes any of them.
	/// </summary>
	public const string UI_FONT_SIZE = "<size=30>";
	public const string UI_FONT_SIZE_MEDIUM = "<size=40>";
	public const string CLOSE_SIZE = "</size>";
	public const string UI_FONT_SIZE_LARGE = "<size=50>";

	/// <summary>
	/// Stage used by the last completed calibration, returned by getLastUsedOrFirstStage when no
	/// other destination resolves. resetCalibration clears it.
	/// </summary>
	private IxvoVo.VRDestination rememberLastCalibrationStage = null;

    /// <summary>
    /// Marker chosen from the list. A null value together with centerOfGeometryPicked means Center
    /// of Layout. finalCalibrationMarkerGameObject holds the marker the Reading state actually
    /// used.
    /// </summary>
    GameObject calibrationMarkerGameObject = null;
    GameObject finalCalibrationMarkerGameObject = null;
    bool centerOfGeometryPicked = false;
    internal bool SimpleCalibrationMethodSelected = false;
}
