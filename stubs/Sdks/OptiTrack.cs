// Stand-in for the OptiTrack Unity plugin (streaming client, HMD script, skeleton/rigid-body state types and
// its high-resolution timer): no motion-capture server streams here.
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public static class OptitrackHiResTimer
{
    public struct Timestamp
    {
        public long m_ticks;
        public float AgeSeconds { get { return (float)(Stopwatch.GetTimestamp() - m_ticks) / Stopwatch.Frequency; } }
    }

    public static Timestamp Now() { return new Timestamp { m_ticks = Stopwatch.GetTimestamp() }; }
}

public class OptitrackPose
{
    public Vector3 Position;
    public Quaternion Orientation;
}

public class OptitrackRigidBodyState
{
    public OptitrackPose Pose;
}

public class OptitrackSkeletonState
{
    public Dictionary<int, OptitrackPose> BonePoses;
}

public class OptitrackSkeletonDefinition
{
    public class BoneDefinition
    {
        public int Id;
        public int ParentId;
        public string Name;
        public Vector3 Offset;
    }

    public int Id;
    public string Name;
    public List<BoneDefinition> Bones;
}

public class OptitrackStreamingClient : MonoBehaviour
{
    public enum ClientConnectionType { Multicast, Unicast }
    public ClientConnectionType ConnectionType = ClientConnectionType.Multicast;
}

public class OptitrackHmd : MonoBehaviour
{
    public OptitrackStreamingClient StreamingClient;
    public int RigidBodyId;

    /// <summary>
    /// This always reports failure. The OptiTrack plugin's version tries to turn off the Oculus
    /// headset's own position tracking.
    /// </summary>
    public static bool TryDisableOvrPositionTracking() { return false; }
}
