using System.Reflection;
using IxvoVo.Multiplayer;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IxvoVo.Tests;

// The start's scene as `-clientMode <type> -direct true -ip 127.0.0.1 -port N` loads it for the client types beyond the
// desktop and the VR headsets, joined to the design application's server as in StartTests.
[Collection("viewer statics")]
public class ClientTypeTests : IDisposable
{
    StartTests start;
    // The user's own saved camera, which a composite machine's start reads, is set aside and put back as it was.
    static readonly string SavedCamera = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Geisha", "CameraSettings.txt");
    string hadCamera;
    bool cameraSetAside;

    void Start(ClientChooser.ClientType type)
    {
        if (type == ClientChooser.ClientType.COMPOSITE_MACHINE)
        {
            hadCamera = File.Exists(SavedCamera) ? File.ReadAllText(SavedCamera) : null;
            if (hadCamera != null) File.Delete(SavedCamera);
            cameraSetAside = true;
        }
        // A camera left by another test's scene would stand before the one that this client type turns on.
        foreach (Camera left in UnityEngine.Object.FindObjectsOfType<Camera>())
        {
            UnityEngine.Object.Destroy(left.gameObject);
        }
        FrameLoop.Step();
        Settings.clientMode = type;
        start = new StartTests();
    }

    static GameObject Found(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => go.name == name);

    // The composite machine fits the compositing plane to the screen and feeds it the camera each frame, places its camera
    // from the camera settings, and its subtraction reaches viewing with the foreground plane fed the camera too.
    [Fact]
    public void CompositeMachineCompositesTheCameraFeed()
    {
        Settings.calibratedCamPos = new Vector3(1, 2, 3);
        Start(ClientChooser.ClientType.COMPOSITE_MACHINE);
        CompositingPlane plane = UnityEngine.Object.FindObjectOfType<CompositingPlane>();
        Assert.True(StartTests.Frames(() => Found("subtractionForegroundPlane")?.GetComponent<Renderer>().material.mainTexture is WebCamTexture), "foreground fed");
        Assert.Same(CompositingPlane.GetCameraTexture(), plane.GetComponent<Renderer>().material.mainTexture);
        Assert.Equal((float)Screen.width / Screen.height, plane.transform.localScale.x);
        Assert.True((Camera.main.transform.position - new Vector3(1, 2, 3)).magnitude < 1e-4f, "camera at " + Camera.main.transform.position);
    }

    static void Key7() { Input.SetKey(KeyCode.Alpha7, true); FrameLoop.Step(); Input.SetKey(KeyCode.Alpha7, false); FrameLoop.Step(); }

    // Key 7 opens the composite machine's camera adjustment, which holds the keys: given 10 inches and 15 degrees, Forward
    // moves the camera 0.254 m along its forward and Yaw + turns it 15 degrees; Finish saves it to CameraSettings.txt and
    // frees the keys, so that 7 (once the adjustment has closed, a frame later) opens it again.
    [Fact]
    public void CompositeMachinesCameraAdjustmentMovesTurnsAndSavesTheCamera()
    {
        Start(ClientChooser.ClientType.COMPOSITE_MACHINE);
        MagicCamTriangulationCalibrator calibrator = UnityEngine.Object.FindObjectOfType<MagicCamTriangulationCalibrator>();
        Key7();
        Assert.True(StartTests.Frames(() => calibrator.adjustmentCanvas.activeSelf), "adjustment shown");
        calibrator.moveAmountInputField.text = "10";
        calibrator.moveAmountInputField.DeactivateInputField();
        calibrator.rotateAmountInputField.text = "15";
        calibrator.rotateAmountInputField.DeactivateInputField();
        calibrator.moveUnitDropDown.value = 1;
        Transform camera = Camera.main.transform;
        Vector3 moved = camera.position + camera.forward * 0.254f;
        Quaternion turned = Quaternion.Euler(camera.localEulerAngles + new Vector3(0, 15, 0));

        StartTests.Click(calibrator.adjustmentCanvas.transform, "MoveForwardButton");
        StartTests.Click(calibrator.adjustmentCanvas.transform, "YawPlusButton");
        Assert.True((camera.position - moved).magnitude < 1e-4f, "camera at " + camera.position);
        Assert.True(Quaternion.Angle(camera.localRotation, turned) < 0.01f, "camera turned to " + camera.localEulerAngles);

        StartTests.Click(calibrator.adjustmentCanvas.transform, "FinishButton");
        Assert.True(StartTests.Frames(() => !calibrator.adjustmentCanvas.activeSelf && File.Exists(SavedCamera)), "camera saved");
        Assert.Contains("CamPosX=" + camera.position.x, File.ReadAllLines(SavedCamera));
        FrameLoop.Step();
        Key7();
        Assert.True(StartTests.Frames(() => calibrator.adjustmentCanvas.activeSelf), "adjustment shown again");
    }

    // The OptiTrack Rift wears its avatar and takes its head from the self streaming client.
    [Fact]
    public void RiftOptiTrackConnectsWithItsAvatarAndHeadTracking()
    {
        Start(ClientChooser.ClientType.RIFT_OPTITRACK);
        OptitrackHmd hmd = ClientChooser.instance.riftCamParent.GetComponent<OptitrackHmd>();
        Assert.True(ClientChooser.instance.riftAvatar.activeInHierarchy);
        Assert.Same(OptiTrackManager.Instance.SelfStreamingClient, hmd.StreamingClient);
        Assert.True(hmd.StreamingClient.gameObject.activeInHierarchy);
    }

    [Fact]
    public void MixedRealityConnectsThroughItsCamera()
    {
        Start(ClientChooser.ClientType.WMR);
        Assert.Equal("MixedRealityCamera", ClientChooser.getMainCamera().name);
        Assert.Same(Found("MixedRealityCameraParent"), ClientChooser.getCameraParentObjectForCalibration());
    }

    // WMR started without -direct (properties.txt's clientMode) keeps its HMD UI, through which its start sets the window
    // title and the performance preset: nothing throws on the way.
    [Fact]
    public void MixedRealityWithoutDirectKeepsItsHMDUI()
    {
        StartTests.NormalMode();
        File.WriteAllLines("properties.txt", new[] { "clientMode=WMR", "assetsUrl=" + StartTests.AssetsUrl() });
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        List<GameObject> scene = new List<GameObject>();
        try
        {
            scene = Program.LoadScene();
            Assert.True(StartTests.Frames(() => ClientChooser.GetClientType() == ClientChooser.ClientType.WMR), "client set up");
            StartTests.Frames(() => false, 500);
            Assert.True(HMDUIManager.Instance != null && scene.Contains(HMDUIManager.Instance.gameObject), "HMD UI kept");
        }
        finally
        {
            Console.SetOut(console);
            foreach (GameObject go in scene) UnityEngine.Object.Destroy(go);
            FrameLoop.Step();
            File.Delete("properties.txt");
        }
        Assert.DoesNotContain("Exception", log.ToString());
    }

    // Tango looks through its own camera and shows the Android canvas, rescaled for a screen without a headset.
    [Fact]
    public void TangoConnectsThroughItsCameraWithTheAndroidCanvas()
    {
        Start(ClientChooser.ClientType.ANDROID_TANGO);
        Assert.Equal("Tango Camera", ClientChooser.getMainCamera().name);
        GameObject canvas = HandleVRInteraction.Instance.gameObject;
        Assert.True(canvas.activeInHierarchy);
        Assert.True((canvas.GetComponent<CanvasScaler>().referenceResolution - new Vector2(480, 360)).magnitude < 1e-3f);
    }

    // The AR phone looks through its AR camera, so the entity manager starts and a shadowed light from the design
    // application is set up whole; its own UI shows. In state AR (the base bar's Stages button clicked twice), a tap away
    // from the screen's edges shows the view full screen, a second tap the bars again, hidden once more after three
    // seconds without a touch.
    [Fact]
    public void AndroidARPlacesALightAndShowsTheMobileUIWhichATapTakesFullScreen()
    {
        Start(ClientChooser.ClientType.ANDROID_AR);
        Assert.Equal("First Person Camera", ClientChooser.getMainCamera().name);
        var parameters = new double[28];
        parameters[7] = parameters[8] = parameters[10] = parameters[11] = parameters[12] = parameters[14] = 1;
        parameters[9] = 10;
        start.Send("UP_LGT", new MessageDataBuilder().putLong("CID", 1).putLong("ID", 8).putInt("LM", 1)
            .putDoubleArray("M", new double[] { 1, 0, 0, 1, 0, 1, 0, 2, 0, 0, 1, 3 }).putDoubleArray("P", parameters).build());
        Assert.True(StartTests.Frames(() => Found("Light 8")?.GetComponent<Light>().range == 10), "light set up");
        Assert.True(MobileUIRootActions.Instance.isActiveAndEnabled);
        Assert.False(Calibration.Instance.scanEnvPanel.activeSelf);

        // The bar shows only in the AR states, so its button's click goes to its onClick.
        MobileUIRootActions mobile = MobileUIRootActions.Instance;
        Button stages = mobile.BaseBarUI.transform.Find("StagesButton").GetComponent<Button>();
        stages.onClick.Invoke();
        stages.onClick.Invoke();
        foreach (MobileUIRootActions.UIState state in new[] { MobileUIRootActions.UIState.ARFullscreen, MobileUIRootActions.UIState.AR })
        {
            Input.touches = new[] { new Touch { position = new Vector2(100, 300), phase = TouchPhase.Ended } };
            FrameLoop.Step();
            Input.touches = new Touch[0];
            Assert.Equal(state, mobile.CurrentState);
        }
        Assert.True(StartTests.Frames(() => mobile.CurrentState == MobileUIRootActions.UIState.ARFullscreen), "bars hidden");
    }

    // A player whose avatar is the skeleton Mannequin gets a streaming client to hold it, filed under its stage.
    [Fact]
    public void MannequinPlayersAvatarIsBuilt()
    {
        Start(ClientChooser.ClientType.NORMAL_3D);
        Assert.True(StartTests.Frames(() => AssetBundleLoaderManager.Instance.AvatarExists("Mannequin")), "avatar list read");
        start.Send("UPDATE_LIST_OF_PLAYERS", new MessageDataBuilder().putLongArray("UNIQUE_IDS", new[] { 21L }).putStringArray("IDENTIFIERS", new[] { "Player 21" })
            .putStringArray("PLAYER_TYPES", new[] { "USER_ACTOR" }).putFloatArray("AC", new float[3]).putLongArray("FIDS", new[] { 21L })
            .putStringArray("DTS", new[] { "PC" }).putStringArray("TANS", new[] { "Lab" }).putStringArray("SKNS", new[] { "" }).putStringArray("ACS", new[] { "Mannequin" })
            .putStringArray("VOICE_NAMES", new[] { "" }).build());
        OptitrackToFlurryStreamingClient client = null;
        Assert.True(StartTests.Frames(() => MultiplayerManager.Instance.GetPlayersSnapshot().TryGetValue(21, out Player player)
            && (client = OptiTrackManager.Instance.getFlurryClientForPlayer(player)) != null && client.transform.parent != null), "avatar built");
        Assert.StartsWith("Stage ", client.transform.parent.name);
        Assert.NotNull(client.AvatarAttachPoint);
    }

    public void Dispose()
    {
        start?.Dispose();
        if (cameraSetAside)
        {
            if (hadCamera != null) File.WriteAllText(SavedCamera, hadCamera); else if (File.Exists(SavedCamera)) File.Delete(SavedCamera);
        }
        Settings.clientMode = ClientChooser.ClientType.NORMAL_3D;
        typeof(ClientChooser).GetField("clientType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ClientChooser.ClientType.NORMAL_3D);
        UnityEngine.XR.XRSettings.enabled = false;
        Settings.calibratedCamPos = Settings.calibratedEulerAngles = new Vector3(float.NaN, float.NaN, float.NaN);
        Settings.calibratedFov = float.NaN;
    }
}
