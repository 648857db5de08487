// Stand-in for the Unity engine (UnityEngine), written from the scripts' calls: the frame loop, messages, coroutines, time, scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static long serial, sceneCutoff = -1;
        internal static int frame;
        internal static bool inFrame;

        public static string LoadedScene;
        public static List<string> OpenedUrls = new List<string>();
        public static List<string> PlayedMovies = new List<string>();
        // How long a movie plays: the device holds the engine for that long (0, as a missing video).
        public static float MovieSeconds;
        public static List<string> AndroidCalls = new List<string>();
        public static List<string> AnalyticsEvents = new List<string>();
        public static List<Exception> Errors = new List<Exception>();

        public static void Reset()
        {
            foreach (var go in objects.ToList())
            {
                foreach (var c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
            objects.Clear();
            routines.Clear();
            pendingDestroy.Clear();
            sceneCutoff = -1;
            PlayerPrefs.DeleteAll();
            LoadedScene = null;
            OpenedUrls = new List<string>();
            PlayedMovies = new List<string>();
            MovieSeconds = 0;
            AndroidCalls = new List<string>();
            AnalyticsEvents = new List<string>();
            Errors = new List<Exception>();
            Time.Reset();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            frame = 0;
            inFrame = false;
        }

        public static void Frame()
        {
            ApplyPending();
            inFrame = true;
            frame++;
            Time.Advance();
            foreach (var b in Behaviours()) if (b.on && !b.started) { b.started = true; Send(b, "Start"); }
            // FixedUpdate runs exactly once per frame here, whatever fixedDeltaTime holds, whereas
            // Unity calls it zero or more times per frame to keep a fixed time step.
            foreach (var b in Behaviours()) if (b.on && b.started) Send(b, "FixedUpdate");
            foreach (var b in Behaviours()) if (b.on && b.started) Send(b, "Update");
            foreach (var c in routines.ToList()) if (!c.done && c.waitChild == null && Ready(c)) Step(c);
            foreach (var c in routines.ToList()) if (!c.done && c.wait is WaitForEndOfFrame && frame >= c.endFrame) Step(c);
            inFrame = false;
            ApplyPending();
        }

        public static bool RunUntil(Func<bool> condition, float seconds = 10f)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds >= seconds) return condition();
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) { Frame(); Thread.Sleep(1); }
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).ToList();
        }

        internal static void Register(GameObject go)
        {
            go.serial = serial++;
            objects.Add(go);
        }

        internal static bool Send(MonoBehaviour b, string name, object arg = null)
        {
            var m = FindMethod(b.GetType(), name);
            if (m == null || b.destroyed) return m != null;
            try
            {
                var r = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
            return true;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            var key = type.FullName + ":" + name;
            if (methods.TryGetValue(key, out var found)) return found;
            for (var t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return methods[key] = found;
        }

        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed) return;
                active = b.gameObject.activeInHierarchy;
            }
            bool should = active && b.enabled;
            if (should && !b.on) { b.on = true; Send(b, "OnEnable"); }
            else if (!should && b.on) { b.on = false; Send(b, "OnDisable"); }
            if (!active) StopRoutines(b);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) Refresh(mb);
            foreach (var ch in go.transform.children.ToList()) RefreshTree(ch.gameObject);
        }

        internal static void DestroyNow(Object o, bool quiet)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform.children.ToList()) DestroyNow(ch.gameObject, quiet);
                foreach (var c in go.components.ToList()) DestroyComponent(c, quiet);
                go.destroyed = true;
                var p = go.transform.parentT;
                if (p != null) p.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c)
            {
                DestroyComponent(c, quiet);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c, bool quiet)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.on && !quiet) { mb.on = false; Send(mb, "OnDisable"); }
                if (mb.awoken && !quiet) Send(mb, "OnDestroy");
                StopRoutines(mb);
            }
            c.destroyed = true;
        }

        static void ApplyPending()
        {
            var list = pendingDestroy.ToList();
            pendingDestroy.Clear();
            foreach (var o in list) DestroyNow(o, false);
            if (sceneCutoff < 0) return;
            var cutoff = sceneCutoff;
            sceneCutoff = -1;
            foreach (var go in objects.ToList())
                if (go.transform.parentT == null && !go.keep && go.serial < cutoff) DestroyNow(go, false);
        }

        internal static void LoadScene(string name)
        {
            LoadedScene = name;
            sceneCutoff = serial;
        }

        internal static bool UnloadScene(string name)
        {
            var roots = objects.Where(g => g.transform.parentT == null && !g.keep && g.scene == name).ToList();
            foreach (var go in roots) DestroyNow(go, false);
            return roots.Count > 0;
        }

        static bool Ready(Coroutine c)
        {
            if (frame <= c.waitFrame) return false;
            if (c.wait is WaitForSeconds) return Time.time >= c.until;
            if (c.wait is WWW w) return w.isDone;
            return !(c.wait is WaitForEndOfFrame);
        }

        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(c); return; }
                if (!more)
                {
                    Stop(c);
                    var w = c.waiter;
                    c.waiter = null;
                    if (w != null && !w.done) { w.waitChild = null; Step(w); }
                    return;
                }
                var y = c.routine.Current;
                if (y is Coroutine child)
                {
                    if (child.done) continue;
                    child.waiter = c;
                    c.waitChild = child;
                    c.wait = child;
                    return;
                }
                c.wait = y;
                c.waitFrame = frame;
                if (y is WaitForSeconds s) c.until = Time.time + s.seconds;
                c.endFrame = inFrame ? frame : frame + 1;
                return;
            }
        }

        static void Stop(Coroutine c)
        {
            c.done = true;
            routines.Remove(c);
        }

        static void StopRoutines(MonoBehaviour b)
        {
            foreach (var c in routines.Where(r => ReferenceEquals(r.owner, b)).ToList()) Stop(c);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal Coroutine waiter, waitChild;
        internal object wait;
        internal int waitFrame, endFrame;
        internal float until;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public static class Time
    {
        static readonly Stopwatch watch = Stopwatch.StartNew();
        static double last;
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Nothing in this stub reads fixedDeltaTime; it is only stored and reset to 0.02.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Unlike Unity, where Time.time is public, this stub keeps it internal, so scripts cannot
        /// read it; WaitForSeconds still measures against it, scaled by timeScale.
        /// </summary>
        internal static float time;

        internal static void Advance()
        {
            double now = watch.Elapsed.TotalSeconds;
            deltaTime = (float)Math.Min(now - last, 1.0 / 3.0) * timeScale;
            last = now;
            time += deltaTime;
        }

        internal static void Reset()
        {
            last = watch.Elapsed.TotalSeconds;
            deltaTime = 0;
            time = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// This stub only records the name and, at the next ApplyPending, destroys the root objects
        /// made before the call that are not kept; unlike Unity, it loads no objects from the named
        /// scene.
        /// </summary>
        public static void LoadScene(string sceneName) { EngineHost.LoadScene(sceneName); }
        /// <summary>
        /// This gives true only when it destroyed at least one root object tagged with that scene,
        /// so a scene with no such objects gives false, where Unity would unload a loaded empty
        /// scene and report success.
        /// </summary>
        public static bool UnloadScene(string sceneName) { return EngineHost.UnloadScene(sceneName); }
    }
}
