// Stand-in for the engine's device access: input keeps the state that a caller sets (nothing is pressed, the pointer
// at zero, no touches until then), a fixed-size screen that SetResolution changes, and the host machine's name.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Escape, Space, Plus, Minus, Equals, Semicolon, Underscore, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadMinus, KeypadPlus,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        B, C, F, G, L, P, R, V, Y, Z,
        F1, F5, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public struct AccelerationEvent
    {
        public Vector3 acceleration { get; set; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float magneticHeading => 0f;
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
    }

    // A stand-in member of its own (the engine has no such type): buttons held as a caller sets them, with the engine's
    // frame rule. A change made between frames shows in the next frame: Get is true while held, GetDown (GetUp) only in
    // the one frame after a press (release).
    public sealed class ButtonStates<T>
    {
        class State { public bool now, before; public int frame; }
        readonly Dictionary<T, State> states = new Dictionary<T, State>();

        public void Set(T button, bool down)
        {
            if (!states.TryGetValue(button, out State s)) states[button] = s = new State();
            if (s.frame <= Time.frameCount) s.before = s.now;
            s.now = down;
            s.frame = Time.frameCount + 1;
        }

        public bool Get(T button) => states.TryGetValue(button, out State s) && (s.frame <= Time.frameCount ? s.now : s.before);
        public bool GetDown(T button) => states.TryGetValue(button, out State s) && s.frame == Time.frameCount && s.now && !s.before;
        public bool GetUp(T button) => states.TryGetValue(button, out State s) && s.frame == Time.frameCount && !s.now && s.before;
        public void Clear() => states.Clear();
    }

    // No input device of its own: nothing is pressed, moved or touched unless a caller (a test) sets it through the
    // stand-in's setters (SetKey, SetMouseButton, mousePosition, SetAxis, touches, SetJoystickNames); Reset clears it all.
    public static class Input
    {
        static readonly ButtonStates<KeyCode> keys = new ButtonStates<KeyCode>();
        static readonly ButtonStates<int> mouseButtons = new ButtonStates<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string[] joystickNames = new string[0];
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static Compass compass { get; } = new Compass();
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static AccelerationEvent[] accelerationEvents => new AccelerationEvent[0];
        public static void SetKey(KeyCode key, bool down) => keys.Set(key, down);
        public static void SetMouseButton(int button, bool down) => mouseButtons.Set(button, down);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetJoystickNames(params string[] names) => joystickNames = names;
        public static bool GetKey(KeyCode key) => keys.Get(key);
        /// <summary>
        /// Names are matched against KeyCode names with case ignored, and an unknown name gives
        /// false. Unity takes its own key names, such as "left shift", and throws an
        /// ArgumentException for a name it does not know.
        /// </summary>
        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode key) && keys.Get(key);
        public static bool GetKeyDown(KeyCode key) => keys.GetDown(key);
        public static bool GetKeyUp(KeyCode key) => keys.GetUp(key);
        public static bool GetMouseButton(int button) => mouseButtons.Get(button);
        public static bool GetMouseButtonDown(int button) => mouseButtons.GetDown(button);
        public static bool GetMouseButtonUp(int button) => mouseButtons.GetUp(button);
        /// <summary>
        /// An axis that was never set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis name that is missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
        public static string[] GetJoystickNames() => joystickNames;

        public static void Reset()
        {
            keys.Clear();
            mouseButtons.Clear();
            axes.Clear();
            joystickNames = new string[0];
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum ScreenOrientation { Portrait, AutoRotation }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The new size shows at once in width, height and currentResolution, whereas Unity applies
        /// a resolution change only when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        /// <summary>
        /// Does nothing, so the cursor never changes, unlike Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        /// <summary>
        /// Hashed from the machine and user names, so it changes with the signed-in user, whereas
        /// Unity's identifier comes from the device.
        /// </summary>
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
        /// <summary>
        /// Gives no vendor name, whereas Unity reports the graphics device's vendor.
        /// </summary>
        public static string graphicsDeviceVendor => "";
    }

    public enum TouchScreenKeyboardType { Default, NumbersAndPunctuation }

    // No on-screen keyboard: an opened one keeps the text it was given.
    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
        public bool active { get; set; }
        public string text { get; set; }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder) =>
            new TouchScreenKeyboard { text = text, active = true };
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum UserAuthorization { WebCam = 1 }
    public enum ThreadPriority { Low, BelowNormal, High }
}
