// Stand-in for the Oculus integration (OVRInput, OVRManager, OVR.OpenVR, the avatar SDK's types and the
// controller haptics helper): a headset with its two Touch controllers is connected, at rest. Their buttons and sticks
// keep the state that a caller (a test) sets through OVRInput.Set, with the engine's frame rule; nothing is pressed
// until then. OVR.OpenVR's system answers for the SteamVR stand-in's devices.
using UnityEngine;

public static class OVRInput
{
    [System.Flags]
    public enum Controller { None = 0, LTouch = 1, RTouch = 2 }
    public enum Button { Start, PrimaryIndexTrigger, SecondaryIndexTrigger, PrimaryHandTrigger, SecondaryHandTrigger, DpadUp, DpadDown, DpadLeft, DpadRight }
    public enum RawButton { A, B, X, Start }
    public enum Axis2D { PrimaryThumbstick, SecondaryThumbstick }

    static readonly ButtonStates<Button> buttons = new ButtonStates<Button>();
    static readonly ButtonStates<RawButton> rawButtons = new ButtonStates<RawButton>();
    static readonly System.Collections.Generic.Dictionary<Axis2D, Vector2> sticks = new System.Collections.Generic.Dictionary<Axis2D, Vector2>();

    public static void Set(Button button, bool down) { buttons.Set(button, down); }
    public static void Set(RawButton button, bool down) { rawButtons.Set(button, down); }
    public static void Set(Axis2D axis, Vector2 value) { sticks[axis] = value; }
    public static void Reset() { buttons.Clear(); rawButtons.Clear(); sticks.Clear(); }

    public static bool Get(Button button) { return buttons.Get(button); }
    public static bool Get(RawButton button) { return rawButtons.Get(button); }
    public static Vector2 Get(Axis2D axis) { return sticks.TryGetValue(axis, out Vector2 value) ? value : Vector2.zero; }
    public static bool GetUp(Button button) { return buttons.GetUp(button); }
    public static Controller GetConnectedControllers() { return Controller.LTouch | Controller.RTouch; }
}

// The headset's runtime in the scene: once it wakes, the engine's input names the two Touch controllers.
public class OVRManager : MonoBehaviour
{
    public enum TrackingOrigin { EyeLevel }
    public TrackingOrigin trackingOriginType;
    public bool usePositionTracking = true;

    void Awake()
    {
        Input.SetJoystickNames("Oculus Touch Controller - Left", "Oculus Touch Controller - Right");
    }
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
    public enum ETrackedDeviceClass { Invalid, HMD, Controller }

    // The connected devices: the headset at index 0, its two controllers at 1 and 2 (those the SteamVR stand-in reports).
    public class CVRSystem
    {
        public ETrackedDeviceClass GetTrackedDeviceClass(uint deviceIndex)
        {
            return deviceIndex == 0 ? ETrackedDeviceClass.HMD : deviceIndex <= 2 ? ETrackedDeviceClass.Controller : ETrackedDeviceClass.Invalid;
        }
    }

    public static class OpenVR
    {
        static readonly CVRSystem system = new CVRSystem();
        public static CVRSystem System { get { return system; } }
    }
}
