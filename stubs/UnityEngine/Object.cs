// Stand-in for Unity's engine (UnityEngine): Object with its null rules, and GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : _name;
            set { if (this is Component c && c.go != null) c.go.name = value; else _name = value; }
        }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj)
        {
            if ((object)obj != null && !obj.destroyed) Engine.pendingDestroy.Add(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (g == null) return;
            while (g.tr.par != null) g = g.tr.par.go;
            // The flag goes on the root of the given object's tree, so a child object keeps its
            // whole hierarchy. Unity instead warns and ignores an object that is not a root.
            g.keep = true;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Prefabs.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Prefabs.Instantiate(original, parent);
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var g in Engine.objects.ToArray())
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.comps) if (c is T t && !c.destroyed) return t;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal readonly RectTransform tr;
        internal bool self = true, keep, described;
        internal int depth;
        internal string prefabText; // set on a Resources template: Instantiate builds from it
        string _tag = "Untagged";

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool live)
        {
            this.name = name;
            tr = new RectTransform { go = this };
            comps.Add(tr);
            if (live) Engine.objects.Add(this);
        }

        public Transform transform => tr;
        public bool activeSelf => self;
        internal bool activeInHierarchy => !destroyed && prefabText == null && self && (tr.par == null || tr.par.go.activeInHierarchy);
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag { get => _tag; set => _tag = value; }

        public void SetActive(bool value)
        {
            if (self == value || destroyed) return;
            bool was = activeInHierarchy;
            self = value;
            if (was != activeInHierarchy) Engine.Propagate(this);
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T), false);

        internal Component Find(Type t)
        {
            foreach (var c in comps) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
            return null;
        }

        // Described objects (scene/prefab lines, placeholders, their clones) answer with a blank component.
        internal Component Blank(Type t)
        {
            if (!described || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || destroyed) return null;
            return Prefabs.AddBlank(this, t);
        }

        public T GetComponent<T>()
        {
            // Unity returns null when no component matches. Here a described object instead gets a
            // blank component of that type added and returned.
            var c = Find(typeof(T)) ?? Blank(typeof(T));
            return c is T t ? t : default;
        }

        internal void Walk(bool includeInactive, Action<GameObject> f)
        {
            if (!includeInactive && !self) return;
            f(this);
            foreach (var k in tr.kids.ToArray()) k.go.Walk(includeInactive, f);
        }

        internal List<T> Collect<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (!includeInactive && !activeInHierarchy) return list;
            Walk(includeInactive, g => { foreach (var c in g.comps) if (!c.destroyed && c is T t) list.Add(t); });
            return list;
        }

        public T GetComponentInChildren<T>()
        {
            var l = Collect<T>(false);
            // Unity skips inactive children here. A described object also searches its inactive
            // children when the active search finds nothing.
            if (l.Count == 0 && described) l = Collect<T>(true);
            if (l.Count > 0) return l[0];
            return Blank(typeof(T)) is T t ? t : default;
        }
        public T[] GetComponentsInChildren<T>() => Collect<T>(false).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(includeInactive).ToArray();

        // A name, or a path whose last part is the object's name (a leading '/' anchors it at a root).
        public static GameObject Find(string name)
        {
            var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (var g in Engine.objects.ToArray())
            {
                if (g.destroyed || g.name != parts[parts.Length - 1] || !g.activeInHierarchy) continue;
                Transform t = g.tr;
                int i = parts.Length - 2;
                for (; i >= 0 && (t = t.par) != null && t.go.name == parts[i]; i--) { }
                if (i < 0 && (!name.StartsWith("/") || t.par == null)) return g;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.objects.FirstOrDefault(g => !g.destroyed && g.tag == tag && g.activeInHierarchy);

        public void SendMessage(string methodName, object value)
        {
            bool any = false;
            foreach (var c in comps.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == methodName && (x.GetParameters().Length == 0 ||
                            x.GetParameters().Length == 1 && (value == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(value))));
                    if (m == null) continue;
                    any = true;
                    try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
                    catch (Exception e) { Debug.LogException(e); }
                    break;
                }
            }
            if (!any) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
