using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// A place the viewer can be sent to. eye and dir are kept as sent (Z up); getUnityEye and
    /// getUnityDirection swap Y and Z for Unity's Y-up space.
    /// </summary>
    public class VRDestination : System.IComparable<VRDestination>
    {
        public static class DestinationType
        {
            public const int Camera = 1;
        }

        public static class VRDestinationType
        {
            public const int VR_STAGE = 0;
        }

        public string name;
        public long uid;
        public Vector3 eye;
        public Vector3 dir;
        public float floorHeight;
        public int destinationType;
        public int uiIndex;
        public bool teleportPad;

        public VRDestination(string name, long uid, float[] eye, float[] dir, float floorHeight, int destinationType, int uiIndex, bool teleportPad)
        {
            this.name = name;
            this.uid = uid;
            this.eye = new Vector3(eye[0], eye[1], eye[2]);
            this.dir = new Vector3(dir[0], dir[1], dir[2]);
            this.floorHeight = floorHeight;
            this.destinationType = destinationType;
            this.uiIndex = uiIndex;
            this.teleportPad = teleportPad;
        }

        public Vector3 getUnityEye()
        {
            return new Vector3(eye.x, eye.z, eye.y);
        }

        public Vector3 getUnityDirection()
        {
            return new Vector3(dir.x, dir.z, dir.y);
        }

        // Stages are listed in the order the stage UI numbers them.
        public int CompareTo(VRDestination other)
        {
            return uiIndex.CompareTo(other.uiIndex);
        }
    }
}
