using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the engine's scene would hold: the game object, the services, the dialogs and the state
/// machine with one child per screen. Objects are built inactive, given the inspector values that
/// the jobs need, then woken in the scene's order. The start and the tests build it through this code.
/// </summary>
public static partial class Scene
{
    public const float FrameTime = 1f / 30f;
    static Type shownState;
    static List<GameObject> roots;

    public static void Build()
    {
        shownState = null;
        roots = new List<GameObject>();
        Add<Game>().gameObject.AddComponent<DYM_Dialog>();
        Add<DownloadService>();
        Add<LeaderboardService>();
        Add<LeaderboardUI>();
        Add<AchievementService>();
        Add<DailyReward>();
        Add<AdvertService>();
        Add<BackgroundService>();
        Add<AudioService>();
        Add<BossCacheService>();
        Add<PurchaseService>();

        GameObject interfaces = Add<AndroidNativeInterface>().gameObject;
        interfaces.name = "Interfaces";
        interfaces.AddComponent<FacebookInterface>();
        interfaces.AddComponent<GooglePlayInterface>();
        interfaces.AddComponent<PushInterface>();

        // The screens are children of the state machine, which hides them in its Awake.
        GameObject machine = Add<StateMachine>().gameObject;
        foreach (Type type in typeof(StateProcess).Assembly.GetTypes())
        {
            if (type.IsSubclassOf(typeof(StateProcess)) && !type.IsAbstract)
            {
                GameObject screen = new GameObject(type.Name);
                screen.transform.SetParent(machine.transform);
                screen.AddComponent(type);
            }
        }
        WireMenu();
        WirePlay();
        WireCreation();
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    /// <summary>A scene object holding T, asleep until the scene is woken.</summary>
    static T Add<T>() where T : MonoBehaviour
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        roots.Add(go);
        return go.AddComponent<T>();
    }

    /// <summary>The scene's component of type T, awake or not.</summary>
    static T Find<T>() where T : Component
    {
        return roots.SelectMany(root => root.GetComponentsInChildren<T>(true)).First();
    }

    /// <summary>Points a field at the scene's own object in place of its blank placeholder.</summary>
    static void Replace<T>(ref T field, T value) where T : UnityEngine.Object
    {
        UnityEngine.Object.Destroy(field is Component c ? c.gameObject : field);
        field = value;
    }

    /// <summary>The inspector values of the game object, the services and the menu.</summary>
    static void WireMenu()
    {
        Game game = Find<Game>();
        game.matBody = new Material(Shader.Find("Standard"));
        game.matBodyTrans = new Material(Shader.Find("Standard"));
        // The camera shows 190 screen pixels a world unit, as StateDraw and StateMaskPhoto read it; the
        // screens stand on a canvas drawn through it, which the engine scales to one canvas unit a pixel.
        game.myCamera.orthographicSize = Screen.height / 380f;
        Find<StateMachine>().transform.localScale = Vector3.one * (2f * game.myCamera.orthographicSize / Screen.height);
        BackgroundService background = Find<BackgroundService>();
        background.backgroundMat = new Material(Shader.Find("Standard"));
        background.middlegroundMat = new Material(Shader.Find("Standard"));
        background.foregroundMat = new Material(Shader.Find("Standard"));
        background.weathers = new GameObject[0];
        Find<AudioService>().audioClipThemes = new List<AudioClip> { AudioClip.Create("theme", 44100 * 60, 1, 44100, false) };
        Find<AchievementService>().iconAchievementsList = new Texture2D[Enum.GetValues(typeof(Achievement.TYPE)).Length];

        StateMenu menu = Find<StateMenu>();
        menu.buttonPlay.gameObject.AddComponent<Button>();
        Replace(ref menu.panelLeaderboard, Find<LeaderboardUI>().gameObject);
    }

    /// <summary>Runs frames, printing each change of screen.</summary>
    public static void Frames(int count)
    {
        for (int i = 0; i < count && !EngineLoop.quitRequested; i++)
        {
            EngineLoop.RunFrame();
            if (StateMachine.state != shownState)
            {
                shownState = StateMachine.state;
                Console.WriteLine("screen: " + shownState.Name);
            }
        }
    }
}
