/*
 * Keeps one counter per achievement type and raises that achievement's step when the counter
 * reaches its next threshold. Awake builds the list and loads the saved values. Increment adds one
 * and calls Check, which reports the new step to GooglePlayInterface, shows a DialogAchievement,
 * logs a Firebase event outside debug and autoplay, and saves at once. All values are also saved
 * every 120 seconds from Update and again on quit. Every lookup indexes the list by the integer
 * value of Achievement.TYPE.
 */
using Facebook.Unity;
using Firebase.Analytics;
using System.Collections.Generic;
using UnityEngine;

public class AchievementService : MonoBehaviour
{
    const bool debug = true;

    public static AchievementService instance;

    /// <summary>
    /// Seconds between automatic saves in Update.
    /// </summary>
    const float DELAY_SAVE_ACHIEVEMENTS = 120f; // Sauvegarde auto des achievements
    /// <summary>
    /// Time.time at which the next automatic save is due; starting at 0 makes the first Update save
    /// at once.
    /// </summary>
    float alarmSave;

    // AchievementsList
    List<Achievement> achievementsList;
    public Texture2D[] iconAchievementsList;

    // Prefab
    public DialogAchievement prefabDialogAchievement;

    public Achievement GetAchievement(Achievement.TYPE type)
    {
        // The list position must equal the enum's integer value, so the order in InitAchievements
        // has to follow the TYPE order.
        return achievementsList[(int)type];
    }

    void Awake()
    {
        instance = this;
        // InitAchievements reads iconAchievementsList, so that array must be filled in the
        // inspector before Awake. Loading runs afterwards so the saved values land on the new
        // objects.
        InitAchievements();
        LoadAchievementsValues();
        Debug.Log("Awake AchievementService Done");
    }

    void Start()
    {
        SynchronizeGooglePlay();
    }

    private void InitAchievements()
    {
        achievementsList = new List<Achievement>();

        // Each entry takes its type, an id string, five thresholds, a second five-value array and
        // an icon, and its position in the list must equal its TYPE value.
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_KILL_MONSTERS, "ACHIEVEMENT_ID_01", new int[] { 10, 20, 30, 40, 50 }, new int[] { 2, 5, 10, 30, 50 }, iconAchievementsList[0]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_KILL_BOSS, "ACHIEVEMENT_ID_02", new int[] { 10, 50, 200, 500, 1000 }, new int[] { 2, 5, 10, 20, 30 }, iconAchievementsList[1]));
        achievementsList.Add(new Achievement(Achievement.TYPE.ZONE_ACCESS, "ACHIEVEMENT_ID_03", new int[] { 100, 400, 800, 1500, 5000 }, new int[] { 2, 5, 10, 15, 20 }, iconAchievementsList[2]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_CREATED_MONSTERS, "ACHIEVEMENT_ID_04", new int[] { 1, 2, 5, 10, 50 }, new int[] { 2, 5, 10, 15, 20 }, iconAchievementsList[3]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_TOTAL_TAP, "ACHIEVEMENT_ID_05", new int[] { 1000, 10000, 100000, 1000000, 10000000 }, new int[] { 2, 5, 15, 30, 50 }, iconAchievementsList[4]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_EQUIPMENTS, "ACHIEVEMENT_ID_06", new int[] { 10, 50, 250, 1000, 5000 }, new int[] { 2, 5, 10, 15, 30 }, iconAchievementsList[5]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_POWERS, "ACHIEVEMENT_ID_07", new int[] { 10, 50, 250, 1000, 5000 }, new int[] { 2, 5, 10, 15, 30 }, iconAchievementsList[6]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_CHESTS, "ACHIEVEMENT_ID_08", new int[] { 10, 20, 40, 80, 160 }, new int[] { 5, 10, 25, 40, 60 }, iconAchievementsList[7]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_FUSION, "ACHIEVEMENT_ID_09", new int[] { 5, 50, 100, 300, 500 }, new int[] { 2, 5, 10, 20, 30 }, iconAchievementsList[8]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_PRESTIGES, "ACHIEVEMENT_ID_10", new int[] { 1, 3, 10, 50, 150 }, new int[] { 2, 5, 15, 20, 40 }, iconAchievementsList[9]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_LEGENDARY_FOUND, "ACHIEVEMENT_ID_11", new int[] { 1, 10, 50, 100, 200 }, new int[] { 2, 5, 10, 15, 30 }, iconAchievementsList[10]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_PLAYED_DAYS, "ACHIEVEMENT_ID_12", new int[] { 2, 3, 10, 50, 100 }, new int[] { 2, 5, 10, 15, 30 }, iconAchievementsList[11]));
        achievementsList.Add(new Achievement(Achievement.TYPE.NB_DEATHS, "ACHIEVEMENT_ID_13", new int[] { 1, 10, 100, 1000, 2000 }, new int[] { 2, 5, 10, 15, 30 }, iconAchievementsList[11]));
    }

    public void Check(Achievement achievement)
    {
        // Only one step is gained per call, and step never passes steps.Length - 1 (4 with five
        // thresholds). Set skips Check, so a value set past several thresholds is promoted later,
        // one step per Increment.
        if (achievement.step < achievement.steps.Length - 1 && achievement.value >= achievement.GetStep(achievement.step + 1))
        {
            Debug.Log("Increment Achievement");

            GooglePlayInterface.IncrementAchievement(achievement.type);

            achievement.step++;
            ShowAchievementNotification(achievement);

            if (!Game.debug && !Game.autoPlay)
            {
                // The parameter joins the type name and the new step, for example NB_CHESTS_2.
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventUnlockAchievement, FirebaseAnalytics.ParameterAchievementId, achievement.type.ToString() + "_" + achievement.step);
            }

            // Saved immediately, so a step gain is kept even if the app stops before the next
            // automatic save.
            achievement.Save();
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// True when any counter has reached a threshold above rewardedStep, that is, a step gained but
    /// not yet claimed. An empty list gives false.
    /// </summary>
    public bool HasSuccessReady()
    {
        foreach (Achievement achievement in achievementsList)
        {
            if (achievement != null)
            {
                int next = achievement.GetStep(achievement.rewardedStep + 1);

                if (achievement.value >= next && achievement.rewardedStep < achievement.steps.Length - 1)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void SynchronizeGooglePlay()
    {
    }

    // Set / Get / Increment
    public int Get(Achievement.TYPE type)
    {
        return achievementsList[(int)type].value;
    }

    /// <summary>
    /// Writes the counter without calling Check, so no step, notification or event follows until a
    /// later Increment.
    /// </summary>
    public void Set(Achievement.TYPE type, int value)
    {
        Achievement a = achievementsList[(int)type];
        a.value = value;
    }

    public void Increment(Achievement.TYPE type)
    {
        Achievement a = achievementsList[(int)type];
        a.value++;
        Check(a);
    }

    public void OnClick_DebugAchievement()
    {
        Achievement a = achievementsList[0];
        ShowAchievementNotification(a);
    }

    public void OnClick_ResetAchievements()
    {
        InitAchievements();
        SaveAchievementsValues();
        PlayerPrefs.DeleteAll();
        Debug.Log("Deleted all achievements and Player Prefs");
    }

    void ShowAchievementNotification(Achievement achievement)
    {
        // Create the dialog
        DialogAchievement dialog = Instantiate(prefabDialogAchievement, Game.instance.frontCanvas.transform);
        // Each call instantiates a new dialog under Game's front canvas.
        dialog.Set(achievement);
    }

    public void SaveAchievementsValues()
    {
        foreach (Achievement achievement in achievementsList)
        {
            if (achievement != null)
            {
                achievement.Save();
            }
        }
        PlayerPrefs.Save();
    }

    void LoadAchievementsValues()
    {
        foreach (Achievement achievement in achievementsList)
        {
            achievement.Load();
        }
    }
    void OnApplicationQuit()
    {
        SaveAchievementsValues();
    }

    private void Update()
    {
        // sauvegarde auto
        if (alarmSave < Time.time)
        {
            // The alarm is re-armed before saving, so the next save falls 120 seconds after this
            // frame.
            alarmSave = Time.time + DELAY_SAVE_ACHIEVEMENTS;
            SaveAchievementsValues();
        }
    }
}
