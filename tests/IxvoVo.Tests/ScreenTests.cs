using System.Net;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZENBEVIO.UI;

namespace IxvoVo.Tests;

// The in-session screens of the start without -direct, joined by an experience code.
public partial class DiscoveryTests
{
    internal static MessageData Stage(string name, long id, int index) => new MessageDataBuilder().putString("N", name).putLong("ID", id)
        .putFloatArray("EYE", new[] { 100f * index, 0f, 60f }).putFloatArray("DIR", new[] { 1f, 0f, 0f }).putFloat("FH", 0).putInt("T", 0).putInt("UI", index).build();

    // The private experience's code typed on the code screen joins; the host's PIN_VERFD carries what pin holds besides.
    void JoinByCode(MessageDataBuilder pin)
    {
        StartTests.Click(DesktopUI.Instance.DiscoveryUI, "SkipDiscoveryButton");
        FrameLoop.Step();
        DesktopUI.Instance.EnterExperienceCodeUI.experienceCodeBox.text = "345678912";
        Received("VER_PIN");
        Send("PIN_VERFD", pin.putLong("UNIQ_ID", 9).putString("VERSION", "2.1.1").build());
        Received("ACQ_PLYR_LK");
        Send("PLYR_LK_ACQD", new MessageDataBuilder().build());
    }

    // In demo mode (PIN_VERFD's DEMO), the desktop client shows its profile once the design application's player list holds it.
    [Fact]
    public void DemoModeShowsTheProfileOnceThePlayerListHoldsThisViewer()
    {
        JoinByCode(new MessageDataBuilder().putBoolean("DEMO", true));
        Assert.False(DesktopUI.Instance.ProfileUI.gameObject.activeSelf, "no profile before");
        Send("UPDATE_LIST_OF_PLAYERS", StartTests.Players(9));
        Assert.True(StartTests.Frames(() => DesktopUI.Instance.ProfileUI.gameObject.activeSelf), "profile shown");
    }

    // Two stages from the design application get a button each in the stages panel (opened from the menu); a click takes the viewer to its stage.
    [Fact]
    public void TwoStagesAreListedAndAClickTakesTheViewerToOne()
    {
        JoinByCode(new MessageDataBuilder());
        Send("UPD_VR_DEST", Stage("Entrance", 101, 0));
        Send("UPD_VR_DEST", Stage("Gallery", 102, 1));
        Assert.True(StartTests.Frames(() => EntityManager.Instance.getVRDestinationList().Count == 2), "stages received");

        StartTests.Click(DesktopUI.Instance.SideBarUI, "MenuAndCloseButton");
        StartTests.Click(DesktopUI.Instance.SideBarUI, "StagesAndViewpointsButton");
        Button[] buttons = null;
        Assert.True(StartTests.Frames(() => (buttons = GameObject.Find("Stages Scroll Content").GetComponentsInChildren<Button>()).Length == 2), "two stages listed");
        Assert.Equal(new[] { "Entrance", "Gallery" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));
        buttons[1].onClick.Invoke();

        Assert.True(StartTests.Frames(() => EntityManager.Instance.CurrentVRDestId == 102), "taken to Gallery");
    }

    // The options menu's Send Log posts the user's error report to the log server that logsUrl names; its answer completes the send.
    [Fact]
    public void SendLogPostsTheErrorReportToTheLogServerThatLogsUrlNames()
    {
        using var logs = new HttpListener();
        logs.Prefixes.Add("http://127.0.0.1:" + logsPort + "/");
        logs.Start();
        Task<HttpListenerContext> report = logs.GetContextAsync();
        TitleBarUIActions titleBar = DesktopUI.Instance.IxvoVoTitleBar;
        StartTests.Click(titleBar.MenuButton);
        StartTests.Click(titleBar.OptionsMenuUI, "SendLogButton");

        Assert.True(report.Wait(10000), "report posted");
        Assert.Equal("/recordlog", report.Result.Request.Url.AbsolutePath);
        string form = new StreamReader(report.Result.Request.InputStream).ReadToEnd();
        Assert.Contains("name=\"title\";\r\n\r\nIxvoVo_Client_ErrRep\r\n", form);
        Assert.Contains("name=\"emailBody\";\r\n\r\nUser submitted\r\n", form);
        report.Result.Response.Close();
        Assert.True(StartTests.Frames(() => ApplicationStateManager.sendComplete), "send complete");
    }
}

public partial class StartTests
{
    // A 360 video trigger from the design application's generic data: the camera within its radius shows the video and
    // hides the geometry; the camera leaving it hides the video and shows the geometry again.
    [Fact]
    public void VideoTriggerShowsTheVideoWhileTheCameraIsWithinItsRadius()
    {
        Send("UPD_GEN_DAT", GenericData("360videoParams:55", "https://video.example/tour;10;20;0;2"));
        Transform camera = ClientChooser.getMainCamera().transform;
        GameObject video = VideoManager.Instance.VideoPlayerRoot, geometry = EntityManager.Instance.getIceEntitiesRootObject();

        Assert.True(Frames(() => { camera.position = new Vector3(10, 1.5f, 20); return video.activeSelf && !geometry.activeSelf; }), "video shown");
        Assert.True(Frames(() => { camera.position = new Vector3(30, 1.5f, 40); return !video.activeSelf && geometry.activeSelf; }), "geometry shown");
    }
}
