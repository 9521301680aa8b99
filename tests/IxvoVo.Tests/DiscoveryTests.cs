using System.Net;
using System.Reflection;
using IxvoVo;
using IxvoVo.Discovery;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using Xunit;
using ZENBEVIO.UI;

namespace IxvoVo.Tests;

// The start without -direct (properties.txt: clientMode=USER_CHOOSES, the hub stand-in's hubUrl, discovery on the
// loopback): the user picks the desktop client, skips the tutorial and reaches the discovery screen. A library server
// under the design application's name stands for the host that the hub's experiences and the multicast name.
[Collection("viewer statics")]
public partial class DiscoveryTests : IDisposable
{
    readonly StartTests.Host host = new StartTests.Host();
    readonly BasicMessageServiceServer server;
    readonly HttpListener hub;
    readonly List<GameObject> scene;
    readonly int port = StartTests.FreePort(), logsPort = StartTests.FreePort();

    public DiscoveryTests()
    {
        var context = new ServerMessageServiceContext { TransportUri = "socket:127.0.0.1:" + port, MessageServiceName = "ZENBEVIO_WINDOW" };
        server = new BasicMessageServiceServer(host, context, new StartTests.Factory(host));
        server.start();
        Assert.True(host.ready.Wait(5000), "server ready");
        string detail = "[{\"clientServiceName\":\"ZENBEVIO_WINDOW\",\"clientHost\":\"127.0.0.1\",\"clientPort\":" + port + ",\"transportType\":\"socket\"}]";
        string Experience(string layout, string name, bool isPrivate, int code) =>
            "{\"id\":" + code % 10 + ",\"layoutId\":\"" + layout + "\",\"description\":\"" + name + "\",\"privateExperience\":" + (isPrivate ? "true" : "false") + ",\"experienceCode\":" + code + ",\"connectionDetails\":" + detail + "}";
        int hubPort = StartTests.FreePort();
        hub = Hub.Program.Serve(hubPort, "[" + Experience("lobby", "Lobby", false, 123456789) + "," + Experience("lab", "Lab", false, 234567891) + ","
            + Experience("board", "Board Room", true, 345678912) + "]");
        File.WriteAllLines("properties.txt", new[] { "clientMode=USER_CHOOSES", "hubUrl=http://127.0.0.1:" + hubPort, "discoveryAddress=127.0.0.1", "serviceName=ZENBEVIO_WINDOW",
            "logsUrl=http://127.0.0.1:" + logsPort });
        ConnectionManager.IcePort = port;
        PlayerPrefs.SetString("MarketingVersion", "1.0");
        scene = Program.LoadScene();

        DesktopUI ui = DesktopUI.Instance;
        Assert.True(StartTests.Frames(() => ui.ClientChoicePanel.GetComponentInChildren<DeviceSelectionPage>() != null), "client choice shown");
        StartTests.Click(ui.ClientChoicePanel.transform, "Normal3DClientModeButton");
        Assert.True(ui.MarketingUI.gameObject.activeSelf, "tutorial shown");
        StartTests.Click(ui.MarketingUI, "SkipButton");
        Assert.True(ui.DiscoveryUI.gameObject.activeSelf, "discovery shown");
    }

    static List<string> Listed() => DesktopUI.Instance.DiscoveryUI.ContentPanel.GetComponentsInChildren<PublicExperienceUI>().Select(e => e.FilenameText.text).ToList();

    static List<string> Discovered() => ConnectionManager.Instance.experienceConnections.Select(w => w.experience.description).ToList();

    (string code, MessageData data) Received(string code) => host.Received(code);

    void Send(string code, MessageData data) => host.Send(code, data);

    [Fact]
    public void HubListsItsPublicExperiencesAndAnExperienceCodeJoinsThroughThePinAndTheLock()
    {
        Assert.True(StartTests.Frames(() => Listed().Count == 2), "public experiences listed");
        Assert.Equal(new[] { "Lobby", "Lab" }, Listed());

        StartTests.Click(DesktopUI.Instance.DiscoveryUI, "SkipDiscoveryButton");
        ExperienceCodeUIActions codeUI = DesktopUI.Instance.EnterExperienceCodeUI;
        Assert.True(codeUI.gameObject.activeSelf, "code screen shown");
        FrameLoop.Step();
        codeUI.experienceCodeBox.text = "111222333";
        Assert.True(StartTests.Frames(() => DesktopUI.Instance.IxvoVoOKDialog.TitleText.text == "Not Found"), "unknown code reported");
        Assert.Equal("111-222-333", codeUI.experienceCodeBox.text);

        codeUI.experienceCodeBox.text = "";
        FrameLoop.Step();
        codeUI.experienceCodeBox.text = "345678912";
        Assert.Equal(345678912, Received("VER_PIN").data.getInt("EXP"));
        Send("PIN_VERFD", new MessageDataBuilder().putLong("UNIQ_ID", 9).putString("VERSION", "2.1.1").build());
        Received("ACQ_PLYR_LK");
        Send("PLYR_LK_ACQD", new MessageDataBuilder().build());
        Assert.Equal("board", Received("REQ_DATA").data.getString("L"));

        // Left (the side bar's Back, then Yes), the discovery screen's Skip opens the code screen, not the experience left.
        StartTests.Click(DesktopUI.Instance.SideBarUI, "BackButton");
        StartTests.Click(DesktopUI.Instance.IxvoVoYesNoDialog, "YesButton");
        Assert.True(StartTests.Frames(() => DesktopUI.Instance.DiscoveryUI.gameObject.activeSelf), "discovery shown again");
        StartTests.Click(DesktopUI.Instance.DiscoveryUI, "SkipDiscoveryButton");
        Assert.True(codeUI.gameObject.activeSelf, "code screen shown again");
    }

    [Fact]
    public void DesignApplicationFoundByMulticastIsListedAndJoined()
    {
        // Its request, taken by the listener that a restart in the same frame stops, is not listed: it is listed once.
        Assert.True(StartTests.Frames(() => Discovered().Count == 2), "public experiences listed");
        var taken = new ManualResetEventSlim();
        ConnectionRequestService.Instance.receivedConnectionRequestCallbacks += description => taken.Set();
        using var designApp = DesignApp.Discovery.Answer(port);
        Assert.True(taken.Wait(10000), "request taken");
        ConnectionManager.Instance.DoServerDiscovery();
        string name = "Design application on port " + port;
        Assert.True(StartTests.Frames(() => Listed().Contains(name)), "design application listed");
        StartTests.Frames(() => Discovered().Count(n => n == name) > 1, 1000);
        Assert.Single(Discovered(), name);
        // A second design application's request, taken after the first's, is listed too.
        string secondName = "Design application on port " + logsPort;
        using var second = DesignApp.Discovery.Answer(logsPort);
        Assert.True(StartTests.Frames(() => Discovered().Contains(secondName)), "second design application listed");
        // The side bar's menu opened and closed over the discovery screen starts discovery again: it is found again.
        StartTests.Click(DesktopUI.Instance.SideBarUI, "MenuAndCloseButton");
        StartTests.Click(DesktopUI.Instance.SideBarUI, "MenuAndCloseButton");
        Assert.True(StartTests.Frames(() => StartTests.State() == UIState.Discovery && Discovered().Contains(name)), "design application listed again");

        StartTests.Click(DesktopUI.Instance.DiscoveryUI.ContentPanel.GetComponentsInChildren<PublicExperienceUI>().First(e => e.FilenameText.text == name).GetComponent<UnityEngine.UI.Button>());
        Received("VER_PIN");
        Assert.Equal(ConnectionState.CONNECTING, ConnectionManager.Instance.State);
    }

    // The start afresh, with the unattended client's settings (if any) added to properties.txt; Due makes its timers due at once.
    AutomationManager Unattended(params string[] settings)
    {
        ConnectionManager.Instance.stopListeningForMulticast();
        foreach (GameObject go in scene) UnityEngine.Object.Destroy(go);
        FrameLoop.Step();
        StartTests.NormalMode();
        File.AppendAllLines("properties.txt", settings);
        scene.AddRange(Program.LoadScene());
        return UnityEngine.Object.FindObjectOfType<AutomationManager>();
    }

    static bool Due(AutomationManager automation, IEnumerable<string> timers)
    {
        foreach (FieldInfo timer in timers.Select(n => typeof(AutomationManager).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance)))
            if ((float)timer.GetValue(automation) > 0) timer.SetValue(automation, 0.001f);
        return true;
    }

    // The unattended client joins its code through the hub; once in, its change of name or colour reaches the design
    // application; it leaves and joins the code again.
    [Fact]
    public void UnattendedClientJoinsItsCodeSendsItsNewNameOrColourAndJoinsAgain()
    {
        var automation = Unattended("automaticExperienceCodes=234567891");
        var timers = new List<string> { "startupCheckTime", "doSomethingTime" };
        (string code, MessageData data) got = default;
        bool Next(string code) => Due(automation, timers) && host.received.TryTake(out got) && got.code == code;

        Assert.True(StartTests.Frames(() => Next("VER_PIN")), "VER_PIN arrived");
        Assert.Equal(234567891, got.data.getInt("EXP"));
        Send("PIN_VERFD", new MessageDataBuilder().putLong("UNIQ_ID", 9).putString("VERSION", "2.1.1").build());
        Received("ACQ_PLYR_LK");
        Send("PLYR_LK_ACQD", new MessageDataBuilder().build());
        Assert.True(StartTests.Frames(() => Next("PLAYER_DESC")), "PLAYER_DESC arrived");

        // Its leave goes through ClientChooser, which starts discovery and then the discovery screen, which starts it again:
        // the hub's public experiences are listed once each.
        timers.Add("disconnectTime");
        Assert.True(StartTests.Frames(() => Due(automation, timers) && Discovered().Count >= 2), "public experiences listed");
        StartTests.Frames(() => Discovered().Count > 2, 1000);
        Assert.Equal(new[] { "Lobby", "Lab" }, Discovered());

        timers.Add("reconnectTime");
        Assert.True(StartTests.Frames(() => Next("VER_PIN")), "VER_PIN arrived again");
        Assert.Equal(234567891, got.data.getInt("EXP"));
    }

    // A code the hub doesn't know (the given one, then the deliberate bad ones) is reported and ends as a failed join, so
    // that the unattended client asks the hub again.
    [Fact]
    public void UnattendedClientsUnknownCodeShowsNotFoundAndItAsksTheHubAgain()
    {
        var automation = Unattended("automaticExperienceCodes=111222333", "fakeCodeChance=1");
        var states = new List<ConnectionState>();
        ConnectionManager.Instance.ConnectionStateChanged += (oldState, newState, source) => states.Add(newState);

        Assert.True(StartTests.Frames(() => Due(automation, new[] { "startupCheckTime", "reconnectTime" }) && states.Count >= 3), "the hub asked again");
        Assert.Equal(new[] { ConnectionState.CONNECTING, ConnectionState.DISCONNECTED, ConnectionState.CONNECTING }, states.Take(3));
        Assert.Equal("Not Found", DesktopUI.Instance.IxvoVoOKDialog.TitleText.text);
        Assert.NotEqual(111222333, Settings.ExperienceCode);
    }

    // A deep link on the command line (queued by DeepLinkManager, taken once the desktop client is chosen) whose code the
    // hub doesn't know shows "Not Found" and ends as a failed join.
    [Fact]
    public void DeepLinksUnknownCodeShowsNotFound()
    {
        Unattended();
        DeepLinkManager.Instance.QueueDeepLinkForLater("ixvovo://127.0.0.1/join/111222333");
        DesktopUI ui = DesktopUI.Instance;
        Assert.True(StartTests.Frames(() => ui.ClientChoicePanel.GetComponentInChildren<DeviceSelectionPage>() != null), "client choice shown");
        StartTests.Click(ui.ClientChoicePanel.transform, "Normal3DClientModeButton");
        Assert.True(StartTests.Frames(() => ui.IxvoVoOKDialog.TitleText.text == "Not Found"), "Not Found shown");
        Assert.Equal(ConnectionState.DISCONNECTED, ConnectionManager.Instance.State);
    }

    public void Dispose()
    {
        Leave(server, hub, scene);
        StartTests.NormalMode();
    }

    // The viewer leaves the host and stops listening for design applications; the host, the hub and the scene close.
    internal static void Leave(BasicMessageServiceServer server, HttpListener hub, List<GameObject> scene)
    {
        ConnectionManager.Instance.stopListeningForMulticast();
        ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);
        foreach (GameObject go in scene) UnityEngine.Object.Destroy(go);
        FrameLoop.Step();
        Task.Run(server.close).Wait(5000);
        hub.Close();
        File.Delete("properties.txt");
    }
}
