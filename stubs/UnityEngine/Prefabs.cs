// Stand-in for Unity's engine (UnityEngine): scene and prefab descriptions, placeholders, Instantiate, Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Prefabs
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var found)) return found;
            try { Assembly.Load("Assembly-CSharp"); } catch { }
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).Where(t => typeof(Component).IsAssignableFrom(t)).ToList();
            found = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name);
            if (found != null) types[name] = found;
            return found;
        }

        class Line
        {
            public string path, tag;
            public bool inactive, complete;
            public List<(string type, List<(string key, string val)> binds)> comps = new List<(string, List<(string, string)>)>();
        }

        // Splits at sep outside parentheses and double quotes.
        static List<string> SplitTop(string s, char sep)
        {
            var parts = new List<string>();
            int depth = 0, start = 0; bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '"') quoted = !quoted;
                else if (!quoted && ch == '(') depth++;
                else if (!quoted && ch == ')') depth--;
                else if (!quoted && depth == 0 && ch == sep) { parts.Add(s.Substring(start, i - start).Trim()); start = i + 1; }
            }
            parts.Add(s.Substring(start).Trim());
            return parts.Where(p => p != "").ToList();
        }

        static List<Line> Parse(string text)
        {
            var lines = new List<Line>();
            foreach (var raw in text.Split('\n'))
            {
                var s = raw.Trim();
                if (s == "" || s.StartsWith("//")) continue;
                int colon = s.IndexOf(':');
                string left = colon < 0 ? s : s.Substring(0, colon).Trim(), right = colon < 0 ? "" : s.Substring(colon + 1);
                var line = new Line();
                if (left.StartsWith("-")) { line.inactive = true; left = left.Substring(1).Trim(); }
                if (left.StartsWith("!")) { line.complete = true; left = left.Substring(1).Trim(); }
                int hash = left.IndexOf('#');
                if (hash >= 0) { line.tag = left.Substring(hash + 1).Trim(); left = left.Substring(0, hash).Trim(); }
                line.path = left == "." ? "." : left.StartsWith("./") ? left.Substring(2).Trim('/') : left.Trim('/');
                foreach (var comp in SplitTop(right, ','))
                {
                    int paren = comp.IndexOf('(');
                    var binds = new List<(string, string)>();
                    if (paren >= 0)
                        foreach (var b in SplitTop(comp.Substring(paren + 1, comp.LastIndexOf(')') - paren - 1), ','))
                        {
                            int eq = b.IndexOf('=');
                            if (eq > 0) binds.Add((b.Substring(0, eq).Trim(), Unquote(b.Substring(eq + 1).Trim())));
                        }
                    line.comps.Add(((paren >= 0 ? comp.Substring(0, paren) : comp).Trim(), binds));
                }
                lines.Add(line);
            }
            return lines;
        }

        static string Unquote(string v) => v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : v;

        // Runs f with component lifecycles deferred; then fills placeholders and runs Awake/OnEnable in creation order.
        internal static T WithBuild<T>(Func<T> f)
        {
            if (Engine.building != null) return f();
            var list = Engine.building = new List<Component>();
            T r;
            try
            {
                r = f();
                for (int i = 0; i < list.Count; i++) Fill(list[i]);
            }
            finally { Engine.building = null; }
            Engine.Finish(list);
            return r;
        }

        internal static Component AddBlank(GameObject g, Type t) => WithBuild(() => Engine.AddComponent(g, t, true));

        internal static List<GameObject> BuildScene(string text) => WithBuild(() =>
        {
            var roots = new List<GameObject>();
            Build(text, null, roots);
            return roots;
        });

        static GameObject NewObject(string name, GameObject parent, int depth)
        {
            var g = new GameObject(name) { described = true, depth = depth };
            if (parent != null) g.tr.SetParent(parent.tr);
            return g;
        }

        static GameObject Build(string text, string rootName, List<GameObject> roots)
        {
            var map = new Dictionary<string, GameObject>();
            GameObject root = null;
            if (rootName != null) { root = NewObject(rootName, null, 0); map["."] = root; roots.Add(root); }
            GameObject Ensure(string path)
            {
                if (map.TryGetValue(path, out var g)) return g;
                if (path == ".") throw new FormatException("A scene description has no '.' object.");
                int i = path.LastIndexOf('/');
                var parent = i < 0 ? root : Ensure(path.Substring(0, i));
                g = map[path] = NewObject(i < 0 ? path : path.Substring(i + 1), parent, 0);
                if (parent == null) roots.Add(g);
                return g;
            }
            var lines = Parse(text);
            foreach (var line in lines)
            {
                var g = Ensure(line.path);
                if (line.tag != null) g.tag = line.tag;
                if (line.inactive) g.self = false;
            }
            // A line marked "!" (e.g. "!. : X"): the tree is complete, so its objects answer no blank components.
            if (lines.Any(l => l.complete)) foreach (var g in map.Values) g.described = false;
            var binds = new List<(Component, List<(string, string)>)>();
            foreach (var line in lines)
                foreach (var (typeName, b) in line.comps)
                {
                    var t = FindType(typeName);
                    if (t == null) { Debug.LogError("Unknown component type '" + typeName + "' at " + line.path); continue; }
                    var g = map[line.path];
                    var c = typeof(Transform).IsAssignableFrom(t) ? g.tr : Engine.AddComponent(g, t, true);
                    binds.Add((c, b));
                }
            foreach (var (c, b) in binds)
                foreach (var (key, val) in b) Bind(c, key, val, map, roots);
            return root;
        }

        static void Bind(Component c, string key, string val, Dictionary<string, GameObject> map, List<GameObject> roots)
        {
            FieldInfo f = null; PropertyInfo p = null;
            for (var t = c.GetType(); t != null && f == null && p == null; t = t.BaseType)
            {
                const BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                f = t.GetField(key, bf);
                if (f == null) { p = t.GetProperty(key, bf); if (p != null && !p.CanWrite) p = null; }
            }
            var ft = f?.FieldType ?? p?.PropertyType;
            if (ft == null) { Debug.LogError("No field '" + key + "' on " + c.GetType().Name); return; }
            try
            {
                var v = Convert(ft, val, map, roots);
                if (f != null) f.SetValue(c, v); else p.SetValue(c, v);
            }
            catch (Exception e) { Debug.LogError("Can't bind " + key + "=" + val + ": " + e.Message); }
        }

        static object Convert(Type ft, string val, Dictionary<string, GameObject> map, List<GameObject> roots)
        {
            var elem = ElementType(ft);
            if (elem != null)
            {
                var items = val.Split('|').Select(v => Convert(elem, v.Trim(), map, roots)).ToList();
                if (ft.IsArray) { var a = Array.CreateInstance(elem, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(ft);
                foreach (var i in items) l.Add(i);
                return l;
            }
            if (ft == typeof(string)) return val;
            if (ft.IsEnum) return Enum.Parse(ft, val, true);
            // A [Serializable] class item: "field=value;field=value".
            if (ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft))
            {
                var o = Activator.CreateInstance(ft);
                foreach (var kv in val.Split(';').Select(s => s.Split(new[] { '=' }, 2)))
                {
                    var f = ft.GetField(kv[0].Trim());
                    f.SetValue(o, Convert(f.FieldType, kv[1].Trim(), map, roots));
                }
                return o;
            }
            if (!typeof(Object).IsAssignableFrom(ft)) return System.Convert.ChangeType(val, ft, CultureInfo.InvariantCulture);
            if (typeof(Texture).IsAssignableFrom(ft) || ft == typeof(Sprite)) return Resources.LoadAs(val, ft == typeof(Texture) ? typeof(Texture2D) : ft);
            if (ft == typeof(Material)) return new Material { name = val };
            // "@UI/Items/X": a prefab template (for a component field, its root's component of that type).
            if (val.StartsWith("@"))
            {
                var tpl = Resources.Load(val.Substring(1)) as GameObject ?? throw new ArgumentException("no prefab at '" + val + "'");
                return ft == typeof(GameObject) || ft == typeof(Object) ? tpl : tpl.Find(ft) ?? Engine.AddComponent(tpl, ft, false);
            }
            var path = val == "." ? "." : val.Trim('/');
            if (!map.TryGetValue(path, out var g))
            {
                var parts = path.Split(new[] { '/' }, 2);
                var r = roots.FirstOrDefault(x => x.name == parts[0]);
                g = map.ContainsKey(".") ? map["."].tr.Find(path)?.go : parts.Length == 1 ? r : r?.tr.Find(parts[1])?.go;
            }
            if (g == null) throw new ArgumentException("no object at path '" + val + "'");
            if (ft == typeof(GameObject) || ft == typeof(Object)) return g;
            if (typeof(Transform).IsAssignableFrom(ft)) return g.tr;
            return g.Find(ft) ?? Engine.AddComponent(g, ft, true);
        }

        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static FieldInfo[] SerializedFields(Type type)
        {
            if (serialized.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t.Assembly != engine; t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized));
            return serialized[type] = list.ToArray();
        }

        // Gives every still-null serialized reference of a described component a blank placeholder.
        static void Fill(Component c)
        {
            if (c.destroyed || c.go.depth >= 3 || c.GetType().Assembly == engine) return;
            foreach (var f in SerializedFields(c.GetType()))
            {
                var ft = f.FieldType;
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    // Unity leaves an unassigned reference null. Here it receives a texture,
                    // sprite, material, child object or component placeholder whenever one can be
                    // made.
                    if ((Object)f.GetValue(c) == null) { var p = Placeholder(c.go, f.Name, ft); if ((object)p != null) f.SetValue(c, p); }
                }
                else if (f.GetValue(c) == null && ElementType(ft) is Type e && typeof(Object).IsAssignableFrom(e))
                    f.SetValue(c, ft.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(ft));
            }
        }

        static Object Placeholder(GameObject owner, string name, Type ft)
        {
            if (ft == typeof(Texture2D) || ft == typeof(Texture)) return Texture2D.Blank(name);
            if (ft == typeof(Sprite)) return Sprite.Of(Texture2D.Blank(name));
            if (ft == typeof(Material)) return new Material { name = name };
            bool comp = typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract;
            if (ft != typeof(GameObject) && ft != typeof(Object) && !comp) return null;
            var child = NewObject(name, owner, owner.depth + 1);
            if (!comp) return child;
            if (typeof(Transform).IsAssignableFrom(ft)) return child.tr;
            return Engine.AddComponent(child, ft, true);
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject g when g.prefabText != null:
                    return WithBuild(() =>
                    {
                        var root = Build(g.prefabText, g.name + "(Clone)", new List<GameObject>());
                        if (parent != null) root.tr.SetParent(parent);
                        return root;
                    });
                case GameObject g:
                    return Clone(g, parent, new Dictionary<Object, Object>());
                case Component c when c.go.prefabText != null:
                    var built = (GameObject)Instantiate(c.go, parent);
                    return built.Find(c.GetType()) ?? built.Blank(c.GetType());
                case Component c:
                    var map = new Dictionary<Object, Object>();
                    Clone(c.go, parent, map);
                    return map[c];
                case Material m: return new Material(m) { name = m.name + "(Clone)" };
                case Texture2D t: return new Texture2D(t) { name = t.name + "(Clone)" };
                case Sprite s: return Sprite.Of(s.texture);
            }
            throw new ArgumentException("Can't instantiate " + original.GetType().Name);
        }

        // Deep-copies a tree; references inside the tree point to the copies, others are kept.
        static GameObject Clone(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var list = new List<Component>();
            var pairs = new List<(Component from, Component to)>();
            GameObject Copy(GameObject s, Transform p, string name)
            {
                var g = new GameObject(name) { described = s.described, depth = s.depth, self = s.self, tag = s.tag };
                map[s] = g; map[s.tr] = g.tr;
                g.tr.lp = s.tr.lp; g.tr.le = s.tr.le; g.tr.ls = s.tr.ls; g.tr.size = s.tr.size;
                if (p != null) g.tr.SetParent(p);
                foreach (var c in s.comps.ToArray())
                {
                    if (c is Transform || c.destroyed) continue;
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.go = g; n.pending = true; g.comps.Add(n);
                    if (n is MonoBehaviour mb) Engine.behaviours.Add(mb);
                    map[c] = n; pairs.Add((c, n)); list.Add(n);
                }
                foreach (var k in s.tr.kids.ToArray()) if (!k.go.destroyed) Copy(k.go, g.tr, k.go.name);
                return g;
            }
            var root = Copy(src, parent, src.name + "(Clone)");
            foreach (var (from, to) in pairs)
            {
                if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
                for (var t = from.GetType(); t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                {
                    bool eng = t.Assembly == engine;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || !eng && !IsSerialized(f)) continue;
                        var v = f.GetValue(from);
                        // Event fields keep the fresh instance the clone built for itself, whereas
                        // Unity copies their serialized listeners to the copy.
                        if (v is Events.UnityEventBase) continue;
                        f.SetValue(to, CopyValue(v, map));
                    }
                }
                to.OnCloned();
            }
            Engine.Finish(list);
            return root;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var r) ? r : o;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList l when ElementType(l.GetType()) != null:
                    var nl = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var x in l) nl.Add(CopyValue(x, map));
                    return nl;
                default: return v;
            }
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] imageExts = { ".png", ".jpg", ".jpeg" };

        public static Object Load(string path) => LoadAs(path, null);
        public static T Load<T>(string path) where T : Object => LoadAs(path, typeof(T)) as T;
        /// <summary>
        /// Does nothing here. Unity unloads assets that nothing references and returns an
        /// AsyncOperation to wait on.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = FindPath(path, true);
            if (dir == null) return new Object[0];
            // Only .png, .jpg and .jpeg files are loaded, as textures or sprites, in ordinal path
            // order. A type other than those gives an empty array, while Unity loads every asset
            // type in the folder.
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => imageExts.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Image(f, systemTypeInstance)).Where(o => (object)o != null).ToArray();
        }

        /// <summary>
        /// Only components on live objects are found here, inactive ones included. Unity also
        /// returns GameObjects, loaded assets and prefabs, so asking for GameObject or Texture2D
        /// here gives an empty array.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.objects.Where(g => !g.destroyed).SelectMany(g => g.comps).OfType<T>().Where(c => !c.destroyed).ToArray();

        internal static Object LoadAs(string path, Type t)
        {
            if (t == null || t == typeof(GameObject) || t == typeof(Object))
            {
                var file = FindPath(path + ".prefab", false);
                if (file != null)
                    return new GameObject(Path.GetFileName(path), false) { prefabText = File.ReadAllText(file), described = true };
                if (t == typeof(GameObject)) return null;
            }
            // A component type asked of a prefab path only looks for images here, so it gives
            // null. Unity returns that component from the prefab's root.
            var img = imageExts.Select(e => FindPath(path + e, false)).FirstOrDefault(f => f != null);
            return img != null ? Image(img, t) : null;
        }

        static Object Image(string file, Type t)
        {
            if (t != null && t != typeof(Texture2D) && t != typeof(Texture) && t != typeof(Sprite) && t != typeof(Object)) return null;
            var key = file + "|" + (t == typeof(Sprite) ? "sprite" : "tex");
            if (cache.TryGetValue(key, out var o) && o) return o;
            var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
            tex.LoadImage(File.ReadAllBytes(file));
            o = t == typeof(Sprite) ? (Object)Sprite.Of(tex) : tex;
            return cache[key] = o;
        }

        // Finds a file or folder under Resources, matching names without regard to case when needed.
        static string FindPath(string rel, bool dir)
        {
            var cur = Path.Combine(Application.dataPath, "Resources");
            var exact = Path.Combine(cur, rel);
            if (dir ? Directory.Exists(exact) : File.Exists(exact)) return exact;
            var parts = rel.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(cur)) return null;
                bool last = i == parts.Length - 1;
                var entries = last && !dir ? Directory.GetFiles(cur) : Directory.GetDirectories(cur);
                cur = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
                if (cur == null) return null;
            }
            return cur;
        }
    }
}
