using System.Net;
using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

// An Oculus headset started without -direct (its hands made from the start's hand prefabs), joined to a host by the hub's
// private experience's code typed on the headset's code screen (as DiscoveryTests on the desktop); head and hands placed
// as tracking places them, input given through the Oculus stand-in.
[Collection("viewer statics")]
public class HeadsetTests : IDisposable
{
    readonly StartTests.Host host = new StartTests.Host();
    readonly BasicMessageServiceServer server;
    readonly HttpListener hub;
    readonly List<GameObject> scene;

    public HeadsetTests()
    {
        StartTests.NormalMode();
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) if (go.transform.parent == null) UnityEngine.Object.Destroy(go);
        FrameLoop.Step();
        int port = StartTests.FreePort(), hubPort = StartTests.FreePort();
        var context = new ServerMessageServiceContext { TransportUri = "socket:127.0.0.1:" + port, MessageServiceName = "ZENBEVIO_WINDOW" };
        server = new BasicMessageServiceServer(host, context, new StartTests.Factory(host));
        server.start();
        Assert.True(host.ready.Wait(5000), "server ready");
        hub = Hub.Program.Serve(hubPort, "[{\"layoutId\":\"board\",\"description\":\"Board Room\",\"privateExperience\":true,\"experienceCode\":345678912,\"connectionDetails\":"
            + "[{\"clientServiceName\":\"ZENBEVIO_WINDOW\",\"clientHost\":\"127.0.0.1\",\"clientPort\":" + port + ",\"transportType\":\"socket\"}]}]");
        File.WriteAllLines("properties.txt", new[] { "clientMode=OCULUS_RIFT", "hubUrl=http://127.0.0.1:" + hubPort, "discoveryAddress=127.0.0.1",
            "serviceName=ZENBEVIO_WINDOW", "assetsUrl=" + StartTests.AssetsUrl() });
        PlayerPrefs.SetString("MarketingVersion", "1.0");
        scene = Program.LoadScene();

        Assert.True(StartTests.Frames(() => HMDUIManager.Instance != null && HMDUIManager.Instance.MarketingUI.gameObject.activeSelf), "tutorial shown");
        Settle();
        Push(HMDUIManager.Instance.MarketingUI, "SkipButton");
        Push(HMDUIManager.Instance.DiscoveryUI, "SkipDiscoveryButton");
        FrameLoop.Step();
    }

    // The HMD UI glides before the camera until it rests; a touchable button takes no push in the clock's first 0.8 s.
    static void Settle()
    {
        Vector3 last = Vector3.zero;
        Assert.True(StartTests.Frames(() => last == (last = HMDUIManager.Instance.transform.position) && Time.time > 0.8f), "HMD UI at rest");
    }

    static ExperienceCodeUIActions CodeScreen => HMDUIManager.Instance.EnterCodeUI.GetComponent<ExperienceCodeUIActions>();

    // The code typed, the host verifies it and grants the player lock; the viewer asks for the layout.
    void Join(string typed)
    {
        if (typed != null) CodeScreen.experienceCodeBox.text = typed;
        Assert.Equal(345678912, host.Received("VER_PIN").data.getInt("EXP"));
        host.Send("PIN_VERFD", new MessageDataBuilder().putLong("UNIQ_ID", 9).putString("VERSION", "2.1.1").build());
        host.Received("ACQ_PLYR_LK");
        host.Send("PLYR_LK_ACQD", new MessageDataBuilder().build());
        host.Received("REQ_DATA");
    }

    static void Click(OVRInput.Button button)
    {
        OVRInput.Set(button, true);
        FrameLoop.Step();
        OVRInput.Set(button, false);
        FrameLoop.Step();
    }

    static Transform Hand(string anchor) => GameObject.Find(anchor).transform;

    // The right (dominant) index fingertip brought to a point, for a frame.
    static void Reach(Vector3 point)
    {
        Transform right = Hand("RightHandAnchor");
        right.position += point - right.GetComponentInChildren<HandControllerInput>().PointerPosition.position;
        FrameLoop.Step();
    }

    static TouchableMenu WristMenu => (TouchableMenu)typeof(HandControllerInput).GetField("menuInstance", BindingFlags.Instance | BindingFlags.NonPublic)
        .GetValue(Hand("LeftHandAnchor").GetComponentInChildren<HandControllerInput>());

    // The fingertip comes to the left hand's wrist menu button from in front of it, then pushes in.
    static void Push(TouchableMenu.ModeType mode)
    {
        Transform button = WristMenu.m_Buttons.First(b => b.Mode == mode).transform;
        foreach (float depth in new[] { 0.02f, 0f }) Reach(button.position + button.up * depth);
    }

    // The fingertip comes to an HMD UI button from 10 cm before its panel (in the panel's millimetres) past the button's resting
    // depth and through the panel's face, then draws back, two frames at each (a button reads the fingertip of the frame before).
    static void Push(UnityEngine.UI.Button button)
    {
        foreach (float depth in new[] { -100f, -20f, 5f, -100f })
        {
            Vector3 at = button.transform.localPosition;
            at.z = depth;
            Reach(button.transform.parent.TransformPoint(at));
            Reach(button.transform.parent.TransformPoint(at));
        }
    }

    static void Push(Component panel, string name) => Push(StartTests.Button(panel, name));

    // The code typed on the code screen's keypad by fingertip: a wrong key, mended by <, before the rest joins the private
    // experience (the code screen looks a full code up by itself: its Join button is for an address, which has dots).
    [Fact]
    public void CodeTypedOnTheKeypadByFingertipJoins()
    {
        Component keypad = CodeScreen.GetComponentInChildren<NumericKeyboard>();
        foreach (string key in new[] { "3", "4", "0" }) Push(keypad, key);
        Assert.Equal("340-", CodeScreen.experienceCodeBox.text);
        Push(keypad, "<");
        Assert.Equal("34", CodeScreen.experienceCodeBox.text);
        foreach (string key in new[] { "5", "6", "7", "8", "9", "1", "2" }) Push(keypad, key);
        Assert.Equal("345-678-912", CodeScreen.experienceCodeBox.text);
        Join(null);
    }

    [Fact]
    public void WristMenusManufacturingInfoThenDominantTriggerAtAnEntitySendsReqManuInfoWithItsId()
    {
        Join("345678912");
        MeshCollider box = StartTests.Box(host, 7, 0);
        Ready();
        // Joined by code, the headset shows the model once the connection completes.
        Assert.True(EntityManager.Instance.getIceEntitiesRootObject().activeInHierarchy, "the model shown");

        Push(TouchableMenu.ModeType.ManufacturingInfo);
        Transform right = Hand("RightHandAnchor");
        right.rotation = Quaternion.LookRotation(box.bounds.center - right.position);
        Click(OVRInput.Button.SecondaryIndexTrigger);

        Assert.Equal(7L, host.Received("REQ_MANU_INFO").data.getLong("ID"));
    }

    // With two finishes sent (two entities made interactive with CHANGE FINISH, two categories), the Finishes mode shows a
    // swatch a row; the first swatch pushed by fingertip, then the dominant trigger at an entity of the finish's tile type
    // sends that finish.
    [Fact]
    public void FirstOfTwoSwatchesPushedThenTriggerAtAMatchingEntitySendsItsChangeFinish()
    {
        Join("345678912");
        MeshCollider box = StartTests.Box(host, 7, 0, 0);
        string[] finishes = { "CHANGE FINISH;category=Walls;subcategory=Paint;name=White;finish=PNT_FM_WHITE", "CHANGE FINISH;category=Floors;subcategory=Tile;name=Slate;finish=TL_FM_SLATE" };
        for (int i = 0; i < finishes.Length; i++)
        {
            host.Send("INIT_ENT", new MessageDataBuilder().putLong("ID", 11 + i).putInt("NM", 0).build());
            host.Send("UPD_GEN_DAT", new MessageDataBuilder().putString("K", "GenericCommand:" + (11 + i)).putString("V", finishes[i]).build());
        }
        Assert.True(StartTests.Frames(() => UserInteractionManager.Instance.IceFinishMaterials.Count == 2), "finishes listed");
        Ready();
        Push(TouchableMenu.ModeType.Finishes);
        FrameLoop.Step();

        Transform swatch = WristMenu.FinishesMenuRoot.GetComponentsInChildren<FinishSwatchUI>().First(s => s.FinishName.text == "White").transform;
        foreach (float depth in new[] { -0.02f, 0f }) Reach(swatch.position + swatch.forward * depth);
        Transform right = Hand("RightHandAnchor");
        right.localPosition = new Vector3(0.6f, 1.2f, 0.35f);
        right.rotation = Quaternion.LookRotation(box.bounds.center - right.position);
        FrameLoop.Step();
        Click(OVRInput.Button.SecondaryIndexTrigger);

        Assert.Equal(finishes[0], host.Received("GEN_CMD").data.getString("A"));
    }

    // Joined with another player listed, the wrist menu's Menu opens the side bar and its Participants item the list; gives
    // the other player's row.
    ParticipantButton OpenParticipants()
    {
        Join("345678912");
        host.Send("UPDATE_LIST_OF_PLAYERS", StartTests.Players(9, 12));
        Ready();
        Push(TouchableMenu.ModeType.Menu);
        Settle();
        Push(HMDUIManager.Instance.SideBarUI, "ParticipantsButton");
        ParticipantButton other = null;
        Assert.True(StartTests.Frames(() => (other = HMDUIManager.Instance.ParticipantsUI.GetComponentsInChildren<ParticipantButton>().FirstOrDefault(b => b.getPlayerId() == 12)) != null), "other listed");
        return other;
    }

    // MENU/CLOSE takes the side bar from the list back to its menu, then closes the menu (each push once the side bar has slid
    // and the button takes pushes again).
    [Fact]
    public void ParticipantsListHidesOnceTheMenuCloses()
    {
        OpenParticipants();
        for (int push = 0; push < 2; push++)
        {
            StartTests.Frames(() => false, 1000);
            Push(HMDUIManager.Instance.SideBarUI, "MenuAndCloseButton");
        }
        Assert.False(HMDUIManager.Instance.ParticipantsUI.gameObject.activeInHierarchy, "list hidden");
    }

    // A push on the other player's avatar opens no report; its Report button beside it does.
    [Fact]
    public void PushOnAParticipantsAvatarDoesNotOpenReport()
    {
        ParticipantButton other = OpenParticipants();
        Push(other.IceCreamImage.GetComponent<UnityEngine.UI.Button>());
        Assert.False(HMDUIManager.Instance.YesNoDialog.gameObject.activeInHierarchy, "no report");
        Push(StartTests.Button(other, "ReportImage"));
        Assert.Equal("Report Abuse", HMDUIManager.Instance.YesNoDialog.TitleText.text);
    }

    // A host (the design application's player list marks it) with two ICE-file transition objects that the design application
    // hid: Load File lists both by file name, and a push on one sends its action to reverse it and returns to Running.
    [Fact]
    public void HostsLoadFileListsTheHiddenFilesAndAPushSendsItsReverse()
    {
        Join("345678912");
        host.Send("UPDATE_LIST_OF_PLAYERS", new MessageDataBuilder(StartTests.Players(9)).putBooleanArray("HF", new[] { true }).build());
        var boxes = new List<MeshCollider>();
        foreach ((long id, string file) in new[] { (7L, "Lab.ice"), (8L, "Hall.ice") })
        {
            boxes.Add(StartTests.Box(host, id, 2 * id));
            foreach (string action in new[] { "LOAD FILE;file=" + file, "ANIMATE ICEFILE;file=" + file + ";1", "ANIMATE ICEFILE;file=" + file + ";0" })
                host.Send("UPD_GEN_DAT", new MessageDataBuilder().putString("K", "GenericCommand:" + id).putString("V", action).build());
        }
        Assert.True(StartTests.Frames(() => boxes.All(box => !box.GetComponent<MeshRenderer>().enabled)), "files hidden");
        Ready();
        Push(HMDUIManager.Instance.LoadFileButton);

        UnityEngine.UI.Button[] rows = HMDUIManager.Instance.FilesUIRoot.GetComponentsInChildren<UnityEngine.UI.Button>().Where(b => b.name.StartsWith("GenericCalibrationButton")).ToArray();
        Assert.Equal(new[] { "Lab.ice", "Hall.ice" }, rows.Select(row => row.GetComponentInChildren<UnityEngine.UI.Text>().text));
        Push(rows[1]);
        Assert.True(StartTests.Frames(() => host.received.TryTake(out var sent) && sent.code == "GEN_CMD" && sent.data.getString("A") == "LOAD FILE;file=Hall.ice;reverseAtState=1"), "reverse sent");
        Assert.Equal(UIState.Running, StartTests.State());
    }

    // The head and hands where tracking puts them.
    static void Ready()
    {
        ClientChooser.getMainCamera().transform.localPosition = new Vector3(0, 1.6f, 0);
        Hand("LeftHandAnchor").localPosition = new Vector3(-0.2f, 1.2f, 0.3f);
        Hand("RightHandAnchor").localPosition = new Vector3(0.25f, 1.2f, 0.35f);
        FrameLoop.Step();
    }

    public void Dispose()
    {
        DiscoveryTests.Leave(server, hub, scene);
        OVRInput.Reset();
        PlayerPrefs.SetInt(IxvoVo.Multiplayer.MultiplayerManager.PLAYER_PREFS_IS_HOST, 0);
        StartTests.NormalMode();
        Settings.clientMode = ClientChooser.ClientType.NORMAL_3D;
        typeof(ClientChooser).GetField("clientType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ClientChooser.ClientType.NORMAL_3D);
        UnityEngine.XR.XRSettings.enabled = false;
    }
}
