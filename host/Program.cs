using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: builds the scene, then reads the player's hand and eyes from standard input, one line
/// a command, and runs frames. Prints the log and each change of screen.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // The log shows where an exception was thrown, as the engine's console does.
        Application.logMessageReceived += (message, stackTrace, type) =>
        {
            if (type == LogType.Exception) Console.WriteLine(stackTrace);
        };
        Scene.Build();
        Scene.Frames(1);
        string line;
        while (!EngineLoop.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (!Execute(line.Trim())) break;
        }
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>Runs one command; false when the player quits.</summary>
    public static bool Execute(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        Console.WriteLine("> " + line);
        switch (words[0])
        {
            case "click": Click(words[1], words.Length > 2 ? words[2] : null); break;
            case "touch": Input.SetTouch(float.Parse(words[1]), float.Parse(words[2])); break;
            case "release": Input.Release(); break;
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); break;
            case "wait": Scene.Frames(Mathf.CeilToInt(float.Parse(words[1]) / Scene.FrameTime)); return true;
            case "screen": PrintScreen(); return true;
            case "quit": return false;
            default: Console.WriteLine("unknown command " + words[0]); return true;
        }
        Scene.Frames(1);
        return true;
    }

    /// <summary>
    /// What a Button's onClick does: calls the method on an active object holding that component.
    /// [name[:n]/]Type.Method names the object (n: the n-th of several of that name); else, and among
    /// several of one name, the top one is pressed: the last in the scene's order (of dialogs, the newest).
    /// </summary>
    static void Click(string target, string arg)
    {
        int slash = target.IndexOf('/');
        string[] named = slash < 0 ? new[] { "" } : target.Substring(0, slash).Split(':');
        target = target.Substring(slash + 1);
        int dot = target.LastIndexOf('.');
        Type type = typeof(StateMachine).Assembly.GetType(target.Substring(0, dot));
        MonoBehaviour[] found = type == null ? new MonoBehaviour[0] : UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .Where(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy && (slash < 0 || c.gameObject.name == named[0])).ToArray();
        MonoBehaviour component = named.Length > 1 ? found.ElementAtOrDefault(int.Parse(named[1]) - 1) : found.LastOrDefault();
        if (component == null)
        {
            Console.WriteLine("no active " + target.Substring(0, dot));
            return;
        }
        string name = target.Substring(dot + 1);
        int count = arg == null ? 0 : 1;
        MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count);
        if (method == null)
        {
            Console.WriteLine("no method " + target);
            return;
        }
        object[] values = count == 0 ? null : new[] { Convert(arg, method.GetParameters()[0].ParameterType) };
        try
        {
            method.Invoke(component, values);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    static object Convert(string value, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, value);
        return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>The texts of the active UI, in the order of the scene; then the pictures shown, the music played and the weather.</summary>
    static void PrintScreen()
    {
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
                Console.WriteLine("  [" + text.gameObject.name + "] " + text.text);
        }
        foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>())
        {
            if (image.gameObject.activeInHierarchy && image.enabled && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name))
                Console.WriteLine("  [" + image.gameObject.name + "] picture " + image.sprite.name);
        }
        foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
        {
            if (source.isPlaying) Console.WriteLine("  [" + source.gameObject.name + "] plays " + source.clip.name);
        }
        foreach (GameObject weather in BackgroundService.instance.weathers)
        {
            if (weather.activeInHierarchy) Console.WriteLine("  [" + weather.name + "] weather");
        }
    }
}
