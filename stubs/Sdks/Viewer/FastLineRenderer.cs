// Stand-in for the FastLineRenderer asset's renderer component (DigitalRuby.FastLineRenderer). It takes the
// FastLineRendererProperties of 002_IxvoVo/src/DigitalRuby, so it compiles with the viewer, not in Sdks.csproj.
// Lines are not drawn here: a renderer keeps its layer, alpha and tint, and CreateWithParent adds a child.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
    public class FastLineRenderer : MonoBehaviour
    {
        public string LayerID;
        public float LayerAlpha = 1;
        public Color32 TintColor = new Color32(255, 255, 255, 255);

        public static FastLineRenderer CreateWithParent(GameObject parent, FastLineRenderer template)
        {
            GameObject obj = new GameObject("FastLineRenderer");
            obj.transform.SetParent(parent.transform, false);
            return obj.AddComponent<FastLineRenderer>();
        }

        public void AddLine(FastLineRendererProperties props, bool startCap, bool endCap) { }
        public void AddLine(FastLineRendererProperties props, IEnumerable<Vector3> points, Action<FastLineRendererProperties> callback, bool startCap, bool endCap) { }
        public void AddLines(FastLineRendererProperties props, IEnumerable<Vector3> points, Action<FastLineRendererProperties> callback, bool startCap, bool endCap) { }
        public void AppendCircle(FastLineRendererProperties props, Vector3 center, float radius, int segments, Vector3 axis, float rotateRadians) { }
        public void AppendArc(FastLineRendererProperties props, Vector3 center, float radius, float startDegrees, float endDegrees, int segments, Vector3 axis, bool close, float rotateRadians) { }
        public void Apply() { }
        public void Reset() { }
    }
}
