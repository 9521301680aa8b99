using System.Diagnostics;
using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

[Collection("viewer statics")]
public class SceneTests
{
    // The scene's root objects that these jobs use, made once as a scene load makes them; the queue opens as on a connection.
    static void Scene()
    {
        if (Camera.main == null) new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
        if (ConnectionManager.Instance == null) new GameObject("ConnectionManager", typeof(ConnectionManager));
        if (RenderingManager.Instance == null) new GameObject("RenderingManager", typeof(RenderingManager));
        if (ApplicationStateManager.Instance == null) new GameObject("ApplicationStateManager", typeof(ApplicationStateManager));
        if (EntityManager.Instance == null) new GameObject("EntityManager", typeof(EntityManager));
        if (SceneManager.Instance == null) new GameObject("SceneManager", typeof(SceneManager));
        FrameLoop.Step();
        SceneManager.startProcessingQueue();
    }

    static void Run(AbstractUnityCommandInvokeable command, MessageDataBuilder args)
    {
        command.invoke(args.build(), out MessageData _);
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " got " + actual);
    }

    class Probe : UnityTask
    {
        public int thread = -1;
        public bool inSceneManagerUpdate;
        public void Execute()
        {
            thread = System.Environment.CurrentManagedThreadId;
            inSceneManagerUpdate = new StackTrace().ToString().Contains("IxvoVo.SceneManager.Update");
        }
    }

    [Fact]
    public void TaskScheduledFromAnotherThreadRunsOnTheFrameLoopThreadDuringSceneManagerUpdate()
    {
        Scene();
        var probe = new Probe();
        var other = new Thread(() => SceneManager.ScheduleTask(probe));
        other.Start();
        Assert.True(other.Join(5000));
        Assert.Equal(-1, probe.thread);

        FrameLoop.Step();

        Assert.Equal(System.Environment.CurrentManagedThreadId, probe.thread);
        Assert.True(probe.inSceneManagerUpdate);
    }

    [Fact]
    public void InitEntityThenTransformUpdateCreatesTheEntityAndPlacesItFromTheMatrix()
    {
        Scene();
        Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4711).putInt("NM", 0).putString("CLASS", "Desk"));
        // ICE is z-up: a translation (1, 2, 3) is (1, 3, 2) in the engine.
        Run(new UpdateEntityTransformsCommandInvokeable(), new MessageDataBuilder().putLong("CID", 1).putLong("ID", 4711).putInt("I", 0)
            .putDoubleArray("M", new double[] { 2, 0, 0, 1, 0, 2, 0, 2, 0, 0, 2, 3 }));
        Assert.False(EntityManager.Instance.Entities.ContainsKey(4711));

        FrameLoop.Step();

        EntityComponent entity = EntityManager.Instance.Entities[4711];
        Assert.Equal("Entity 4711", entity.gameObject.name);
        Assert.Equal("Desk", entity.Class);
        Near(new Vector3(1, 3, 2), entity.transform.localPosition);
        Near(new Vector3(2, 2, 2), entity.transform.localScale);
    }

    [Fact]
    public void InitEntityKeepsTheLightMaskItIsSent()
    {
        Scene();
        Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4712).putInt("NM", 0).putInt("LM", 3));

        FrameLoop.Step();

        Assert.Equal(3, EntityManager.Instance.Entities[4712].LightMask);
    }

    [Fact]
    public void LightUpdateCreatesAPointLightFromTheLightParameters()
    {
        Scene();
        // LightParameters order: LIGHT_TYPE, POS_X..Z, DIRECTION_X..Z, ENABLED, INTENSITY, ATTENUATION_RANGE, RED, GREEN, BLUE, ... GRID.
        var p = new double[27];
        p[7] = 1; p[8] = 3; p[9] = 20; p[10] = 1; p[11] = 0.5; p[12] = 0.25;
        Run(new UpdateLightCommandInvokeable(), new MessageDataBuilder().putLong("CID", 2).putLong("ID", 77).putInt("LM", 0)
            .putDoubleArray("M", new double[] { 1, 0, 0, 4, 0, 1, 0, 5, 0, 0, 1, 6 }).putDoubleArray("P", p));

        FrameLoop.Step();

        Assert.True(EntityManager.Instance.Lights.ContainsKey(77));
        Light light = GameObject.Find("Ice Lights/Light 77").GetComponent<Light>();
        Assert.Equal(LightType.Point, light.type);
        Assert.Equal(20f, light.range);
        Assert.Equal(0.2f, light.shadowNearPlane, 4);
        Assert.Equal(2f, light.intensity, 4); // a point light's intensity above 1 is halved in its excess
        Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), light.color);
        Near(new Vector3(4, 6, 5), light.transform.localPosition);
    }

    [Fact]
    public void VivoxLoginOnConnectionJoinsBothChannelsAndEndsInChannel()
    {
        Scene();
        string session = Settings.SessionName;
        Settings.SessionName = "room";
        var go = new GameObject("VivoxVoiceManager");
        var vivox = go.AddComponent<VivoxVoiceManager>();
        try
        {
            FrameLoop.Step();
            ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);
            ConnectionManager.Instance.MultiplayerConnectionComplete();
            for (int i = 0; i < 3; i++) FrameLoop.Step();

            var state = typeof(VivoxVoiceManager).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(VivoxVoiceManager.VivoxState.InChannel, state.GetValue(vivox));
        }
        finally
        {
            Settings.SessionName = session;
            UnityEngine.Object.Destroy(go);
            FrameLoop.Step();
        }
    }
}
