using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnigineApp.Messaging.Command.Invoker;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

// The viewer's start (its scene and frame loop, stepped here) joined to a library server under the design
// application's service name, as `-direct true -ip 127.0.0.1 -port N` joins them.
[Collection("viewer statics")]
public partial class StartTests : IDisposable
{
    const string PROPERTIES = "properties.txt";
    internal readonly Host host = new Host();
    readonly BasicMessageServiceServer server;
    readonly List<GameObject> scene;

    internal class Host : MessageServiceServerEventListener, MessageServiceEventListener
    {
        public volatile MessageService<MessageServiceTransport> viewer;
        public readonly ManualResetEventSlim ready = new ManualResetEventSlim();
        public readonly BlockingCollection<(string code, MessageData data)> received = new BlockingCollection<(string, MessageData)>();
        public MessageServiceEventListener getEventListenerForNewConnection() => this;
        public void serverReadyForConnections() => ready.Set();
        public void serverConnectionFailed(Exception e) { }
        public void newClientConnectionFailed(Exception e) { }
        public void serverClosed() { }
        public void setMessageService(MessageService<MessageServiceTransport> messageService) => viewer = messageService;
        public void messageServiceStarting() { }
        public void messageServiceStarted() { }
        public void messageServiceWillClose() { }
        public void messageServiceClosed() { }
        public void messageServiceCrashed() { }

        // The next command with this code that the viewer sends (any before it are dropped), while the frames run.
        public (string code, MessageData data) Received(string code)
        {
            (string code, MessageData data) got = default;
            Assert.True(Frames(() => received.TryTake(out got) && got.code == code), code + " arrived");
            return got;
        }

        // Sends on another thread while the frames run, since a reply may wait for the main thread.
        public MessageData Send(string code, MessageData data)
        {
            var sent = new Sent(code);
            var call = Task.Run(() => { sent.createCommand(viewer); return sent.Proxy.Invoke(data); });
            Assert.True(Frames(() => call.IsCompleted), code + " answered");
            return call.Result;
        }
    }

    internal class Factory : MessageCreatableFactory
    {
        readonly Host host;
        public Factory(Host host) { this.host = host; }
        public MessageCreateable create(MessageableCreationContext ctx) => new Received(host, ctx.Type);
    }

    class Received : AbstractCommandInvokeable
    {
        readonly Host host;
        readonly string code;
        public Received(Host host, string code) { this.host = host; this.code = code; }
        public override string getType() => code;
        public override void invoke(MessageData args, out MessageData result) { host.received.Add((code, args)); result = new MessageDataBuilder().build(); }
    }

    internal class Sent : AbstractCommandInvoker
    {
        readonly string code;
        public Sent(string code) { this.code = code; }
        public override string getType() => code;
    }

    public StartTests()
    {
        int port = FreePort();
        var context = new ServerMessageServiceContext { TransportUri = "socket:127.0.0.1:" + port, MessageServiceName = "ZENBEVIO_WINDOW" };
        server = new BasicMessageServiceServer(host, context, new Factory(host));
        server.start();
        Assert.True(host.ready.Wait(5000), "server ready");
        // What the launch line gives SettingsManager.Start: a direct connection under the design application's name, to this port;
        // and where the asset server's lists are.
        File.WriteAllLines(PROPERTIES, new[] { "connectDirectlyToICE=true", "serviceName=ZENBEVIO_WINDOW", "assetsUrl=" + AssetsUrl() });
        ConnectionManager.IceIPAddress = "127.0.0.1";
        ConnectionManager.IcePort = port;
        scene = Program.LoadScene();
        Assert.True(Frames(() => ConnectionManager.Instance.State == ConnectionState.CONNECTED && host.viewer != null), "viewer connected");
    }

    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    internal static bool Frames(Func<bool> until, int ms = 10000)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < ms)
        {
            FrameLoop.Step();
            if (until()) return true;
            Thread.Sleep(5);
        }
        return false;
    }

    internal MessageData Send(string code, MessageData data) => host.Send(code, data);

    // A click given to a control as the event system gives it to the button under the pointer (the stand-in has no
    // pointer): to the button, or to the shown button of that name under the panel.
    internal static void Click(UnityEngine.UI.Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));

    internal static void Click(Component panel, string name) => Click(Button(panel, name));

    internal static UnityEngine.UI.Button Button(Component panel, string name) => panel.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.name == name);

    // Entity id from the design application: one mesh, a box a metre wide from (x, 0, 0), of a finish's tile type if given; its
    // collider once built.
    internal static MeshCollider Box(Host host, long id, float x, int tileType = -1)
    {
        host.Send("INIT_ENT", new MessageDataBuilder().putLong("ID", id).putInt("NM", 1).build());
        MessageDataBuilder mesh = new MessageDataBuilder().putLong("CID", 3).putLong("ID", id).putLong("H", 9000 + id)
            .putFloatArray("M", new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 }).putFloatArray("C", new float[] { 1, 1, 1 })
            .putString("MAT", "").putLong("T", -1).putString("GC", "");
        host.Send("UP_ENT_MESH", (tileType < 0 ? mesh : mesh.putInt("MP_FNTLTYP", tileType)).build());
        var v = new List<float>();
        for (int i = 0; i < 8; i++) v.AddRange(new float[] { x + (i & 1), (i >> 1) & 1, (i >> 2) & 1 });
        host.Send("MESH_RES", new MessageDataBuilder().putBoolean("EXISTS", true).putLong("ID", 9000 + id).putFloatArray("V", v.ToArray())
            .putFloatArray("UV1", new float[16]).putIntArray("I", new[] { 0, 1, 3, 0, 3, 2, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 3, 7, 1, 7, 5 }).build());
        MeshCollider box = null;
        Assert.True(Frames(() => (box = EntityManager.Instance.Entities.TryGetValue(id, out var e) ? e.GetComponentInChildren<MeshCollider>() : null) != null), "box built");
        return box;
    }

    [Fact]
    public void FileNameFromTheDesignApplicationRunsOnTheFrameLoop()
    {
        Send("FILE_NAME", new MessageDataBuilder().putString("F_NAME", "Lobby.ice").build());
        Assert.True(Frames(() => Settings.IceFileName == "Lobby.ice"), "task ran");
    }

    [Fact]
    public void GenericCommandFromTheViewerReachesTheDesignApplicationWithItsData()
    {
        AbstractCommandInvoker invoker = ConnectionManager.Instance.getCommand(typeof(VerifyPINCommandInvoker).Assembly.GetType("UnigineApp.Messaging.Command.Invoker.GenericCommandInvoker"));
        var call = Task.Run(() => invoker.GetType().GetMethod("sendCommand").Invoke(invoker, new object[] { 42L, "DESELECT ALL", "ctrl" }));
        Assert.True(host.received.TryTake(out var got, 5000), "GEN_CMD arrived");
        Assert.True(call.Wait(5000));
        Assert.Equal("GEN_CMD", got.code);
        Assert.Equal(42L, got.data.getLong("ID"));
        Assert.Equal("DESELECT ALL", got.data.getString("C"));
        Assert.Equal("ctrl", got.data.getString("A"));
    }

    // Any host but a -direct design application first checks the experience code, then grants the player lock.
    [Fact]
    public void HostNotStartedDirectIsAskedForThePinAndOnceVerifiedForThePlayerLock()
    {
        Settings.connectDirectlyToICE = false;
        ConnectionManager.Instance.ConnectToIce("127.0.0.1");
        (string code, MessageData data) got = default;
        Assert.True(Frames(() => host.received.TryTake(out got) && got.code == "VER_PIN"), "VER_PIN arrived");
        Assert.Equal(Settings.ExperienceCode, got.data.getInt("EXP"));
        Assert.DoesNotContain(host.received.ToArray(), c => c.code == "ACQ_PLYR_LK");

        Send("PIN_VERFD", new MessageDataBuilder().putLong("UNIQ_ID", 9).putString("VERSION", "2.1.1").build());

        Assert.True(Frames(() => host.received.TryTake(out got) && got.code == "ACQ_PLYR_LK"), "ACQ_PLYR_LK arrived");
    }

    [Fact]
    public void ConnectionIsLostWhenTheDesignApplicationCloses()
    {
        var states = new List<ConnectionState>();
        ConnectionManager.Instance.ConnectionStateChanged += (from, to, source) => states.Add(to);
        Task.Run(server.close).Wait(5000);
        Assert.True(Frames(() => ConnectionManager.Instance.State == ConnectionState.DISCONNECTED), "state moved to lost");
        Assert.Null(ConnectionManager.Instance.connection);
        Assert.Equal(new[] { ConnectionState.DISCONNECTED }, states);
    }

    static MessageData GenericData(string key, string value) => new MessageDataBuilder().putString("K", key).putString("V", value).build();

    // Two picks on a face 2 m apart, after a longer preview of 3 m, give a dimension labelled in inches and centimetres, and
    // it keeps the 99 markers of its own 2 cm spacing.
    [Fact]
    public void MeasuringToolGivesTheDistanceOfTwoPicks()
    {
        Send("UPD_GEN_DAT", GenericData("measureToolState", "true"));
        Assert.True(Frames(() => MeasuringToolManager.Instance.isEngaged()), "tool engaged");
        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = new Vector3(0, 0, 5);
        wall.transform.localScale = new Vector3(10, 10, 0.1f);
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var pick = typeof(MeasuringToolManager).GetMethod("handleMeasuringTool", flags);
        foreach ((float x, bool click) in new[] { (-1f, true), (2f, false), (1f, true) })
        {
            pick.Invoke(MeasuringToolManager.Instance, new object[] { true, new Ray(new Vector3(x, 0, 0), Vector3.forward), click, UserInteractionManager.Instance });
        }
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<BillboardDimension>(), label => label.GetComponentInChildren<UnityEngine.UI.Text>().text == "78.7\"  |  200.0 cm");
        object saved = ((System.Collections.IList)typeof(MeasuringToolManager).GetField("listOfDimensions", flags).GetValue(MeasuringToolManager.Instance))[0];
        Assert.Equal(99, ((List<GameObject>)saved.GetType().GetField("dimensionLineMarker", flags | System.Reflection.BindingFlags.Public).GetValue(saved)).Count);
        UnityEngine.Object.Destroy(wall);
    }

    // An interactive arc door (ANIMATE PATH DOOR on an Arc path: pivot, move, turn axis, angle, "Arc", radius, then the arc's
    // centre and its ends for states 1 and 0, each in the file's X,Z,Y order), sent to its closed state, swings a quarter turn
    // about the vertical around the arc's centre on its way.
    [Fact]
    public void ArcPathDoorSwingsAroundTheArcsCentreByItsAngle()
    {
        Box(host, 7, 0);
        Transform door = EntityManager.Instance.Entities[7].transform;
        Vector3 centre = door.position - Vector3.forward;
        Send("UPD_GEN_DAT", GenericData("GenericCommand:7", "ANIMATE BY PATH;[Entity]objects[Item]7"));
        Send("UPD_GEN_DAT", GenericData("GenericCommand:7", "ANIMATE PATH DOOR;[Entity]objects[Item]7;7;0;0,0,0,0,0,0,0,0,1,90,Arc,5,0,0,0,1,0,0,0,1,0;2;7"));
        Assert.True(Frames(() => Vector3.Angle(door.position - centre, Vector3.forward) is > 20 and < 70), "door at " + door.position);
    }

    // ZOOM_TO flies the main camera to the ending height, the minimum view distance short of the box's centre along the
    // look vector, and it stays there (once the first quiet second after the scene's first commands has reset the view).
    [Fact]
    public void ZoomToFliesTheMainCameraToTheBox()
    {
        Send("FILE_NAME", new MessageDataBuilder().putString("F_NAME", "Lobby.ice").build());
        var freshStart = typeof(IxvoVo.SceneManager).GetField("freshStart", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Assert.True(Frames(() => !(bool)freshStart.GetValue(IxvoVo.SceneManager.Instance)), "view reset");
        Send("ZOOM_TO", new MessageDataBuilder().putFloatArray("center", new[] { 100f, 50f, 40f }).putFloatArray("size", new[] { 10f, 10f, 10f })
            .putFloatArray("look", new[] { 1f, 0f, 0f }).putFloat("endHeight", 60).putFloat("midHeight", 120).putFloat("time", 200)
            .putFloat("bump", 0).putFloat("minDist", 200).putBoolean("rot", true).build());
        Transform camera = ClientChooser.getMainCamera().transform;
        var end = new Vector3(-100 * 0.0254f, 60 * 0.0254f, -40 * 0.0254f);
        Assert.True(Frames(() => (camera.localPosition - end).magnitude < 0.01f), "camera at " + camera.localPosition);
        Frames(() => false, 1500);
        Assert.True((camera.localPosition - end).magnitude < 0.01f, "camera at " + camera.localPosition);
    }

    [Fact]
    public void EntityWithLinesGetsALineRenderer()
    {
        Send("INIT_ENT", new MessageDataBuilder().putLong("ID", 7).putInt("NM", 0).build());
        Send("INIT_ENT_LINES", new MessageDataBuilder().putLong("ID", 7).putInt("PRIMCT", 1).putFloatArray("COL0", new[] { 1f, 0f, 0f, 1f }).putFloat("LNW0", 1)
            .putInt("PRIMTYPE0", 1).putString("LYR0", "0").putInt("LT0", 1).putFloatArray("PS0", new[] { 0f, 0f, 0f, 10f, 0f, 0f }).build());
        Assert.True(Frames(() => EntityManager.Instance.Entities.ContainsKey(7)
            && EntityManager.Instance.Entities[7].GetComponentInChildren<DigitalRuby.FastLineRenderer.FastLineRenderer>() != null), "lines drawn");
        // A colour of three values draws opaque.
        Send("INIT_ENT", new MessageDataBuilder().putLong("ID", 8).putInt("NM", 0).build());
        Send("INIT_ENT_LINES", new MessageDataBuilder().putLong("ID", 8).putInt("PRIMCT", 1).putFloatArray("COL0", new[] { 1f, 0f, 0f }).putFloat("LNW0", 1)
            .putInt("PRIMTYPE0", 1).putString("LYR0", "0").putInt("LT0", 1).putFloatArray("PS0", new[] { 0f, 0f, 0f, 10f, 0f, 0f }).build());
        Assert.True(Frames(() => EntityManager.Instance.Entities.ContainsKey(8)
            && EntityManager.Instance.Entities[8].GetComponentInChildren<DigitalRuby.FastLineRenderer.FastLineRenderer>()?.TintColor.Equals(new Color32(255, 0, 0, 255)) == true), "opaque lines drawn");
    }

    [Fact]
    public void MenuItemClickSendsExecuteMenu()
    {
        Send("UPD_GEN_DAT", GenericData("MENUS", "type=Menu|name=File;<start>;type=Command|name=Open;<end>"));
        Func<string, UnityEngine.UI.Button> item = name => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().FirstOrDefault(b => b.name == name);
        Assert.True(Frames(() => item("File") != null), "menu built");
        item("File").onClick.Invoke();
        item("Open").onClick.Invoke();
        (string code, MessageData data) got = default;
        Assert.True(host.received.TryTake(out got, 5000) && got.code == "EXE_MENU", "EXE_MENU arrived");
        Assert.StartsWith("Open", got.data.getString("A"));
    }

    public void Dispose()
    {
        ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);
        foreach (GameObject go in scene) UnityEngine.Object.Destroy(go);
        FrameLoop.Step();
        Task.Run(server.close).Wait(5000);
        File.Delete(PROPERTIES);
        Settings.connectDirectlyToICE = false;
        NormalMode();
    }

    // The UI state, which the viewer keeps to itself.
    static readonly System.Reflection.FieldInfo currentState = typeof(ApplicationUIState).GetField("currentState", System.Reflection.BindingFlags.NonPublic
        | System.Reflection.BindingFlags.Static);
    internal static UIState State() => (UIState)currentState.GetValue(null);

    // The hands' interaction mode (the measuring tool's, say), the UI state, the experience code and the finishes' maps are
    // kept across scene loads: the next scene starts in the normal mode, the initial state, with no code and no finishes, as
    // the program does.
    internal static void NormalMode()
    {
        typeof(HandControllerInput).GetField("interactionMode", System.Reflection.BindingFlags.NonPublic
            | System.Reflection.BindingFlags.Static).SetValue(null, HandControllerInput.InteractionMode.NormalMode);
        currentState.SetValue(null, UIState.Initial);
        typeof(Settings).GetProperty("ExperienceCode").SetValue(null, 0);
        Settings.FakeCodeChance = 0;
        Settings.demosAndShows = false;
        // RenderingManager fills its finishes' maps as it wakes, once a program.
        foreach (string map in new[] { "classicFxFinishes", "requiresSecondMaterial" })
            ((System.Collections.IDictionary)typeof(RenderingManager).GetField(map, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
    }
}
