// Stand-in for the engine's UnityEngine.XR module: no headset is present, so XR stays off and no device is reported.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get => false; set { } }
        public static bool isDeviceActive => false;
    }

    public static class XRDevice
    {
        public static string model => "";
        public static bool isPresent => false;
    }
}
