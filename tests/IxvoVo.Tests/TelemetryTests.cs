using System.Net;
using System.Net.Sockets;
using IxvoVo.Multiplayer;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

// A viewer joined to a host that is not a -direct design application: the host's PIN_VERFD names the telemetry port,
// where the test stands for the telemetry server (it hears the viewer's initialization packet and answers its sender).
[Collection("viewer statics")]
public class TelemetryTests : IDisposable
{
    internal readonly StartTests.Host host = new StartTests.Host();
    readonly BasicMessageServiceServer server;
    readonly UdpClient telemetry = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    readonly List<GameObject> scene;

    public TelemetryTests()
    {
        int port = StartTests.FreePort();
        var context = new ServerMessageServiceContext { TransportUri = "socket:127.0.0.1:" + port, MessageServiceName = "ZENBEVIO_WINDOW" };
        server = new BasicMessageServiceServer(host, context, new StartTests.Factory(host));
        server.start();
        Assert.True(host.ready.Wait(5000), "server ready");
        File.WriteAllLines("properties.txt", new[] { "serviceName=ZENBEVIO_WINDOW", "assetsUrl=" + StartTests.AssetsUrl() });
        ConnectionManager.IcePort = port;
        scene = Program.LoadScene();
    }

    // A packet as SendSelfPacket writes it (big-endian): version, length, multiplayer id, one sample group (sender,
    // time) holding the sender's stage (STAGE, its id) and one head sample (PLAYER_EFFECTOR, effector HEAD, position,
    // orientation), then the closing value.
    static byte[] HeadPacket(long sender, Vector3 position, Quaternion orientation, long stage)
    {
        var packet = new List<byte>(CentralizedTelemetryService.ICE_FLURRY_VERSION);
        void Add(byte[] little) => packet.AddRange(CentralizedTelemetryService.flipEndianness(little));
        Add(BitConverter.GetBytes(0u));
        Add(BitConverter.GetBytes((uint)Settings.ExperienceCode));
        Add(BitConverter.GetBytes((ushort)1));
        Add(BitConverter.GetBytes(sender));
        Add(BitConverter.GetBytes(CentralizedTelemetryService.GetDateTimeAsLong()));
        Add(BitConverter.GetBytes((ushort)2));
        packet.Add((byte)SampleType.STAGE);
        Add(BitConverter.GetBytes(stage));
        packet.Add((byte)SampleType.PLAYER_EFFECTOR);
        Add(BitConverter.GetBytes((ushort)PlayerEffectorType.HEAD));
        foreach (float f in new[] { position.x, position.y, position.z, orientation.x, orientation.y, orientation.z, orientation.w }) Add(BitConverter.GetBytes(f));
        packet.AddRange(CentralizedTelemetryService.PACKET_CLOSE_MAGIC_VALUE);
        byte[] bytes = packet.ToArray();
        CentralizedTelemetryService.flipEndianness(BitConverter.GetBytes((uint)bytes.Length)).CopyTo(bytes, 2);
        return bytes;
    }

    // Joins the host (the pin, the telemetry port, the player lock) until the viewer's initialization packet arrives; gives its sender.
    internal IPEndPoint Join()
    {
        Assert.True(StartTests.Frames(() => AssetBundleLoaderManager.Instance.AvatarExists("Robot")), "avatar list read");
        // As the code screen's Join does: connect, and the UI runs.
        ConnectionManager.Instance.ConnectToIce("127.0.0.1");
        ApplicationUIState.setUIState(UIState.Running);
        host.Received("VER_PIN");
        host.Send("PIN_VERFD", new MessageDataBuilder().putLong("UNIQ_ID", 11).putString("VERSION", "2.1.1")
            .putInt("PORT", ((IPEndPoint)telemetry.Client.LocalEndPoint).Port).build());
        host.Received("ACQ_PLYR_LK");
        host.Send("PLYR_LK_ACQD", new MessageDataBuilder().build());
        var viewer = new IPEndPoint(IPAddress.Any, 0);
        var init = Task.Run(() => telemetry.Receive(ref viewer));
        Assert.True(StartTests.Frames(() => init.IsCompleted), "initialization packet");
        return viewer;
    }

    // The player list does not hold this viewer (yet): the other player, on a stage that the design application sent, is
    // placed at each of their head samples all the same.
    [Fact]
    public void AnotherPlayersHeadSampleFromTheTelemetryServerPlacesTheirHead()
    {
        IPEndPoint viewer = Join();
        host.Send("UPDATE_LIST_OF_PLAYERS", StartTests.Players(12));
        host.Send("UPD_VR_DEST", DiscoveryTests.Stage("Entrance", 101, 0));
        Assert.True(StartTests.Frames(() => EntityManager.Instance.getVRDestination(101) != null), "stage received");

        Player other = null;
        foreach (Vector3 at in new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) })
        {
            telemetry.Send(HeadPacket(12, at, Quaternion.identity, 101), viewer);
            Assert.True(StartTests.Frames(() => (other = MultiplayerManager.Instance.GetPlayer(12)) != null && other.head != null
                && (other.head.transform.localPosition - new Vector3(at.x, at.z, at.y)).magnitude < 1e-4f), "head at " + other?.head?.transform.localPosition);
        }
    }

    public void Dispose()
    {
        ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);
        foreach (GameObject go in scene) UnityEngine.Object.Destroy(go);
        FrameLoop.Step();
        Task.Run(server.close).Wait(5000);
        telemetry.Close();
        ConnectionManager.IceFlurryPort = 0;
        StartTests.NormalMode();
        File.Delete("properties.txt");
    }
}
