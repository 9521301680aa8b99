// Stand-in for the engine's object tree (UnityEngine.Object, Component, Behaviour, MonoBehaviour, GameObject):
// a plain in-memory scene with the engine's message order, written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) { bool an = Dead(a), bn = Dead(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) FrameLoop.ScheduleDestroy(obj, t); }
        public static void DestroyObject(Object obj) => Destroy(obj);
        /// <summary>
        /// Does nothing here, where no scene load ever removes objects; the engine marks the object
        /// to survive the next scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DoDestroy() { destroyed = true; }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // An object outside any GameObject is copied shallowly, so reference fields such
                // as arrays stay shared with the original, where the engine's serialized copy
                // gives the clone its own.
                var o = (Object)original.MemberwiseClone();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = GameObject.CloneTree(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var (s, d) in pairs) GameObject.CopyFields(s, d, map);
            if (parent != null) root.transform.SetParent(parent, worldStays);
            if (pos.HasValue) root.transform.position = pos.Value;
            if (rot.HasValue) root.transform.rotation = rot.Value;
            root.SetActive(srcGo.activeSelf);
            return original is GameObject ? root : (Object)map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var l = Live(type).ToList(); var a = Array.CreateInstance(type, l.Count);
            for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i);
            return (Object[])a;
        }
        static IEnumerable<Object> Live(Type type) =>
            GameObject.all.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.Cast<Object>().Prepend(g))
                .Where(o => type.IsInstanceOfType(o) && !Dead(o) && (!(o is Behaviour b) || b.enabled));
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void BroadcastMessage(string method) => go.BroadcastMessage(method);
        internal override void DoDestroy()
        {
            if (destroyed) return;
            // Destroying a Transform destroys its whole GameObject here, while the engine refuses
            // to destroy a Transform and logs an error.
            if (this is Transform) { go?.DoDestroy(); return; }
            go?.comps.Remove(this);
            base.DoDestroy();
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && go != null && go.activeInHierarchy && !destroyed && mb.awoken)
                { if (value) mb.Send("OnEnable"); else mb.Send("OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => FrameLoop.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => FrameLoop.StopCoroutines(c => c.owner == this && c.root == routine);

        static readonly Dictionary<(Type, string, string), MethodInfo> methods = new();
        internal static MethodInfo FindMethod(Type t, string name, params Type[] parameters)
        {
            var key = (t, name, string.Join(",", (IEnumerable<Type>)parameters));
            lock (methods)
            {
                if (methods.TryGetValue(key, out var m)) return m;
                for (var k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
                    m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                return methods[key] = m;
            }
        }
        // Calls an engine message by name if the script declares it (with the arguments' types); an exception is logged as the engine does.
        internal object Send(string message, params object[] args)
        {
            var m = FindMethod(GetType(), message, Array.ConvertAll(args, a => a.GetType()));
            if (m == null) return null;
            try { return m.Invoke(this, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }
        internal void Awaken()
        {
            if (awoken) return;
            awoken = true;
            Send("Awake");
        }
        internal void CallStart()
        {
            started = true;
            if (Send("Start") is IEnumerator e) StartCoroutine(e);
        }
        internal override void DoDestroy()
        {
            if (destroyed) return;
            if (go != null && go.activeInHierarchy && awoken)
            {
                if (enabled) Send("OnDisable");
                FrameLoop.StopCoroutines(c => c.owner == this);
                Send("OnDestroy");
            }
            base.DoDestroy();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> comps = new();
        bool _active = true;
        /// <summary>
        /// Any string can be assigned, unlike the engine, which throws for a tag that is not
        /// defined in its tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        GameObject(string name, bool active)
        {
            this.name = name; _active = active;
            var t = new Transform { go = this };
            comps.Add(t);
            all.Add(this);
        }

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value || destroyed) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) ActivationChanged(!was);
        }
        internal void ActivationChanged(bool nowActive)
        {
            foreach (var g in Subtree(false).ToList())
                foreach (var mb in g.comps.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed || mb.go != g) continue;
                    if (nowActive) { mb.Awaken(); if (mb.enabled && !mb.destroyed && g.activeInHierarchy) mb.Send("OnEnable"); }
                    else { if (mb.enabled && mb.awoken) mb.Send("OnDisable"); FrameLoop.StopCoroutines(c => c.owner == mb); }
                }
        }
        // This object and its descendants; without includeInactive, only those whose own flag is set (the caller checks the root).
        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            yield return this;
            foreach (var c in transform.children.ToList())
                if (includeInactive || c.gameObject._active)
                    foreach (var g in c.gameObject.Subtree(includeInactive)) yield return g;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                return ReplaceTransform((Transform)Activator.CreateInstance(type, true));
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                mb.Awaken();
                if (mb.enabled && !mb.destroyed && activeInHierarchy) mb.Send("OnEnable");
            }
            return c;
        }
        internal Transform ReplaceTransform(Transform n)
        {
            var o = transform;
            n.go = this; n.lp = o.lp; n.lr = o.lr; n.ls = o.ls; n._parent = o._parent; n.children.AddRange(o.children);
            foreach (var c in n.children) c._parent = n;
            if (o._parent != null) o._parent.children[o._parent.children.IndexOf(o)] = n;
            comps[0] = n; o.destroyed = true;
            return n;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) => comps.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        // The object it is called on is searched whatever its own state (the viewer looks up a label right after
        // switching its object off); below it, switched-off objects are skipped unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Subtree(includeInactive).SelectMany(g => g.comps.Where(c => !c.destroyed).OfType<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        /// <summary>
        /// A message with no receiver passes silently, while the engine's SendMessage by default
        /// logs an error for it.
        /// </summary>
        public void SendMessage(string method) { foreach (var mb in comps.OfType<MonoBehaviour>().ToList()) mb.Send(method); }
        public void BroadcastMessage(string method) { foreach (var g in Subtree(false).ToList()) g.SendMessage(method); }

        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (var g in all.ToList())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                var t = g.transform; int i = parts.Length - 1;
                while (i >= 0 && t != null && parts[i] == t.name && !(i == 0 && parts[0] == "")) { t = t.parent; i--; }
                if (i < 0 && (!rooted || t == null)) return g;
                if (rooted && i == 0 && parts[0] == "" && t == null) return g;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            // The mesh is empty and only named after the primitive; the engine fills it with the
            // primitive's geometry.
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            g.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
                // A cylinder gets a MeshCollider here, while the engine gives its cylinder a
                // CapsuleCollider.
                default: g.AddComponent<MeshCollider>(); break;
            }
            return g;
        }

        internal override void DoDestroy()
        {
            if (destroyed) return;
            bool active = activeInHierarchy;
            foreach (var c in transform.children.ToList()) c.gameObject.DoDestroy();
            if (active) foreach (var mb in comps.OfType<MonoBehaviour>().ToList()) if (mb.awoken && mb.enabled) mb.Send("OnDisable");
            foreach (var mb in comps.OfType<MonoBehaviour>().ToList())
            {
                FrameLoop.StopCoroutines(c => c.owner == mb);
                if (mb.awoken && active) mb.Send("OnDestroy");
            }
            transform._parent?.children.Remove(transform);
            transform._parent = null;
            foreach (var c in comps) c.destroyed = true;
            destroyed = true;
            all.Remove(this);
        }

        // Instantiate: copies the tree under src inactive, so no message runs before the fields are copied.
        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            map[src] = g;
            var st = src.transform;
            if (st.GetType() != typeof(Transform)) g.ReplaceTransform((Transform)Activator.CreateInstance(st.GetType(), true));
            pairs.Add((st, g.transform)); map[st] = g.transform;
            foreach (var c in src.comps.Skip(1))
            {
                if (c.destroyed) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = g; g.comps.Add(d); map[c] = d; pairs.Add((c, d));
            }
            foreach (var ch in st.children)
            {
                var cg = CloneTree(ch.gameObject, map, pairs);
                cg._active = ch.gameObject._active;
                cg.transform._parent = g.transform; g.transform.children.Add(cg.transform);
            }
            return g;
        }
        internal static void CopyFields(Component s, Component d, Dictionary<object, object> map)
        {
            for (var t = s.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != null; t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
                    f.SetValue(d, Remap(f.GetValue(s), map));
                }
            }
            if (s is Transform st) { var dt = (Transform)d; dt.lp = st.lp; dt.lr = st.lr; dt.ls = st.ls; }
            if (s is Behaviour sb) ((Behaviour)d).enabled = sb.enabled;
        }
        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Events.UnityEventBase ev)
            {
                // A listener bound to an object of the copied tree (as the scene's listeners are) calls its copy.
                var n = (Events.UnityEventBase)Activator.CreateInstance(v.GetType());
                foreach (var d in ev.listeners)
                    if (d.Target != null && map.TryGetValue(d.Target, out var t)) n.listeners.Add(Delegate.CreateDelegate(d.GetType(), t, d.Method));
                return n;
            }
            if (v is Array a && a.Rank == 1)
            {
                var n = (Array)a.Clone();
                if (typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                    for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i);
                return n;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) n.Add(Remap(e, map));
                return n;
            }
            // Other reference values, such as an instance of a [Serializable] class, stay shared
            // with the original, where the engine's serialized copy gives the clone its own
            // instance.
            return v;
        }
    }

    public enum PrimitiveType { Sphere, Cylinder, Cube }
}
