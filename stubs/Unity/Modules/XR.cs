// Stand-in for the engine's UnityEngine.XR module: XR stays off, and the XR device keeps the model and presence that a
// caller (a test) sets; none until then, so no headset is reported.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get => false; set { } }
        public static bool isDeviceActive => false;
    }

    public static class XRDevice
    {
        public static string model { get; set; } = "";
        public static bool isPresent { get; set; }
    }
}
