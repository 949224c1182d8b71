using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The game's server at baseUrl: bosses, monsters, the user and the friends' scores. Each method is
/// a coroutine that the caller starts; the answer goes to the callback.
/// </summary>
public class GoogleCloudInterface
{
    public static GoogleCloudInterface instance = new GoogleCloudInterface();

    /// <summary>
    /// Requests running now, DownloadService's file downloads included.
    /// </summary>
    public static int working;

    /// <summary>
    /// Setting GAME_SERVER, ending in "/".
    /// </summary>
    public static string baseUrl = ReadBaseUrl();

    static string ReadBaseUrl()
    {
        string url = Environment.GetEnvironmentVariable("GAME_SERVER");
        if (string.IsNullOrEmpty(url))
            url = "http://127.0.0.1:8099/";
        return url.EndsWith("/") ? url : url + "/";
    }

    /// <summary>
    /// Gives the server's boss list, or null when the request fails.
    /// </summary>
    public IEnumerator GetBosses(Action<List<DYM_Monster>> callback)
    {
        working++;
        try
        {
            WWW www = new WWW(baseUrl + "bosses");
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("GetBosses failed: " + www.error);
                callback(null);
                yield break;
            }
            callback(JsonUtility.FromJson<BELLATIX_MonsterList>(www.text).list);
        }
        finally
        {
            working--;
        }
    }

    /// <summary>
    /// Fills the monster from its record on the server and keeps it in the cache (its body files are downloaded apart).
    /// forceNewID is handed back to the callback as is.
    /// </summary>
    public IEnumerator GetMonster(DYM_Monster monster, bool forceNewID, Action<bool, DYM_Monster, bool> callback)
    {
        working++;
        try
        {
            WWW www = new WWW(baseUrl + "monsters/" + monster.id + "/monster.json");
            while (!www.isDone)
            {
                // Positive while the record is on its way, so a second fetch is not started.
                monster.downloadProgress = Math.Max(www.progress, 0.01f);
                yield return null;
            }
            if (www.error != null)
            {
                Debug.LogError("GetMonster " + monster.id + " failed: " + www.error);
                monster.downloadProgress = -1f;
                callback(false, monster, forceNewID);
                yield break;
            }
            JsonUtility.FromJsonOverwrite(www.text, monster);
            // Kept in the cache and read back from it, which links the body's members to their monster.
            monster.Save();
            monster.Load();
            // The record is here; the body's download has not started.
            monster.downloadProgress = 0f;
            callback(true, monster, forceNewID);
        }
        finally
        {
            working--;
        }
    }

    /// <summary>
    /// Uploads the files of the user's monsters from their cache folders, then the user.
    /// The callback gets the error as reason when a request fails.
    /// </summary>
    public IEnumerator UpdateUser(User user, Action<bool, string> callback)
    {
        working++;
        try
        {
            for (int i = 0; i < user.GetNumberOfMonsters(); i++)
            {
                DYM_Monster monster = user.GetMonster(i);
                string folder = Data.cacheDirectory + monster.id + "/";
                if (!Directory.Exists(folder))
                    continue;
                foreach (string filename in Directory.GetFiles(folder))
                {
                    WWW upload = new WWW(baseUrl + "monsters/" + monster.id + "/" + Path.GetFileName(filename), File.ReadAllBytes(filename));
                    yield return upload;
                    if (upload.error != null)
                    {
                        callback(false, upload.error);
                        yield break;
                    }
                }
            }
            WWW www = new WWW(baseUrl + "users", Encoding.UTF8.GetBytes(JsonUtility.ToJson(user)));
            yield return www;
            callback(www.error == null, www.error);
        }
        finally
        {
            working--;
        }
    }

    /// <summary>
    /// Gives the scores of the player and the Facebook friends, or null when the request fails.
    /// </summary>
    public IEnumerator GetScores(Action<JSON_Scores> callback)
    {
        working++;
        try
        {
            StringList ids = new StringList() { list = new List<string>() };
            ids.list.Add(Data.user.idFB);
            ids.list.AddRange(Data.user.friendsFB);
            WWW www = new WWW(baseUrl + "scores", Encoding.UTF8.GetBytes(JsonUtility.ToJson(ids)));
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("GetScores failed: " + www.error);
                callback(null);
                yield break;
            }
            callback(JsonUtility.FromJson<JSON_Scores>(www.text));
        }
        finally
        {
            working--;
        }
    }
}
