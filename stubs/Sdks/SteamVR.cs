// Stand-in for the SteamVR plugin (Valve.VR, SteamVR_* and its Interaction System helpers): no headset or
// controller is attached, so nothing is present, pressed or connected.
using System;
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
        public bool GetPress(ulong buttonMask) { return false; }
        public bool GetPressUp(ulong buttonMask) { return false; }
        public bool GetTouchUp(ulong buttonMask) { return false; }
        public Vector2 GetAxis(Valve.VR.EVRButtonId buttonId) { return Vector2.zero; }
    }

    private static readonly Device none = new Device();

    public static Device Input(int deviceIndex) { return none; }
}

public class SteamVR_TrackedObject : MonoBehaviour
{
    public int index = -1;
}

public class SteamVR_ControllerManager : MonoBehaviour
{
    public GameObject left, right;
}

public class SteamVR_PlayArea : MonoBehaviour { }

public static class SteamVR_Events
{
    public class Event<T0, T1>
    {
        public void Listen(Action<T0, T1> action) { }
    }

    public static readonly Event<int, bool> DeviceConnected = new Event<int, bool>();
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
