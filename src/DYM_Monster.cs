using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A monster: its body, zones, attributes, decks and prestige. Kept in Data.cacheDirectory + id +
/// "/" as monster.json (JsonUtility) beside the body's member files (PART.png, PART.json); the
/// server holds the same files under monsters/id/.
/// </summary>
[Serializable]
public class DYM_Monster
{
    const string MONSTER_FILE = "monster.json";
    const int PRESTIGE_ZONE = 301;

    public string id;
    public string name;
    public DYM_Body body;

    [NonSerialized]
    public Texture2D avatar;
    [NonSerialized]
    public GameObject gameObject;
    /// <summary>
    /// &lt;= -1 failed, &lt;= 0 not started, &lt; 1 running, &gt;= 1 done.
    /// </summary>
    [NonSerialized]
    public float downloadProgress;

    [SerializeField]
    int _currentZone = 1;
    public int maxZone = 1;

    public AttributesPlayer attributes = new AttributesPlayer();

    public List<Equipment> equipmentDeck = new List<Equipment>();
    public List<Power> powerDeck = new List<Power>();
    // Cards won while the deck was full, waiting for room (ReleaseStorageCards).
    public List<Equipment> storageEquipmentDeck = new List<Equipment>();
    public List<Power> storagePowerDeck = new List<Power>();

    public int maxEquipments = 20;
    public int maxPowers = 20;
    public int unlockedPowers = 1;
    public int prestigePoints;

    public DYM_Monster(string id)
    {
        this.id = id;
    }

    // For JsonUtility (boss lists): the field defaults above apply to what the JSON lacks.
    DYM_Monster()
    {
    }

    /// <summary>
    /// Raising the current zone raises the best one.
    /// </summary>
    public int currentZone
    {
        get { return _currentZone; }
        set
        {
            _currentZone = value;
            if (maxZone < value)
                maxZone = value;
        }
    }

    string GetDirectory()
    {
        return Data.cacheDirectory + id + "/";
    }

    string GetUrl(string file)
    {
        return GoogleCloudInterface.baseUrl + "monsters/" + id + "/" + file;
    }

    /***** CACHE *****/
    public bool IsInCache()
    {
        return File.Exists(GetDirectory() + MONSTER_FILE);
    }

    /// <summary>
    /// Every drawn or photographed member has its picture in the cache (presets come with the game).
    /// </summary>
    public bool IsInBodyCache()
    {
        if (body == null || body.members.Count == 0)
            return false;
        foreach (DYM_Member member in body.members)
        {
            if (!member.IsResourcesPreset() && !File.Exists(member.GetTextureFilename()))
                return false;
        }
        return true;
    }

    public void RemoveCache()
    {
        if (IsInCache())
            File.Delete(GetDirectory() + MONSTER_FILE);
    }

    public void RemoveBodyCache()
    {
        if (body == null)
            return;
        foreach (DYM_Member member in body.members)
            member.RemoveCacheFile();
    }

    public bool Load()
    {
        if (!IsInCache())
            return false;
        try
        {
            JsonUtility.FromJsonOverwrite(File.ReadAllText(GetDirectory() + MONSTER_FILE), this);
        }
        catch (Exception ex)
        {
            Debug.LogError("Cannot load monster " + id + " " + ex);
            return false;
        }
        Relink();
        return true;
    }

    /// <summary>
    /// What JSON does not hold: the links to this monster, the power types and the XP bounds.
    /// </summary>
    void Relink()
    {
        if (body == null)
            body = new DYM_Body(this);
        body.monster = this;
        foreach (DYM_Member member in body.members)
            member.monster = this;
        foreach (Power power in powerDeck)
            power.OnDeserialize();
        foreach (Power power in storagePowerDeck)
            power.OnDeserialize();
        if (attributes == null)
            attributes = new AttributesPlayer();
        attributes.level = attributes.level;
    }

    /// <summary>
    /// Writes monster.json, and with saveBody the members' meshes as DYM_Member saves them.
    /// </summary>
    public void Save(bool saveBody = false)
    {
        Directory.CreateDirectory(GetDirectory());
        File.WriteAllText(GetDirectory() + MONSTER_FILE, JsonUtility.ToJson(this));
        if (saveBody && body != null)
            body.Save();
    }

    /***** DOWNLOAD *****/
    /// <summary>
    /// Fetches monster.json from the server and loads it, then with withBody the body's files.
    /// </summary>
    public void Download(bool withBody)
    {
        downloadProgress = 0.01f;
        Queue<DownloadService.SubRequest> subRequests = new Queue<DownloadService.SubRequest>();
        subRequests.Enqueue(new DownloadService.SubRequest(GetUrl(MONSTER_FILE), GetDirectory() + MONSTER_FILE));
        DownloadService.instance.RequestDownload(subRequests, this, delegate (bool success)
        {
            if (!success || !Load())
            {
                downloadProgress = -1;
                return;
            }
            if (withBody)
                DownloadBody(false);
            else
                downloadProgress = 1;
        });
    }

    /// <summary>
    /// Fetches the picture and mesh of each drawn member; with force also those already cached.
    /// </summary>
    public void DownloadBody(bool force, Action<bool> callback = null)
    {
        if (body == null)
        {
            downloadProgress = -1;
            if (callback != null)
                callback(false);
            return;
        }
        Queue<DownloadService.SubRequest> subRequests = new Queue<DownloadService.SubRequest>();
        foreach (DYM_Member member in body.members)
        {
            if (member.IsResourcesPreset())
                continue;
            string texture = member.GetTextureFilename();
            string mesh = member.GetJSONFilename();
            if (force || !File.Exists(texture))
                subRequests.Enqueue(new DownloadService.SubRequest(GetUrl(member.type + ".png"), texture));
            if (force || !File.Exists(mesh))
                subRequests.Enqueue(new DownloadService.SubRequest(GetUrl(member.type + ".json"), mesh));
        }
        if (subRequests.Count == 0)
        {
            downloadProgress = 1;
            if (callback != null)
                callback(true);
            return;
        }
        downloadProgress = 0.01f;
        DownloadService.instance.RequestDownload(subRequests, this, delegate (bool success)
        {
            downloadProgress = success ? 1 : -1;
            if (callback != null)
                callback(success);
        });
    }

    /***** OBJECTS *****/
    /// <summary>
    /// Builds the monster's object from its members on an Animate skeleton, with a FightAnimator.
    /// Null when the body is missing or a member fails.
    /// </summary>
    public GameObject Generate()
    {
        if (body == null || body.members.Count == 0)
            return null;
        GameObject go = new GameObject(string.IsNullOrEmpty(name) ? "Monster" : name);
        Animate animate = go.AddComponent<Animate>();
        foreach (DYM_Member member in body.members)
        {
            if (!member.Generate(animate))
            {
                UnityEngine.Object.Destroy(go);
                return null;
            }
        }
        go.AddComponent<FightAnimator>();
        gameObject = go;
        return go;
    }

    /// <summary>
    /// A random opponent of preset members for the zone.
    /// </summary>
    public static DYM_Monster CreateRandomAspect(int zone)
    {
        DYM_Monster monster = new DYM_Monster("random");
        monster.name = string.Empty;
        monster.body = new DYM_Body(monster);
        monster.body.CreateRandomAspect(zone);
        return monster;
    }

    /// <summary>
    /// Makes an opponent of the zone: 4 + zone/4 points spread over the attributes (the level is
    /// that number); a plain opponent has 40% of each attribute, a strong one (boss, chest) all.
    /// </summary>
    public void Apply(int zone, bool strong)
    {
        currentZone = zone;
        attributes = new AttributesPlayer(4 + zone / 4f);
        if (!strong)
            attributes.Multiply(0.4f);
    }

    /***** DECKS *****/
    /// <summary>
    /// Wears the equipment in the slot; what was there goes back to the deck.
    /// </summary>
    public void Activate(Equipment equipment, int slot)
    {
        foreach (Equipment e in equipmentDeck)
        {
            if (e.active == slot)
                e.active = -1;
        }
        equipment.active = slot;
        equipment.isNew = false;
    }

    /// <summary>
    /// Puts the power in the slot; what was there goes back to the deck.
    /// </summary>
    public void Activate(Power power, int slot)
    {
        foreach (Power p in powerDeck)
        {
            if (p.active == slot)
                p.active = -1;
        }
        power.active = slot;
        power.isNew = false;
    }

    /// <summary>
    /// Into the deck, or into the storage while the deck is full.
    /// </summary>
    public void Add(Item item)
    {
        if (item is Equipment)
        {
            if (equipmentDeck.Count < maxEquipments)
                equipmentDeck.Add((Equipment)item);
            else
                storageEquipmentDeck.Add((Equipment)item);
        }
        else if (item is Power)
        {
            if (powerDeck.Count < maxPowers)
                powerDeck.Add((Power)item);
            else
                storagePowerDeck.Add((Power)item);
        }
    }

    public void Remove(Item item)
    {
        item.active = -1;
        if (item is Equipment)
            equipmentDeck.Remove((Equipment)item);
        else if (item is Power)
            powerDeck.Remove((Power)item);
    }

    /// <summary>
    /// Drops the stored (not worn) equipment of the category; the caller pays for it.
    /// </summary>
    public void RemoveEquipments(ITEM_CATEGORY category)
    {
        equipmentDeck.RemoveAll(e => e.active < 0 && e.category == category);
    }

    /// <summary>
    /// Drops the stored (not in a slot) powers of the category; the caller pays for them.
    /// </summary>
    public void RemovePowers(ITEM_CATEGORY category)
    {
        powerDeck.RemoveAll(p => p.active < 0 && p.category == category);
    }

    /// <summary>
    /// SORT_LEVEL: best first (category, then the sum of the stats); SORT_CATEGORY: by category;
    /// SORT_TYPE: by type.
    /// </summary>
    public void Sort(SORT_EQUIPMENT sortType)
    {
        Comparison<Equipment> comparison;
        switch (sortType)
        {
            case SORT_EQUIPMENT.SORT_CATEGORY:
                comparison = (a, b) => b.category.CompareTo(a.category);
                break;
            case SORT_EQUIPMENT.SORT_TYPE:
                comparison = (a, b) => a.type.CompareTo(b.type);
                break;
            default:
                comparison = (a, b) => a.category != b.category ? b.category.CompareTo(a.category) : b.attributes.Somme().CompareTo(a.attributes.Somme());
                break;
        }
        StableSort(equipmentDeck, comparison);
    }

    /// <summary>
    /// SORT_LEVEL: highest level first; SORT_CATEGORY: by category; SORT_TYPE: by type.
    /// </summary>
    public void Sort(SORT_POWER sortType)
    {
        Comparison<Power> comparison;
        switch (sortType)
        {
            case SORT_POWER.SORT_CATEGORY:
                comparison = (a, b) => b.category.CompareTo(a.category);
                break;
            case SORT_POWER.SORT_TYPE:
                comparison = (a, b) => a.type.CompareTo(b.type);
                break;
            default:
                comparison = (a, b) => b.level.CompareTo(a.level);
                break;
        }
        StableSort(powerDeck, comparison);
    }

    static void StableSort<T>(List<T> list, Comparison<T> comparison)
    {
        List<T> sorted = new List<T>(list);
        sorted.Sort((a, b) =>
        {
            int result = comparison(a, b);
            return result != 0 ? result : list.IndexOf(a).CompareTo(list.IndexOf(b));
        });
        list.Clear();
        list.AddRange(sorted);
    }

    /// <summary>
    /// Merges power2 into power (Power.Merge); power2 leaves the deck.
    /// </summary>
    public bool Merge(Power power, Power power2)
    {
        if (!power.Merge(power2))
            return false;
        Remove(power2);
        return true;
    }

    /// <summary>
    /// Merges every pair of stored powers of the same type and level, again until none is left.
    /// </summary>
    public void MergeAllPowers()
    {
        bool merged = true;
        while (merged)
        {
            merged = false;
            for (int i = 0; i < powerDeck.Count && !merged; i++)
            {
                for (int j = i + 1; j < powerDeck.Count && !merged; j++)
                {
                    Power a = powerDeck[i], b = powerDeck[j];
                    if (a.active < 0 && b.active < 0 && a.type == b.type)
                        merged = Merge(a, b);
                }
            }
        }
    }

    public bool HasCard(POWER_TYPE type)
    {
        return powerDeck.Exists(p => p.type == type);
    }

    /// <summary>
    /// A monster always has equipment: without any it gets a plain weapon worn on the first arm.
    /// </summary>
    public void CheckDefaultWeapon()
    {
        if (equipmentDeck.Count > 0)
            return;
        Equipment weapon = new Equipment();
        weapon.category = ITEM_CATEGORY.NORMAL;
        weapon.SetType(EQUIPMENT_TYPE.BRUTE);
        weapon.member = MEMBERS_TYPE.ARMS;
        weapon.attributes.Set(1, 0, 0, 0);
        equipmentDeck.Add(weapon);
        Activate(weapon, 2);
    }

    public int GetNbStorageCards()
    {
        return storageEquipmentDeck.Count + storagePowerDeck.Count;
    }

    /// <summary>
    /// Moves stored cards into the decks while there is room; false when none could move.
    /// </summary>
    public bool ReleaseStorageCards()
    {
        bool moved = false;
        while (storageEquipmentDeck.Count > 0 && equipmentDeck.Count < maxEquipments)
        {
            equipmentDeck.Add(storageEquipmentDeck[0]);
            storageEquipmentDeck.RemoveAt(0);
            moved = true;
        }
        while (storagePowerDeck.Count > 0 && powerDeck.Count < maxPowers)
        {
            powerDeck.Add(storagePowerDeck[0]);
            storagePowerDeck.RemoveAt(0);
            moved = true;
        }
        return moved;
    }

    /***** PRESTIGE *****/
    /// <summary>
    /// Points a revive gives: a tenth of the current zone from zone 301, none before.
    /// </summary>
    public int GetPrestigeWin()
    {
        return currentZone < PRESTIGE_ZONE ? 0 : currentZone / 10;
    }

    /// <summary>
    /// Revive: the points are won, the monster starts again at zone 1 and level 1; the best zone,
    /// the decks and the slots stay.
    /// </summary>
    public void Prestige()
    {
        prestigePoints += GetPrestigeWin();
        AchievementService.instance.Increment(Achievement.TYPE.NB_PRESTIGES);
        currentZone = 1;
        attributes = new AttributesPlayer();
        Save();
    }
}
