// Stand-in for the PathMagic path-animation asset (Jacovone): no authored paths exist here, so updating moves
// nothing.
using UnityEngine;

namespace Jacovone
{
    public class PathMagic : MonoBehaviour
    {
        public enum UpdateModeType { OnUpdate, OnCall }
        public UpdateModeType UpdateMode;
        public bool UseFixedVelocity;
        public float FixedVelocityTimeDelta;
        public void DoUpdate() { }
    }

    public class PathMagicAnimator : MonoBehaviour
    {
        public enum UpdateModeType { OnUpdate, OnCall }
        public UpdateModeType UpdateMode;
        public bool UseFixedVelocity;
        public float FixedVelocityTimeDelta;
        public void DoUpdate() { }
    }
}
