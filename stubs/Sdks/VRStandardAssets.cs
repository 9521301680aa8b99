// Stand-in for the VR Samples' gaze helpers (VRStandardAssets.Utils and its Reticle): no headset, so there is
// no gaze input; VRInteractiveItem keeps its click subscribers and the item it stands for.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class Reticle : MonoBehaviour
{
    public void SetPosition() { }
    public void SetPosition(RaycastResult hit) { }
}

namespace VRStandardAssets.Utils
{
    public class VRInteractiveItem : MonoBehaviour
    {
        public event Action OnClick;
        public GameObject item;
    }

    public class VRCameraUI : MonoBehaviour { }
    public class VREyeRaycaster : MonoBehaviour { }
    public class VRInput : MonoBehaviour { }
    public class VRTrackingReset : MonoBehaviour { }
}
