// Stand-in for the iTween animation library: each call adds an iTween component to the target that
// animates it over frames by elapsed Time.deltaTime (punch and shake return to where they started;
// ScaleFrom/MoveFrom jump to the given value and ease back; MoveTo eases to the given world position),
// then destroys itself. A new tween of scale, position or rotation ends an older one of the same kind
// on that object at its end value first.
using System;
using UnityEngine;

public class iTween : MonoBehaviour
{
    enum Kind { PunchScale, PunchPosition, ShakeRotation, Scale, Move }

    static readonly System.Random shake = new System.Random();

    Kind kind;
    Vector3 amount, from, to;
    float time, elapsed;
    bool done;

    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        EndOlder(target, Kind.PunchScale);
        Launch(target, Kind.PunchScale, amount, target.transform.localScale, target.transform.localScale, time);
    }

    public static void PunchPosition(GameObject target, Vector3 amount, float time)
    {
        EndOlder(target, Kind.PunchPosition);
        Launch(target, Kind.PunchPosition, amount, target.transform.localPosition, target.transform.localPosition, time);
    }

    public static void ShakeRotation(GameObject target, Vector3 amount, float time)
    {
        EndOlder(target, Kind.ShakeRotation);
        Launch(target, Kind.ShakeRotation, amount, target.transform.localEulerAngles, target.transform.localEulerAngles, time);
    }

    public static void ScaleFrom(GameObject target, Vector3 scale, float time)
    {
        EndOlder(target, Kind.Scale);
        Launch(target, Kind.Scale, Vector3.zero, scale, target.transform.localScale, time);
    }

    public static void MoveFrom(GameObject target, Vector3 position, float time)
    {
        EndOlder(target, Kind.Move);
        Launch(target, Kind.Move, Vector3.zero, position, target.transform.position, time);
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        EndOlder(target, Kind.Move);
        Launch(target, Kind.Move, Vector3.zero, target.transform.position, position, time);
    }

    static void EndOlder(GameObject target, Kind kind)
    {
        foreach (iTween older in target.GetComponents<iTween>())
            if (!older.done && Group(older.kind) == Group(kind))
            {
                older.Apply(1f);
                older.Stop();
            }
    }

    static void Launch(GameObject target, Kind kind, Vector3 amount, Vector3 from, Vector3 to, float time)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.amount = amount;
        tween.from = from;
        tween.to = to;
        tween.time = time;
        tween.Apply(0f);
    }

    static int Group(Kind kind)
    {
        return kind == Kind.PunchScale || kind == Kind.Scale ? 0 : kind == Kind.ShakeRotation ? 2 : 1;
    }

    void Update()
    {
        if (done) return;
        elapsed += Time.deltaTime;
        float t = time <= 0f ? 1f : Math.Min(1f, elapsed / time);
        Apply(t);
        if (t >= 1f) Stop();
    }

    void Stop()
    {
        done = true;
        Destroy(this);
    }

    void Apply(float t)
    {
        Transform target = transform;
        float decay = 1f - t;
        switch (kind)
        {
            case Kind.PunchScale:
                target.localScale = from + amount * (float)Math.Sin(t * Math.PI * 4.0) * decay;
                break;
            case Kind.PunchPosition:
                target.localPosition = from + amount * (float)Math.Sin(t * Math.PI * 4.0) * decay;
                break;
            case Kind.ShakeRotation:
                Vector3 jitter = t >= 1f ? Vector3.zero : new Vector3(amount.x * Jitter(), amount.y * Jitter(), amount.z * Jitter()) * decay;
                target.localEulerAngles = from + jitter;
                break;
            case Kind.Scale:
                target.localScale = from + (to - from) * Ease(t);
                break;
            case Kind.Move:
                target.position = from + (to - from) * Ease(t);
                break;
        }
    }

    static float Jitter()
    {
        lock (shake) return (float)(shake.NextDouble() * 2.0 - 1.0);
    }

    /// <summary>
    /// A cubic ease-out is used for every Scale and Move tween, while real iTween's default ease
    /// type is easeOutExpo, so motion here slows down less sharply near the end.
    /// </summary>
    static float Ease(float t)
    {
        float u = 1f - t;
        return 1f - u * u * u;
    }
}
