// Stand-in for Unity's engine (UnityEngine): components, Transform, MonoBehaviour, renderers and cameras.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool pending; // created by a build whose lifecycle has not started yet

        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>()
        {
            for (Transform t = go.tr; t != null; t = t.par)
                foreach (var c in t.go.comps) if (!c.destroyed && c is T r) return r;
            return default;
        }
        internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (go != null) Engine.Refresh(this); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
            }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in Engine.coroutines) if (c.owner == this && c.name == methodName) c.done = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, le, ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Vector3 position
        {
            // World position is the parent's world position plus the local offset; unlike Unity,
            // parent rotation and scale are not applied.
            get => par == null ? lp : par.position + lp;
            set => lp = par == null ? value : Vector3.Sub(value, par.position);
        }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 lossyScale => par == null ? ls : Vector3.Scale(par.lossyScale, ls);
        public Vector3 eulerAngles
        {
            get => par == null ? le : par.eulerAngles + le;
            set => le = par == null ? value : Vector3.Sub(value, par.eulerAngles);
        }
        public Quaternion rotation { get => new Quaternion(eulerAngles); set => eulerAngles = value.euler; }
        public Transform parent => par;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];

        /// <summary>
        /// The local position is kept, so the world position moves with the new parent, whereas
        /// Unity's SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform p)
        {
            if (p == par || p == this) return;
            for (var a = p; a != null; a = a.par) if (a == this) return;
            bool was = go.activeInHierarchy;
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
            if (was != go.activeInHierarchy) Engine.Propagate(go);
        }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "") continue;
                cur = part == ".." ? cur.par : cur.kids.FirstOrDefault(k => k.go.name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        /// <summary>
        /// relativeTo is ignored and the angles are simply added to the stored Euler angles.
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo) => le = le + eulers;
        /// <summary>
        /// point is ignored, so unlike Unity the position never orbits; only the stored angles
        /// change.
        /// </summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle) => le = le + axis * angle;
        public void Translate(float x, float y, float z) => lp = lp + new Vector3(x, y, z);
        public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        internal Vector2 size = new Vector2(100, 100);
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Rect rect => new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
    }

    public class Renderer : Component
    {
        internal Material[] mats;
        bool assigned; // materials set from outside are copied on the next read, so they stay this renderer's own
        public Material material
        {
            get { Own(); return mats[0]; }
            set { if (mats == null || mats.Length == 0) mats = new[] { value }; else mats[0] = value; assigned = true; }
        }
        public Material[] materials
        {
            get { Own(); return (Material[])mats.Clone(); }
            set { mats = (Material[])value?.Clone(); assigned = true; }
        }
        void Own()
        {
            if (mats == null || mats.Length == 0) mats = new[] { new Material { name = "Default-Material" } };
            else if (assigned) mats = mats.Select(m => m == null ? null : new Material(m)).ToArray();
            assigned = false;
        }
        internal override void OnCloned() { if (mats != null) mats = mats.Select(m => m == null ? null : new Material(m)).ToArray(); }
    }

    public class Collider : Component { }
    public class MeshCollider : Collider { }
    public class Canvas : Behaviour { }
    public class Light : Behaviour { internal float _intensity = 1; public float intensity { get => _intensity; set => _intensity = value; } }

    public class Camera : Behaviour
    {
        internal float fov = 60;
        public float fieldOfView { get => fov; set => fov = value; }
        public RenderTexture targetTexture { get; set; }
        public void Render() { }
        /// <summary>
        /// Falls back to the first enabled camera with any tag, whereas Unity returns null when no
        /// enabled camera is tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var g in Engine.objects.ToArray())
                {
                    if (g.destroyed || !g.activeInHierarchy) continue;
                    var c = g.Find(typeof(Camera)) as Camera;
                    if (c == null || !c.enabled) continue;
                    if (g.tag == "MainCamera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }
        /// <summary>
        /// Both conversions return their input unchanged, with no projection.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position) => position;
        public Vector3 ViewportToWorldPoint(Vector3 position) => position;
    }
}
