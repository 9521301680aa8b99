using UnityEngine.XR;
using Valve.VR;

namespace IxvoVo
{
    public class VRUtilities
    {
        public static bool isVRDeviceConnectedAndPresent()
        {
            // I don't know enough how this hooks with generic VR devices. It does work with vive pro and oculus quest though
            return !string.IsNullOrEmpty(XRDevice.model) && (OpenVR.IsHmdPresent() || XRDevice.isPresent);
        }
    }
}
