/*
 * Maintains a friends leaderboard cached in board.json. Awake registers the singleton and loads
 * the cache, DownloadScores fetches new scores no more often than a configured delay allows, Set
 * merges them into the cached list, and ReorderScores sorts by maxZone from highest to lowest and
 * saves. The player's own entry is tracked in myScore, and the neighbour and rank queries rely on
 * that sorted order. Changes call RefreshRequest, which sets a shared static alarm that
 * RefreshRequiert reports once after a short delay.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System;


public class LeaderboardService : MonoBehaviour
{
    private const bool debug = true;
    public const string LAST_UPDATE_SCORES = "LastUpdateScores";
    /// <summary>
    /// float.MaxValue means no refresh is pending.
    /// </summary>
    private static float refreshAlarm = float.MaxValue;
    private const float REFRESH_DELAY = 0.5f;

    /// <summary>
    /// Each call pushes the alarm back to 0.5 seconds from now, so a burst of requests produces one
    /// refresh.
    /// </summary>
    public static void RefreshRequest()
    {
        refreshAlarm = Time.time + REFRESH_DELAY;
    }
    /// <summary>
    /// Fires once: a request at time 10 sets the alarm to 10.5, a check at 10.6 returns true and
    /// clears it, and later checks return false until the next request.
    /// </summary>
    public static bool RefreshRequiert()
    {
        if (refreshAlarm < Time.time)
        {
            refreshAlarm = float.MaxValue;
            return true;
        }
        return false;
    }
    public static void RefreshCancel()
    {
        refreshAlarm = float.MaxValue;
    }
    public JSON_Score myScore { get; private set; }
    [SerializeField]
    public JSON_Scores userScores;
    public static LeaderboardService instance { get; private set; }
    private void Awake()
    {
        instance = this;
        Load();
    }
    private void Start()
    {

    }
    public bool CacheExists()
    {
        return File.Exists(GetJSONFilename());
    }
    /// <summary>
    /// A cached file is parsed, its textures are loaded and the player's entry is found before
    /// ReorderScores sorts it and writes it back; without a file the list starts empty.
    /// </summary>
    private void Load()
    {
        Debug.Log("LeaderboardService.Load()");
        if (File.Exists(GetJSONFilename()))
        {
            string json = File.ReadAllText(GetJSONFilename());
            userScores = JsonUtility.FromJson<JSON_Scores>(json);
            Debug.Log("userScores.Count = " + userScores.scores.Count);
            OnDeserialize();
            ReorderScores();
        }
        else
        {
            userScores = new JSON_Scores();
        }
    }
    /// <summary>
    /// If several entries match the player, the last one wins.
    /// </summary>
    private void OnDeserialize()
    {
        foreach (JSON_Score userScore in userScores.scores)
        {
            userScore.LoadTextureCache();
            if (IsPlayer(userScore))
            {
                myScore = userScore;
            }
        }
    }
    /// <summary>
    /// Profile pictures are written only when asked for; any exception while writing makes the call
    /// return false.
    /// </summary>
    public bool Save(bool withTextures = false)
    {
        try
        {
            if (withTextures)
            {
                foreach (JSON_Score userScore in userScores.scores)
                {
                    userScore.SaveTextureCache();
                }
            }
            File.WriteAllText(GetJSONFilename(), JsonUtility.ToJson(userScores));
            return true;
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Deletes the JSON file and each entry's cached profile picture, named after its id, then
    /// empties the in-memory list.
    /// </summary>
    public void RemoveCacheFile()
    {
        if (File.Exists(GetJSONFilename()))
        {
            File.Delete(GetJSONFilename());
        }
        foreach (JSON_Score userScore in userScores.scores)
        {
            string filename = Data.cacheDirectory + "fb_" + userScore.idFB + ".png";
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
        }
        userScores.scores.Clear();
    }
    string GetJSONFilename()
    {
        return Data.cacheDirectory + "board.json";
    }
    public JSON_Score FindUserScore(string idFB)
    {
        for (int i = 0; i < userScores.scores.Count; i++)
        {
            if (userScores.scores[i].idFB.Equals(idFB))
            {
                return userScores.scores[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The list is sorted from highest maxZone down, so the entry one index before the player's is
    /// the next score to beat; an index of 0, or -1 when the player is absent, returns null.
    /// </summary>
    public JSON_Score GetNextHighScore()
    {
        if (userScores == null || userScores.scores.Count < 2)
        { // No Score or I am alone
            return null;
        }
        int myRank = userScores.scores.IndexOf(myScore);
        Debug.Log("myRank = " + myRank);
        if (myRank <= 0)
        { //My are the first
            return null;
        }
        return userScores.scores[myRank - 1];

    }
    /// <summary>
    /// Returns the entry just below the player, or null when the player is last or absent.
    /// </summary>
    public JSON_Score GetPreviousHighScore()
    {
        if (userScores == null || userScores.scores.Count < 2)
        { // No Score or I am alone
            return null;
        }
        int myRank = userScores.scores.IndexOf(myScore);
        if (myRank < 0 || myRank >= (userScores.scores.Count - 1))
        { //My are the last, or not in the list
            return null;
        }
        return userScores.scores[myRank + 1];
    }
    /// <summary>
    /// Rank counts from 1; an entry not in the list gives 0 and a missing list gives -1.
    /// </summary>
    public int GetRank(JSON_Score user)
    {
        if (userScores == null)
        {
            return -1;
        }
        return userScores.scores.IndexOf(user) + 1;
    }
    public bool IsPlayerFirst()
    {
        if (userScores == null || userScores.scores.Count < 1)
        {
            return false;
        }
        return IsPlayer(userScores.scores[0]);
    }
    public bool IsPlayer(JSON_Score user)
    {
        // An empty local id never matches, so no entry counts as the player's.
        if (user == null || string.IsNullOrEmpty(Data.user.idFB))
        {
            return false;
        }
        return Data.user.idFB == user.idFB;
    }

    public void DownloadScores()
    {
        // With no friends the list is replaced by an empty one and saved, and no download is
        // attempted.
        if (Data.user.friendsFB.Count <= 0)
        {
            Debug.Log("no need to check score if I have no friends... Life is so cruel with me!");
            userScores = new JSON_Scores();
            Save();
            RefreshRequest();
            StateMenu state = StateMachine.GetProcess<StateMenu>();
            state?.loadingEffectFacebook.SetActive(false);
            return;
        }
        string lastUpdateScoresStr = PlayerPrefs.GetString(LAST_UPDATE_SCORES);
        // The timestamp is written and parsed in the current culture's date format.
        if (userScores != null && !string.IsNullOrEmpty(lastUpdateScoresStr))
        { // If I have a Cache
            DateTime lastUpdateScores = DateTime.MinValue;
            if (DateTime.TryParse(lastUpdateScoresStr, out lastUpdateScores))
            { // I already have score and no need to update it now
                // With a delay of 3600 seconds and a last update 600 seconds ago, the cached list
                // is kept and only the loading effect and refresh are handled.
                if ((DateTime.Now - lastUpdateScores).TotalSeconds < FirebaseRemoteConfigInterface.leaderboardDelay)
                {
                    StateMenu state = StateMachine.GetProcess<StateMenu>();
                    state?.loadingEffectFacebook.SetActive(false);
                    RefreshRequest();
                    return;
                }
            }
            else
            {
                Debug.LogError("Could not parse PlayerPrefs Last Update");
            }
        }

        StartCoroutine(GoogleCloudInterface.instance.GetScores((JSON_Scores scores) =>
        {
            Set(scores);
            StateMenu state = StateMachine.GetProcess<StateMenu>();
            state?.loadingEffectFacebook.SetActive(false);
            RefreshRequest();
        }));
        // The timestamp is written as soon as the coroutine starts, before its callback runs.
        PlayerPrefs.SetString(LAST_UPDATE_SCORES, DateTime.Now.ToString());
    }

    /// <summary>
    /// Merges downloaded scores into the cache: cached entries missing from the download are
    /// dropped, new ones are added, and each maxZone only ever rises. The player's own entry is
    /// then created if needed and filled from local user data, missing names and pictures are
    /// requested asynchronously, and the list is reordered and saved.
    /// </summary>
    void Set(JSON_Scores newScores)
    {
        // A null download empties the list and returns without saving or reordering.
        if (newScores == null)
        {
            Debug.Log("No Scores to set... Do nothing?");
            userScores = new JSON_Scores();
            return;
        }
        if (userScores == null)
        {
            userScores = new JSON_Scores();
        }
        for (int i = 0; i < userScores.scores.Count; i++)
        {
            JSON_Score score = userScores.scores[i];
            if (!newScores.Contains(score.idFB))
            {
                // Decrementing i makes the loop re-examine the slot that the next entry shifts
                // into after the removal.
                userScores.scores.RemoveAt(i--);
            }
        }
        foreach (JSON_Score score in newScores.scores)
        {
            JSON_Score fbScore = FindUserScore(score.idFB);
            if (fbScore == null)
            { // The Score is not created yet
                fbScore = new JSON_Score()
                {
                    idFB = score.idFB
                };
                userScores.scores.Add(fbScore);
            }

            // Keeps the higher of the cached and downloaded zone, so a lower downloaded value
            // never lowers a score.
            if (score.maxZone > fbScore.maxZone)
            {
                fbScore.maxZone = score.maxZone;
            }
        }
        myScore = FindUserScore(Data.user.idFB);
        if (myScore == null)
        {
            Debug.Log("My score isn't in the list? Add it now");
            myScore = new JSON_Score();
            userScores.scores.Add(myScore);
        }
        myScore.idFB = Data.user.idFB;
        if (string.IsNullOrEmpty(myScore.name))
        {
            myScore.name = Data.user.name;
        }
        if (myScore.maxZone < Data.user.maxZone)
        {
            myScore.maxZone = Data.user.maxZone;
        }
        foreach (JSON_Score userScore in userScores.scores)
        {
            if (string.IsNullOrEmpty(userScore.name))
            {
                // Once a name arrives, the whole list is saved; a picture callback saves only that
                // picture's cache file.
                FacebookInterface.instance.GetUsername(userScore.idFB, delegate (string nameFB)
                {
                    userScore.name = nameFB;
                    LeaderboardService.RefreshRequest();
                    Save();
                });
            }
            // LoadTextureCache is tried only when no picture is held, and the network request is
            // made only when the cache also fails.
            if (userScore.profilePic == null && !userScore.LoadTextureCache())
            {
                FacebookInterface.instance.GetProfilePic(userScore.idFB, delegate (Texture2D profilePic)
                {
                    userScore.profilePic = profilePic;
                    userScore.SaveTextureCache();
                    LeaderboardService.RefreshRequest();
                });
            }
        }
        ReorderScores();

    }

    public void ReorderScores()
    {
        if (userScores == null)
        {
            return;
        }
        if (myScore != null && myScore.maxZone < Data.user.maxZone)
        {
            myScore.maxZone = Data.user.maxZone;
        }
        // Comparing y to x sorts from highest maxZone to lowest; List.Sort is not stable, so
        // entries with equal zones may change order.
        userScores.scores.Sort(delegate (JSON_Score x, JSON_Score y)
        {
            return y.maxZone.CompareTo(x.maxZone);
        });

        StringBuilder stb = new StringBuilder();
        bool needsSeparator = false;
        foreach (JSON_Score score in LeaderboardService.instance.userScores.scores)
        {
            if (needsSeparator)
            {
                stb.Append(", ");
            }
            else
            {
                needsSeparator = true;
            }
            stb.Append(score.idFB);
        }
        // Closes the bracket that the log message opens.
        stb.AppendLine("]");
        Debug.Log("My score list = [" + stb);
        RefreshRequest();
        Save();
    }
}
