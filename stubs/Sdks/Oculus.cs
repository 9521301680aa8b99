// Stand-in for the Oculus integration (OVRInput, OVRManager, OVR.OpenVR, the avatar SDK's types and the
// controller haptics helper): no headset or Touch controller is attached, so nothing is pressed or connected.
using UnityEngine;

public static class OVRInput
{
    [System.Flags]
    public enum Controller { None = 0, LTouch = 1, RTouch = 2 }
    public enum Button { Start, PrimaryIndexTrigger, SecondaryIndexTrigger, PrimaryHandTrigger, SecondaryHandTrigger, DpadUp, DpadDown, DpadLeft, DpadRight }
    public enum RawButton { A, B, X, Start }
    public enum Axis2D { PrimaryThumbstick, SecondaryThumbstick }

    public static bool Get(Button button) { return false; }
    public static bool Get(RawButton button) { return false; }
    public static Vector2 Get(Axis2D axis) { return Vector2.zero; }
    public static bool GetUp(Button button) { return false; }
    public static Controller GetConnectedControllers() { return Controller.None; }
}

public class OVRManager : MonoBehaviour
{
    public enum TrackingOrigin { EyeLevel }
    public TrackingOrigin trackingOriginType;
    public bool usePositionTracking = true;
}

public class OculusControllerHaptics : MonoBehaviour
{
    public enum VibrationForce { Light }
    public OVRInput.Controller controllerMask;
    public void Vibrate(VibrationForce force) { }
}

public class OvrAvatarAsset { }
public struct ovrAvatarMaterialState { }
public struct ovrAvatarPBSMaterialState { }

namespace OVR.OpenVR
{
    public enum ETrackedDeviceClass { Invalid, Controller }

    public class CVRSystem
    {
        public ETrackedDeviceClass GetTrackedDeviceClass(uint deviceIndex) { return ETrackedDeviceClass.Invalid; }
    }

    public static class OpenVR
    {
        public static CVRSystem System { get { return null; } }
    }
}
