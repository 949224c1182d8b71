/*
 * Keeps the boss list fetched through GoogleCloudInterface in a JSON file under
 * persistentDataPath. The file is reused while its stored timestamp is under 48 hours old.
 * InitCache loads or re-downloads the list and makes sure the coffre monster is downloaded.
 * GetBoss wraps an index around the list, and LoadBody fetches a boss's data and then its body.
 * RemoveCache deletes both caches and the file.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Written with JsonUtility; updatedAt holds DateTime.Now as a string and is parsed back in
/// InitCache.
/// </summary>
[Serializable]
public class MonstersCache {
    public string updatedAt;
    public List<DYM_Monster> monsters;
    
    public string ToJson() {
        return JsonUtility.ToJson(this);
    }
    
    public static MonstersCache FromJson(string json) {
        return JsonUtility.FromJson<MonstersCache>(json);
    }
}

public class BossCacheService : MonoBehaviour
{
    const bool debug = false;

    public static BossCacheService instance;

    /// <summary>
    /// Measured in minutes: 48 * 60 = 2880, compared with TotalMinutes.
    /// </summary>
    const float CACHE_VALIDITY = 48 * 60; // 48h

    const string BOSSES_FILE = "bosses.json";
    const string COFFRE = "3333333333333333";
    string bossesFilePath;
    MonstersCache bossesCache;
    DYM_Monster coffre;

    void Awake()
    {
        instance = this;

        bossesFilePath = Application.persistentDataPath + "/" + BOSSES_FILE;
    }

    void Start()
    {
        InitCache();
    }

    public DYM_Monster GetCoffre() {
        return coffre;
    }

    public DYM_Monster GetBoss(int bossNb)
    {
        if (bossesCache == null || bossesCache.monsters == null || bossNb < 0) {
            Debug.LogWarning("Could not get boss from cache : return no one");
            return null;
        }
        // Indexes wrap around, so with 12 bosses, boss 27 is entry 3.
        bossNb %= bossesCache.monsters.Count;
        DYM_Monster monster = bossesCache.monsters[bossNb];
        monster.Load();
        return monster;
    }

    public void InitCache()
    {
        // A download happens unless a non-empty file parses with a recent date. With a stale or
        // unparsable date the old list stays in bossesCache until the reply replaces it.
        bool forceDownload = true;
        if (File.Exists(bossesFilePath)) {
            string json = File.ReadAllText(bossesFilePath);
            if (!string.IsNullOrEmpty(json)) {
                bossesCache = MonstersCache.FromJson(json);

                DateTime date;
                if (DateTime.TryParse(bossesCache.updatedAt, out date))
                {
                    if (DateTime.Now.Subtract(date).TotalMinutes < CACHE_VALIDITY)
                    {
                        forceDownload = false;
                    }
                }
            }
        }

        // coffre
        coffre = new DYM_Monster(COFFRE);
        if (!coffre.IsInCache())
        {
            coffre.Download(false);
        }

        // The fetch runs as a coroutine, so GetBoss keeps returning null or the old list until
        // RetrieveMonsters runs.
        if (forceDownload) {
            GetBosses();
        }
    }

    public void RemoveCache()
    {
        if (coffre != null)
        {
            coffre.RemoveCache();
            coffre.RemoveBodyCache();
            coffre = null;
        }

        if (bossesCache != null && bossesCache.monsters != null) {
            foreach (DYM_Monster monster in bossesCache.monsters) {
                monster.RemoveCache();
                monster.RemoveBodyCache();    
            }
            bossesCache.monsters.Clear();
        }
        bossesCache = null;

        if (File.Exists(bossesFilePath)) {
            File.Delete(bossesFilePath);
        }
    }

    void GetBosses() {
        Debug.Log("StartCoroutine GetBosses");
        StartCoroutine(GoogleCloudInterface.instance.GetBosses(RetrieveMonsters));
    }

    void RetrieveMonsters(List<DYM_Monster> bosses) {
        if (bosses == null)
        {
            Debug.LogError("Null bosses");
            return;
        }

        // The timestamp is taken when the reply arrives, and it drives the 48-hour check on later
        // launches.
        bossesCache = new MonstersCache() {
            monsters = bosses,
            updatedAt = DateTime.Now.ToString()
        };
        if (File.Exists(bossesFilePath)) {
            File.Delete(bossesFilePath);
        }
        File.WriteAllText(bossesFilePath, bossesCache.ToJson());
        foreach (DYM_Monster monster in bosses) {
            monster.RemoveCache();
        }
    }

    public void LoadBody(int bossIndex) {

        DYM_Monster monster = BossCacheService.instance.GetBoss(bossIndex);
        // No boss list yet (its download still running): nothing to load.
        if (monster == null) {
            return;
        }
        // A boss whose data is not cached, and which has no download in progress, is fetched
        // first; LoadBossBody then saves it and fetches the body. Otherwise only a missing body is
        // requested.
        if (!monster.IsInCache() && monster.downloadProgress <= 0) {
            Debug.Log("StartCoroutine LoadBody " + bossIndex);
            StartCoroutine(GoogleCloudInterface.instance.GetMonster(monster, false, LoadBossBody));
        }
        else {
            if (!monster.IsInBodyCache()) {
                monster.DownloadBody(false);
            }
        }
    }

    public void LoadBossBody(bool success, DYM_Monster monster, bool forceNewID){
        // A failed fetch does nothing, and forceNewID is not used.
        if (success) {
            monster.Save(true);
            if (!monster.IsInBodyCache()) {
                monster.DownloadBody(false);
            }
        }
    }

    void RetrieveBoss(bool success, DYM_Monster bossMonster, bool forceNewID) {
        if (!success) {
            Debug.LogError("Retrieved boss is null " + bossMonster.id);
            return;
        }
        bossMonster.Save(true);
    }
}
