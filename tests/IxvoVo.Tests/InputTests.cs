using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

// Input given as a user gives it (mouse, keys, the chooser window, a headset's controllers) to the start's scene,
// joined to the design application's server as in StartTests.
[Collection("viewer statics")]
public class InputTests : IDisposable
{
    StartTests start;

    void Start(ClientChooser.ClientType clientMode = ClientChooser.ClientType.NORMAL_3D)
    {
        Settings.clientMode = clientMode;
        start = new StartTests();
    }

    // Presses (or releases) and lets the frame after it run.
    static void Mouse(int button, bool down) { Input.SetMouseButton(button, down); FrameLoop.Step(); }
    static void Key(KeyCode key, bool down) { Input.SetKey(key, down); FrameLoop.Step(); }

    (string code, MessageData data) Received(string code)
    {
        (string code, MessageData data) got = default;
        Assert.True(StartTests.Frames(() => start.host.received.TryTake(out got) && got.code == code), code + " arrived");
        return got;
    }

    [Fact]
    public void LeftClickOnAnEntitySendsPickWithItsId()
    {
        Start();
        start.Send("INIT_ENT", new MessageDataBuilder().putLong("ID", 7).putInt("NM", 1).build());
        start.Send("UP_ENT_MESH", new MessageDataBuilder().putLong("CID", 3).putLong("ID", 7).putLong("H", 9001)
            .putFloatArray("M", new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 }).putFloatArray("C", new float[] { 1, 1, 1 })
            .putString("MAT", "").putLong("T", -1).putString("GC", "").build());
        // A box a metre wide.
        var v = new List<float>();
        for (int i = 0; i < 8; i++) v.AddRange(new float[] { i & 1, (i >> 1) & 1, (i >> 2) & 1 });
        start.Send("MESH_RES", new MessageDataBuilder().putBoolean("EXISTS", true).putLong("ID", 9001).putFloatArray("V", v.ToArray())
            .putFloatArray("UV1", new float[16]).putIntArray("I", new[] { 0, 1, 3, 0, 3, 2, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 3, 7, 1, 7, 5 }).build());
        MeshCollider box = null;
        Assert.True(StartTests.Frames(() => (box = EntityManager.Instance.Entities.TryGetValue(7, out var e) ? e.GetComponentInChildren<MeshCollider>() : null) != null), "box built");

        Camera camera = ClientChooser.getMainCamera().GetComponent<Camera>();
        Input.mousePosition = camera.WorldToScreenPoint(box.GetComponent<MeshRenderer>().bounds.center);
        Mouse(0, true);
        Mouse(0, false);

        var pick = Received("GEN_CMD");
        Assert.Equal("PICK", pick.data.getString("C"));
        Assert.Equal(7L, pick.data.getLong("ID"));
    }

    public void Dispose()
    {
        start?.Dispose();
        Input.Reset();
        OVRInput.Reset();
        Settings.clientMode = ClientChooser.ClientType.NORMAL_3D;
        typeof(ClientChooser).GetField("clientType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ClientChooser.ClientType.NORMAL_3D);
    }
}
