// Stand-in for Unity's player loop: the player and tests step frames here. Each frame advances Time, moves the
// Input touches on, calls Start (once, before the first Update), Update, Invoke timers, coroutines, LateUpdate,
// end-of-frame coroutines, then the queued Destroy calls and scene load, as Unity orders them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Frames
    {
        class State { public bool awoken, started, destroyed; public readonly List<Routine> routines = new List<Routine>(); }
        class Routine
        {
            public MonoBehaviour owner; public Coroutine handle; public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait; public float until; public int frame;
        }
        class Timer { public MonoBehaviour owner; public string method; public float at, repeat; }

        static readonly Dictionary<MonoBehaviour, State> states = new Dictionary<MonoBehaviour, State>();
        static readonly List<MonoBehaviour> order = new List<MonoBehaviour>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static Action endOfFrame;

        public const float FrameTime = 1f / 60f;

        static State Get(MonoBehaviour m)
        {
            State s;
            if (!states.TryGetValue(m, out s)) { states[m] = s = new State(); order.Add(m); }
            return s;
        }

        /// Drops every object and timer: a fresh engine, as at a new start of the program.
        public static void Reset()
        {
            foreach (var g in GameObject.all.ToList()) g.DestroyNow();
            GameObject.all.Clear(); states.Clear(); order.Clear(); timers.Clear(); destroyQueue.Clear();
            Time.Reset(); Input.Reset(); SceneManagement.SceneManager.Reset(); Resources.Forget();
            PlayerPrefs.Forget(); Application.isQuitRequested = false;
        }

        /// Runs n frames.
        public static void Step(int n = 1)
        {
            for (int i = 0; i < n; i++) One();
        }

        static void One()
        {
            Time.Advance(FrameTime);
            Input.NextFrame();
            foreach (var m in Live()) { var s = Get(m); if (!s.started) { s.started = true; var r = Call(m, "Start", null); if (r is IEnumerator e) StartCoroutine(m, e); } }
            foreach (var m in Live()) if (Get(m).started) Call(m, "Update", null);
            foreach (var t in timers.ToList())
            {
                if (t.at > Time.time || !timers.Contains(t)) continue;
                if (t.repeat < 0) timers.Remove(t); else t.at += Math.Max(t.repeat, FrameTime);
                if (t.owner) Call(t.owner, t.method, null);
            }
            RunRoutines(false);
            foreach (var m in Live()) if (Get(m).started) Call(m, "LateUpdate", null);
            RunRoutines(true);
            foreach (var d in destroyQueue.ToList())
                if (d.Value <= Time.time) { destroyQueue.Remove(d); if (!d.Key.destroyed) d.Key.DestroyNow(); }
            var e2 = endOfFrame; endOfFrame = null; e2?.Invoke();
            Time.frameCount++;
        }

        static List<MonoBehaviour> Live() { return order.Where(m => !m.destroyed && m.isActiveAndEnabled).ToList(); }

        internal static void Awake(Behaviour b)
        {
            var m = b as MonoBehaviour;
            if (m == null) return;
            var s = Get(m);
            if (s.awoken) return;
            s.awoken = true;
            Call(m, "Awake", null);
        }
        internal static void Enable(Behaviour b) { if (b is MonoBehaviour m) Call(m, "OnEnable", null); }
        internal static void Disable(Behaviour b)
        {
            var m = b as MonoBehaviour;
            if (m == null) return;
            Call(m, "OnDisable", null);
            if (!m.gameObject.activeInHierarchy) StopAllCoroutines(m);
        }
        internal static void Destroyed(MonoBehaviour m)
        {
            State s;
            if (!states.TryGetValue(m, out s) || s.destroyed) return;
            s.destroyed = true;
            s.routines.Clear();
            timers.RemoveAll(t => t.owner == m);
            if (s.awoken) Call(m, "OnDestroy", null);
            states.Remove(m); order.Remove(m);
        }

        internal static void QueueDestroy(Object o, float delay = 0) { destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + delay)); }

        /// Sends OnApplicationPause / OnApplicationFocus / OnApplicationQuit to every live script.
        public static void SendApplicationEvent(string method, object arg)
        {
            foreach (var m in Live()) Call(m, method, arg);
        }

        static MethodInfo Find(Type t, string name)
        {
            var key = t.FullName + ":" + name;
            MethodInfo mi;
            if (methods.TryGetValue(key, out mi)) return mi;
            for (var c = t; c != null && c != typeof(MonoBehaviour) && mi == null; c = c.BaseType)
                mi = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[key] = mi;
        }

        internal static object CallByName(MonoBehaviour m, string name, object arg) { return Call(m, name, arg); }

        static object Call(MonoBehaviour m, string name, object arg)
        {
            var mi = Find(m.GetType(), name);
            if (mi == null) return null;
            try { return mi.Invoke(m, mi.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator e)
        {
            if (e == null) return null;
            var r = new Routine { owner = m, handle = new Coroutine { routine = e } };
            r.stack.Push(e);
            Get(m).routines.Add(r);
            Advance(r, false);
            return r.handle;
        }
        internal static void StopCoroutine(MonoBehaviour m, object what)
        {
            State s;
            if (what == null || !states.TryGetValue(m, out s)) return;
            foreach (var r in s.routines.ToList())
                if (r.handle == what || r.handle.routine == what || (what is string n && r.handle.routine.GetType().Name.Contains("<" + n + ">")))
                { r.handle.done = true; s.routines.Remove(r); }
        }
        internal static void StopAllCoroutines(MonoBehaviour m)
        {
            State s;
            if (!states.TryGetValue(m, out s)) return;
            foreach (var r in s.routines) r.handle.done = true;
            s.routines.Clear();
        }

        static void RunRoutines(bool endOfFramePhase)
        {
            foreach (var m in order.ToList())
            {
                State s;
                if (!states.TryGetValue(m, out s)) continue;
                foreach (var r in s.routines.ToList())
                    if (s.routines.Contains(r) && Ready(r, endOfFramePhase)) Advance(r, endOfFramePhase);
            }
        }

        static bool Ready(Routine r, bool endOfFramePhase)
        {
            var w = r.wait;
            if (w is WaitForEndOfFrame) return endOfFramePhase;
            if (endOfFramePhase) return false;
            if (r.frame == Time.frameCount) return false;
            if (w == null || w is WaitForFixedUpdate) return true;
            if (w is WaitForSeconds) return Time.time >= r.until;
            if (w is Coroutine c) return c.done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        static void Advance(Routine r, bool endOfFramePhase)
        {
            var s = Get(r.owner);
            while (r.stack.Count > 0)
            {
                var e = r.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); more = false; r.stack.Clear(); break; }
                if (r.handle.done) return;
                if (!more) { r.stack.Pop(); continue; }
                var cur = e.Current;
                if (cur is IEnumerator nested && !(cur is Coroutine)) { r.stack.Push(nested); continue; }
                r.wait = cur;
                r.frame = Time.frameCount;
                if (cur is WaitForSeconds ws) r.until = Time.time + ws.seconds;
                return;
            }
            r.handle.done = true;
            s.routines.Remove(r);
        }

        internal static void Invoke(MonoBehaviour m, string method, float time, float repeat)
        {
            timers.Add(new Timer { owner = m, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour m, string method) { timers.RemoveAll(t => t.owner == m && (method == null || t.method == method)); }
        internal static bool IsInvoking(MonoBehaviour m, string method) { return timers.Any(t => t.owner == m && t.method == method); }
    }
}
