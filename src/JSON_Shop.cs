using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The shop's special offers for the current player's monster, saved in the cache folder
/// (shop_id.json) with the time they were drawn; they can be redrawn UpgradeMenuShop.REFRESH_DELAY
/// seconds later.
/// </summary>
[Serializable]
public class JSON_Shop
{
    const int NB_OFFERS = 3;

    public string refreshDate = string.Empty;

    // JsonUtility keeps no subclass in a List<Item>, so the offers are saved by kind.
    public List<Equipment> equipments = new List<Equipment>();
    public List<Power> powers = new List<Power>();

    [NonSerialized]
    public List<Item> offers = new List<Item>();

    string GetFilename()
    {
        return Data.cacheDirectory + "shop_" + Player.currentPlayer.monster.id + ".json";
    }

    public bool Load()
    {
        if (!File.Exists(GetFilename()))
            return false;
        try
        {
            JsonUtility.FromJsonOverwrite(File.ReadAllText(GetFilename()), this);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not read the shop: " + e.Message);
            return false;
        }
        offers = new List<Item>();
        offers.AddRange(equipments);
        foreach (Power power in powers)
        {
            power.OnDeserialize();
            offers.Add(power);
        }
        return true;
    }

    public void Save()
    {
        equipments = new List<Equipment>();
        powers = new List<Power>();
        foreach (Item item in offers)
        {
            if (item is Equipment)
                equipments.Add((Equipment)item);
            else if (item is Power)
                powers.Add((Power)item);
        }
        File.WriteAllText(GetFilename(), JsonUtility.ToJson(this));
    }

    /// <summary>
    /// Draws new offers for the monster's best zone and restarts the refresh time.
    /// </summary>
    public void Generate()
    {
        Player player = Player.currentPlayer;
        offers = new List<Item>();
        for (int i = 0; i < NB_OFFERS; i++)
        {
            DAILYOFFER_TYPE type = (DAILYOFFER_TYPE)UnityEngine.Random.Range(0, (int)DAILYOFFER_TYPE.COUNT);
            if (type == DAILYOFFER_TYPE.POWER)
                offers.Add(Power.GetRandom(player.monster.maxZone, ITEM_CATEGORY.INVALID, player.parameters.luck_boost));
            else
                offers.Add(Equipment.GetRandom(player.monster.maxZone, player.parameters.luck_boost));
        }
        refreshDate = DateTime.Now.ToString("o");
        Save();
    }

    /// <summary>
    /// Seconds left before the offers can be redrawn; negative once they can.
    /// </summary>
    public float GetRemainingTime()
    {
        DateTime date;
        if (!DateTime.TryParse(refreshDate, null, System.Globalization.DateTimeStyles.RoundtripKind, out date))
            return -1f;
        return (float)(date.AddSeconds(UpgradeMenuShop.REFRESH_DELAY) - DateTime.Now).TotalSeconds;
    }
}
