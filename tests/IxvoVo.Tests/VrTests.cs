using System.Reflection;
using IxvoVo.Tweakers;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

// The start's scene as `-clientMode STEAMVR` loads it, joined to the design application's server: with
// `-direct true -ip 127.0.0.1 -port N` as in StartTests, or without -direct as in TelemetryTests.
[Collection("viewer statics")]
public class VrTests : IDisposable
{
    StartTests start;
    TelemetryTests joined;

    public VrTests()
    {
        Settings.clientMode = ClientChooser.ClientType.STEAMVR;
    }

    // GRP_TWK as the design application's forged invoker lays it out: the method, each argument under its position,
    // an entry's fields under "2<entry>" and a grip's under "2<entry>data<grip>" (inches, Z up).
    static MessageData Grips(string method, long receiverId, params (long entity, string id, float[] pos)[][] entries)
    {
        var b = new MessageDataBuilder().putString("M", method).putLong("0", receiverId).putLong("1", 1);
        for (int e = 0; e < entries.Length; e++)
        {
            string entry = "2" + e;
            b.putLong(entry + "uniqueId", entries[e][0].entity).putFloatArray(entry + "min", new float[3]).putFloatArray(entry + "max", new float[] { 60, 24, 36 })
                .putFloatArray(entry + "transform", new float[0]).putDoubleArray(entry + "unitMultiplier", new[] { 1.0 / 12, 1 }).putInt(entry + "unitDenominator", 16)
                .putStringArray(entry + "unitSymbol", new[] { "'", "\"" });
            for (int g = 0; g < entries[e].Length; g++)
            {
                string grip = entry + "data" + g;
                b.putString(grip + "id", entries[e][g].id).putFloatArray(grip + "pos", entries[e][g].pos).putFloatArray(grip + "anchorPos", entries[e][g].pos)
                    .putFloatArray(grip + "dir", new float[] { 1, 0, 0 }).putIntArray(grip + "color", new[] { 255, 0, 0 }).putString(grip + "displayText", entries[e][g].id)
                    .putString(grip + "attribute", "").putFloat(grip + "dimension", 48).putFloat(grip + "rotation", 0).putStringArray(grip + "dataKeys", new string[0])
                    .putStringArray(grip + "dataValues", new string[0]).putStringArray(grip + "gripPainterKeys", new[] { "Client_ZENBEVIO" })
                    .putStringArray(grip + "gripPainterValues", new[] { "DEFAULT" }).putBoolean(grip + "useFixedDimensions", false).putFloatArray(grip + "fixedDimensions", new float[0]);
            }
        }
        return b.build();
    }

    // A grip's box sits at the grip's position, in metres with Y up; given back in inches.
    static bool At(string grip, float x, float y, float z)
    {
        Transform found = TweakerManager.Instance.gripTweakerToolSet.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "Grip " + grip);
        return found != null && (found.GetComponentInChildren<BoxCollider>().transform.localPosition / 0.0254f - new Vector3(x, y, z)).magnitude < 1e-3f;
    }

    [Fact]
    public void GripTweakerFromTheDesignApplicationIsCreatedThenMoved()
    {
        start = new StartTests();
        start.Send("GRP_TWK", Grips("create", 7, new[] { (42L, "W", new float[] { 48, 12, 15 }) }, new[] { (43L, "H", new float[] { 24, 12, 30 }) }));
        Assert.True(StartTests.Frames(() => At("W", 48, 15, 12) && At("H", 24, 30, 12)), "grips created");

        long toolSet = TweakerManager.Instance.gripTweakerToolSet.Id;
        start.Send("GRP_TWK", Grips("update", toolSet, new[] { (42L, "W", new float[] { 60, 12, 18 }), (42L, "H", new float[] { 30, 12, 36 }) }));
        Assert.True(StartTests.Frames(() => At("W", 60, 18, 12) && At("H", 30, 36, 12)), "grips moved");
    }

    // A metre box from the design application, draggable along its x: the right controller (SteamVR's device 2) reaches
    // into it, holds the trigger, moves 0.3 m along x and 0.2 m up, and lets go.
    [Fact]
    public void DraggableEntityTouchedAndMovedWithTheTriggerSendsMoveEntity()
    {
        joined = new TelemetryTests();
        joined.Join();
        StartTests.Host host = joined.host;
        StartTests.Box(host, 7, 2);
        host.Send("INIT_ENT_DRAG", new MessageDataBuilder().putLong("ID", 7).putFloatArray("DRAG_X", new float[] { 1, 0, 0 }).build());
        MeshCollider box = null;
        Assert.True(StartTests.Frames(() => (box = EntityManager.Instance.Entities.TryGetValue(7, out var e) && e.GetComponent<DraggableComponent>() != null
            ? e.GetComponentInChildren<MeshCollider>() : null) != null && UserInteractionManager.Instance.HasControllers()), "draggable box built, hands set up");

        Transform controller = GameObject.Find("Controller (right)").transform;
        controller.position = box.bounds.center;
        Assert.True(StartTests.Frames(() => UserInteractionManager.Instance.RightTouchedObject == box.transform.parent.gameObject), "box touched");
        SteamVR_Controller.Input(2).SetPress(SteamVR_Controller.ButtonMask.Trigger, true);
        FrameLoop.Step();
        controller.position += new Vector3(0.3f, 0.2f, 0);
        FrameLoop.Step();
        SteamVR_Controller.Input(2).SetPress(SteamVR_Controller.ButtonMask.Trigger, false);

        MessageData move = host.Received("MOVE_ENTITY").data;
        Assert.Equal(7L, move.getLong("ID"));
        Assert.Equal(new[] { 0.3f, 0, 0 }, move.getFloatArray("V").Select(f => MathF.Round(f, 3)));
    }

    // A -direct Rift starts in Initial with the HMD menu shown; its Skip, clicked as the laser's event system gives it (a -direct
    // hand has no fingertip), runs it.
    [Fact]
    public void DirectRiftsSkipReachesRunning()
    {
        Settings.clientMode = ClientChooser.ClientType.OCULUS_RIFT;
        start = new StartTests();
        StartTests.Click(HMDUIManager.Instance.MenuRoot.transform, "SkipCalibrationButton");
        Assert.Equal(UIState.Running, StartTests.State());
    }

    public void Dispose()
    {
        start?.Dispose();
        joined?.Dispose();
        SteamVR_Controller.Reset();
        Settings.clientMode = ClientChooser.ClientType.NORMAL_3D;
        typeof(ClientChooser).GetField("clientType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ClientChooser.ClientType.NORMAL_3D);
        UnityEngine.XR.XRSettings.enabled = false;
    }
}
