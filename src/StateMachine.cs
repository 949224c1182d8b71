/*
 * Switches the app between screens, each a StateProcess component on a child object, with one
 * current screen held in a static field. SetState exits the current screen, then finds or creates
 * the component of the requested type among the children. It sets the backgrounds, passes the
 * extras and calls Initialize and then Init. SendEvent adds events to a list under a lock, and
 * Update delivers one event per frame by SendMessage to every active child. Start opens StateMenu.
 */
using System;
using System.Collections;
using Firebase.Analytics;
using UnityEngine;

public class StateMachine : MonoBehaviour
{
    public static StateMachine instance = null;

    public GameObject backgroundMenu;
    public GameObject backgroundPlay;

    static StateProcess stateProcess;
    /// <summary>
    /// Shared by SendEvent and Update, which both lock it while changing it.
    /// </summary>
    static ArrayList messsageList = new ArrayList();
    public static Type _state = null;

    public static Type state
    {
        get { return _state; }
    }

    public static void SendEvent(string method, bool success)
    {
        SendEvent(method, success, null, null);
    }

    public static void SendEvent(string method, bool success, object param)
    {
        SendEvent(method, success, param, null);
    }

    /// <summary>
    /// The event is only queued; the active children receive it on a later frame.
    /// </summary>
    public static void SendEvent(string method, bool success, object param1, object param2)
    {
        PWEvent pwEvent = new PWEvent();
        pwEvent.method = method;
        pwEvent.success = success;
        pwEvent.param1 = param1;
        pwEvent.param2 = param2;
        lock (messsageList)
        {
            messsageList.Add(pwEvent);
        }
    }

    void Awake()
    {
        // A second instance logs an error but still takes over, and every static here is shared.
        if (instance != null)
        {
            Debug.LogError("Invalid singleton:!");
        }
        instance = this;

        // Desactive tous les etats enfants
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.GetComponent<StateProcess>() != null)
            {
                child.gameObject.SetActive(false);
                child.GetComponent<RectTransform>().localPosition = Vector3.zero;
            }
        }
    }

    public void Start()
    {
        SetState(typeof(StateMenu));
    }

    void Update()
    {
        // One event per frame, so five queued events take five frames to deliver.
        if (messsageList.Count > 0)
        {
            lock (messsageList)
            {
                PWEvent pwEvent = (PWEvent)messsageList[0];
                for (int i = 0; i < transform.childCount; i++)
                {
                    Transform child = transform.GetChild(i);
                    if (child.gameObject.activeInHierarchy)
                    {
                        // Calls the method named by the event on each active child, passing the
                        // PWEvent; a child without that method ignores it.
                        child.gameObject.SendMessage(pwEvent.method, pwEvent, SendMessageOptions.DontRequireReceiver);
                    }
                }
                messsageList.RemoveAt(0);
            }
        }
    }

    public void SetNextState(string stateName)
    {
        // Type.GetType with a plain name searches only the calling assembly and mscorlib. A null
        // type logs an error, and SetState then returns without changing state.
        Type type = Type.GetType(stateName);
        if (type == null)
        {
            Debug.LogError("Cannot find type " + stateName);
        }
        SetState(type, null, null);
    }

    public static void SetState(Type newState)
    {
        SetState(newState, null, null);
    }

    public static void SetState(Type newState, object extra)
    {
        SetState(newState, extra, null);
    }

    public static void SetState(Type newState, object extra, object extra2)
    {
        Type previousState = null;

        if (newState == null)
        {
            Debug.LogError("=> NULL STATE");
            return;
        }

        // Sortie de l'etat courant
        if (stateProcess != null)
        {
            previousState = stateProcess.GetType();
            stateProcess.Exit();
            // Re-entering the same state calls Exit and then Init again, but keeps its object
            // active.
            if (previousState != newState)
            {
                stateProcess.gameObject.SetActive(false);
            }
            stateProcess = null;
        }

        _state = newState;

        // Recherche du nouvel etat parmi les enfants
        for (int i = 0; stateProcess == null && i < instance.transform.childCount; i++)
        {
            Transform child = instance.transform.GetChild(i);
            stateProcess = (StateProcess)child.gameObject.GetComponent(_state);
        }

        if (stateProcess == null)
        {
            // If no child has it, a new child object is created with the component, and its
            // backgroundPlay keeps its default of false.
            Debug.LogWarning("Not existing state + " + _state.ToString());
            GameObject go = new GameObject();
            go.name = _state.ToString();
            go.transform.parent = instance.transform;
            stateProcess = (StateProcess)go.AddComponent(_state);
        }
        else if (!stateProcess.gameObject.activeInHierarchy)
        {
            stateProcess.gameObject.SetActive(true);
        }

        instance.backgroundPlay.SetActive(stateProcess.backgroundPlay);
        instance.backgroundMenu.SetActive(!stateProcess.backgroundPlay);

        // Recorded before Init, so a screen that switches on in its Init is recorded after it.
        FirebaseAnalytics.SetCurrentScreen(newState.ToString(), newState.ToString());

        // Extras are set before Initialize records startTime and before Init, so Init can read
        // extra, extra2 and previousState.
        stateProcess.SetExtra(extra, extra2, previousState);
        stateProcess.Initialize();
        stateProcess.Init();
    }

    void OnGUI()
    {
    }

    public static T GetProcess<T>() where T : StateProcess
    {
        // GetProcess<StateProcess> returns the current screen whatever its type; for other types
        // it returns null unless the current screen is of that type.
        if (typeof(T) == typeof(StateProcess) || stateProcess is T)
        {
            return stateProcess as T;
        }
        return null;
    }

    public static bool IsProcess<T>() where T : StateProcess
    {
        // Needs a current state, and it matches the exact type only, while GetProcess also accepts
        // subclasses.
        return stateProcess.GetType() == typeof(T);
    }
}
