// Stand-in for the SDKs' own main-thread callback pumps: a hidden MonoBehaviour that runs the
// stand-ins' callbacks on a later frame, as the outside services answer. When the engine is reset the
// runner is destroyed and every stand-in SDK forgets its state (ResetAll), as at a new start of the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

public class StandInRunner : MonoBehaviour
{
    static StandInRunner runner;
    static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
    static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
    static int frame;

    /// <summary>Runs action on the main thread after the given number of frames (main thread only).</summary>
    public static void Later(Action action, int frames = 1)
    {
        Ensure();
        pending.Add(new KeyValuePair<int, Action>(frame + Math.Max(1, frames), action));
    }

    /// <summary>Runs action on the main thread on the next frame; may be called from any thread once Ensure ran.</summary>
    public static void Post(Action action)
    {
        posted.Enqueue(action);
    }

    public static void Ensure()
    {
        if (!runner)
            runner = new GameObject("StandInRunner").AddComponent<StandInRunner>();
    }

    /// <summary>Forgets every stand-in SDK's state (sign-ins, subscriptions, pending callbacks), as a new app run.</summary>
    public static void ResetAll()
    {
        pending.Clear();
        while (posted.TryDequeue(out _)) { }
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
        Action action;
        while (posted.TryDequeue(out action))
            Run(action);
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
        try { action(); }
        catch (Exception e) { Debug.LogError(e.ToString()); }
    }
}
