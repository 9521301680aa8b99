using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

// Input given as a user gives it (mouse, keys, the chooser window, a headset's controllers) to the start's scene,
// joined to the design application's server as in StartTests (but for the chooser, which comes before any connection).
[Collection("viewer statics")]
public class InputTests : IDisposable
{
    StartTests start;
    List<GameObject> scene;

    // As a scene load does, the scene starts without what earlier tests left running (SceneTests keeps its roots).
    public InputTests()
    {
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) if (go.transform.parent == null) UnityEngine.Object.Destroy(go);
        FrameLoop.Step();
    }

    void Start(ClientChooser.ClientType clientMode = ClientChooser.ClientType.NORMAL_3D)
    {
        Settings.clientMode = clientMode;
        start = new StartTests();
    }

    // Presses (or releases) and lets the frame after it run.
    static void Mouse(int button, bool down) { Input.SetMouseButton(button, down); FrameLoop.Step(); }
    static void Key(KeyCode key, bool down) { Input.SetKey(key, down); FrameLoop.Step(); }

    [Fact]
    public void LeftClickOnAnEntitySendsPickWithItsId()
    {
        Start();
        MeshCollider box = StartTests.Box(start.host, 7, 0);

        Camera camera = ClientChooser.getMainCamera().GetComponent<Camera>();
        Input.mousePosition = camera.WorldToScreenPoint(box.GetComponent<MeshRenderer>().bounds.center);
        Mouse(0, true);
        Mouse(0, false);

        var pick = start.host.Received("GEN_CMD");
        Assert.Equal("PICK", pick.data.getString("C"));
        Assert.Equal(7L, pick.data.getLong("ID"));
    }

    // An entity's generic command shows its token once the camera comes near; a click on the token (a second after the
    // start, as the viewer takes one action a second) sends the command.
    [Fact]
    public void LeftClickOnAnEntitysTokenSendsItsGenericCommand()
    {
        Start();
        StartTests.Box(start.host, 7, 0);
        start.host.Send("UPD_GEN_DAT", new MessageDataBuilder().putString("K", "GenericCommand:7").putString("V", "LOAD FILE;file=Lab.ice").build());
        Camera camera = ClientChooser.getMainCamera().GetComponent<Camera>();
        camera.transform.position = new Vector3(0.5f, 0.5f, -3);
        // The transfer's end (a generic command a second after its last command) comes first.
        start.host.Received("GEN_CMD");
        InteractiveToken token = null;
        Assert.True(StartTests.Frames(() => (token = UnityEngine.Object.FindObjectOfType<InteractiveToken>()) != null && token.nearCamera && Time.time > 1.5f), "token shown");

        Input.mousePosition = camera.WorldToScreenPoint(token.GetComponentInChildren<BoxCollider>().bounds.center);
        Mouse(0, true);
        Mouse(0, false);

        var command = start.host.Received("GEN_CMD");
        Assert.Equal(7L, command.data.getLong("ID"));
        Assert.Equal("LOAD FILE;file=Lab.ice", command.data.getString("A"));
    }

    // Held right, the mouse dragged right and up beyond the still zone pans the camera along its flattened right and world up.
    [Fact]
    public void RightButtonDragPansTheDesktopCamera()
    {
        Start();
        Transform camera = ClientChooser.getMainCamera().transform;
        Input.mousePosition = new Vector3(960, 540, 0);
        Mouse(1, true);
        Vector3 before = camera.position, right = new Vector3(camera.right.x, 0, camera.right.z).normalized;
        Input.mousePosition = new Vector3(1160, 740, 0);
        StartTests.Frames(() => false, 300);
        Mouse(1, false);

        Vector3 moved = camera.position - before;
        Assert.True(Vector3.Dot(moved, right) > 0.1f && moved.y > 0.1f, "camera moved by " + moved);
    }

    [Fact]
    public void HotKeySendsItsExecuteMenu()
    {
        Start();
        Key(KeyCode.B, true);
        Key(KeyCode.B, false);

        Assert.Equal("Scenes...", start.host.Received("EXE_MENU").data.getString("A"));
    }

    // properties.txt's useGuiToSelectMode=true and no -clientMode: the chooser window (400 x 450, centred) is up, its
    // "Mix Cam (Composite)" button 300 x 20 at (10, 190) in it, GUI's y running down from the top of the screen.
    [Fact]
    public void ClickOnTheChoosersMixCamSetsUpTheCompositingClient()
    {
        File.WriteAllLines("properties.txt", new[] { "useGuiToSelectMode=true" });
        scene = Program.LoadScene();
        FrameLoop.Step();
        Input.mousePosition = new Vector3((Screen.width - 400) / 2 + 160, Screen.height - ((Screen.height - 450) / 2 + 200), 0);
        Mouse(0, true);
        Mouse(0, false);

        Assert.Equal(ClientChooser.ClientType.COMPOSITE_MACHINE, ClientChooser.GetClientType());
        Assert.True(Settings.doCompositing);
        Assert.Equal(Multiplayer.PlayerType.COMPOSITE_MACHINE, Settings.playerType);
    }

    // properties.txt's clientMode=USER_CHOOSES (its hub and discovery on the loopback) with an Oculus headset attached: the
    // client choice's VR button finds it, and the success page's Continue sets up the Rift client.
    [Fact]
    public void ChoosingVRWithAnOculusHeadsetSetsUpTheRiftClient()
    {
        File.WriteAllLines("properties.txt", new[] { "clientMode=USER_CHOOSES", "hubUrl=http://127.0.0.1:" + StartTests.FreePort(), "discoveryAddress=127.0.0.1",
            "assetsUrl=" + StartTests.AssetsUrl() });
        UnityEngine.XR.XRDevice.model = "Oculus Rift CV1";
        UnityEngine.XR.XRDevice.isPresent = true;
        scene = Program.LoadScene();
        GameObject panel = ZENBEVIO.UI.DesktopUI.Instance.ClientChoicePanel;
        Assert.True(StartTests.Frames(() => panel.GetComponentInChildren<DeviceSelectionPage>() != null), "client choice shown");

        StartTests.Click(panel.transform, "VRClientModeButton");
        StartTests.Click(panel.GetComponentInChildren<VRConnectionSuccessPage>(), "ContinueButton");

        Assert.Equal(ClientChooser.ClientType.OCULUS_RIFT, ClientChooser.GetClientType());
        ConnectionManager.Instance.stopListeningForMulticast();
    }

    // Two stages from the design application, numbered 0 and 1 in its stage list (eye and floor in its z-up frame).
    void TwoStages()
    {
        foreach (var (id, name, ui) in new[] { (101L, "Lobby", 0), (102L, "Lab", 1) })
        {
            start.Send("UPD_VR_DEST", new MessageDataBuilder().putString("N", name).putLong("ID", id).putFloatArray("EYE", new float[] { 2 * ui + 1, 3, 1.6f })
                .putFloatArray("DIR", new float[] { 0, 1, 0 }).putFloat("FH", 0).putInt("T", 0).putInt("UI", ui).build());
        }
        Assert.True(StartTests.Frames(() => Calibration.getSortedVRDestinationList().Count == 2), "stages added");
    }

    static void DpadRight() { OVRInput.Set(OVRInput.Button.DpadRight, true); FrameLoop.Step(); OVRInput.Set(OVRInput.Button.DpadRight, false); FrameLoop.Step(); }

    // The host, on the first stage, steps to the next: it asks the design application to move everyone there.
    [Fact]
    public void HostsDpadStepRequestsTheTransitionToTheNextStage()
    {
        Start(ClientChooser.ClientType.OCULUS_RIFT);
        Settings.isHost = true;
        TwoStages();
        start.Send("START_TRANSITION_TO", new MessageDataBuilder().putLong("EID", 101).putInt("T", 0).putDoubleArray("P", new double[] { 1, 3, 1.6 })
            .putDoubleArray("D", new double[] { 0, 1, 0 }).putDouble("FL", 0).build());
        Assert.True(StartTests.Frames(() => EntityManager.Instance.CurrentVRDestId == 101), "on the first stage");

        DpadRight();

        Assert.Equal(102L, start.host.Received("REQ_TRN_TO").data.getLong("ID"));
    }

    // A non-host steps by itself: the eyes fade out, the stage moves under the camera to the destination, and they fade in.
    [Fact]
    public void NonHostsTransitionLeavesTheCameraAtTheStage()
    {
        Start(ClientChooser.ClientType.OCULUS_RIFT);
        TwoStages();

        DpadRight();

        FadeCamera eye = ClientChooser.getMainCameras()[0].GetComponent<FadeCamera>();
        Assert.True(StartTests.Frames(() => EntityManager.Instance.CurrentVRDestId == 101 && eye.opacity == 0), "on the first stage, faded in");
        Vector3 camera = ClientChooser.getMainCamera().transform.position;
        Assert.True(Mathf.Abs(camera.x - 1) < 1e-3f && Mathf.Abs(camera.z - 3) < 1e-3f, "camera at " + camera);
    }

    public void Dispose()
    {
        start?.Dispose();
        if (scene != null)
        {
            foreach (GameObject go in scene) UnityEngine.Object.Destroy(go);
            FrameLoop.Step();
            File.Delete("properties.txt");
        }
        Input.Reset();
        OVRInput.Reset();
        UnityEngine.XR.XRDevice.model = "";
        UnityEngine.XR.XRDevice.isPresent = false;
        Settings.isHost = false;
        Settings.useGUIToSelectMode = false;
        Settings.doCompositing = Settings.isARPlayer = false;
        Settings.clientMode = ClientChooser.ClientType.NORMAL_3D;
        typeof(ClientChooser).GetField("clientType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ClientChooser.ClientType.NORMAL_3D);
    }
}
