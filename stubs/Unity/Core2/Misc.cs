// Stand-in for the engine's immediate-mode GUI, text measuring, asset bundles and bundle cache, and the small
// enums of the core module. The GUI draws nothing and hands back the values it is given, but for the clicks
// that the input a caller sets makes on its buttons and toggles.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // Draws nothing. A window's function runs in its rectangle, a group's content in its own; a button is clicked, and a
    // toggle flips, when a left-button release of the frame falls inside its rectangle (y running down from the screen's top)
    // and so did the press before it.
    public static class GUI
    {
        static Vector2 origin;
        static readonly Stack<Vector2> origins = new Stack<Vector2>();
        public delegate void WindowFunction(int id);

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            BeginGroup(clientRect);
            try { func(id); }
            finally { EndGroup(); }
            return clientRect;
        }

        public static void DragWindow(Rect position) { }
        public static void BeginGroup(Rect position) { origins.Push(origin); origin += new Vector2(position.x, position.y); }
        public static void EndGroup() => origin = origins.Pop();
        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) => Clicked(position);
        public static string TextField(Rect position, string text) => text;
        public static bool Toggle(Rect position, bool value, string text) => Clicked(position) ? !value : value;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;

        static Vector2 pressedAt;

        static bool Clicked(Rect position)
        {
            Vector3 mouse = Input.mousePosition;
            var at = new Vector2(mouse.x, Screen.height - mouse.y);
            if (Input.GetMouseButtonDown(0)) pressedAt = at;
            var rect = new Rect(position.x + origin.x, position.y + origin.y, position.width, position.height);
            return Input.GetMouseButtonUp(0) && rect.Contains(at) && rect.Contains(pressedAt);
        }
    }

    public static class GUILayout
    {
        public static bool Button(string text) => false;
    }

    public struct TextGenerationSettings
    {
        public int fontSize;
    }

    // No font here: a character is taken as half the font size wide.
    public class TextGenerator
    {
        public float GetPreferredWidth(string str, TextGenerationSettings settings) => (str?.Length ?? 0) * Math.Max(settings.fontSize, 14) * 0.5f;
    }

    public static class RectTransformUtility
    {
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
    }

    public struct Hash128
    {
        string hex;
        public static Hash128 Parse(string hashString) => new Hash128 { hex = (hashString ?? "").ToLowerInvariant() };
        public override string ToString() => hex ?? "";
    }

    public struct Cache
    {
        public string path { get; internal set; }
    }

    // Bundles are kept only by their downloaded files; the stand-in keeps no cache of its own.
    public static class Caching
    {
        public static Cache currentCacheForWriting { get; set; }
        public static Cache GetCacheByPath(string cachePath) => new Cache { path = cachePath };
        public static bool ClearCache() => true;
    }

    // The engine's bundle format is not read: a bundle file loads as a bundle with no scenes and no assets.
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        public bool isStreamedSceneAssetBundle => false;
        public string[] GetAllScenePaths() => new string[0];
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToArray();
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest { isDone = true };
        public void Unload(bool unloadAllLoadedObjects) => loaded.Remove(this);

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundle b = null;
            if (File.Exists(path)) { b = new AssetBundle { name = Path.GetFileName(path) }; loaded.Add(b); }
            return new AssetBundleCreateRequest { assetBundle = b, isDone = true };
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, Forward, DeferredShading }
    public enum FogMode { Linear = 1 }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum LightShadows { None, Soft }
    public enum ShadowQuality { Disable, HardOnly, All }
}
