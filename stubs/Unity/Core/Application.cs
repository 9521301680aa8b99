// Stand-in for the engine's Application, Debug, PlayerPrefs, JsonUtility, Resources and script attributes (UnityEngine), written from the callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Application
    {
        internal static volatile bool quitRequested;
        /// <summary>
        /// Unlike Unity, which closes the player, this only sets a flag. FrameLoop.Run sees it
        /// between frames and then sends OnApplicationQuit, saves PlayerPrefs and tears the scene
        /// down.
        /// </summary>
        public static void Quit() => quitRequested = true;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public static string persistentDataPath
        {
            get { var p = Path.Combine(AppContext.BaseDirectory, "persistent"); Directory.CreateDirectory(p); return p; }
        }
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0";
        public static NetworkReachability internetReachability =>
            NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        /// <summary>
        /// This is always true, whereas Unity reports whether the player window actually has focus.
        /// </summary>
        public static bool isFocused => true;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        /// <summary>
        /// This does nothing here, whereas Unity opens the address in the system's default handler,
        /// such as a browser.
        /// </summary>
        public static void OpenURL(string url) { }
        // No camera or microphone: nothing is granted.
        public static bool HasUserAuthorization(UserAuthorization mode) => false;
        /// <summary>
        /// This completes at once without asking anything, unlike Unity, which shows a permission
        /// prompt on platforms that need one. HasUserAuthorization stays false afterwards.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation { isDone = true };
    }

    public static class Debug
    {
        static void Write(string level, object message) => Console.WriteLine(level == null ? message?.ToString() ?? "Null" : level + ": " + (message?.ToString() ?? "Null"));
        public static void Log(object message) => Write(null, message);
        public static void Log(object message, Object context) => Write(null, message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
    }

    // Kept in PlayerPrefs.json under Application.persistentDataPath; written by Save and when the frame loop ends.
    public static class PlayerPrefs
    {
        sealed class Store { public Dictionary<string, int> i { get; set; } = new(); public Dictionary<string, float> f { get; set; } = new(); public Dictionary<string, string> s { get; set; } = new(); }
        static Store store;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store S
        {
            get
            {
                if (store != null) return store;
                try { store = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Store>(System.IO.File.ReadAllText(File)) : null; } catch (Exception) { }
                return store ??= new Store();
            }
        }
        static void Forget(string key) { S.i.Remove(key); S.f.Remove(key); S.s.Remove(key); }
        // The engine's store holds no null string: a null is kept as an empty one.
        public static void SetString(string key, string value) { lock (typeof(PlayerPrefs)) { Forget(key); S.s[key] = value ?? ""; } }
        public static void SetFloat(string key, float value) { lock (typeof(PlayerPrefs)) { Forget(key); S.f[key] = value; } }
        public static void SetInt(string key, int value) { lock (typeof(PlayerPrefs)) { Forget(key); S.i[key] = value; } }
        public static string GetString(string key, string defaultValue = "") { lock (typeof(PlayerPrefs)) return S.s.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { lock (typeof(PlayerPrefs)) return S.f.TryGetValue(key, out var v) ? v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { lock (typeof(PlayerPrefs)) return S.i.TryGetValue(key, out var v) ? v : defaultValue; }
        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return S.i.ContainsKey(key) || S.f.ContainsKey(key) || S.s.ContainsKey(key); }
        public static void Save() { lock (typeof(PlayerPrefs)) System.IO.File.WriteAllText(File, JsonSerializer.Serialize(S)); }
    }

    // The public fields of [Serializable] types, as the engine's serializer sees them.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new()
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    ti =>
                    {
                        if (ti.Kind != JsonTypeInfoKind.Object) return;
                        // Unity's JsonUtility also fills private fields marked [SerializeField]
                        // and skips nested types not marked [Serializable]. This filter keeps only
                        // public fields and never checks [Serializable].
                        foreach (var p in ti.Properties.Where(p => !(p.AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute))).ToList()) ti.Properties.Remove(p);
                    }
                }
            }
        };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    // Nothing is shipped with the stand-in. The viewer's materials and textures are missing art, so a material or a
    // texture load that the start has not put in gives a blank placeholder; every other load finds nothing.
    public static class Resources
    {
        // A stand-in member of its own: what the project keeps under its Resources folders, put here by the start.
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static Object Load(string path) => assets.TryGetValue(path, out Object asset) ? asset : null;
        public static Object Load(string path, Type systemTypeInstance) => Load(path) is Object asset && systemTypeInstance.IsInstanceOfType(asset) ? asset
            : systemTypeInstance == typeof(Material) ? new Material(Shader.Find("Standard")) { name = path }
            : systemTypeInstance == typeof(Texture2D) ? new Texture2D(1, 1) { name = path } : null;
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        /// <summary>
        /// This always gives an empty array of the requested type, even for paths held in assets,
        /// whereas Unity returns every matching asset under the folder.
        /// </summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance) => (Object[])Array.CreateInstance(systemTypeInstance, 0);
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
