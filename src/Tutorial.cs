using UnityEngine;

/// <summary>
/// One-time hints: each TUTORIAL_TYPE is available until used once. Kept in PlayerPrefs so a used
/// hint stays used after a restart.
/// </summary>
public partial class Tutorial
{
    public static readonly Tutorial instance = new Tutorial();

    public bool IsAvailable(TUTORIAL_TYPE type)
    {
        return PlayerPrefs.GetInt("tutorial_" + type, 0) == 0;
    }

    public void Use(TUTORIAL_TYPE type)
    {
        if (!IsAvailable(type))
            return;
        PlayerPrefs.SetInt("tutorial_" + type, 1);
        PlayerPrefs.Save();
    }
}
