// Stand-in for engine modules and packages (UnityEngine.Audio, Unity.Collections, and the namespaces the viewer imports
// without using anything from them): only what 002 names.
namespace UnityEngine.Audio { public class AudioMixerSnapshot : Object { } }
namespace Unity.Collections { public static class Placeholder { } }
namespace UnityEngine.Assertions { public static class Assert { } }
namespace UnityEngine.Profiling { public static class Placeholder { } }
namespace UnityEngine.Playables { public static class Placeholder { } }
namespace UnityEngine.SocialPlatforms.Impl { public static class Placeholder { } }
namespace UnityEngine.ProBuilder { public static class Placeholder { } }
namespace UnityEngine.UI.Extensions.ColorPicker { public static class Placeholder { } }
namespace UnityEngine.XR.WSA { public static class Placeholder { } }
namespace UnityEngine.XR.WSA.Input { public static class Placeholder { } }
namespace Unity.SharpZipLib.Zip { public static class Placeholder { } }
