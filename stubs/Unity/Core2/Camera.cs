// Stand-in for the engine's camera and scene-lighting settings: camera projection math from its transform,
// field of view and the screen size; lights, probes, render settings and drawing calls keep values or do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        Matrix4x4? customProjection;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
        float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;
        float tanHalf => (float)Math.Tan(fieldOfView * Math.PI / 360.0);

        public static Camera main
        {
            get { foreach (Camera c in allCameras) if (c.tag == "MainCamera") return c; return null; }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> r = new List<Camera>();
                foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.gameObject.activeInHierarchy) r.Add(c);
                return r.ToArray();
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue) return customProjection.Value;
                float n = nearClipPlane, f = farClipPlane;
                Matrix4x4 m = new Matrix4x4();
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect); m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    m.m00 = 1f / (tanHalf * aspect); m.m11 = 1f / tanHalf;
                    m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
            set => customProjection = value;
        }

        // Screen pixels to -1..1 across the camera's own part of the screen.
        Vector2 ScreenToNdc(Vector3 p) => new Vector2(2f * (p.x - rect.xMin * Screen.width) / pixelWidth - 1f, 2f * (p.y - rect.yMin * Screen.height) / pixelHeight - 1f);

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector2 ndc = ScreenToNdc(position);
            Transform t = transform;
            if (orthographic)
            {
                Vector3 o = t.position + t.rotation * new Vector3(ndc.x * orthographicSize * aspect, ndc.y * orthographicSize, nearClipPlane);
                return new Ray(o, t.forward);
            }
            Vector3 local = new Vector3(ndc.x * tanHalf * aspect, ndc.y * tanHalf, 1f);
            return new Ray(t.position + t.rotation * (local * nearClipPlane), (t.rotation * local).normalized);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float sx = orthographic ? orthographicSize * aspect : l.z * tanHalf * aspect;
            float sy = orthographic ? orthographicSize : l.z * tanHalf;
            return new Vector3((l.x / sx + 1f) * 0.5f, (l.y / sy + 1f) * 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth + rect.xMin * Screen.width, v.y * pixelHeight + rect.yMin * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Vector2 ndc = ScreenToNdc(position);
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, position.z);
        }

        // Draws nothing: the scripts on the camera get OnPreRender and OnPostRender around the blank render, then
        // OnRenderImage with the blank image as its source and the screen (null) as its destination.
        public void Render()
        {
            var scripts = gameObject.comps.OfType<MonoBehaviour>().Where(mb => mb.awoken && !mb.destroyed && mb.isActiveAndEnabled).ToList();
            foreach (var mb in scripts) mb.Send("OnPreRender");
            foreach (var mb in scripts) mb.Send("OnPostRender");
            var image = new RenderTexture(pixelWidth, pixelHeight, 24, RenderTextureFormat.ARGB32);
            foreach (var mb in scripts)
            {
                var m = mb.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
                try { m?.Invoke(mb, new object[] { image, null }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near and far planes, normals pointing into the view.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            float th = (float)Math.Tan(camera.fieldOfView * Math.PI / 360.0);
            float tw = th * (camera.pixelHeight == 0 ? 1f : (float)camera.pixelWidth / camera.pixelHeight);
            Vector3 p = t.position;
            Quaternion r = t.rotation;
            return new[]
            {
                new Plane((r * new Vector3(1, 0, tw)).normalized, p), new Plane((r * new Vector3(-1, 0, tw)).normalized, p),
                new Plane((r * new Vector3(0, 1, th)).normalized, p), new Plane((r * new Vector3(0, -1, th)).normalized, p),
                new Plane(t.forward, p + t.forward * camera.nearClipPlane), new Plane(-t.forward, p + t.forward * camera.farClipPlane),
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 e = bounds.extents;
            foreach (Plane pl in planes)
            {
                Vector3 n = pl.normal;
                if (pl.GetDistanceToPoint(bounds.center) + Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z < 0) return false;
            }
            return true;
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public LightRenderMode renderMode { get; set; }
        public LightShadows shadows { get; set; }
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public float shadowNearPlane { get; set; } = 0.2f;
        public Color color { get; set; } = Color.white;
        public float spotAngle { get; set; } = 30f;
        public float shadowBias { get; set; } = 0.05f;
    }

    public class ReflectionProbe : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool hdr { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public ReflectionProbeClearFlags clearFlags { get; set; }
        public float blendDistance { get; set; }
        public int resolution { get; set; }
        public float shadowDistance { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool boxProjection { get; set; }
        public Vector3 size { get; set; }
        public int importance { get; set; }
        public bool renderDynamicObjects { get; set; }
        public void RenderProbe() { }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }

    public static class QualitySettings
    {
        static int level = 3;
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Clamp(index, 0, names.Length - 1);
    }

    public sealed class GL
    {
        public const int LINES = 1;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
