// Stand-in for the SDKs' own main-thread callback pumps: a hidden MonoBehaviour that runs the
// stand-ins' callbacks on a later frame, as the outside services answer. When the engine is reset the
// runner is destroyed and every stand-in SDK forgets its state (ResetAll), as at a new start of the app.
// The runner owns the engine thread's task scheduler: each callback runs as a task of it, so a ContinueWith
// that a callback makes without a scheduler (TaskScheduler.Current) runs on the engine thread on a later
// frame, not on a pool thread; Firebase.Extensions' ContinueWithOnMainThread uses it too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class StandInRunner : MonoBehaviour
{
    static StandInRunner runner;
    static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
    static int frame;
    static Thread engineThread;

    /// <summary>The engine thread's scheduler: its tasks run in the runner's Update.</summary>
    public static readonly TaskScheduler scheduler = new EngineScheduler();

    class EngineScheduler : TaskScheduler
    {
        internal readonly ConcurrentQueue<Task> queued = new ConcurrentQueue<Task>();

        protected override void QueueTask(Task task) { queued.Enqueue(task); }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread == engineThread && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks() { return queued.ToArray(); }

        internal void RunQueued()
        {
            for (int n = queued.Count; n > 0 && queued.TryDequeue(out Task task); n--)
                if (TryExecuteTask(task) && task.IsFaulted)
                    Debug.LogError(task.Exception.InnerException.ToString());
        }
    }

    /// <summary>Runs action on the main thread after the given number of frames (main thread only).</summary>
    public static void Later(Action action, int frames = 1)
    {
        Ensure();
        pending.Add(new KeyValuePair<int, Action>(frame + Math.Max(1, frames), action));
    }

    /// <summary>Runs action on the main thread on the first later frame where ready() holds (main thread only).</summary>
    public static void When(Func<bool> ready, Action action)
    {
        Later(() => { if (ready()) action(); else When(ready, action); });
    }

    public static void Ensure()
    {
        if (!runner)
        {
            engineThread = Thread.CurrentThread;
            runner = new GameObject("StandInRunner").AddComponent<StandInRunner>();
        }
    }

    /// <summary>Forgets every stand-in SDK's state (sign-ins, subscriptions, pending callbacks), as a new app run.</summary>
    public static void ResetAll()
    {
        pending.Clear();
        while (((EngineScheduler)scheduler).queued.TryDequeue(out _)) { }
        Firebase.Auth.FirebaseAuth.ResetStandIn();
        Firebase.Messaging.FirebaseMessaging.ResetStandIn();
        Firebase.Invites.FirebaseInvites.ResetStandIn();
        Facebook.Unity.FB.ResetStandIn();
        GooglePlayGames.PlayGamesPlatform.ResetStandIn();
        UnityEngine.Advertisements.Advertisement.ResetStandIn();
    }

    void Update()
    {
        frame++;
        ((EngineScheduler)scheduler).RunQueued();
        List<Action> due = new List<Action>();
        pending.RemoveAll(p => { if (p.Key > frame) return false; due.Add(p.Value); return true; });
        foreach (Action a in due)
            Run(a);
    }

    /// <summary>The runner goes only when the engine is reset (EngineLoop.Reset): the app run ends with it.</summary>
    void OnDestroy()
    {
        if (ReferenceEquals(runner, this)) ResetAll();
    }

    static void Run(Action action)
    {
        new Task(() => {
            try { action(); }
            catch (Exception e) { Debug.LogError(e.ToString()); }
        }).RunSynchronously(scheduler);
    }
}
