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
        HMDUIManager.Instance.MarketingUI.SkipButtonClicked();
        HMDUIManager.Instance.DiscoveryUI.SkipDiscoveryButtonClicked();
        FrameLoop.Step();
        HMDUIManager.Instance.EnterCodeUI.GetComponent<ExperienceCodeUIActions>().experienceCodeBox.text = "345678912";
        host.Received("VER_PIN");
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

    // The right (dominant) index fingertip comes to the left hand's wrist menu button from in front of it, then pushes in.
    static void Push(TouchableMenu.ModeType mode)
    {
        var menu = (TouchableMenu)typeof(HandControllerInput).GetField("menuInstance", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(Hand("LeftHandAnchor").GetComponentInChildren<HandControllerInput>());
        Transform button = menu.m_Buttons.First(b => b.Mode == mode).transform, right = Hand("RightHandAnchor");
        Transform fingertip = right.GetComponentInChildren<HandControllerInput>().PointerPosition;
        foreach (float depth in new[] { 0.02f, 0f })
        {
            right.position += button.position + button.up * depth - fingertip.position;
            FrameLoop.Step();
        }
    }

    [Fact]
    public void WristMenusManufacturingInfoThenDominantTriggerAtAnEntitySendsReqManuInfoWithItsId()
    {
        MeshCollider box = StartTests.Box(host, 7, 0);
        ClientChooser.getMainCamera().transform.localPosition = new Vector3(0, 1.6f, 0);
        Hand("LeftHandAnchor").localPosition = new Vector3(-0.2f, 1.2f, 0.3f);
        Hand("RightHandAnchor").localPosition = new Vector3(0.25f, 1.2f, 0.35f);
        // Joined by code, the headset shows the model once the connection completes.
        Assert.True(EntityManager.Instance.getIceEntitiesRootObject().activeInHierarchy, "the model shown");
        FrameLoop.Step();

        Push(TouchableMenu.ModeType.ManufacturingInfo);
        Transform right = Hand("RightHandAnchor");
        right.rotation = Quaternion.LookRotation(box.bounds.center - right.position);
        Click(OVRInput.Button.SecondaryIndexTrigger);

        Assert.Equal(7L, host.Received("REQ_MANU_INFO").data.getLong("ID"));
    }

    public void Dispose()
    {
        DiscoveryTests.Leave(server, hub, scene);
        OVRInput.Reset();
        StartTests.NormalMode();
        Settings.clientMode = ClientChooser.ClientType.NORMAL_3D;
        typeof(ClientChooser).GetField("clientType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ClientChooser.ClientType.NORMAL_3D);
        UnityEngine.XR.XRSettings.enabled = false;
    }
}
