using UnityEngine;

/// <summary>
/// A counter with step thresholds and a reward per step. step and rewardedStep are the indexes of
/// the last step reached and the last step rewarded, -1 for none. Kept in PlayerPrefs under
/// "achievements_" and the type.
/// </summary>
public class Achievement
{
    // Same order as AchievementService's list, which it indexes by this value.
    public enum TYPE
    {
        NB_KILL_MONSTERS,
        NB_KILL_BOSS,
        ZONE_ACCESS,
        NB_CREATED_MONSTERS,
        NB_TOTAL_TAP,
        NB_EQUIPMENTS,
        NB_POWERS,
        NB_CHESTS,
        NB_FUSION,
        NB_PRESTIGES,
        NB_LEGENDARY_FOUND,
        NB_PLAYED_DAYS,
        NB_DEATHS
    }

    public TYPE type;
    public string id;
    public int[] steps;
    public int[] rewards;
    public Texture2D icon;

    public int value = 0;
    public int step = -1;
    public int rewardedStep = -1;

    public Achievement(TYPE type, string id, int[] steps, int[] rewards, Texture2D icon)
    {
        this.type = type;
        this.id = id;
        this.steps = steps;
        this.rewards = rewards;
        this.icon = icon;
    }

    /// <summary>
    /// The threshold of a step; past the last step nothing can reach it.
    /// </summary>
    public int GetStep(int index)
    {
        if (index >= steps.Length)
            return int.MaxValue;
        return steps[index];
    }

    string Key()
    {
        return "achievements_" + type;
    }

    public void Save()
    {
        PlayerPrefs.SetInt(Key() + "_value", value);
        PlayerPrefs.SetInt(Key() + "_step", step);
        PlayerPrefs.SetInt(Key() + "_rewardedStep", rewardedStep);
    }

    public void Load()
    {
        value = PlayerPrefs.GetInt(Key() + "_value", 0);
        step = PlayerPrefs.GetInt(Key() + "_step", -1);
        rewardedStep = PlayerPrefs.GetInt(Key() + "_rewardedStep", -1);
    }
}
