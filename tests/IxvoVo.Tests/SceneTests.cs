/*
 * Builds the scene's manager singletons once and then calls command invokeables directly, the way
 * the messaging layer would, checking what each leaves behind. Every test follows the same order:
 * Scene first, then Run to schedule work, then FrameLoop.Step so SceneManager runs the queued
 * tasks, then the asserts. Nothing a command does shows up before that step; several tests check
 * this before stepping. The managers are static singletons shared across tests, so a test sees
 * entities, lights and groups left by earlier ones and uses its own IDs.
 */
using System.Diagnostics;
using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using Assets.IxvoVo.Scripts.Messaging.Command.Invokeable;
using UnityEngine;
using Xunit;

namespace IxvoVo.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel, so this class and the others using the
/// viewer's statics cannot interleave.
/// </summary>
[Collection("viewer statics")]
public class SceneTests
{
    // The scene's root objects that these jobs use, made once as a scene load makes them; the queue opens as on a connection.
    static void Scene()
    {
        // Each root is made only while its Instance is null, so later tests reuse the first test's
        // managers instead of making duplicate singletons.
        if (Camera.main == null) new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
        if (ConnectionManager.Instance == null) new GameObject("ConnectionManager", typeof(ConnectionManager));
        if (RenderingManager.Instance == null) new GameObject("RenderingManager", typeof(RenderingManager));
        if (ApplicationStateManager.Instance == null) new GameObject("ApplicationStateManager", typeof(ApplicationStateManager));
        if (EntityManager.Instance == null) new GameObject("EntityManager", typeof(EntityManager));
        if (SceneManager.Instance == null) new GameObject("SceneManager", typeof(SceneManager));
        // A frame is stepped so the new components are running before the queue is opened.
        FrameLoop.Step();
        // The queue is reopened on every call because a test stops it or closes the connection,
        // and that state carries over to the next test.
        SceneManager.startProcessingQueue();
    }

    static void Run(AbstractUnityCommandInvokeable command, MessageDataBuilder args)
    {
        // The reply is discarded; these tests only look at the scene state once the scheduled work
        // has run.
        command.invoke(args.build(), out MessageData _);
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Uses the distance between the vectors, so any component off by 1e-4 or more fails and
        // the message shows both.
        Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " got " + actual);
    }

    /// <summary>
    /// The task records the managed thread it ran on and whether SceneManager.Update is on the call
    /// stack; a thread of -1 means it never ran.
    /// </summary>
    class Probe : UnityTask
    {
        public int thread = -1;
        public bool inSceneManagerUpdate;
        public void Execute()
        {
            thread = System.Environment.CurrentManagedThreadId;
            // Matches the frame's method by its full name in the stack trace text.
            inSceneManagerUpdate = new StackTrace().ToString().Contains("IxvoVo.SceneManager.Update");
        }
    }

    [Fact]
    public void TaskScheduledFromAnotherThreadRunsOnTheFrameLoopThreadDuringSceneManagerUpdate()
    {
        Scene();
        var probe = new Probe();
        // Scheduling from a second thread, joined before the assert, shows the task is only queued
        // there and not run.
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
        // The 3×4 matrix is row-major: its diagonal 2s give scale (2, 2, 2) and its last column
        // (1, 2, 3) gives the translation.
        Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4711).putInt("NM", 0).putString("CLASS", "Desk"));
        // ICE is z-up: a translation (1, 2, 3) is (1, 3, 2) in the engine.
        Run(new UpdateEntityTransformsCommandInvokeable(), new MessageDataBuilder().putLong("CID", 1).putLong("ID", 4711).putInt("I", 0)
            .putDoubleArray("M", new double[] { 2, 0, 0, 1, 0, 2, 0, 2, 0, 0, 2, 3 }));
        // Neither command has applied yet; the entity exists only after the frame.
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
        // In the parameter order above: enabled 1, intensity 3, range 20, colour (1, 0.5, 0.25);
        // type 0 gives a point light. Intensity 3 has an excess of 2 over 1, which is halved to 1,
        // giving 2.
        p[7] = 1; p[8] = 3; p[9] = 20; p[10] = 1; p[11] = 0.5; p[12] = 0.25;
        Run(new UpdateLightCommandInvokeable(), new MessageDataBuilder().putLong("CID", 2).putLong("ID", 77).putInt("LM", 0)
            .putDoubleArray("M", new double[] { 1, 0, 0, 4, 0, 1, 0, 5, 0, 0, 1, 6 }).putDoubleArray("P", p));

        FrameLoop.Step();

        Assert.True(EntityManager.Instance.Lights.ContainsKey(77));
        // Lights sit under an "Ice Lights" root as "Light <id>"; the translation (4, 5, 6) becomes
        // (4, 6, 5) in the engine.
        Light light = GameObject.Find("Ice Lights/Light 77").GetComponent<Light>();
        Assert.Equal(LightType.Point, light.type);
        Assert.Equal(20f, light.range);
        Assert.Equal(0.2f, light.shadowNearPlane, 4);
        Assert.Equal(2f, light.intensity, 4); // a point light's intensity above 1 is halved in its excess
        Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), light.color);
        Near(new Vector3(4, 6, 5), light.transform.localPosition);
    }

    [Fact]
    public void TasksWaitWhileTheQueueIsStoppedAndADisconnectDropsThoseStillQueued()
    {
        Scene();
        ConnectionManager.Instance.MultiplayerConnectionComplete();
        SceneManager.stopProcessingQueue();
        var held = new Probe();
        SceneManager.ScheduleTask(held);
        // With the queue stopped, a frame passes and the held task stays unrun.
        FrameLoop.Step();
        Assert.Equal(-1, held.thread);

        SceneManager.startProcessingQueue();
        FrameLoop.Step();
        Assert.NotEqual(-1, held.thread);

        var dropped = new Probe();
        SceneManager.ScheduleTask(dropped);
        // A user disconnect clears the queue: reopening it and stepping a frame still leaves the
        // task unrun.
        ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);
        SceneManager.startProcessingQueue();
        FrameLoop.Step();
        Assert.Equal(-1, dropped.thread);
    }

    [Fact]
    public void EntityWithAGroupIdGoesUnderItsGroupMovesOnANewGroupAndDestroyRemovesItWithItsEmptyGroup()
    {
        Scene();
        // The group ID puts the entity under a "Group 90" object that hangs from the ICE entities
        // root.
        Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4720).putInt("NM", 0).putLong("GID", 90));
        FrameLoop.Step();
        GameObject entity = EntityManager.Instance.Entities[4720].gameObject;
        Transform group90 = entity.transform.parent;
        Assert.Equal("Group 90", group90.name);
        Assert.Same(EntityManager.Instance.getIceEntitiesRootObject().transform, group90.parent);

        // Initialising the same ID again with a new group ID moves the existing entity instead of
        // making a second one.
        Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4720).putInt("NM", 0).putLong("GID", 91));
        FrameLoop.Step();
        Transform group91 = EntityManager.Instance.Entities[4720].transform.parent;
        Assert.Equal("Group 91", group91.name);
        // Unity's overloaded == reports a destroyed object as null, which is how the removal of
        // the empty group is seen.
        Assert.True(group90 == null, "the emptied group is destroyed");

        Run(new DestroyEntityOrLightCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4720));
        FrameLoop.Step();
        Assert.False(EntityManager.Instance.Entities.ContainsKey(4720));
        Assert.True(entity == null && group91 == null, "entity and its group are destroyed");
    }

    [Fact]
    public void LayerUpdateHidesOrShowsOnlyTheEntitiesOnThatLayer()
    {
        Scene();
        Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4730).putInt("NM", 0).putString("LY", "Walls"));
        Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", 4731).putInt("NM", 0).putString("LY", "Roof"));
        FrameLoop.Step();
        GameObject walls = EntityManager.Instance.Entities[4730].gameObject, roof = EntityManager.Instance.Entities[4731].gameObject;

        // Transparency 1 deactivates only the entities on the named layer; 0.5 reactivates them
        // and keeps the value on the layer.
        Run(new UpdateLayerCommandInvokeable(), new MessageDataBuilder().putString("N", "Walls").putFloat("V", 1f));
        FrameLoop.Step();
        Assert.False(walls.activeSelf);
        Assert.True(roof.activeSelf);

        Run(new UpdateLayerCommandInvokeable(), new MessageDataBuilder().putString("N", "Walls").putFloat("V", 0.5f));
        FrameLoop.Step();
        Assert.True(walls.activeSelf);
        Assert.Equal(0.5f, EntityManager.Instance.Layers["Walls"].Transparency);
    }

    [Fact]
    public void GenericDataFromTheDesignApplicationAndFromTheServerLandInTheirOwnMapsAndAResendReplaces()
    {
        Scene();
        Run(new UpdateGenericDataCommandInvokeable(), new MessageDataBuilder().putString("K", "COG").putString("V", "1,2,3"));
        // The second value for the same key replaces the first; "4,5,6" read as z-up gives (4, 6,
        // 5).
        Run(new UpdateGenericDataCommandInvokeable(), new MessageDataBuilder().putString("K", "COG").putString("V", "4,5,6"));
        // Server data goes to a separate map, so the key never shows up among the design
        // application's data.
        Run(new UpdateGenericServerDataCommandInvokeable(), new MessageDataBuilder().putString("K", "Tour").putString("V", "on"));
        FrameLoop.Step();

        Near(new Vector3(4, 6, 5), EntityManager.Instance.getCenterOfGeometry()); // z-up, as the entities' matrices
        Assert.Equal("on", EntityManager.Instance.genericDataFromServer["Tour"]);
        Assert.False(EntityManager.Instance.genericDataFromICE.ContainsKey("Tour"));
    }

    [Fact]
    public void MeshResponseGivesTheMeshToEveryMeshInstanceWaitingForIt()
    {
        Scene();
        var filters = new List<MeshFilter>();
        foreach (long id in new long[] { 4740, 4741 })
        {
            // NM 1 gives the entity one mesh child, found as "Mesh 0".
            Run(new InitializeEntityCommandInvokeable(), new MessageDataBuilder().putLong("ID", id).putInt("NM", 1));
            FrameLoop.Step();
            // The second is a pulsing light (a period, no brightness).
            MessageDataBuilder mesh = new MessageDataBuilder().putLong("CID", 3).putLong("ID", id).putLong("H", 9001)
                .putFloatArray("M", new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 }).putFloatArray("C", new float[] { 1, 1, 1 })
                .putString("MAT", id == 4741 ? "ice_light" : "").putLong("T", -1).putString("GC", "");
            Run(new UpdateEntityWithMeshCommandInvokeable(), id == 4741 ? mesh.putFloat("MP_LPP", 2) : mesh);
            FrameLoop.Step();
            filters.Add(EntityManager.Instance.Entities[id].transform.Find("Mesh 0").GetComponent<MeshFilter>());
        }
        Assert.All(filters, f => Assert.Null(f.sharedMesh));

        // One triangle: 9 floats make 3 vertices, with one UV pair each and indices 0, 1, 2.
        Run(new MeshResponseCommandInvocable(), new MessageDataBuilder().putBoolean("EXISTS", true).putLong("ID", 9001)
            .putFloatArray("V", new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }).putFloatArray("UV1", new float[] { 0, 0, 1, 0, 0, 1 }).putIntArray("I", new[] { 0, 1, 2 }));
        FrameLoop.Step();
        FrameLoop.Step();

        Assert.All(filters, f => Assert.Equal(3, f.sharedMesh.vertexCount));
    }

    [Fact]
    public void VivoxLoginOnConnectionJoinsBothChannelsAndEndsInChannel()
    {
        Scene();
        // The session name is static, so it is saved and put back in finally for the tests that
        // follow.
        string session = Settings.SessionName;
        Settings.SessionName = "room";
        var go = new GameObject("VivoxVoiceManager");
        var vivox = go.AddComponent<VivoxVoiceManager>();
        try
        {
            FrameLoop.Step();
            // Closing and then completing the connection runs the voice manager's connection
            // handling from its start.
            ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);
            ConnectionManager.Instance.MultiplayerConnectionComplete();
            for (int i = 0; i < 3; i++) FrameLoop.Step();

            // The state field is private, so it is read by reflection.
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
