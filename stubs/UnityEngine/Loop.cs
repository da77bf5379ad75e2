// Stand-in for Unity's engine (UnityEngine): the player loop, coroutines, scenes and the host's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float timer;
        internal bool done;
    }

    /// <summary>
    /// There is no progress value here, unlike Unity, which reports a progress that stops at 0.9
    /// while activation is held back.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        internal bool allow = true, done;
        internal int readyFrame;
        internal virtual bool isDone => done;
        public bool allowSceneActivation
        {
            get => allow;
            set { if (value && !allow) readyFrame = Math.Max(readyFrame, Engine.frame + 1); allow = value; }
        }
    }

    // The host's side: build scenes, run frames, feed input.
    public static class EngineHost
    {
        static string dataPath;
        public static Action<string> SceneBuilder;
        public static float DeltaTime { get; } = 0.02f;
        public static bool Quiet { get; set; }
        public static bool QuitRequested => Engine.quit;
        public static IEnumerable<GameObject> RootObjects => Engine.Roots().ToList();

        public static string DataPath => dataPath ?? (dataPath = FindDataPath());

        static string FindDataPath()
        {
            foreach (var start in new[] { Path.GetDirectoryName(typeof(EngineHost).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory, Environment.CurrentDirectory })
                for (var d = start; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                    if (File.Exists(Path.Combine(d, "src", "Assembly-CSharp.csproj"))) return Path.Combine(d, "src");
            return Environment.CurrentDirectory;
        }

        public static void Reset(string persistentDataPath)
        {
            foreach (var g in Engine.objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            Engine.objects.Clear(); Engine.behaviours.Clear(); Engine.coroutines.Clear(); Engine.pendingDestroy.Clear();
            Engine.later.Clear(); Engine.asyncLoads.Clear(); Engine.pendingScene = null; Engine.quit = false; Engine.building = null; Engine.settling = 0;
            Input.keys.Clear(); Input.nextKeys.Clear(); Input.touches = Input.nextTouches = new Touch[0];
            PlayerPrefs.cache = null; Resources.cache.Clear();
            Application.persistent = persistentDataPath;
            if (persistentDataPath != null) Directory.CreateDirectory(persistentDataPath);
        }

        public static List<GameObject> BuildScene(string description) => Prefabs.BuildScene(description);

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !Engine.quit; i++) Engine.Frame();
        }

        public static int RunUntilIdle(int maxFrames = 2000)
        {
            int n = 0;
            do
            {
                Engine.Frame(); n++;
                if (Engine.quit || !Engine.Busy()) break;
                if (Volatile.Read(ref Engine.inFlight) > 0) Engine.netSignal.WaitOne(20);
            } while (n < maxFrames);
            return n;
        }

        public static void PressKey(KeyCode key) => Input.nextKeys.Add(key);
        public static void SetTouches(params Touch[] touches) => Input.nextTouches = touches ?? new Touch[0];
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<(int frame, Action act)> later = new List<(int, Action)>();
        internal static readonly List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        internal static List<Component> building; // components of the build in progress (lifecycle deferred)
        internal static string pendingScene;
        internal static int frame, inFlight, settling;
        internal static bool quit, inFrame;
        internal static readonly AutoResetEvent netSignal = new AutoResetEvent(false);
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> Roots() => objects.Where(g => !g.destroyed && g.tr.par == null);

        internal static void Later(Action a) => later.Add((frame, a));

        internal static void Call(MonoBehaviour mb, string name)
        {
            var t = mb.GetType();
            if (!methods.TryGetValue((t, name), out var m))
            {
                for (var x = t; m == null && x != null && x != typeof(MonoBehaviour); x = x.BaseType)
                    m = x.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(t, name)] = m;
            }
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                if (r is IEnumerator e && name == "Start") StartCoroutine(mb, e, null);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static Component AddComponent(GameObject g, Type t, bool deferred)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = g;
            g.comps.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (deferred && building != null) { c.pending = true; building.Add(c); }
            else Refresh(c);
            return c;
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's state.
        internal static void Refresh(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || mb.pending) return;
            var g = mb.go;
            if (!g.activeInHierarchy) foreach (var co in coroutines) if (co.owner == mb) co.done = true;
            if (g.activeInHierarchy && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed) return;
            }
            bool want = mb.awoken && mb.enabled && g.activeInHierarchy;
            if (want && !mb.onEnabled) { mb.onEnabled = true; Call(mb, "OnEnable"); }
            else if (!want && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static void Propagate(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) Refresh(c);
            foreach (var k in g.tr.kids.ToArray()) if (k.go.self) Propagate(k.go);
        }

        internal static void Finish(List<Component> list)
        {
            foreach (var c in list) c.pending = false;
            settling++;
            try { foreach (var c in list) Refresh(c); }
            finally { settling--; }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (mb.go == null || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, name = name };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = cur;
                if (cur is WaitForSeconds w) co.timer = w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _: co.timer -= Time.deltaTime; return co.timer <= 1e-5f;
                case WWW w: return w.isDone;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        internal static bool Busy()
        {
            if (Volatile.Read(ref inFlight) > 0 || later.Count > 0 || asyncLoads.Any(a => a.allow) || pendingScene != null) return true;
            if (behaviours.Any(mb => !mb.destroyed && mb.onEnabled && !mb.started)) return true;
            // A wait for the end of the frame counts too: Unity resumes it in the frame it began, this loop one frame later.
            return coroutines.Any(c => !c.done && (c.wait is WWW || c.wait is Networking.UnityWebRequestAsyncOperation || c.wait is WaitForEndOfFrame));
        }

        internal static void Frame()
        {
            frame++; inFrame = true;
            Input.keys = Input.nextKeys; Input.nextKeys = new HashSet<KeyCode>();
            Input.touches = Input.nextTouches; Input.nextTouches = new Touch[0];
            foreach (var l in later.Where(l => l.frame < frame).ToList())
            {
                later.Remove(l);
                try { l.act(); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var op in asyncLoads.ToList())
                if (op.allow && op.readyFrame <= frame) { asyncLoads.Remove(op); LoadNow(op.scene); op.done = true; }

            var list = behaviours.ToArray();
            foreach (var mb in list) if (!mb.destroyed && mb.onEnabled && !mb.started) { mb.started = true; Call(mb, "Start"); }
            // Only Start, Update and LateUpdate run each frame; FixedUpdate and OnGUI are never
            // called, unlike in Unity.
            foreach (var mb in list) if (!mb.destroyed && mb.onEnabled && mb.started) Call(mb, "Update");
            foreach (var mb in list) if (!mb.destroyed && mb.onEnabled && mb.started) Call(mb, "LateUpdate");

            // Coroutines resume after LateUpdate here, whereas Unity resumes yield null and
            // WaitForSeconds between Update and LateUpdate.
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
            ProcessDestroys();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadNow(s); }
            behaviours.RemoveAll(b => b.destroyed);
            inFrame = false;
            Input.keys.Clear(); Input.touches = new Touch[0];
        }

        internal static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var arr = pendingDestroy.ToArray(); pendingDestroy.Clear();
                foreach (var o in arr) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var all = new List<GameObject>();
                g.Walk(true, all.Add);
                var mbs = all.SelectMany(x => x.comps).OfType<MonoBehaviour>().ToList();
                foreach (var mb in mbs) if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
                foreach (var mb in mbs) if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                g.tr.par?.kids.Remove(g.tr);
                g.tr.par = null;
                foreach (var x in all) { x.destroyed = true; foreach (var c in x.comps) c.destroyed = true; objects.Remove(x); }
            }
            else if (o is Component c)
            {
                // Destroying a Transform silently does nothing here, while Unity logs an error
                // instead.
                if (c is Transform) return;
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.go?.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        internal static void LoadScene(string name)
        {
            // Outside a frame the scene is replaced at once, while Unity always finishes LoadScene
            // in the following frame.
            if (inFrame || building != null || settling > 0) pendingScene = name; else LoadNow(name);
        }

        static void LoadNow(string name)
        {
            settling++;
            try
            {
                foreach (var g in Roots().Where(r => !r.keep).ToList()) DestroyNow(g);
                if (EngineHost.SceneBuilder == null) Debug.LogError("Scene '" + name + "' couldn't be loaded: no scene builder.");
                else EngineHost.SceneBuilder(name);
            }
            finally { settling--; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { scene = sceneName, readyFrame = Engine.frame + 1 };
            Engine.asyncLoads.Add(op);
            return op;
        }
    }
}
