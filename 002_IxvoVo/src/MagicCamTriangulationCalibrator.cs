/*
 * Calibrates the main camera's position, orientation and field of view from user-placed markers.
 * Each marker has a clicked screen point plus a typed world position, distance to the camera and
 * angle to the ground plane, and all of it is kept in a settings file. Update runs a macro state
 * machine driven by keys 5 to 8. Each mode runs its own sub-state machine for marker setup, camera
 * calculation or manual adjustment, and a mode switch waits until every sub-state is back at
 * BEGIN. The calculation triangulates the position from circle intersections, then sweeps camera
 * parameters frame by frame to minimise the squared pixel error between clicked and projected
 * markers.
 */
using IxvoVo;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MagicCamTriangulationCalibrator : MonoBehaviour
{
    /// <summary>
    /// Meters per inch; used to size the debug spheres and to convert manual moves entered in
    /// inches or feet.
    /// </summary>
    public static float INCHES_TO_METERS = 0.0254f;

    /// <summary>
    /// Width and height in pixels of the marker setup window that windowRect centers on the screen;
    /// BuildUI declares its own local h for row height, which hides this one there.
    /// </summary>
    private static int w = 320;
    private static int h = 500;

    /// <summary>
    /// Set by fineTuneCameraAdjustments when one level of the position grid search ends and
    /// debugAnimatePositionSolve is on. calculateCameraFromMarker then spends the next frame doing
    /// nothing and clears it, so each refinement level stays visible for a frame.
    /// </summary>
    private bool debugAnimateNextStep = false;

    /// <summary>
    /// When true, calculateCameraFromMarker runs a single state pass per frame, fine tuning waits
    /// for a left click before starting, and each fine-tuning call evaluates fewer candidates. When
    /// false, the whole solve runs inside one frame until the state reaches VIEWING_ONLY.
    /// </summary>
    public bool debugAnimate = true;
    public bool debugAnimatePositionSolve = true;

    /// <summary>
    /// helpCanvas is shown while a calculation runs and helpText carries its progress line;
    /// adjustmentCanvas is shown only during manual adjustment.
    /// </summary>
    public GameObject helpCanvas;
    public GameObject helpText;
    public GameObject adjustmentCanvas;

    private Camera mainCamera = null;

    /// <summary>
    /// grid is turned on for calculation and adjustment and off at their cleanup; the
    /// compositingPlane renderer's material receives the magnifier parameters while a marker is
    /// being picked.
    /// </summary>
    public GameObject grid;
    public GameObject compositingPlane;

    /// <summary>
    /// Starting step, in degrees, for the eight-direction aiming search in
    /// calculateCameraTargetAdjust; centerProjectedBaseOnBaseMarker resets the step to this value
    /// before each aiming run.
    /// </summary>
    public float maxTargetAngleAdjust = 5;
    /// <summary>
    /// Marker diameter in pixels given to clicked and loaded markers; the click handler receives
    /// half of it as a radius and doubles it back.
    /// </summary>
    private int defaultMarkerDiameter = 20;
    private const int MAX_MARKER_DIAMETER_INCREASE = 8;
    private const int MIN_MARKER_DIAMETER_INCREASE = 2;

    /// <summary>
    /// Starting orbit distance and angles for every solve. A finished solve writes its results back
    /// into them, with the distance accumulating calcCameraDistAdjust, so the next solve starts
    /// from the last solution.
    /// </summary>
    public float initialCamDist = 10;
    public float initialCamPitch = 16;
    public float initialCamYaw = 40;
    public float initialCamRoll = 0;

    /// <summary>
    /// When true, the FOV is treated as known and the FOV search stages are skipped.
    /// </summary>
    public bool lockFOV = true;
    /// <summary>
    /// When true, the camera's height comes from heightAboveGroundPlane both in triangulation and
    /// in the position grid search, which then keeps y fixed. When false, triangulation averages a
    /// height from the markers' distances and angles and overwrites heightAboveGroundPlane.
    /// </summary>
    public bool knownHeightAboveGroundPlane = true;
    public float heightAboveGroundPlane = 1.5f;

    /// <summary>
    /// Looked up by name in ensureIceRoot; hidden while markers are being set up and shown again
    /// when setup cleans up.
    /// </summary>
    private GameObject iceRoot;

    public float[] anglesToGroundPlane;

    /// <summary>
    /// Circles and intersection points from the last triangulation in world space, redrawn on every
    /// render by OnRenderObject and cleared at the start of each triangulation.
    /// </summary>
    private List<Circle> circlesToDraw = new List<Circle>();

    private List<GameObject> debugTriangulationSpheres = new List<GameObject>();

    /// <summary>
    /// Position grid search settings: points per axis, number of refinements after the first grid,
    /// and first cell size as a fraction of the base marker's distance. With distance 10, 0.05 and
    /// 3 points the first cell is 10*0.05/3 ≈ 0.167, so the grid spans ±0.167 around the camera.
    /// Each refinement divides the cell by 3 around the best position so far.
    /// </summary>
    public int recursiveGridSize = 3;
    public int maxRecursionDepth = 3;
    public float initialRecursionGridSize = 0.05f;

    /// <summary>
    /// Marker selected in the setup window; it is the one a click updates while picking and the one
    /// drawn with the yellow ring.
    /// </summary>
    private int currentMarkerIndex;
    /// <summary>
    /// Always markers[0], reassigned each frame while keys are read; its world position is the
    /// origin of the solve, and its pixel error drives the aiming search.
    /// </summary>
    private MarkerInfo baseMarker;
    /// <summary>
    /// World position of the base marker while a solve runs. The camera and debug spheres are kept
    /// relative to it (world minus offset), so the base marker sits at the origin that pitch orbits
    /// around. A finished solve adds it back and resets it to zero.
    /// </summary>
    private Vector3 baseMarkerOffset;

    /// <summary>
    /// Grid search state: current cell edge length, grid indices, refinement level, best camera
    /// position over all evaluations, and the grid's lowest corner. The camera is placed at corner
    /// + index * cell.
    /// </summary>
    private float recursiveGridCellDimension;
    private int positionSolveX;
    private int positionSolveY;
    private int positionSolveZ;
    private int recursivePositionSolveDepth;
    private Vector3 fineTuneBestOverallPosition;
    private Vector3 recursionGridPositionBase;

    /// <summary>
    /// Yellow ring around the selected marker, reused between frames and dropped by
    /// Cleanup2DDebuggingGraphics.
    /// </summary>
    private GameObject debugCircleCurrentMarker;

    /// <summary>
    /// One sub-state per macro mode. Each one returns to its BEGIN value when its cleanup finishes,
    /// and that is what lets Update change the macro mode.
    /// </summary>
    private SetupMarkerState setupMarkerState;
    private CalculatingCameraState calculatingCameraState;
    private FineTuningCameraState fineTuningCameraState;
    private CameraAdjustingState cameraAdjustingState;

    /// <summary>
    /// Camera aim in degrees, with x as pitch and y as yaw, applied as the rotation in
    /// SetCameraParametersExceptPitch. The two previous values let calculateCameraTargetAdjust
    /// detect a bounce back to the aim from two steps ago.
    /// </summary>
    private Vector3 calcCameraTargetAdjust;
    private Vector3 prevCalcCameraTargetAdjust;
    private Vector3 prevprevCalcCameraTargetAdjust;
    /// <summary>
    /// Radius in degrees of the aiming search's eight-point circle; it is halved on overshoot or
    /// oscillation.
    /// </summary>
    private float calcCameraTargetAdjustAmount;
    /// <summary>
    /// Field of view written to the camera on every evaluation, and its step for the marker-size
    /// search.
    /// </summary>
    private float calcCameraFOVAdjust;
    private float calcCameraFOVAdjustAmount;
    /// <summary>
    /// Orbit angles in degrees. Yaw turns the camera's offset about the vertical axis, pitch orbits
    /// the camera about its right axis through the origin, and roll is the euler z rotation.
    /// </summary>
    private float calcCameraYawAdjust;
    private float calcCameraPitchAdjust;
    private float calcCameraRollAdjust;
    /// <summary>
    /// Added to initialCamDist to give the orbit radius; its step is halved on overshoot and
    /// doubled after a run of same-side steps.
    /// </summary>
    private float calcCameraDistAdjust;
    private float calcCameraDistAdjustAmount;
    /// <summary>
    /// Number of consecutive steps that left the projected marker size on the same side of the
    /// clicked size; above 5 the step doubles and the count restarts.
    /// </summary>
    private float markerSizeAdjustmentCounter;

    /// <summary>
    /// Per-round sweep bounds and step for each angle, filled by the *_START states around the
    /// current best guess.
    /// </summary>
    private float fineTuneYawMin;
    private float fineTuneYawMax;
    private float fineTuneYawStep;
    private float fineTunePitchMin;
    private float fineTunePitchMax;
    private float fineTunePitchStep;
    private float fineTuneRollMin;
    private float fineTuneRollMax;
    private float fineTuneRollStep;
    /// <summary>
    /// Sweep widths and the relative marker-size tolerance. Each new round multiplies them by
    /// roundScalar, so successive rounds search narrower ranges.
    /// </summary>
    private float fineTuneYawTotalAngle;
    private float fineTunePitchTotalAngle;
    private float fineTuneRollTotalAngle;
    private float fineTuneTotalDistError;
    /// <summary>
    /// Best angles and squared error within the current round; reset when each round starts and
    /// used to center the next sweep.
    /// </summary>
    private float fineTuneBestGuessYaw;
    private float fineTuneBestGuessPitch;
    private float fineTuneBestGuessRoll;
    private float fineTuneBestErrorSq;
    /// <summary>
    /// Best parameters, error and camera position seen across all rounds and grid points, restored
    /// when the solve ends. The error starts at float.MaxValue in CALCULATING_CAMERA_BEGIN so the
    /// first evaluation always replaces it.
    /// </summary>
    private float fineTuneBestOverallGuessYaw;
    private float fineTuneBestOverallGuessPitch;
    private float fineTuneBestOverallGuessRoll;
    private float fineTuneBestOverallGuessFOV;
    private float fineTuneBestOverallGuessDist;
    private float fineTuneBestOverallError;
    private float fineTuneTotalFOVError;
    /// <summary>
    /// Rounds counted in the FOV stage and total candidate evaluations; more than 10 rounds ends
    /// the solve, and more than 60000 evaluations forces it to stop.
    /// </summary>
    private float fineTuneIterationCount;
    private float fineTuneMinorStepCount;

    /// <summary>
    /// The enum default is InitializeCamera, so the first Update applies the saved camera settings
    /// once and then sets both fields to None. nextMacroState holds a requested mode until the gate
    /// in Update lets it take effect.
    /// </summary>
    private MacroState macroState;
    private MacroState nextMacroState;

    /// <summary>
    /// Direction indices passed from UI buttons; they match the Direction enum and the order of
    /// adjustDirections.
    /// </summary>
    public const int FORWARD = 0;
    public const int BACK = 1;
    public const int LEFT = 2;
    public const int RIGHT = 3;
    public const int UP = 4;
    public const int DOWN = 5;

    // Use this for initialization
    void Start ()
    {
        // Markers are loaded before anything reads them; any exception while loading leaves the
        // list empty.
        LoadMarkers();

        mainCamera = ClientChooser.getMainCamera().GetComponent<UnityEngine.Camera>();

        // Setup and calculation start at BEGIN; cameraAdjustingState keeps its default, which is
        // CAMERAADJUSTING_BEGIN.
        setupMarkerState = SetupMarkerState.MARKER_SETUP_BEGIN;
        calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_BEGIN;

        fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;

        calcCameraYawAdjust = initialCamYaw;
        calcCameraPitchAdjust = initialCamPitch;
        calcCameraRollAdjust = initialCamRoll;

        calcCameraDistAdjust = 0;
        calcCameraDistAdjustAmount = 0.1f;
        markerSizeAdjustmentCounter = 0;

        // This FOV of 0 is replaced by the camera's own FOV when a calculation begins.
        calcCameraFOVAdjust = 0;
        calcCameraFOVAdjustAmount = 10;
    }

    private void ensureIceRoot()
    {
        if (iceRoot == null)
        {
            iceRoot = GameObject.Find("Ice Entities");
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // Nothing in this component runs per frame unless triangulation calibration is enabled in
        // Settings.
        if (Settings.useTriangulationCalibration)
        {
            // suppressKeys is set while manual adjustment runs, so no key changes the mode then;
            // FinishCameraAdjustingState ends that mode instead.
            if (!suppressKeys)
            {
                if (markers.Count > 0)
                {
                    // With an empty list, baseMarker keeps its previous value, which stays null
                    // until a marker has existed.
                    baseMarker = markers[0];
                }

                bool setupMarkerCommand = false;
                bool calculateCameraCommand = false;
                bool cameraAdjustedCommand = false;
                bool cancelCommand = false;

                // Keys are not read while the setup window is shown, so digits typed into its text
                // fields are not taken as commands.
                if (setupMarkerState != SetupMarkerState.MARKER_SETUP_GUI)
                {
                    setupMarkerCommand = Input.GetKeyDown(KeyCode.Alpha5);
                    calculateCameraCommand = Input.GetKeyDown(KeyCode.Alpha6);
                    cameraAdjustedCommand = Input.GetKeyDown(KeyCode.Alpha7);
                    cancelCommand = Input.GetKeyDown(KeyCode.Alpha8);
                }

                // In each mode, that mode's own key requests None and another mode's key requests
                // that mode. Leaving a mode first asks its sub-machine to clean up.
                switch (macroState)
                {
                case MacroState.None:
                    if (setupMarkerCommand)
                    {
                        nextMacroState = MacroState.SettingUpMarkers;
                    }
                    if (calculateCameraCommand)
                    {
                        nextMacroState = MacroState.CalculatingCamera;
                    }
                    if (cameraAdjustedCommand)
                    {
                        nextMacroState = MacroState.CameraAdjusting;
                    }
                    break;

                case MacroState.SettingUpMarkers:

                    if (setupMarkerCommand)
                    {
                        cleanupSetupMarkerState();
                        nextMacroState = MacroState.None;
                    }
                    if (calculateCameraCommand)
                    {
                        cleanupSetupMarkerState();
                        nextMacroState = MacroState.CalculatingCamera;
                    }
                    if (cameraAdjustedCommand)
                    {
                        cleanupSetupMarkerState();
                        nextMacroState = MacroState.CameraAdjusting;
                    }

                    break;

                case MacroState.CalculatingCamera:

                    if (setupMarkerCommand)
                    {
                        cleanupCalculateCameraState();
                        nextMacroState = MacroState.SettingUpMarkers;
                    }
                    if (calculateCameraCommand)
                    {
                        cleanupCalculateCameraState();
                        nextMacroState = MacroState.None;
                    }
                    if (cameraAdjustedCommand)
                    {
                        cleanupCalculateCameraState();
                        nextMacroState = MacroState.CameraAdjusting;
                    }

                    break;

                case MacroState.CameraAdjusting:

                    if (setupMarkerCommand)
                    {
                        cleanupCameraAdjustingState();
                        nextMacroState = MacroState.SettingUpMarkers;
                    }
                    if (calculateCameraCommand)
                    {
                        cleanupCameraAdjustingState();
                        nextMacroState = MacroState.CalculatingCamera;
                    }
                    if (cameraAdjustedCommand)
                    {
                        cleanupCameraAdjustingState();
                        nextMacroState = MacroState.None;
                    }

                    break;
                }

                // Key 8 asks all three sub-machines to clean up and requests None.
                if (cancelCommand)
                {
                    cleanupSetupMarkerState();
                    cleanupCalculateCameraState();
                    cleanupCameraAdjustingState();
                    nextMacroState = MacroState.None;
                }
            }

            // A requested mode takes effect only when all three sub-machines are at BEGIN. Until
            // then, the old mode keeps running in the switch below, and that is where its CLEANUP
            // state gets processed.
            if (nextMacroState != macroState)
            {
                if (calculatingCameraState == CalculatingCameraState.CALCULATING_CAMERA_BEGIN &&
                    setupMarkerState == SetupMarkerState.MARKER_SETUP_BEGIN &&
                    cameraAdjustingState == CameraAdjustingState.CAMERAADJUSTING_BEGIN)
                {
                    macroState = nextMacroState;
                }
            }

            switch (macroState)
            {
            case MacroState.None:
                break;

            // Runs on the first frame because macroState starts here; nothing else requests this
            // state afterwards.
            case MacroState.InitializeCamera:
                initializeCamera();
                nextMacroState = MacroState.None;
                macroState = MacroState.None;
                break;

            case MacroState.SettingUpMarkers:

                setupMarkers();
                break;

            case MacroState.CalculatingCamera:

                calculateCameraFromMarker();
                break;

            case MacroState.CameraAdjusting:

                adjustCamera();
                break;
            }
        }
    }

    /// <summary>
    /// Copies the saved calibration onto the main camera. Position, angles and FOV are each applied
    /// only when none of their components is NaN, so a NaN leaves that property as it was.
    /// </summary>
    private void initializeCamera()
    {
        if (Settings.useTriangulationCalibration)
        {
            mainCamera = ClientChooser.getMainCamera().GetComponent<Camera>();

            if (!Single.IsNaN(Settings.calibratedCamPos.x) && !Single.IsNaN(Settings.calibratedCamPos.y) && !Single.IsNaN(Settings.calibratedCamPos.z))
            {
                mainCamera.transform.position = Settings.calibratedCamPos;
            }

            if (!Single.IsNaN(Settings.calibratedEulerAngles.x) && !Single.IsNaN(Settings.calibratedEulerAngles.y) && !Single.IsNaN(Settings.calibratedEulerAngles.z))
            {
                mainCamera.transform.localEulerAngles = Settings.calibratedEulerAngles;
            }

            if (!Single.IsNaN(Settings.calibratedFov))
            {
                mainCamera.fieldOfView = Settings.calibratedFov;
            }
        }
    }

    /// <summary>
    /// Places the camera for one evaluation. With the position unknown it sits on a horizontal
    /// circle around the origin: at distance 10 and yaw 90, the offset (0,0,10) rotated about up
    /// becomes (10,0,0). The rotation comes from the aim angles and roll, and the FOV is written
    /// too. A known position is left untouched.
    /// </summary>
    private void SetCameraParametersExceptPitch()
    {
        if (NeedsToSolvePosition())
        {
            Vector3 offset = new Vector3(0, 0, initialCamDist + calcCameraDistAdjust);
            offset = Quaternion.AngleAxis(calcCameraYawAdjust, Vector3.up) * offset;
            mainCamera.transform.position = offset;
        }

        mainCamera.transform.rotation = Quaternion.Euler(calcCameraTargetAdjust.x, calcCameraTargetAdjust.y, calcCameraRollAdjust);
        mainCamera.fieldOfView = calcCameraFOVAdjust;
    }

    /// <summary>
    /// The order of steps matters. After placing the camera, the aiming search turns it until the
    /// base marker projects onto its clicked pixel, and then pitch orbits the camera about its
    /// right axis through the origin. The base marker sits at that origin, so the orbit raises or
    /// lowers the camera while the base marker stays at the same screen point.
    /// </summary>
    private void calculateNewCameraAfterAdjustments()
    {
        SetCameraParametersExceptPitch();

        centerProjectedBaseOnBaseMarker();

        if (NeedsToSolvePosition())
        {
            mainCamera.transform.RotateAround(Vector3.zero, mainCamera.transform.right, calcCameraPitchAdjust);
        }
    }

    /// <summary>
    /// Returns the projection in pixels with y counted from the top. setupMarkers stores clicked
    /// points the same way, so the two can be compared directly.
    /// </summary>
    private Vector3 manualWorldToScreenPoint(Vector3 wp)
    {
        // Unity, for some inane reason, returns the point Y-flipped from what everyone else considers "screen space"...
        Vector3 screenPoint = mainCamera.WorldToScreenPoint(wp);
        screenPoint.y = Screen.height - screenPoint.y;
        return screenPoint;
    }

    /// <summary>
    /// Every marker must have a debugSphere, which DebugVisualizeProjectedMarker creates when a
    /// calculation begins; the spheres stand at the markers' positions relative to the base marker.
    /// </summary>
    private void calculateProjectedScreenCoordinates()
    {
        foreach (MarkerInfo marker in markers)
        {
            marker.projected = manualWorldToScreenPoint(marker.debugSphere.transform.position);
        }
    }

    /// <summary>
    /// Sum over markers of the squared pixel distance between clicked and projected points,
    /// ignoring z. For example, clicked (100,200) and projected (103,204) add 9+16=25. A solve
    /// stops early once this total falls below 16.
    /// </summary>
    private float calculateTotalAdjustmentErrorSq()
    {
        float errorSq = 0;
        foreach (MarkerInfo marker in markers)
        {
            errorSq += (marker.screen.x - marker.projected.x) * (marker.screen.x - marker.projected.x) +
                       (marker.screen.y - marker.projected.y) * (marker.screen.y - marker.projected.y);
        }

        // Points behind the camera still get a screen position, so a base marker behind the camera
        // adds 100000 and steers the search away from such poses.
        Vector3 dirToMarker = baseMarker.debugSphere.transform.position - mainCamera.transform.position;
        if (Vector3.Dot(mainCamera.transform.forward, dirToMarker) < 0)
        {
            errorSq += 100000;
        }

        return errorSq;
    }

    /// <summary>
    /// One step of the aiming search. It tries eight aims on a circle of the current radius around
    /// the present aim: angle 0 adds the radius to yaw, and 90 degrees adds it to pitch. It always
    /// moves to the aim with the smallest base-marker pixel error, even if that aim is worse than
    /// the current one. Returns true while the projected pixel still changes and has not reached
    /// the clicked pixel, so centerProjectedBaseOnBaseMarker repeats it.
    /// </summary>
    private bool calculateCameraTargetAdjust()
    {
        int origProjectedX = (int)baseMarker.projected.x;
        int origProjectedY = (int)baseMarker.projected.y;
        bool continueLooping = false;

        float errX = baseMarker.screen.x - baseMarker.projected.x;
        float errY = baseMarker.screen.y - baseMarker.projected.y;
        float errMag = Mathf.Sqrt(errX * errX + errY * errY);

        float errThreshold = 1;
        float errClamp = 50;

        // Within 50 pixels, a marker behind the camera can still show a small error. In that case
        // the aim is turned 180 degrees in yaw toward zero and pitch is mirrored. The radius is
        // reset to 5 and the error forced large, so a search step follows.
        if (errMag <= errClamp)
        {
            Vector3 dirToMarker = baseMarker.debugSphere.transform.position - mainCamera.transform.position;
            if (Vector3.Dot(mainCamera.transform.forward, dirToMarker) < 0)
            {
                errMag = int.MaxValue;
                if (calcCameraTargetAdjust.y > 0) 
                {
                    calcCameraTargetAdjust.y -= 180;
                }
                else
                {
                    calcCameraTargetAdjust.y += 180;
                }

                calcCameraTargetAdjust.x *= -1;

                calcCameraTargetAdjustAmount = 5;
            }
        }


        Vector3 origCalcCameraTargetAdjust = new Vector3(calcCameraTargetAdjust.x, calcCameraTargetAdjust.y, calcCameraTargetAdjust.z);

        // An error of 1 pixel or less makes the step do nothing and return false.
        if (errMag > errThreshold)
        {
            int angleIterations = 8;

            float bestErrAngle = float.MaxValue;
            Vector3 bestAdjust = new Vector3(calcCameraTargetAdjust.x, calcCameraTargetAdjust.y, calcCameraTargetAdjust.z);
            int bestProjectedX = (int)baseMarker.projected.x;
            int bestProjectedY = (int)baseMarker.projected.y;

            for (int i = 0; i < angleIterations; i++)
            {
                float angle = (2 * Mathf.PI) * i / angleIterations;

                calcCameraTargetAdjust.y = origCalcCameraTargetAdjust.y + Mathf.Cos(angle) * calcCameraTargetAdjustAmount;
                calcCameraTargetAdjust.x = origCalcCameraTargetAdjust.x + Mathf.Sin(angle) * calcCameraTargetAdjustAmount;

                SetCameraParametersExceptPitch();

                calculateProjectedScreenCoordinates();

                float angleErrX = baseMarker.screen.x - baseMarker.projected.x;
                float angleErrY = baseMarker.screen.y - baseMarker.projected.y;
                float angleErrMag = Mathf.Sqrt(angleErrX * angleErrX + angleErrY * angleErrY);

                if (angleErrMag < bestErrAngle)
                {
                    bestErrAngle = angleErrMag;
                    bestAdjust.Set(calcCameraTargetAdjust.x, calcCameraTargetAdjust.y, calcCameraTargetAdjust.z);
                    bestProjectedX = (int)baseMarker.projected.x;
                    bestProjectedY = (int)baseMarker.projected.y;
                }
            }

            calcCameraTargetAdjust.Set(bestAdjust.x, bestAdjust.y, bestAdjust.z);
            baseMarker.projected.x = bestProjectedX;
            baseMarker.projected.y = bestProjectedY;
            SetCameraParametersExceptPitch();

            // If the error changed sign on either axis, the step overshot, so the radius is
            // halved.
            if (Mathf.Sign(errX) != Mathf.Sign(baseMarker.screen.x - baseMarker.projected.x) ||
                Mathf.Sign(errY) != Mathf.Sign(baseMarker.screen.y - baseMarker.projected.y))
            {
                calcCameraTargetAdjustAmount *= 0.5f;
            }

            // Landing on the aim from two calls ago means the search bounced between two aims; the
            // radius is halved and the aim placed midway between them.
            if (prevprevCalcCameraTargetAdjust == calcCameraTargetAdjust)
            {
                calcCameraTargetAdjustAmount *= 0.5f;
                calcCameraTargetAdjust = Vector3.Lerp(prevCalcCameraTargetAdjust, calcCameraTargetAdjust, 0.5f);
                SetCameraParametersExceptPitch();
                calculateProjectedScreenCoordinates();
            }

            prevprevCalcCameraTargetAdjust = prevCalcCameraTargetAdjust;
            prevCalcCameraTargetAdjust = calcCameraTargetAdjust;

            // Compares whole pixels: the search stops when a step did not move the projection by a
            // full pixel, or when the projection lands on the clicked pixel.
            continueLooping = (((int)baseMarker.projected.x != origProjectedX ||
                                (int)baseMarker.projected.y != origProjectedY) &&
                                !((int)baseMarker.projected.x == (int)baseMarker.screen.x &&
                                  (int)baseMarker.projected.y == (int)baseMarker.screen.y));
        }

        return continueLooping;
    }

    private float calculateTriangleArea(float baseScreenX, float baseScreenY, float xAxisScreenX, float xAxisScreenY, float zAxisScreenX, float zAxisScreenY)
    {
        Vector3 v1 = new Vector3(zAxisScreenX - baseScreenX, zAxisScreenY - baseScreenY, 0);
        Vector3 v2 = new Vector3(xAxisScreenX - baseScreenX, xAxisScreenY - baseScreenY, 0);
        return Vector3.Cross(v1, v2).magnitude / 2;
    }

    /// <summary>
    /// One step of a one-dimensional search that makes the projected marker size match the clicked
    /// one; it is used for orbit distance and for FOV. The parameter moves by the step in the sign
    /// of projected minus clicked size, so a projection that is too large increases distance or
    /// FOV. Example: clicked size 400 with error 0.05 gives a tolerance of 20, so a projected 430
    /// triggers a step. With solvingPosition set and the position already known, it returns false
    /// without changing anything.
    /// </summary>
    private bool adjustCameraParameterByMarkerSize(double error, ref float adjustmentVal, ref float adjustmentAmount, bool solvingPosition)
    {
        if (!solvingPosition || NeedsToSolvePosition())
        {
            float screenMarkerSize = calculateMarkerSize();
            float projectedMarkerSize = calculateProjectedMarkerSize();
            bool continueLooping = false;

            float prevSize = projectedMarkerSize;
            if (Mathf.Abs(projectedMarkerSize - screenMarkerSize) > screenMarkerSize * error)
            {
                adjustmentVal = adjustmentVal + (Mathf.Sign(projectedMarkerSize - screenMarkerSize) * adjustmentAmount);
                calculateNewCameraAfterAdjustments();
                calculateProjectedScreenCoordinates();
                projectedMarkerSize = calculateProjectedMarkerSize();
                continueLooping = true;

                if (Mathf.Sign(projectedMarkerSize - screenMarkerSize) != Mathf.Sign(prevSize - screenMarkerSize))
                {
                    adjustmentAmount = adjustmentAmount * 0.5f;
                    markerSizeAdjustmentCounter = 0;
                }
                else
                {
                    ++markerSizeAdjustmentCounter;
                    if (markerSizeAdjustmentCounter > 5)
                    {
                        adjustmentAmount = adjustmentAmount * 2;
                        markerSizeAdjustmentCounter = 0;
                    }
                }

                // If the size did not change at integer precision, the step is too small to matter
                // and the search ends. The prevSize check stops a zero starting size from ending
                // it at once.
                if (((int)projectedMarkerSize == (int)prevSize && (int)prevSize != 0) || (int)projectedMarkerSize == (int)screenMarkerSize)
                {
                    continueLooping = false;
                }
            }

            return continueLooping;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The marker size is the length of the path through the clicked points in list order, so it
    /// depends on marker order and is 0 with fewer than two markers.
    /// </summary>
    private float calculateMarkerSize()
    {
        MarkerInfo prev = null;
        float dist = 0;
        foreach (MarkerInfo marker in markers)
        {
            if (prev != null)
            {
                dist += Vector3.Distance(marker.screen, prev.screen);
            }
            prev = marker;
        }

        return dist;
    }

    /// <summary>
    /// Path length through the projected points, taken the same way as calculateMarkerSize.
    /// </summary>
    private float calculateProjectedMarkerSize()
    {
        MarkerInfo prev = null;
        float dist = 0;
        foreach (MarkerInfo marker in markers)
        {
            if (prev != null)
            {
                dist += Vector3.Distance(marker.projected, prev.projected);
            }
            prev = marker;
        }

        return dist;
    }

    private bool calculateCameraFOVAdjust(int baseScreenX, int baseScreenY, int xAxisScreenX, int xAxisScreenY, int zAxisScreenX, int zAxisScreenY, int diagonalScreenX, int diagonalScreenY, double error)
    {
        bool continueLooping = false;

        return continueLooping;
    }

    /// <summary>
    /// Refreshes the projections so the search starts from current values, resets the radius to
    /// maxTargetAngleAdjust, then repeats search steps until one reports no progress.
    /// </summary>
    private void centerProjectedBaseOnBaseMarker()
    {
        calculateProjectedScreenCoordinates();

        calcCameraTargetAdjustAmount = maxTargetAngleAdjust;
        while (calculateCameraTargetAdjust())
        {
        }
    }

    /// <summary>
    /// Advances the fine-tuning state machine, once per frame while the calculation runs. The
    /// switch performs the setup for the current state, and the loop then scores up to
    /// characterizedSteps candidates, each time rebuilding the camera and advancing the active
    /// sweep. A round sweeps yaw, pitch and roll, with yaw and pitch only when the position is
    /// unknown. It then runs a distance search if the position is unknown, or an FOV search if only
    /// the FOV is unknown. Rounds repeat over narrower ranges until a tolerance, a good fit or a
    /// limit is reached.
    /// </summary>
    private void fineTuneCameraAdjustments()
    {
        int steps = 20;

        int areaCalcAdjust = 1;

        // We will scale the total amount of rotation based on how of the way we are through the FOV solve
        // This is to break it into "macro" and "micro" adjustment cycles, so we can break out when we are doing enough adjustment
        bool visualDebugging = debugAnimate;
        // With animation on, each frame does only a few evaluations so progress is visible:
        // one evaluation when the position is unknown and 4 otherwise. Without animation, all 20
        // steps run per call.
        if (visualDebugging)
        {
            if (NeedsToSolvePosition())
            {
                areaCalcAdjust = steps;
            }
            else
            {
                areaCalcAdjust = steps / 4;
            }
        }

        // Determine details of the steps we are going to take
        int characterizedSteps = steps / areaCalcAdjust;

        // Each round multiplies the widths by roundScalar, and the starting totals are divided by
        // it, so the first round covers exactly 360 degrees of yaw and 80 of pitch: 360/(2/3)=540,
        // and 540*(2/3)=360. With a known position, later rounds shrink faster, by 1/3.
        float roundScalar = (2 / 3.0f);
        if (!NeedsToSolvePosition())
        {
            roundScalar = (1 / 3.0f);
        }

        float zero2Max = 360 / roundScalar;
        float zero2Max2 = 80 / roundScalar;

        // Set by states that must not score candidates in this call; it also ends the loop once a
        // finishing state is reached.
        bool breakOutWithCenteredBasePoint = false;

        // Inside here, we are trying to solve position, yaw, pitch, and roll
        switch (fineTuningCameraState)
        {
        case FineTuningCameraState.FINETUNING_POSITION_SOLVE_BEGIN:
            // Reached only when the position is known. Builds a grid of recursiveGridSize points
            // per axis, centered on the triangulated position in x and z. Its y is either the
            // known height relative to the base marker or a range around the camera. The camera
            // starts at the grid's lowest corner.
            recursiveGridCellDimension = baseMarker.distToCamera * initialRecursionGridSize / recursiveGridSize;
            float recursiveGridSideLength = recursiveGridCellDimension * (recursiveGridSize - 1) / 2;
            positionSolveX = 0;
            positionSolveY = 0;
            positionSolveZ = 0;

            recursionGridPositionBase = new Vector3(mainCamera.transform.position.x - recursiveGridSideLength,
                                                    knownHeightAboveGroundPlane ? (heightAboveGroundPlane - baseMarkerOffset.y) : (mainCamera.transform.position.y - recursiveGridSideLength - baseMarkerOffset.y),
                                                    mainCamera.transform.position.z - recursiveGridSideLength);

            mainCamera.transform.position = recursionGridPositionBase;
            fineTuningCameraState = FineTuningCameraState.FINETUNING_BEGIN;
            recursivePositionSolveDepth = 0;
            break;

        // Steps to the next grid point like an odometer: x first, then z, then y only when the
        // height is unknown. With 3 points per axis and a known height, each level visits 9
        // points, and each point gets full fine-tuning rounds before coming back here.
        case FineTuningCameraState.FINETUNING_POSITION_SOLVE_ITERATE:
            positionSolveX++;
            if (positionSolveX == recursiveGridSize)
            {
                positionSolveX = 0;
                positionSolveZ++;
                if (positionSolveZ == recursiveGridSize)
                {
                    positionSolveZ = 0;
                    if (!knownHeightAboveGroundPlane)
                    {
                        positionSolveY++;
                        if (positionSolveY == recursiveGridSize)
                        {
                            positionSolveY = 0;
                        }
                    }
                }
            }

            mainCamera.transform.position = recursionGridPositionBase + (new Vector3(positionSolveX, positionSolveY, positionSolveZ) * recursiveGridCellDimension);

            calcCameraFOVAdjust = calcCameraFOVAdjust - 2;

            // Returning to (0,0,0) means this grid is finished. Up to maxRecursionDepth times, a
            // grid with cells recursiveGridSize times smaller is rebuilt around the best position
            // so far. After the last level the solve ends.
            if (positionSolveX == 0 && positionSolveY == 0 && positionSolveZ == 0)
            {
                if (recursivePositionSolveDepth < maxRecursionDepth)
                {
                    recursivePositionSolveDepth++;
                    recursiveGridCellDimension /= recursiveGridSize;
                    recursiveGridSideLength = recursiveGridCellDimension * (recursiveGridSize - 1) / 2;
                    positionSolveX = 0;
                    positionSolveY = 0;
                    positionSolveZ = 0;

                    recursionGridPositionBase = new Vector3(fineTuneBestOverallPosition.x - recursiveGridSideLength,
                                                            knownHeightAboveGroundPlane ? (heightAboveGroundPlane - baseMarkerOffset.y) : (fineTuneBestOverallPosition.y - recursiveGridSideLength),
                                                            fineTuneBestOverallPosition.z - recursiveGridSideLength);
                    mainCamera.transform.position = recursionGridPositionBase;
                    fineTuningCameraState = FineTuningCameraState.FINETUNING_BEGIN;

                    // Returning here skips the final camera rebuild, so the new grid corner is
                    // what the paused frame shows.
                    if (debugAnimatePositionSolve)
                    {
                        debugAnimateNextStep = true;
                        return;
                    }
                }
                else
                {
                    fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
                    calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY;
                    breakOutWithCenteredBasePoint = true;
                }
            }
            else
            {
                fineTuningCameraState = FineTuningCameraState.FINETUNING_BEGIN;
            }
            break;

        // Sets the starting totals; the first round's narrowing happens in START_NEXTROUND on the
        // next call.
        case FineTuningCameraState.FINETUNING_BEGIN:
            fineTuneYawTotalAngle = zero2Max;
            fineTunePitchTotalAngle = zero2Max2;
            fineTuneRollTotalAngle = 40;
            fineTuneTotalDistError = 0.05f;
            fineTuneTotalFOVError = 0.003f;

            fineTuningCameraState = FineTuningCameraState.FINETUNING_START_NEXTROUND;
            breakOutWithCenteredBasePoint = true;
            break;

        // Narrows the ranges, picks the first sweep and centers it on the current angles. With
        // roundScalar 2/3 the distance tolerance goes 0.05, 0.0333, 0.0222 and so on.
        case FineTuningCameraState.FINETUNING_START_NEXTROUND:

            fineTuneYawTotalAngle *= roundScalar;
            fineTunePitchTotalAngle *= roundScalar;
            fineTuneRollTotalAngle *= roundScalar;
            fineTuneTotalDistError *= roundScalar;

            if (NeedsToSolvePosition())
            {
                fineTuningCameraState = FineTuningCameraState.FINETUNING_YAW_START;
            }
            else
            {
                fineTuningCameraState = FineTuningCameraState.FINETUNING_ROLL_START;
            }

            fineTuneBestGuessYaw = calcCameraYawAdjust;
            fineTuneBestGuessPitch = calcCameraPitchAdjust;
            fineTuneBestGuessRoll = calcCameraRollAdjust;

            // Reset so the first candidate of the round always becomes the round's best.
            fineTuneBestErrorSq = float.MaxValue;
            breakOutWithCenteredBasePoint = true;
            break;

        // Samples the range at the centres of steps equal parts: a width of 360 around 0 gives a
        // step of 18 and samples −171, −153, … 171. The START states fall through to the loop in
        // the same call, so the first sample is scored at once. The pitch and roll starts work the
        // same way.
        case FineTuningCameraState.FINETUNING_YAW_START:
            fineTuneYawMin = fineTuneBestGuessYaw - fineTuneYawTotalAngle / 2;
            fineTuneYawMax = fineTuneBestGuessYaw + fineTuneYawTotalAngle / 2;
            fineTuneYawStep = (fineTuneYawMax - fineTuneYawMin) / steps;
            fineTuneYawMin += fineTuneYawStep / 2;
            fineTuneYawMax -= fineTuneYawStep / 2;
            calcCameraYawAdjust = fineTuneYawMin;
            fineTuningCameraState = FineTuningCameraState.FINETUNING_YAW;
            break;

        case FineTuningCameraState.FINETUNING_PITCH_START:
            fineTunePitchMin = fineTuneBestGuessPitch - fineTunePitchTotalAngle / 2;
            fineTunePitchMax = fineTuneBestGuessPitch + fineTunePitchTotalAngle / 2;
            fineTunePitchStep = (fineTunePitchMax - fineTunePitchMin) / steps;
            fineTunePitchMin += fineTunePitchStep / 2;
            fineTunePitchMax -= fineTunePitchStep / 2;
            calcCameraPitchAdjust = fineTunePitchMin;
            fineTuningCameraState = FineTuningCameraState.FINETUNING_PITCH;
            break;

        case FineTuningCameraState.FINETUNING_ROLL_START:
            fineTuneRollMin = fineTuneBestGuessRoll - fineTuneRollTotalAngle / 2;
            fineTuneRollMax = fineTuneBestGuessRoll + fineTuneRollTotalAngle / 2;
            fineTuneRollStep = (fineTuneRollMax - fineTuneRollMin) / steps;
            fineTuneRollMin += fineTuneRollStep / 2;
            fineTuneRollMax -= fineTuneRollStep / 2;
            calcCameraRollAdjust = fineTuneRollMin;
            fineTuningCameraState = FineTuningCameraState.FINETUNING_ROLL;
            break;

        // Restarts the distance search from a 0.1 step with a fresh same-side count.
        case FineTuningCameraState.FINETUNING_DIST_START:
            calcCameraDistAdjustAmount = 0.1f;
            markerSizeAdjustmentCounter = 0;
            fineTuningCameraState = FineTuningCameraState.FINETUNING_DIST;
            break;

        case FineTuningCameraState.FINETUNING_FOV_START:
            calcCameraFOVAdjustAmount = 5;
            fineTuningCameraState = FineTuningCameraState.FINETUNING_FOV;
            breakOutWithCenteredBasePoint = true;
            break;

        // Restarts the FOV marker-size search with a 5 degree step.
        case FineTuningCameraState.FINETUNING_FOV_METHOD2_START:
            calcCameraFOVAdjustAmount = 5;
            fineTuningCameraState = FineTuningCameraState.FINETUNING_FOV_METHOD2;
            break;

        case FineTuningCameraState.FINETUNING_PRE_STATE:
            break;
        }

        // Each iteration scores the current parameters before advancing them, so a sweep's last
        // sample is scored in the iteration that finds the end of the range.
        for (int i = 0; i < characterizedSteps && !breakOutWithCenteredBasePoint; i++)
        {
            fineTuneMinorStepCount++;
            calculateNewCameraAfterAdjustments();
            calculateProjectedScreenCoordinates();

            float totalErrorSq = calculateTotalAdjustmentErrorSq();
            // The round's best keeps yaw, pitch and roll together, so the next sweep starts from
            // the combination that scored best.
            if (totalErrorSq < fineTuneBestErrorSq)
            {
                fineTuneBestErrorSq = totalErrorSq;
                fineTuneBestGuessYaw = calcCameraYawAdjust;
                fineTuneBestGuessPitch = calcCameraPitchAdjust;
                fineTuneBestGuessRoll = calcCameraRollAdjust;
            }
            // The overall best also stores FOV, distance and camera position, because these change
            // between rounds and grid points.
            if (totalErrorSq < fineTuneBestOverallError)
            {
                fineTuneBestOverallGuessYaw = calcCameraYawAdjust;
                fineTuneBestOverallGuessPitch = calcCameraPitchAdjust;
                fineTuneBestOverallGuessRoll = calcCameraRollAdjust;
                fineTuneBestOverallGuessFOV = calcCameraFOVAdjust;
                fineTuneBestOverallGuessDist = calcCameraDistAdjust;
                fineTuneBestOverallError = totalErrorSq;
                fineTuneBestOverallPosition = mainCamera.transform.position;

                // A total squared error under 16, such as a single marker 4 pixels off, ends the
                // solve at once.
                if (totalErrorSq < 4 * 4)
                {
                    fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
                    calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY;
                    breakOutWithCenteredBasePoint = true;
                }
            }

            if (fineTuneMinorStepCount > 60000)
            {
                // If for some reason a solution isn't found, it's possible to get stuck in a loop.
                // This prevents that. The result will never be very good though.

                fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
                calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY;
                breakOutWithCenteredBasePoint = true;
            }

            switch (fineTuningCameraState)
            {
            // When a sweep passes its end, the parameter is set to the round's best and the next
            // START state is chosen. That setup runs on the next call, so any iterations left in
            // this call rescore the same pose.
            case FineTuningCameraState.FINETUNING_YAW:
                if (calcCameraYawAdjust < fineTuneYawMax)
                {
                    calcCameraYawAdjust += fineTuneYawStep;
                }
                else
                {
                    calcCameraYawAdjust = fineTuneBestGuessYaw;
                    fineTuningCameraState = FineTuningCameraState.FINETUNING_PITCH_START;
                }
                
                break;

            case FineTuningCameraState.FINETUNING_PITCH:
                if (calcCameraPitchAdjust < fineTunePitchMax)
                {
                    calcCameraPitchAdjust += fineTunePitchStep;
                }
                else
                {
                    calcCameraPitchAdjust = fineTuneBestGuessPitch;
                    fineTuningCameraState = FineTuningCameraState.FINETUNING_ROLL_START;
                }
                break;

            // After roll comes the distance search if the position is unknown, the FOV search if
            // only the FOV is unknown, and otherwise the solve is done.
            case FineTuningCameraState.FINETUNING_ROLL:
                if (calcCameraRollAdjust < fineTuneRollMax)
                {
                    calcCameraRollAdjust += fineTuneRollStep;
                }
                else
                {
                    calcCameraRollAdjust = fineTuneBestGuessRoll;
                    if (NeedsToSolvePosition())
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_DIST_START;
                    }
                    else if (NeedsToSolveFOV())
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_FOV_METHOD2_START;
                    }
                    else
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
                        calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY;
                        breakOutWithCenteredBasePoint = true;
                    }
                }
                break;

            case FineTuningCameraState.FINETUNING_FOV:
                if (calculateCameraFOVAdjust(0, 0, 0, 0, 0, 0, 0, 0, fineTuneTotalFOVError))
                {
                    fineTuneIterationCount++;

                    fineTuneYawTotalAngle = zero2Max / 2;
                    fineTunePitchTotalAngle = zero2Max2 / 2;
                    fineTuneRollTotalAngle = 20;
                    fineTuneTotalDistError = 0.025f;

                    fineTuningCameraState = FineTuningCameraState.FINETUNING_START_NEXTROUND;
                }
                else
                {
                    fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
                    calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY;
                }

                breakOutWithCenteredBasePoint = true;
                break;

            // The distance search takes one step per iteration until it stops; another round
            // follows while the tolerance is above 0.001. With roundScalar 2/3 that takes 10
            // rounds, since 0.05*(2/3)^10 ≈ 0.00087.
            case FineTuningCameraState.FINETUNING_DIST:
                if (!adjustCameraParameterByMarkerSize(fineTuneTotalDistError, ref calcCameraDistAdjust, ref calcCameraDistAdjustAmount, true))
                {
                    if (fineTuneTotalDistError > 0.001f)
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_START_NEXTROUND;
                    }
                    else if (NeedsToSolveFOV())
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_FOV_START;
                    }
                    else
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
                        calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY;
                    }

                    breakOutWithCenteredBasePoint = true;
                }
                break;

            // With a known position the tolerance shrinks by 1/3 per round. After 3 rounds it is
            // 0.05/27 ≈ 0.0019, below 0.005, and the search moves on to the next grid point.
            case FineTuningCameraState.FINETUNING_FOV_METHOD2:
                if (!adjustCameraParameterByMarkerSize(fineTuneTotalDistError, ref calcCameraFOVAdjust, ref calcCameraFOVAdjustAmount, false))
                {
                    if (fineTuneTotalDistError > 0.005f)
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_START_NEXTROUND;
                    }
                    else
                    {
                        fineTuningCameraState = FineTuningCameraState.FINETUNING_POSITION_SOLVE_ITERATE;
                    }

                    breakOutWithCenteredBasePoint = true;
                }
                break;
            }
        }

        // Restores the overall best parameters when the solve has ended or more than 10 rounds
        // have passed.
        if (fineTuneIterationCount > 10 || calculatingCameraState == CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY)
        {
            Debug.Log("Camera Calculations Complete!\n");
            Debug.Log("Total cycles " + fineTuneIterationCount);
            Debug.Log("Total steps " + fineTuneMinorStepCount);

            calcCameraYawAdjust = fineTuneBestOverallGuessYaw;
            calcCameraPitchAdjust = fineTuneBestOverallGuessPitch;
            calcCameraRollAdjust = fineTuneBestOverallGuessRoll;
            calcCameraFOVAdjust = fineTuneBestOverallGuessFOV;
            calcCameraDistAdjust = fineTuneBestOverallGuessDist;

            Debug.Log("calcCameraYawAdjust " + calcCameraYawAdjust);
            Debug.Log("calcCameraPitchAdjust " + calcCameraPitchAdjust);
            Debug.Log("calcCameraRollAdjust " + calcCameraRollAdjust);
            Debug.Log("calcCameraFOVAdjust " + calcCameraFOVAdjust);
            Debug.Log("calcCameraDistAdjust " + calcCameraDistAdjust);

            fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
            calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY;
        }

        // Rebuilds the camera from the current parameters so the view matches them, including the
        // restored best after a finished solve.
        calculateNewCameraAfterAdjustments();

        // Normalize coords
        if (fineTuningCameraState == FineTuningCameraState.FINETUNING_PRE_STATE)
        {
            // PRE_STATE here means the solve is finished. The camera and spheres move back to
            // world coordinates, and the solved values become the starting values for the next
            // solve.
            mainCamera.transform.position += baseMarkerOffset;
            foreach (MarkerInfo marker in markers)
            {
                marker.debugSphere.transform.position += baseMarkerOffset;
            }
            baseMarkerOffset.Set(0, 0, 0);

            initialCamYaw = calcCameraYawAdjust;
            initialCamPitch = calcCameraPitchAdjust;
            initialCamRoll = calcCameraRollAdjust;
            initialCamDist += calcCameraDistAdjust;
        }
    }

    /// <summary>
    /// Bits recording what triangulation and lockFOV have fixed; cleared when a calculation begins.
    /// </summary>
    private enum CameraSolveFlags
    {
        KNOWN_POSITION = 1 << 0,
        KNOWN_FOV = 1 << 1,
    };
    private int cameraSolveFlags;
    private bool NeedsToSolvePosition()
    {
        return (cameraSolveFlags & (int)CameraSolveFlags.KNOWN_POSITION) == 0;
    }
    private bool NeedsToSolveFOV()
    {
        return (cameraSolveFlags & (int)CameraSolveFlags.KNOWN_FOV) == 0;
    }

    /// <summary>
    /// Runs the calculation sub-state machine each frame in CalculatingCamera mode. Returns false
    /// when there is no base marker or after cleanup, and true otherwise.
    /// </summary>
    private bool calculateCameraFromMarker()
    {
        ensureIceRoot();

        if (debugAnimatePositionSolve && debugAnimateNextStep)
        {
            debugAnimateNextStep = false;
            return true;
        }

        debugAnimateNextStep = false;

        bool breakOut = false;
        string debugText = "";

        // The exit check comes before the switch, so the VIEWING_ONLY or CLEANUP body still runs
        // once in the pass that detects it.
        while (!breakOut)
        {
            if (debugAnimate)
            {
                breakOut = true;
            }
            else
            {
                switch (calculatingCameraState)
                {
                case CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY:
                case CalculatingCameraState.CALCULATING_CAMERA_CLEANUP:
                    breakOut = true;
                    break;
                }
            }

            switch (calculatingCameraState)
            {
            case CalculatingCameraState.CALCULATING_CAMERA_BEGIN:

                // Without a base marker there is nothing to solve, so the mode request falls back
                // to None.
                if (baseMarker == null)
                {
                    nextMacroState = MacroState.None;
                    return false;
                }
                // Must be set before DebugVisualizeProjectedMarker, which places each sphere at
                // its world position minus this offset; this puts the base marker's sphere at the
                // origin.
                baseMarkerOffset = new Vector3(baseMarker.world.x, baseMarker.world.y, baseMarker.world.z);

                DebugVisualize2DPickedMarkers();
                DebugVisualizeProjectedMarker();

                setupHelpWindow();

                calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA;

                fineTuningCameraState = FineTuningCameraState.FINETUNING_PRE_STATE;
                fineTuneMinorStepCount = 0;
                fineTuneBestOverallError = float.MaxValue;
                fineTuneIterationCount = 0;

                calcCameraTargetAdjust.Set(0, 0, 0);
                calcCameraTargetAdjustAmount = maxTargetAngleAdjust;
                calcCameraYawAdjust = 0;
                calcCameraPitchAdjust = -6;
                calcCameraDistAdjust = 0;
                calcCameraDistAdjustAmount = 0.1f;
                calcCameraFOVAdjust = mainCamera.fieldOfView;
                calcCameraFOVAdjustAmount = 10;
                calcCameraRollAdjust = calcCameraPitchAdjust;

                grid.SetActive(true);

                UserInteractionManager.Instance.LockCameraMovement();

                // Flags are rebuilt from scratch: triangulation may mark the position known, and
                // lockFOV marks the FOV known.
                cameraSolveFlags = 0;

                TriangulateCameraPosition();

                if (lockFOV)
                {
                    cameraSolveFlags |= (int)CameraSolveFlags.KNOWN_FOV;
                }

                break;

            case CalculatingCameraState.CALCULATING_CAMERA:

                // Shows the current pose values in the help label on every pass.
                debugText = "Pitch " + calcCameraPitchAdjust + " Yaw " + calcCameraYawAdjust + " Dist " + initialCamDist + "+" + calcCameraDistAdjust + "=" + (initialCamDist + calcCameraDistAdjust) + " Target " + calcCameraTargetAdjust.y + "," + calcCameraTargetAdjust.x;
                setHelpLabelText(debugText);

                calculateNewCameraAfterAdjustments();
                calculateProjectedScreenCoordinates();

                bool continueLooping = false;
                bool doFinal = true;

                continueLooping = false;

                // While waiting in PRE_STATE, each pass resets the pose to the starting values so
                // they are shown. With debugAnimate on, a left click starts the solve. An unknown
                // position starts at FINETUNING_BEGIN, and a known one starts at the grid search.
                if (fineTuningCameraState == FineTuningCameraState.FINETUNING_PRE_STATE)
                {
                    {
                        continueLooping = true;
                        calcCameraDistAdjust = 0;
                        calcCameraPitchAdjust = initialCamPitch;
                        calcCameraYawAdjust = initialCamYaw;
                        calcCameraRollAdjust = initialCamRoll;
                    }

                    if (InputUtilities.MouseButtonClicked(0) || !debugAnimate)
                    {
                        if (NeedsToSolvePosition())
                        {
                            fineTuningCameraState = FineTuningCameraState.FINETUNING_BEGIN;
                        }
                        else
                        {
                            fineTuningCameraState = FineTuningCameraState.FINETUNING_POSITION_SOLVE_BEGIN;
                        }
                    }
                }

                // trick to avoid jumping
                if (fineTuningCameraState == FineTuningCameraState.FINETUNING_BEGIN && doFinal)
                {
                    // Before the first round with an unknown position, the orbit distance is
                    // tuned, one step per pass, until the marker sizes match within 5%. Fine
                    // tuning starts once that search stops.
                    continueLooping = false;
                    if (!continueLooping)
                    {
                        continueLooping = adjustCameraParameterByMarkerSize(0.05, ref calcCameraDistAdjust, ref calcCameraDistAdjustAmount, true);
                    }
                }

                // A click pass that enters the grid search keeps continueLooping true, so fine
                // tuning first runs on the following pass.
                if (!continueLooping && doFinal)
                {
                    fineTuneCameraAdjustments();
                    // Leaves at once after a finished grid level so the pause described at
                    // debugAnimateNextStep takes effect.
                    if (debugAnimateNextStep)
                    {
                        return true;
                    }
                }

                break;

            // Stays here until a macro key makes cleanupCalculateCameraState move the state to
            // CLEANUP.
            case CalculatingCameraState.CALCULATING_CAMERA_VIEWING_ONLY:
                debugText = "Done calculating, press 7 to finish.";
                setHelpLabelText(debugText);
                break;

            // Going back to BEGIN is what lets Update apply the pending macro change on a later
            // frame.
            case CalculatingCameraState.CALCULATING_CAMERA_CLEANUP:
                cleanupHelpWindow();
                calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_BEGIN;

                UserInteractionManager.Instance.UnlockCameraMovement();

                grid.SetActive(false);
                CleanupDebuggingGraphics();

                Visualizer.Clear();

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Estimates the camera position from 3 or more markers; with fewer it changes nothing and the
    /// position stays unknown. Each marker gives a horizontal circle of possible camera positions
    /// at the camera's height. The pairwise intersections are grouped and the biggest group is
    /// averaged.
    /// </summary>
    private void TriangulateCameraPosition()
    {
        circlesToDraw.Clear();

        if (markers.Count >= 3)
        {
            int numMarkers = markers.Count;

            Circle[] triangulationCircles = new Circle[numMarkers];

            for (int i = 0; i < numMarkers; i++)
            {
                triangulationCircles[i] = CalculateTriangulationCircle(markers[i].world, markers[i].distToCamera, markers[i].angleToGroundPlane);
            }

            // With an unknown height, averages the heights that each marker's distance and angle
            // imply.
            if (!knownHeightAboveGroundPlane)
            {
                heightAboveGroundPlane = 0;
                for (int circleIndex = 0; circleIndex < numMarkers; circleIndex++)
                {
                    heightAboveGroundPlane += triangulationCircles[circleIndex].position.y;
                }

                heightAboveGroundPlane /= numMarkers;
            }

            // Applies Pythagoras to the distance and the vertical offset: distance 2.5 with the
            // camera 1.5 above the marker gives a radius of sqrt(6.25−2.25)=2. If the offset
            // exceeds the distance, the root's argument is negative and the radius is NaN.
            for (int i = 0; i < numMarkers; i++)
            {
                triangulationCircles[i].position.y = heightAboveGroundPlane;

                float longLength = markers[i].distToCamera;
                float shortLength = heightAboveGroundPlane - markers[i].world.y;
                triangulationCircles[i].radius = Mathf.Sqrt(longLength * longLength - shortLength * shortLength);
            }

            List<Circle> intersections = new List<Circle>();
            for (int index1 = 0; index1 < numMarkers - 1; index1++) {
                for (int index2 = index1 + 1; index2 < numMarkers; index2++) {
                    FindTriangulationCircleIntersections(intersections, triangulationCircles[index1], triangulationCircles[index2]);
                }
            }

            foreach (Circle circle in intersections)
            {
                circlesToDraw.Add(circle);
            }

            // Intersections within 0.3 of a group's first point share that group. With 3 markers
            // there are 3 pairs and up to 6 points, and points near the true position gather in
            // one group. The group with the most entries wins, and ties go to the earliest group.
            List<List<Circle>> intersectionListBuckets = new List<List<Circle>>();
            BucketizeIntersections(intersectionListBuckets, intersections, 0.3f);
            if (intersectionListBuckets.Count > 0)
            {
                int mostProblematicBucketIndex = 0;
                int mostProblematicBucketCount = intersectionListBuckets[0].Count;
                for (int i = 1; i < intersectionListBuckets.Count; i++)
                {
                    if (intersectionListBuckets[i].Count > mostProblematicBucketCount)
                    {
                        mostProblematicBucketIndex = i;
                        mostProblematicBucketCount = intersectionListBuckets[i].Count;
                    }
                }

                Vector3 avgIntersection = new Vector3(0, 0, 0);
                foreach (Circle circle in intersectionListBuckets[mostProblematicBucketIndex])
                {
                    avgIntersection += circle.position;
                }
                avgIntersection /= intersectionListBuckets[mostProblematicBucketIndex].Count;

                // The result is stored relative to the base marker, matching the coordinates used
                // during the solve.
                mainCamera.transform.position = avgIntersection - baseMarkerOffset;
                cameraSolveFlags |= (int)CameraSolveFlags.KNOWN_POSITION;
            }

            for (int i = 0; i < triangulationCircles.Length; i++)
            {
                circlesToDraw.Add(triangulationCircles[i]);
            }
        }
    }

    /// <summary>
    /// Greedy grouping: each point joins the first group whose first entry is closer than
    /// threshold, or starts a new group. The result depends on input order, and a point is never
    /// compared with a group's later entries.
    /// </summary>
    private void BucketizeIntersections(List<List<Circle>> intersectionListBuckets, List<Circle> intersections, float threshold)
    {
        // Bucketize the intersections
        foreach (Circle intersection in intersections)
        {
            List<Circle> workingBucket = null;

            foreach (List<Circle> bucket in intersectionListBuckets)
            {
                if (Vector3.Distance(bucket[0].position, intersection.position) < threshold)
                {
                    workingBucket = bucket;
                    break;
                }
            }

            if (workingBucket == null)
            {
                workingBucket = new List<Circle>();
                intersectionListBuckets.Add(workingBucket);
            }

            workingBucket.Add(intersection);
        }
    }

    /// <summary>
    /// A circle in the horizontal plane at position.y, with radius 0 marking a single point;
    /// near-tangent intersections can carry a negative radius.
    /// </summary>
    private class Circle
    {
        public Vector3 position = new Vector3();
        public float radius = 0.0f;

        internal bool isPoint()
        {
            return radius == 0.0f;
        }

        internal void SetAsPoint()
        {
            radius = 0.0f;
        }
    }

    /// <summary>
    /// One calibration marker: its clicked pixel with y counted from the top, its latest
    /// projection, the typed world position, distance and angle, and its debug objects. Screen
    /// coordinates of −1 or a negative diameter mean it has not been picked.
    /// </summary>
    private class MarkerInfo
    {
        public int index = -1;

        public Vector3 screen;
        public Vector3 projected;
        public int diameter = -1;
        public Color color;

        public Vector3 world = new Vector3();
        public float distToCamera;
        public float angleToGroundPlane;

        public GameObject debugCircle = null;
        public GameObject debugSphere = null;

        /// <summary>
        /// Chains to the color constructor with black, then zeroes screen; the diameter stays −1,
        /// so the marker is still invalid until a click sets it.
        /// </summary>
        public MarkerInfo()
            : this(Color.black)
        {
            screen = new Vector3();
            projected = new Vector3();
        }

        public MarkerInfo(Color color)
        {
            reset();
            this.color = color;
        }

        /// <summary>
        /// Leaves world, distance and angle untouched.
        /// </summary>
        public void reset()
        {
            screen.x = -1;
            screen.y = -1;
            diameter = -1;
        }

        public bool isMarkerValid()
        {
            bool isValid = false;

            if ((screen.x >= 0 && screen.y >= 0) &&
                (diameter >= 0))
            {
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Takes a radius and stores twice its value as the diameter.
        /// </summary>
        public void updateMarkerFromMouseClick(float xc, float yc, int radius)
        {
            screen.x = xc;
            screen.y = yc;
            diameter = radius * 2;
        }
    };

    private enum CalculatingCameraState
    {
        CALCULATING_CAMERA_BEGIN = 0,
        CALCULATING_CAMERA = 1,
        CALCULATING_CAMERA_VIEWING_ONLY = 2,
        CALCULATING_CAMERA_CLEANUP = 3,
    }

    private enum CameraAdjustingState
    {
        CAMERAADJUSTING_BEGIN = 0,
        CAMERAADJUSTING_ONGOING = 1,
        CAMERAADJUSTING_CLEANUP = 2,
    }

    /// <summary>
    /// Values match the public direction constants and the indices of adjustDirections.
    /// </summary>
    private enum Direction
    {
        Forward = 0,
        Back = 1,
        Left = 2,
        Right = 3,
        Up = 4,
        Down = 5,
    }

    private enum FineTuningCameraState
    {
        FINETUNING_PRE_STATE = 0,
        FINETUNING_BEGIN = 1,
        FINETUNING_YAW_START = 2,
        FINETUNING_YAW = 3,
        FINETUNING_PITCH_START = 4,
        FINETUNING_PITCH = 5,
        FINETUNING_ROLL_START = 6,
        FINETUNING_ROLL = 7,
        FINETUNING_FOV_START = 8,
        FINETUNING_FOV = 9,
        FINETUNING_DIST_START = 10,
        FINETUNING_DIST = 11,
        FINETUNING_FOV_METHOD2_START = 12,
        FINETUNING_FOV_METHOD2 = 13,
        FINETUNING_START_NEXTROUND = 14,
        FINETUNING_POSITION_SOLVE_BEGIN = 15,
        FINETUNING_POSITION_SOLVE_ITERATE = 16,
    }

    /// <summary>
    /// InitializeCamera is 0 and therefore the default of both macro fields.
    /// </summary>
    private enum MacroState
    {
        InitializeCamera = 0,
        None = 1,
        SettingUpMarkers = 2,
        CalculatingCamera = 3,
        CameraAdjusting = 4,
    }

    private enum SetupMarkerState
    {
        MARKER_SETUP_BEGIN = 0,
        MARKER_SETUP_INITIAL_GUI = 1,
        MARKER_SETUP_GUI_PICKING_MARKER = 2,
        MARKER_SETUP_GUI = 3,
        MARKER_SETUP_DONE = 4,
        MARKER_SETUP_CLEANUP = 5,
    }

    /// <summary>
    /// Draws each circle in circlesToDraw as a 36-segment ring in its horizontal plane, through
    /// this object's transform. Radii below 0.1 are drawn as 0.1, so points and negative radii
    /// appear as small rings. The loop emits 37 segments, and the last one retraces the first.
    /// </summary>
    public void OnRenderObject()
    {
        GL.PushMatrix();
        GL.MultMatrix(transform.localToWorldMatrix);
        GL.Begin(GL.LINES);
        GL.Color(Color.white);

        int circleEdges = 36;
        foreach (Circle w in circlesToDraw)
        {
            float radius = Mathf.Max(0.1f, w.radius);
            float angle = 0.0f;
            float angleInc = (2 * Mathf.PI) / circleEdges;
            for (int i = 0; i <= circleEdges; i++)
            {
                GL.Vertex3(w.position.x + Mathf.Cos(angle) * radius, w.position.y, w.position.z + Mathf.Sin(angle) * radius);
                angle += angleInc;
                GL.Vertex3(w.position.x + Mathf.Cos(angle) * radius, w.position.y, w.position.z + Mathf.Sin(angle) * radius);
            }
        }

        GL.End();
        GL.PopMatrix();
    }

    public const float triangulationAcceptableSolutionThreshold = 0.3f;

    /// <summary>
    /// Adds the intersections of two circles at the same height, with a tolerance of 0.3. Centers
    /// farther apart than the sum of the radii plus the tolerance add nothing.
    /// </summary>
    private void FindTriangulationCircleIntersections(List<Circle> intersections, 
                                                      Circle circle1, Circle circle2)
    {
        Vector3 diff = circle2.position - circle1.position;
        float dist = diff.magnitude;

        if (dist <= circle1.radius + circle2.radius + triangulationAcceptableSolutionThreshold)
        {
            // Near external tangency: one point midway between the circles' facing edges, with a
            // radius of half the gap. Centers 4.2 apart with radii 2 give edge points at 2 and
            // 2.2, so the point is at 2.1 with radius 0.1.
            if (dist > circle1.radius + circle2.radius - triangulationAcceptableSolutionThreshold)
            {
                // Intersection of circles at a single point
                float radius = ((diff.magnitude - (circle1.radius + circle2.radius)) / 2);
                Vector3 norm = diff.normalized;
                Circle intersectionCircle = new Circle();
                intersectionCircle.position = (circle1.position + (norm * circle1.radius)) + (circle2.position - (norm * circle2.radius));
                intersectionCircle.position /= 2;
                intersectionCircle.radius = radius;
                intersections.Add(intersectionCircle);
            }
            else if (dist + circle1.radius * 2 >= circle2.radius && dist + circle2.radius * 2 >= circle1.radius)
            {
                // One circle falls completely within the other (ie, no intersection)

                if (Math.Abs(circle1.radius - circle2.radius) > dist - triangulationAcceptableSolutionThreshold)
                {
                    // Near internal tangency: one point midway between the larger circle's edge
                    // and the smaller circle's far edge, both taken in the direction from the
                    // larger center to the smaller.
                    Circle biggestCircle = (circle1.radius > circle2.radius) ? circle1 : circle2;
                    Circle smallestCircle = (biggestCircle == circle1) ? circle2 : circle1;

                    diff = smallestCircle.position - biggestCircle.position;
                    diff.Normalize();

                    Circle intersectionCircle = new Circle();
                    intersectionCircle.position = (biggestCircle.position + (diff * biggestCircle.radius)) + (smallestCircle.position + (diff * smallestCircle.radius));
                    intersectionCircle.position /= 2;
                    intersectionCircle.radius = 0;
                    intersections.Add(intersectionCircle);

                    return;
                }

                // Regular case: normalizedDistance is the distance from circle1's center to the
                // chord along the center line, and circleHeight is half the chord, laid out along
                // the horizontal perpendicular. Centers 8 apart with radii 5 give 4 and 3, so the
                // points are at (4,0,±3) from circle1. Small negative squares down to −0.3 become
                // 0.
                diff.Normalize();

                Vector3 up = new Vector3(diff.z, 0, -diff.x);

                float normalizedDistance = (dist * dist - circle2.radius * circle2.radius + circle1.radius * circle1.radius) / (2 * dist);

                float circleHeightSqDiff = (circle1.radius * circle1.radius) - (normalizedDistance * normalizedDistance);
                if (circleHeightSqDiff < 0 && circleHeightSqDiff > -0.3f)
                {
                    circleHeightSqDiff = 0;
                }
                float circleHeight = Mathf.Sqrt(circleHeightSqDiff);

                Circle intersection1 = new Circle();
                intersection1.position = circle1.position + (diff * normalizedDistance) + (up * circleHeight);
                intersection1.SetAsPoint();

                Circle intersection2 = new Circle();
                intersection2.position = circle1.position + (diff * normalizedDistance) - (up * circleHeight);
                intersection2.SetAsPoint();

                intersections.Add(intersection1);
                intersections.Add(intersection2);
            }
        }
    }

    /// <summary>
    /// With an unknown height, the distance and angle (in degrees) give the camera's height above
    /// the marker and the horizontal radius: distance 10 at 30 degrees gives 5 above and a radius
    /// of about 8.66. With a known height both stay 0 here, and TriangulateCameraPosition fills
    /// them in.
    /// </summary>
    private Circle CalculateTriangulationCircle(Vector3 markerPos, float distToCamera, float angle)
    {
        Circle triangulationCircle = new Circle();
        triangulationCircle.position = new Vector3(markerPos.x, 0, markerPos.z);

        if (!knownHeightAboveGroundPlane)
        {
            triangulationCircle.position.y = markerPos.y + Mathf.Abs(distToCamera * Mathf.Sin(angle * Mathf.PI / 180));
            triangulationCircle.radius = distToCamera * Mathf.Cos(angle * Mathf.PI / 180);
        }

        return triangulationCircle;
    }

    private void DebugVisualize2DPickedMarkers()
    {
        DebugMarkerSetup();
    }

    /// <summary>
    /// Marker setup sub-state machine, run each frame in SettingUpMarkers mode but only while no
    /// calculation is in progress. Returns false once cleanup has run.
    /// </summary>
    private bool setupMarkers()
    {
        ensureIceRoot();

        if (calculatingCameraState == CalculatingCameraState.CALCULATING_CAMERA_BEGIN)
        {
            // Note - it's ok to use UserInteractionManager's MouseClick logic since we have it locked to immobile.

            bool markerCommand = InputUtilities.MouseButtonClicked(0);
            bool nextMarkerCommand = InputUtilities.KeyPressed(KeyCode.UpArrow);
            bool previousMarkerCommand = InputUtilities.KeyPressed(KeyCode.DownArrow);
            bool diameterNegCommand = InputUtilities.KeyPressed(KeyCode.LeftArrow);
            bool diameterPlusCommand = InputUtilities.KeyPressed(KeyCode.RightArrow);
            bool addNewMarkerCommand = InputUtilities.KeyPressed(KeyCode.KeypadPlus);
            bool removeAMarkerCommand = InputUtilities.KeyPressed(KeyCode.KeypadMinus);

            // Mouse y is flipped to count from the top, matching manualWorldToScreenPoint.
            float xc = Input.mousePosition.x;
            float yc = Screen.height - Input.mousePosition.y;

            Renderer magnifyRenderer = compositingPlane.GetComponent<Renderer>();

            switch (setupMarkerState)
            {
            // BEGIN moves to a window state. With no markers the state stays INITIAL_GUI, so this
            // case reruns every frame until a marker is added.
            case SetupMarkerState.MARKER_SETUP_BEGIN:
            case SetupMarkerState.MARKER_SETUP_INITIAL_GUI:
                if (markers.Count == 0)
                {
                    setupMarkerState = SetupMarkerState.MARKER_SETUP_INITIAL_GUI;
                }
                else
                {
                    setupMarkerState = SetupMarkerState.MARKER_SETUP_GUI;
                }

                UserInteractionManager.Instance.LockCameraMovement();

                currentMarkerIndex = 0;

                iceRoot.SetActive(false);

                InitializeSetupMarkerGUI();
                break;

            // The window is hidden in this state. The compositing plane's material gets the mouse
            // position as UV, with v counted from the bottom again, and a click stores the
            // position on the selected marker.
            case SetupMarkerState.MARKER_SETUP_GUI_PICKING_MARKER:

                if (magnifyRenderer != null)
                {
                    magnifyRenderer.material.SetVector("_MouseUV", new Vector4((float)xc / Screen.width, 1.0f - (float)yc / Screen.height, 0, 0));
                    magnifyRenderer.material.SetInt("_MagnifyMouse", 1);
                }

                if (markerCommand)
                {
                    markers[currentMarkerIndex].updateMarkerFromMouseClick(xc, yc, defaultMarkerDiameter / 2);
                    setupMarkerState = SetupMarkerState.MARKER_SETUP_GUI;
                }
                break;

            case SetupMarkerState.MARKER_SETUP_GUI:
                break;

            // DONE, set by the Finished button, turns into CLEANUP on the next frame.
            case SetupMarkerState.MARKER_SETUP_DONE:

                setupMarkerState = SetupMarkerState.MARKER_SETUP_CLEANUP;
                break;

            // Restores camera control and the scene, turns the magnifier off and requests None.
            // The state is back at BEGIN, so the mode change goes through on the next frame.
            case SetupMarkerState.MARKER_SETUP_CLEANUP:

                UserInteractionManager.Instance.UnlockCameraMovement();

                Cleanup2DDebuggingGraphics();

                setupMarkerState = SetupMarkerState.MARKER_SETUP_BEGIN;
                nextMacroState = MacroState.None;

                iceRoot.SetActive(true);

                if (magnifyRenderer != null)
                {
                    magnifyRenderer.material.SetInt("_MagnifyMouse", 0);
                }

                return false;
            }

            // Redraws the picked markers on every frame of setup.
            DebugMarkerSetup();
        }

        return true;
    }

    /// <summary>
    /// Dropping the references makes DebugMarkerSetup create fresh rings next time.
    /// </summary>
    private void Cleanup2DDebuggingGraphics()
    {
        Visualizer.Clear();

        foreach (MarkerInfo marker in markers)
        {
            marker.debugCircle = null;
        }
        debugCircleCurrentMarker = null;
    }

    /// <summary>
    /// A sub-machine still at BEGIN has nothing to clean, so it stays there and the macro gate
    /// passes at once.
    /// </summary>
    private void cleanupSetupMarkerState()
    {
        if (setupMarkerState != SetupMarkerState.MARKER_SETUP_BEGIN)
        {
            setupMarkerState = SetupMarkerState.MARKER_SETUP_CLEANUP;
        }
    }

    private void cleanupCalculateCameraState()
    {
        if (calculatingCameraState != CalculatingCameraState.CALCULATING_CAMERA_BEGIN)
        {
            calculatingCameraState = CalculatingCameraState.CALCULATING_CAMERA_CLEANUP;
        }
    }

    private void cleanupCameraAdjustingState()
    {
        if (cameraAdjustingState != CameraAdjustingState.CAMERAADJUSTING_BEGIN)
        {
            cameraAdjustingState = CameraAdjustingState.CAMERAADJUSTING_CLEANUP;
        }
    }
    
    /// <summary>
    /// Called from the adjustment UI; it is the way out of manual adjustment, since keys are
    /// ignored there.
    /// </summary>
    public void FinishCameraAdjustingState()
    {
        cleanupCameraAdjustingState();
        nextMacroState = MacroState.None;
    }

    private void setupHelpWindow()
    {
        helpCanvas.SetActive(true);
    }

    private void cleanupHelpWindow()
    {
        helpCanvas.SetActive(false);
    }

    private void setHelpLabelText(string text)
    {
        helpText.GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Keys of the marker settings file; per-marker keys end with the marker index, as in
    /// MarkerWorld0.
    /// </summary>
    private static string MARKER_COUNT = "MarkerCount";
    private static string MARKER_SCREEN = "MarkerScreen";
    private static string MARKER_WORLD = "MarkerWorld";
    private static string MARKER_DIST_TO_CAM = "MarkerDistToCam";
    private static string MARKER_ANGLE_TO_GROUND = "MarkerAngleToGround";

    private static string KNOWN_CAMERA_HEIGHT = "KnownCameraHeight";
    private static string CAMERA_HEIGHT_ABOVE_GROUND = "CameraHeightAboveGround";

    private const string MARKER_SETTINGS_FILE = "MarkerSettings.txt";
    /// <summary>
    /// Draws a ring of the marker's radius at each picked marker, plus a yellow ring of twice that
    /// radius around the selected one, reusing the ring objects between frames.
    /// </summary>
    private void DebugMarkerSetup()
    {
        int idx = 0;
        foreach (MarkerInfo marker in markers)
        {
            if (marker.isMarkerValid())
            {
                UnityEngine.Vector3 pos = new UnityEngine.Vector3(marker.screen.x, marker.screen.y);

                if (marker.debugCircle == null)
                {
                    marker.debugCircle = Visualizer.DrawCircle2D(marker.color, 2, pos, marker.diameter / 2);
                }
                else
                {
                    Visualizer.DrawCircle2D(marker.debugCircle, marker.color, 2, pos, marker.diameter / 2);
                }

                if (idx == currentMarkerIndex)
                {
                    if (debugCircleCurrentMarker == null)
                    {
                        debugCircleCurrentMarker = Visualizer.DrawCircle2D(Color.yellow, 2, pos, marker.diameter);
                    }
                    else
                    {
                        Visualizer.DrawCircle2D(debugCircleCurrentMarker, Color.yellow, 2, pos, marker.diameter);
                    }
                }
            }
            ++idx;
        }
    }

    /// <summary>
    /// Creates missing spheres at each marker's world position minus baseMarkerOffset, with the
    /// diameter taken from Settings.ballMarkerRadius in inches and converted to meters. Existing
    /// spheres are not moved.
    /// </summary>
    private void DebugVisualizeProjectedMarker()
    {
        foreach (MarkerInfo marker in markers)
        {
            if (marker.debugSphere == null)
            {
                marker.debugSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                marker.debugSphere.transform.position = new Vector3(marker.world.x - baseMarkerOffset.x, marker.world.y - baseMarkerOffset.y, marker.world.z - baseMarkerOffset.z);
                marker.debugSphere.transform.localScale = Vector3.one * 2 * Settings.ballMarkerRadius * INCHES_TO_METERS;
            }
        }
    }

    /// <summary>
    /// Manual adjustment sub-state machine: BEGIN shows the panel and blocks keys, ONGOING waits
    /// for UI calls, and CLEANUP restores the view and saves the camera through SettingsManager.
    /// </summary>
    private void adjustCamera()
    {
        ensureIceRoot();

        switch (cameraAdjustingState)
        {
        case CameraAdjustingState.CAMERAADJUSTING_BEGIN:
            
            adjustmentCanvas.SetActive(true);
            DebugVisualizeProjectedMarker();
            DebugVisualize2DPickedMarkers();

            UserInteractionManager.Instance.LockCameraMovement();

            grid.SetActive(true);

            cameraAdjustingState = CameraAdjustingState.CAMERAADJUSTING_ONGOING;

            suppressKeys = true;
            break;

        case CameraAdjustingState.CAMERAADJUSTING_ONGOING:
            // Pause and wait for the button to be clicked to the next state
            break;

        case CameraAdjustingState.CAMERAADJUSTING_CLEANUP:

            adjustmentCanvas.SetActive(false);
            UserInteractionManager.Instance.UnlockCameraMovement();

            cameraAdjustingState = CameraAdjustingState.CAMERAADJUSTING_BEGIN;

            grid.SetActive(false);
            CleanupDebuggingGraphics();
            Cleanup2DDebuggingGraphics();

            suppressKeys = false;

            SettingsManager.SaveCameraParameters(mainCamera);

            break;
        }
    }

    /// <summary>
    /// Destroys the spheres so the next calculation recreates them at the offset current then.
    /// </summary>
    private void CleanupDebuggingGraphics()
    {
        foreach (MarkerInfo marker in markers)
        {
            UnityEngine.Object.Destroy(marker.debugSphere);
            marker.debugSphere = null;
        }
    }

    /// <summary>
    /// Indexed by the direction constants: forward, back, left, right, up, down.
    /// </summary>
    public readonly Vector3[] adjustDirections = new Vector3[] { Vector3.forward, -Vector3.forward, -Vector3.right, Vector3.right, Vector3.up, -Vector3.up };
    public readonly Vector3[] adjustAngleAxis = new Vector3[] { Vector3.right, Vector3.up, Vector3.forward };

    /// <summary>
    /// Horizontal directions are converted from camera space to world space with TransformVector;
    /// up and down stay vertical in world space.
    /// </summary>
    public void AdjustCameraMove(int direction)
    {
        Vector3 directionVector = new Vector3(adjustDirections[direction].x, adjustDirections[direction].y, adjustDirections[direction].z);
        if (direction != (int)Direction.Up && direction != (int)Direction.Down)
        {
            directionVector = mainCamera.transform.TransformVector(directionVector);
        }

        AdjustCameraMove(directionVector);
    }

    /// <summary>
    /// Moves along world axes for the same indices.
    /// </summary>
    public void AdjustCameraMoveWorld(int direction)
    {
        Vector3 directionVector = new Vector3(adjustDirections[direction].x, adjustDirections[direction].y, adjustDirections[direction].z);

        AdjustCameraMove(directionVector);
    }

    public InputField moveAmountInputField = null;
    public Dropdown moveUnitDropDown = null;
    /// <summary>
    /// Parses the distance from the input field and converts it by unit name: 6 "Inches" is 0.1524
    /// m, 2 "Feet" is 0.6096 m, and any other unit is taken as meters. If float.Parse throws, the
    /// exception leaves before the camera moves.
    /// </summary>
    private void AdjustCameraMove(Vector3 direction)
    {
        float amount = float.Parse(moveAmountInputField.text);

        if (moveUnitDropDown.options[moveUnitDropDown.value].text.Equals("Inches"))
        {
            amount = amount * INCHES_TO_METERS;
        }

        if (moveUnitDropDown.options[moveUnitDropDown.value].text.Equals("Feet"))
        {
            amount = amount * 12 * INCHES_TO_METERS;
        }

        direction *= amount;

        mainCamera.transform.position += direction;
    }

    public InputField rotateAmountInputField = null;
    /// <summary>
    /// Adds the signed amount in degrees from rotateAmountInputField to one euler component of the
    /// local rotation. Yaw and roll work the same way, and the FOV buttons read the same field.
    /// </summary>
    public void AdjustCameraPitch(int rotationSign)
    {
        Vector3 euler = mainCamera.transform.localRotation.eulerAngles;
        euler.x = euler.x + rotationSign * float.Parse(rotateAmountInputField.text);
        mainCamera.transform.localRotation = Quaternion.Euler(euler);
    }

    public void AdjustCameraYaw(int rotationSign)
    {
        Vector3 euler = mainCamera.transform.localRotation.eulerAngles;
        euler.y = euler.y + rotationSign * float.Parse(rotateAmountInputField.text);
        mainCamera.transform.localRotation = Quaternion.Euler(euler);
    }

    public void AdjustCameraRoll(int rotationSign)
    {
        Vector3 euler = mainCamera.transform.localRotation.eulerAngles;
        euler.z = euler.z + rotationSign * float.Parse(rotateAmountInputField.text);
        mainCamera.transform.localRotation = Quaternion.Euler(euler);
    }

    public void AdjustCameraFov(int sign)
    {
        float fov = mainCamera.fieldOfView;
        fov = fov + sign * float.Parse(rotateAmountInputField.text);
        mainCamera.fieldOfView = fov;
    }

    /// <summary>
    /// GUI.Window returns the rect the user dragged to, and storing it back keeps the window in
    /// place.
    /// </summary>
    Rect windowRect = new Rect((Screen.width - w) / 2, (Screen.height - h) / 2, w, h);

    private bool suppressKeys = false;

    /// <summary>
    /// The setup window shows only in INITIAL_GUI and GUI, so picking a marker hides it.
    /// </summary>
    void OnGUI()
    {
        if (setupMarkerState == SetupMarkerState.MARKER_SETUP_INITIAL_GUI ||
            setupMarkerState == SetupMarkerState.MARKER_SETUP_GUI)
        {
            windowRect = GUI.Window(0, windowRect, BuildUI, "Calibration Marker Setup");
        }
    }

    /// <summary>
    /// Clamps the selected index after the list changes, then copies the selected marker's values
    /// into the text buffers. With no markers the index becomes −1 and the buffers stay as they
    /// were.
    /// </summary>
    private void InitializeSetupMarkerGUI()
    {
        if (currentMarkerIndex >= markers.Count)
        {
            currentMarkerIndex = markers.Count - 1;
        }

        if (currentMarkerIndex >= 0 && currentMarkerIndex < markers.Count)
        {
            MarkerInfo marker = markers[currentMarkerIndex];
            guiMarkerX = marker.world.x.ToString();
            guiMarkerY = marker.world.y.ToString();
            guiMarkerZ = marker.world.z.ToString();
            guiMarkerDist = marker.distToCamera.ToString();
            guiMarkerAngle = marker.angleToGroundPlane.ToString();
            guiKnownHeight = heightAboveGroundPlane.ToString();
        }
    }
    private string guiMarkerX;
    private string guiMarkerY;
    private string guiMarkerZ;
    private string guiMarkerDist;
    private string guiMarkerAngle;
    private string guiKnownHeight;
    /// <summary>
    /// Called by GUI.Window on each GUI event. The text buffers persist between frames so partial
    /// entries survive, and each event parses them back into the marker; unparsable text leaves the
    /// previous value.
    /// </summary>
    void BuildUI(int windowID)
    {
        UserInteractionManager.Instance.LockCameraMovement();

        int h = 20;

        float yPos = h;
        float padding = 15;

        // Adds a marker in a random color, selects it and enters picking, which hides the window
        // until the click.
        if (GUI.Button(new Rect(10, yPos, 300, h), "Add New Calibration Marker"))
        {
            System.Random prng = new System.Random();
            markers.Add(new MarkerInfo(new Color((float)prng.NextDouble(), (float)prng.NextDouble(), (float)prng.NextDouble())));
            setupMarkerState = SetupMarkerState.MARKER_SETUP_GUI_PICKING_MARKER;

            currentMarkerIndex = markers.Count - 1;
            InitializeSetupMarkerGUI();
        }
        yPos += h + padding;

        if (markers.Count > 0)
        {
            int oldIndex = currentMarkerIndex;
            // Adding 0.5 before the cast rounds the slider value to the nearest index.
            currentMarkerIndex = (int)(GUI.HorizontalSlider(new Rect(10.0f, yPos, 300, h), currentMarkerIndex, 0.0f, markers.Count - 1) + 0.5f);
            if (oldIndex != currentMarkerIndex)
            {
                InitializeSetupMarkerGUI();
            }
            yPos += h + padding;

            MarkerInfo currentMarker = markers[currentMarkerIndex];

            int groupHeight = 300;
            GUI.BeginGroup(new Rect(10, yPos, 300, groupHeight));
            float groupStart = yPos;
            yPos = 0;

            GUI.Box(new Rect(0, 0, 300, 300), "Marker " + currentMarkerIndex);
            yPos += h + padding;

            GUI.Label(new Rect(10, yPos, 160, h), "Screen Coordinates: " + currentMarker.screen.x + "," + currentMarker.screen.y);
            if (GUI.Button(new Rect(170, yPos, 130, h), "Repick Marker"))
            {
                setupMarkerState = SetupMarkerState.MARKER_SETUP_GUI_PICKING_MARKER;
            }
            yPos += h + padding;

            GUI.Label(new Rect(10, yPos, 300, h), "World Coordinate");
            yPos += h + padding;

            guiMarkerX = GUI.TextField(new Rect(10, yPos, 90, h), guiMarkerX);
            guiMarkerY = GUI.TextField(new Rect(110, yPos, 90, h), guiMarkerY);
            guiMarkerZ = GUI.TextField(new Rect(210, yPos, 90, h), guiMarkerZ);
            yPos += h + padding;

            SafeParse(ref currentMarker.world.x, guiMarkerX);
            SafeParse(ref currentMarker.world.y, guiMarkerY);
            SafeParse(ref currentMarker.world.z, guiMarkerZ);

            GUI.Label(new Rect(10, yPos, 300, h), "Distance From Camera");
            yPos += h + padding;
            guiMarkerDist = GUI.TextField(new Rect(10, yPos, 90, h), guiMarkerDist);
            yPos += h + padding;
            SafeParse(ref currentMarker.distToCamera, guiMarkerDist);

            GUI.Label(new Rect(10, yPos, 300, h), "Angle To Ground Plane");
            yPos += h + padding;
            guiMarkerAngle = GUI.TextField(new Rect(10, yPos, 90, h), guiMarkerAngle);
            yPos += h + padding;
            SafeParse(ref currentMarker.angleToGroundPlane, guiMarkerAngle);

            GUI.EndGroup();

            yPos = groupStart + groupHeight + padding;

            knownHeightAboveGroundPlane = GUI.Toggle(new Rect(10, yPos, 100, h), knownHeightAboveGroundPlane, "Known Height");
            guiKnownHeight = GUI.TextField(new Rect(150, yPos, 150, h), guiKnownHeight);
            SafeParse(ref heightAboveGroundPlane, guiKnownHeight);
            yPos += h + padding;

            // Marks setup as DONE and writes the settings file.
            if (GUI.Button(new Rect(10, yPos, 300, h), "Finished"))
            {
                CloseMarkerGUI();
                SaveMarkers();
            }
            yPos += h + padding;
        }
    }

    /// <summary>
    /// Writes one key=value line per entry, with the count first and the height settings last;
    /// WriteAllLines replaces any earlier file.
    /// </summary>
    private void SaveMarkers()
    {
        List<string> markerFileContents = new List<string>();
        int idx = 0;

        markerFileContents.Add(MARKER_COUNT + "=" + markers.Count);

        foreach (MarkerInfo marker in markers)
        {
            markerFileContents.Add(MARKER_SCREEN + idx + "=" + marker.screen.x + "," + marker.screen.y + "," + marker.screen.z);
            markerFileContents.Add(MARKER_WORLD + idx +"=" + marker.world.x + "," + marker.world.y + "," + marker.world.z);
            markerFileContents.Add(MARKER_DIST_TO_CAM + idx + "=" + marker.distToCamera);
            markerFileContents.Add(MARKER_ANGLE_TO_GROUND + idx + "=" + marker.angleToGroundPlane);

            ++idx;
        }

        markerFileContents.Add(KNOWN_CAMERA_HEIGHT + "=" + knownHeightAboveGroundPlane);
        markerFileContents.Add(CAMERA_HEIGHT_ABOVE_GROUND +"=" + heightAboveGroundPlane);

        File.WriteAllLines(GetMarkersSettingsFile(), markerFileContents.ToArray());
    }

    /// <summary>
    /// Any exception while reading leaves the marker list empty, and the height settings keep their
    /// values if reading failed before them. Loaded markers get the default diameter, so they count
    /// as picked whenever their screen coordinates are non-negative.
    /// </summary>
    private void LoadMarkers()
    {
        try {
            Dictionary<string, string> markerFileContents = SettingsManager.ReadDictionaryFromPropertiesFile(GetMarkersSettingsFile());
            markers.Clear();

            int markerCount = SettingsManager.GetIntValue(markerFileContents, MARKER_COUNT, 0);
            System.Random prng = new System.Random();

            for (int i = 0; i < markerCount; i++)
            {
                MarkerInfo newMarker = new MarkerInfo(new Color((float)prng.NextDouble(), (float)prng.NextDouble(), (float)prng.NextDouble()));
                markers.Add(newMarker);

                newMarker.screen = SettingsManager.GetVector3Value(markerFileContents, MARKER_SCREEN + i, UnityEngine.Vector3.zero);
                newMarker.world = SettingsManager.GetVector3Value(markerFileContents, MARKER_WORLD + i, UnityEngine.Vector3.zero);
                newMarker.distToCamera = SettingsManager.GetFloatValue(markerFileContents, MARKER_DIST_TO_CAM + i, 0);
                newMarker.angleToGroundPlane = SettingsManager.GetFloatValue(markerFileContents, MARKER_ANGLE_TO_GROUND + i, 0);

                newMarker.diameter = defaultMarkerDiameter;
            }

            knownHeightAboveGroundPlane = SettingsManager.GetBooleanValue(markerFileContents, KNOWN_CAMERA_HEIGHT, knownHeightAboveGroundPlane);
            heightAboveGroundPlane = SettingsManager.GetFloatValue(markerFileContents, CAMERA_HEIGHT_ABOVE_GROUND, heightAboveGroundPlane);
        }
        catch (Exception)
        {
            markers.Clear();
        }
    }

    /// <summary>
    /// Builds the path in the user's application data folder and creates the folder if it is
    /// missing.
    /// </summary>
    private static string GetMarkersSettingsFile()
    {
        string rootPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        string iceFolder = System.IO.Path.DirectorySeparatorChar + "Geisha" + System.IO.Path.DirectorySeparatorChar;
        string iceAssetsPath = rootPath + iceFolder;

        System.IO.Directory.CreateDirectory(iceAssetsPath);
        return iceAssetsPath + MARKER_SETTINGS_FILE;
    }

    /// <summary>
    /// Leaves var unchanged when value does not parse as a float.
    /// </summary>
    private void SafeParse(ref float var, string value)
    {
        try {
            var = float.Parse(value);
        }
        catch (Exception)
        {
        }
    }

    private void CloseMarkerGUI()
    {
        setupMarkerState = SetupMarkerState.MARKER_SETUP_DONE;
    }

    /// <summary>
    /// Markers in order: index 0 is the base marker, and the order defines the path used for marker
    /// size.
    /// </summary>
    private List<MarkerInfo> markers = new List<MarkerInfo>();
}
