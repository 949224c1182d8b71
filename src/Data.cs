using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's account: gems, best zone, ids, friends and the ids of the monsters, saved with
/// JsonUtility. The monsters themselves live in their own cache folders (DYM_Monster.Save/Load).
/// </summary>
[Serializable]
public class User
{
    public string name;
    public string idFB;
    public string idGoogle;
    public string pushToken;
    public int gems;
    public int maxZone;
    public List<string> friendsFB = new List<string>();
    public List<string> monstersId = new List<string>();

    // Acted on by Game.Update: local -> Data.Save, online -> GoogleCloudInterface.UpdateUser.
    [NonSerialized]
    public bool localSaveRequest;
    [NonSerialized]
    public bool onlineSaveRequest;

    [NonSerialized]
    List<DYM_Monster> monsters = new List<DYM_Monster>();

    public void Earn(int amount)
    {
        gems += amount;
        localSaveRequest = true;
    }

    /// <summary>
    /// Takes the gems only if the user has them all; returns false and takes nothing otherwise.
    /// </summary>
    public bool Consume(int amount)
    {
        if (gems < amount)
            return false;
        gems -= amount;
        localSaveRequest = true;
        return true;
    }

    public void SetFacebookID(string id)
    {
        if (idFB == id)
            return;
        idFB = id;
        localSaveRequest = true;
        onlineSaveRequest = true;
    }

    public void SetGoogleID(string id)
    {
        if (idGoogle == id)
            return;
        idGoogle = id;
        localSaveRequest = true;
        onlineSaveRequest = true;
    }

    /// <summary>
    /// Rebuilds the monsters from their cache folders. A monster whose files are missing keeps
    /// no body, so the menu downloads it.
    /// </summary>
    public void ForceReloadMonsters()
    {
        monsters = new List<DYM_Monster>();
        foreach (string id in monstersId)
        {
            DYM_Monster monster = new DYM_Monster(id);
            monster.Load();
            monsters.Add(monster);
        }
    }

    public int GetNumberOfMonsters()
    {
        return monsters.Count;
    }

    public DYM_Monster GetMonster(int index)
    {
        return monsters[index];
    }

    public DYM_Monster FindMonster(string id)
    {
        int index = FindMonsterIndex(id);
        return index < 0 ? null : monsters[index];
    }

    public int FindMonsterIndex(string id)
    {
        for (int i = 0; i < monsters.Count; i++)
        {
            if (monsters[i].id == id)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// A monster already in the list (same id) is not added twice.
    /// </summary>
    public void AddMonster(DYM_Monster monster)
    {
        if (FindMonsterIndex(monster.id) < 0)
        {
            monsters.Add(monster);
            monstersId.Add(monster.id);
        }
        localSaveRequest = true;
    }

    public void RemoveMonster(DYM_Monster monster)
    {
        monsters.Remove(monster);
        monstersId.Remove(monster.id);
        monster.RemoveCache();
        monster.RemoveBodyCache();
        localSaveRequest = true;
    }

    public void Save()
    {
        localSaveRequest = false;
        File.WriteAllText(Data.GetFilename(), JsonUtility.ToJson(this));
    }

    /// <summary>
    /// Monsters without a body (not downloaded yet) are not written.
    /// </summary>
    public void SaveMonsters()
    {
        foreach (DYM_Monster monster in monsters)
        {
            if (monster.body != null)
                monster.Save();
        }
    }
}

public static class Data
{
    const string USER_FILE = "user.json";

    public static string cacheDirectory
    {
        get
        {
            return Application.persistentDataPath + "/";
        }
    }

    static User _user;
    public static User user
    {
        get
        {
            if (_user == null)
                Load();
            return _user;
        }
    }

    public static string GetFilename()
    {
        return cacheDirectory + USER_FILE;
    }

    /// <summary>
    /// Reads the user from the cache folder (a new user if there is none) and loads its monsters.
    /// </summary>
    public static void Load()
    {
        User loaded = null;
        if (File.Exists(GetFilename()))
        {
            try
            {
                loaded = JsonUtility.FromJson<User>(File.ReadAllText(GetFilename()));
            }
            catch (Exception e)
            {
                Debug.LogError("Could not read " + GetFilename() + ": " + e.Message);
            }
        }
        _user = loaded ?? new User();
        _user.ForceReloadMonsters();
    }

    /// <summary>
    /// Writes the user and its monsters.
    /// </summary>
    public static void Save()
    {
        user.Save();
        user.SaveMonsters();
    }
}
