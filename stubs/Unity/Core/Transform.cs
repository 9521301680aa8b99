// Stand-in for the engine's Transform and RectTransform (UnityEngine): parenting with local/world values, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent == null ? lp : _parent.TransformPoint(lp);
            set => lp = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? lr : _parent.rotation * lr;
            set => lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? ls : Vector3.Scale(_parent.lossyScale, ls);
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        public Vector3 TransformPoint(Vector3 p) { var w = lp + lr * Vector3.Scale(ls, p); return _parent == null ? w : _parent.TransformPoint(w); }
        public Vector3 InverseTransformPoint(Vector3 p) { var l = _parent == null ? p : _parent.InverseTransformPoint(p); return Div(Quaternion.Inverse(lr) * (l - lp), ls); }
        public Vector3 TransformVector(Vector3 v) { var w = lr * Vector3.Scale(ls, v); return _parent == null ? w : _parent.TransformVector(w); }
        public Vector3 InverseTransformVector(Vector3 v) { var l = _parent == null ? v : _parent.InverseTransformVector(v); return Div(Quaternion.Inverse(lr) * l, ls); }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Matrix4x4 localToWorldMatrix => _parent == null ? Matrix4x4.TRS(lp, lr, ls) : _parent.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);

        public void Translate(Vector3 t, Space relativeTo = Space.Self) => position += relativeTo == Space.World ? t : TransformDirection(t);
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) lr = lr * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!p) p = null;
            if (p == _parent) return;
            for (var a = p; a != null; a = a._parent) if (a == this) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                ls = p == null ? ws : Div(ws, p.lossyScale);
            }
            if (was != go.activeInHierarchy) go.ActivationChanged(!was);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public int GetSiblingIndex() => _parent == null ? GameObject.all.Where(g => g.transform._parent == null).ToList().IndexOf(go) : _parent.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place, unlike the engine, which reorders root objects within
            // the scene.
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Math.Clamp(index, 0, _parent.children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    // UI layout rectangle: the size follows the parent's rect through the anchors (a parent without a rect counts as 0 x 0).
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100, 100);

        Rect ParentRect => _parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorReference()
        {
            var pr = ParentRect;
            var a = new Vector2(Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x), Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }
        // Changes a layout value while keeping the anchored position.
        void Keep(Action change) { var ap = anchoredPosition; change(); anchoredPosition = ap; }

        /// <summary>
        /// lp is what is stored, so when the parent rect changes size a child keeps its local
        /// position and its anchoredPosition shifts; the engine keeps the anchored position and
        /// moves the child with its anchors.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference(); return new Vector2(lp.x - r.x, lp.y - r.y); }
            set { var r = AnchorReference(); lp = new Vector3(r.x + value.x, r.y + value.y, lp.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, lp.z); }
            set { anchoredPosition = value; lp.z = value.z; }
        }
        public Vector2 anchorMin { get => _anchorMin; set => Keep(() => _anchorMin = value); }
        public Vector2 anchorMax { get => _anchorMax; set => Keep(() => _anchorMax = value); }
        public Vector2 pivot { get => _pivot; set => Keep(() => _pivot = value); }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set { var d = value - offsetMin; _sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set { var d = value - offsetMax; _sizeDelta += d; anchoredPosition += Vector2.Scale(d, _pivot); }
        }
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, h = pr.height * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis; var pr = ParentRect;
            float parentSize = i == 0 ? pr.width : pr.height;
            var s = _sizeDelta; s[i] = size - parentSize * (_anchorMax[i] - _anchorMin[i]); _sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
            bool end = edge == Edge.Right || edge == Edge.Top;
            Keep(() => { var a = _anchorMin; a[i] = end ? 1 : 0; _anchorMin = a; a = _anchorMax; a[i] = end ? 1 : 0; _anchorMax = a; });
            var s = _sizeDelta; s[i] = size; _sizeDelta = s;
            var p = anchoredPosition; p[i] = end ? -inset - size * (1 - _pivot[i]) : inset + size * _pivot[i]; anchoredPosition = p;
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
