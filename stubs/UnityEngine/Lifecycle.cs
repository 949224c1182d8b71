// Stand-in for UnityEngine's player loop: Time on a fixed 1/30 s frame clock, coroutines and their yield
// instructions, and EngineLoop (a stand-in name, not the engine's) that the host and tests drive frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 30f;
        /// <summary>Set by Application.Quit; the host reads it.</summary>
        public static bool quitRequested;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<(Object obj, float time)> delayedDestroys = new List<(Object, float)>();

        internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            var stack = new Stack<GameObject>(roots.Where(g => !g.isPrefab).Reverse());
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                if (g.destroyed || (!includeInactive && !g.activeSelf)) continue;
                yield return g;
                for (int i = g.transform.childCount - 1; i >= 0; i--) stack.Push(g.transform.GetChild(i).gameObject);
            }
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in AllObjects(false).ToList())
                foreach (var c in g.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }
        static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabledField && mb.awoken && mb.gameObject.activeInHierarchy; }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, Invoke timers and coroutines, LateUpdate, then Destroys.</summary>
        public static void RunFrame()
        {
            Time.Advance();
            Input.BeginFrame();
            foreach (var mb in ActiveBehaviours())
                if (Live(mb) && !mb.started) { mb.started = true; mb.Call("Start"); }
            var behaviours = ActiveBehaviours().Where(mb => mb.started).ToList();
            // FixedUpdate runs exactly once per frame here, just before Update, while Unity runs
            // it zero or more times per frame on its own fixed timestep.
            foreach (var mb in behaviours) if (Live(mb)) mb.Call("FixedUpdate");
            foreach (var mb in behaviours) if (Live(mb)) mb.Call("Update");
            foreach (var g in AllObjects(true).ToList())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed) continue;
                    foreach (var timer in mb.invokes.ToList())
                    {
                        if (timer.due > Time.time || !mb.invokes.Contains(timer)) continue;
                        mb.invokes.Remove(timer);
                        if (MonoBehaviour.FindMethod(mb.GetType(), timer.method) == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + timer.method + " couldn't be called.");
                        else mb.Call(timer.method);
                    }
                    if (g.activeInHierarchy) RunCoroutines(mb);
                }
            foreach (var mb in behaviours) if (Live(mb)) mb.Call("LateUpdate");
            foreach (var d in delayedDestroys.ToList())
                if (d.time <= Time.time) { delayedDestroys.Remove(d); Object.Destroy(d.obj); }
            FlushDestroys();
        }

        static void RunCoroutines(MonoBehaviour mb)
        {
            foreach (var c in mb.coroutines.ToList())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
                if (!c.done && c.Ready()) c.Advance();
                if (c.done) mb.coroutines.Remove(c);
            }
        }

        static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                var obj = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                Object.DestroyNow(obj);
            }
        }

        /// <summary>Sends OnApplicationQuit to every active behaviour.</summary>
        public static void Quit()
        {
            foreach (var mb in ActiveBehaviours()) if (!mb.destroyed && mb.awoken) mb.Call("OnApplicationQuit");
        }

        /// <summary>Destroys every object and clears the engine's static state (for tests).</summary>
        public static void Reset()
        {
            foreach (var g in roots.ToList()) g.DestroyTree(true);
            roots.Clear(); pendingDestroys.Clear(); delayedDestroys.Clear();
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Unload();
            Application.ResetStatics();
        }
    }

    public static class Time
    {
        static float timeField;
        static int frames;
        public static float timeScale = 1f;
        public static float time { get { return timeField; } }
        /// <summary>
        /// deltaTime is always the fixed 1/30 s frame times timeScale, and time grows by that much
        /// each frame, unlike Unity, where both follow the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return EngineLoop.FrameTime * timeScale; } }
        public static int frameCount { get { return frames; } }
        internal static void Advance() { frames++; timeField += deltaTime; }
        internal static void Reset() { timeField = 0f; frames = 0; timeScale = 1f; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingFor;
        int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready()
        {
            if (Time.frameCount <= yieldFrame) return false;
            switch (waitingFor)
            {
                case Coroutine c: return c.done;
                case WWW w: return w.isDone;
                default: return true;
            }
        }

        // Runs the routine up to its next wait.
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                var e = stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, owner); Stop(); return; }
                if (!moved) { stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator inner) { stack.Push(inner); continue; }
                waitingFor = y;
                yieldFrame = Time.frameCount;
                return;
            }
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            while (stack.Count > 0) (stack.Pop() as IDisposable)?.Dispose();
        }
    }
}
