using UnityEngine;

/// <summary>
/// The player's options, held in PlayerPrefs; Save writes them out so they survive a restart.
/// Every option is on by default.
/// </summary>
public class Settings
{
    public static readonly Settings instance = new Settings();

    public bool music
    {
        get { return Get("music"); }
        set { Set("music", value); }
    }

    public bool showFX
    {
        get { return Get("showFX"); }
        set { Set("showFX", value); }
    }

    public bool showDamagesPlayer
    {
        get { return Get("showDamagesPlayer"); }
        set { Set("showDamagesPlayer", value); }
    }

    public bool showDamagesOpponent
    {
        get { return Get("showDamagesOpponent"); }
        set { Set("showDamagesOpponent", value); }
    }

    bool Get(string key)
    {
        return PlayerPrefs.GetInt("settings_" + key, 1) == 1;
    }

    void Set(string key, bool value)
    {
        PlayerPrefs.SetInt("settings_" + key, value ? 1 : 0);
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }
}
