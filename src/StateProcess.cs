/*
 * Base for the screens run by StateMachine. It stores the extras and previous state passed by
 * SetState, records startTime in Initialize, and leaves Init and Exit to each screen.
 */
using System;
using UnityEngine;

public abstract class StateProcess : MonoBehaviour
{
    public bool backgroundPlay;

    protected object extra;
    protected object extra2;
    protected float startTime;
    protected Type previousState;

    public abstract void Exit();
    public abstract void Init();

    public void SetExtra(object _extra, object _extra2, Type _previousState)
    {
        extra = _extra;
        extra2 = _extra2;
        previousState = _previousState;
    }

    public void Initialize()
    {
        startTime = Time.time;
    }
}
