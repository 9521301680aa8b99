// Stand-in for the RT occlusion-culling components (Occludee, Occluder): nothing is culled here.
using UnityEngine;

namespace RT
{
    public class Occludee : MonoBehaviour
    {
        public void Enable() { }
        public void Disable() { }
    }

    public class Occluder : MonoBehaviour
    {
        public void Enable() { }
        public void Disable() { }
    }
}
