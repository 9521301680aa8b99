// Stand-in for the SteamVR plugin (Valve.VR, SteamVR_* and its Interaction System helpers): a headset with two
// controllers is connected (devices 1 and 2), at rest. A listener of DeviceConnected hears both connect; each device's
// buttons, touches and axes keep the state that a caller (a test) sets, with the engine's frame rule; nothing is
// pressed until then. OpenVR.IsHmdPresent stays false, as the engine's XR stand-in reports no device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public static class OpenVR
    {
        public static bool IsHmdPresent() { return false; }
    }

    public enum EVRButtonId { k_EButton_Axis2 }
}

public static class SteamVR_Controller
{
    public static class ButtonMask
    {
        public const ulong ApplicationMenu = 1, Grip = 2, Touchpad = 4, Trigger = 8;
    }

    public class Device
    {
        readonly ButtonStates<ulong> presses = new ButtonStates<ulong>(), touches = new ButtonStates<ulong>();
        readonly Dictionary<Valve.VR.EVRButtonId, Vector2> axes = new Dictionary<Valve.VR.EVRButtonId, Vector2>();

        public void SetPress(ulong buttonMask, bool down) { presses.Set(buttonMask, down); }
        public void SetTouch(ulong buttonMask, bool down) { touches.Set(buttonMask, down); }
        public void SetAxis(Valve.VR.EVRButtonId buttonId, Vector2 value) { axes[buttonId] = value; }

        public bool GetPress(ulong buttonMask) { return presses.Get(buttonMask); }
        public bool GetPressUp(ulong buttonMask) { return presses.GetUp(buttonMask); }
        public bool GetTouchUp(ulong buttonMask) { return touches.GetUp(buttonMask); }
        public Vector2 GetAxis(Valve.VR.EVRButtonId buttonId) { return axes.TryGetValue(buttonId, out Vector2 value) ? value : Vector2.zero; }
    }

    private static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();

    public static Device Input(int deviceIndex)
    {
        if (!devices.TryGetValue(deviceIndex, out Device device)) devices[deviceIndex] = device = new Device();
        return device;
    }

    public static void Reset() { devices.Clear(); }
}

public class SteamVR_TrackedObject : MonoBehaviour
{
    public int index = -1;
}

// The rig's two controllers: they take the connected controllers' indices, and the engine's input names them.
public class SteamVR_ControllerManager : MonoBehaviour
{
    public GameObject left, right;

    void Awake()
    {
        left.GetComponent<SteamVR_TrackedObject>().index = 1;
        right.GetComponent<SteamVR_TrackedObject>().index = 2;
        UnityEngine.Input.SetJoystickNames("OpenVR Controller - Left", "OpenVR Controller - Right");
    }
}

public class SteamVR_PlayArea : MonoBehaviour { }

public static class SteamVR_Events
{
    // A new listener hears the event as last sent for each device.
    public class Event<T0, T1>
    {
        internal (T0, T1)[] sent = new (T0, T1)[0];
        public void Listen(Action<T0, T1> action) { foreach (var (a, b) in sent) action(a, b); }
    }

    // The two controllers are connected.
    public static readonly Event<int, bool> DeviceConnected = new Event<int, bool> { sent = new[] { (1, true), (2, true) } };
}

// Moves its object to a target pose over a duration (world or local space).
public class AnimateTransform : MonoBehaviour
{
    public Vector3 targetPosition;
    public Quaternion targetRotation = Quaternion.identity;
    private Vector3 startPosition;
    private Quaternion startRotation;
    private float duration, elapsed;
    private bool worldSpace, animating;

    public void animatePosition(float seconds, Vector3 position, Quaternion rotation, bool inWorldSpace)
    {
        targetPosition = position;
        targetRotation = rotation;
        worldSpace = inWorldSpace;
        startPosition = worldSpace ? transform.position : transform.localPosition;
        startRotation = worldSpace ? transform.rotation : transform.localRotation;
        duration = seconds;
        elapsed = 0;
        animating = true;
    }

    void Update()
    {
        if (!animating) return;
        elapsed += Time.deltaTime;
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        Vector3 p = Vector3.Lerp(startPosition, targetPosition, t);
        Quaternion r = Quaternion.Slerp(startRotation, targetRotation, t);
        if (worldSpace) { transform.position = p; transform.rotation = r; }
        else { transform.localPosition = p; transform.localRotation = r; }
        animating = t < 1;
    }
}
