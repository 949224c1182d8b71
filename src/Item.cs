/*
 * Defines an abstract serializable item base with a rarity category, a luck-scaled random category
 * roll, a colored rarity label and a per-category base price. It also defines Parameters, a bag of
 * player stat multipliers and flags. Parameters starts from neutral values, and Affect1 and
 * Affect2 add each power's value into the matching field. Every call adds to the totals, so the
 * result depends on how many times each power is applied. Affect2 reads magic_boost for fire and
 * ice balls, so Affect1 must run before Affect2 for those to see the boosted magic.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class Item
{
    /// <summary>
    /// The thresholds are checked in ascending order, so each category gets the band from the
    /// previous threshold up to its own. With luck 1 the odds are NORRIS 0.1%, UNIQUE 0.03%,
    /// LEGENDARY 1.87%, RARE 8% and NORMAL 90%.
    /// </summary>
    const float NORRIS_THRESHOLD = 0.001f;
    const float UNIQUE_THRESHOLD = 0.0013f;
    const float LEGENDARY_THRESHOLD = 0.02f;
    const float RARE_THRESHOLD = .10f;

    public const int RATIO_BUY_SOLD = 10;

    public ITEM_CATEGORY category;

    [NonSerialized]
    public bool isNew = false;

    /// <summary>
    /// The default constructor sets this to -1, and the copy constructor copies it.
    /// </summary>
    public int active;

    public abstract string GetName();
    public abstract string GetDescription();

    [NonSerialized]
    public float spawnTime = -1;

    public Item()
    {
        category = ITEM_CATEGORY.INVALID;
        active = -1;
    }



    /// <summary>
    /// Copies the category and active but not isNew, and records the moment of the copy as the
    /// spawn time.
    /// </summary>
    public Item(Item item)
    {
        category = item.category;
        active = item.active;
        spawnTime = Time.time;
    }

    /// <summary>
    /// Dividing the roll by luck shrinks it, which pushes it under the rarer thresholds. With luck
    /// 2, NORRIS needs a raw roll below 0.002 (0.2%). Luck 0 gives Infinity, or NaN for a zero
    /// roll, and both fall through to NORMAL. Negative luck makes val negative or zero, so the
    /// result is always NORRIS.
    /// </summary>
    public static ITEM_CATEGORY GetRandomCategory(float luck)
    {
        float val = UnityEngine.Random.value / luck;

        if (val < NORRIS_THRESHOLD)
            return ITEM_CATEGORY.NORRIS;

        if (val < UNIQUE_THRESHOLD)
            return ITEM_CATEGORY.UNIQUE;

        if (val < LEGENDARY_THRESHOLD)
            return ITEM_CATEGORY.LEGENDARY;

        if (val < RARE_THRESHOLD)
            return ITEM_CATEGORY.RARE;

        return ITEM_CATEGORY.NORMAL;
    }

    public override string ToString()
    {
        return "Item:" + category;
    }

    /// <summary>
    /// Returns a rich-text colored label. NORMAL yields an empty string so nothing is shown, and
    /// any other unlisted value yields the plain text INVALID.
    /// </summary>
    public string GetCategory()
    {
        switch (category)
        {
            case ITEM_CATEGORY.NORMAL:
                return string.Empty;
            case ITEM_CATEGORY.RARE:
                return "<color=red>RARE</color>";
            case ITEM_CATEGORY.LEGENDARY:
                return "<color=blue>LEGENDARY</color>";
            case ITEM_CATEGORY.NORRIS:
                return "<color=MAGENTA>CHUCK NORRIS</color>";
            case ITEM_CATEGORY.UNIQUE:
                return "<color=#EAAA00>UNIQUE</color>";
            default:
                return "INVALID";
        }
    }

    /// <summary>
    /// Base price table, which Power overrides. Categories not listed are priced like NORMAL.
    /// </summary>
    public virtual int GetPrice()
    {
        switch (category)
        {
            case ITEM_CATEGORY.NORMAL:
                return 30;
            case ITEM_CATEGORY.RARE:
                return 60;
            case ITEM_CATEGORY.LEGENDARY:
                return 120;
            case ITEM_CATEGORY.NORRIS:
                return 1000;
            case ITEM_CATEGORY.UNIQUE:
                return 2000;
            default:
                return 30;
        }
    }
}

/// <summary>
/// Multipliers start at 1 and additive coefficients and chances start at 0, so an instance with no
/// powers applied leaves stats unchanged.
/// </summary>
[Serializable]
public class Parameters
{
    //Defaults
    public const float POWER_SPAWN_DEFAULT = 0.01f;
    public const float EQUIPMENT_SPAWN_DEFAULT = 0.01f;
    public const float CRITICAL_HIT_DEFAULT = 0.01f;
    public const float MAX_AUTOTAP_PER_SECOND = 15.0f;

    //Parameters
    public float power_spawn;
    public float equipment_spawn;
    public float luck_boost;      //initial = 1, +luck
    public float damages_boost;   //Augmente les dommages
    public float magic_boost;     //Augmente la portée magique
    public float mana_boost;      //Mana max
    public float xp_boost;        //Augmente les gains d'xp
    public float strength_boost;  //Augmente les dommages
    public float defense_boost;   //Augmente la défense
    public float life_boost;
    public float critical_boost;

    /// <summary>
    /// Holds auto taps per second. Passive autotap keeps it within 0 to MAX_AUTOTAP_PER_SECOND,
    /// while an active frenzy sets it above that cap.
    /// </summary>
    public float coef_autoTapSpeed;
    public float coef_resurrect;
    public float coef_vampiric;
    public float coef_mirror;

    public float manaRegeneration;

    public bool invicible;
    public bool freeze;

    public Parameters()
    {
        power_spawn = 1.0f;
        equipment_spawn = 1.0f;
        damages_boost = 1.0f;
        magic_boost = 1.0f;
        mana_boost = 1.0f;
        xp_boost = 1.0f;
        strength_boost = 1.0f;
        defense_boost = 1.0f;
        life_boost = 1.0f;
        luck_boost = 1.0f;
        critical_boost = 0.0f;
        manaRegeneration = 1.0f;

        coef_autoTapSpeed = 0.0f;
        coef_resurrect = 0.0f;
        coef_vampiric = 0.0f;
        coef_mirror = 0.0f;

        invicible = false;
        freeze = false;
    }

    /// <summary>
    /// Applies only P_MAGIC. Null and every other type leave the instance unchanged.
    /// </summary>
    public void Affect1(Power power)
    {
        if (power == null)
            return;

        switch (power.type)
        {
            case POWER_TYPE.P_MAGIC:
                magic_boost += power.value;
            break;
        }
    }



    /// <summary>
    /// Null and types without a case (including P_MAGIC) change nothing. Passive types add their
    /// value, the 2 and 3 variants add 4 and 8 times it, and A_ types add only while activated. For
    /// example, a level 1 power has value 0.1043, so P_DAMAGES2 adds 0.4172 to damages_boost.
    /// </summary>
    public void Affect2(Power power)
    {
        if (power == null)
            return;

        switch (power.type)
        {
            case POWER_TYPE.P_AUTOTAP:
                // At level 1, this adds 0.1043 × 15 = 1.5645 taps per second. The clamp keeps the
                // sum of several autotap powers at 15 or less.
                coef_autoTapSpeed += power.value * MAX_AUTOTAP_PER_SECOND;
                coef_autoTapSpeed = Mathf.Clamp(coef_autoTapSpeed, 0.0f, MAX_AUTOTAP_PER_SECOND);
                break;

        case POWER_TYPE.P_DAMAGES:
            damages_boost += power.value;
            break;

            case POWER_TYPE.P_DAMAGES2:
                damages_boost += power.value * 4;
                break;

            case POWER_TYPE.P_DAMAGES3:
                damages_boost += power.value * 8;
                break;

            case POWER_TYPE.A_FIRE_BALL:
            case POWER_TYPE.A_ICE_BALL:
                if (power.activated)
                    damages_boost += magic_boost * power.value * 16;
                break;

            case POWER_TYPE.P_MANA:
                manaRegeneration += power.value;
                break;

            case POWER_TYPE.P_MANA_MAX:
                mana_boost += power.value;
                break;

            case POWER_TYPE.P_XP:
                xp_boost += power.value;
                break;

            case POWER_TYPE.P_DEFENSE:
                defense_boost += power.value;
                break;

            case POWER_TYPE.P_DEFENSE2:
                defense_boost += power.value * 4;
                break;

            case POWER_TYPE.P_DEFENSE3:
                defense_boost += power.value * 8;
                break;

            case POWER_TYPE.P_VAMPIRIC:
                coef_vampiric += power.value;
                break;

            case POWER_TYPE.P_LIFE:
                life_boost += power.value;
                break;

            case POWER_TYPE.P_LIFE2:
                life_boost += power.value * 4;
                break;

            case POWER_TYPE.P_LIFE3:
                life_boost += power.value * 8;
                break;

            case POWER_TYPE.P_CRITICAL:
                // Critical chance grows by only 0.4 of the value; level 1 gives about 4.2%.
                critical_boost += power.value * 0.4f;
                break;

            case POWER_TYPE.P_LUCK_CAT:
                luck_boost += power.value;
                break;

            case POWER_TYPE.P_LUCK_POWER:
                power_spawn += power.value;
                break;

            case POWER_TYPE.P_LUCK_EQU:
                equipment_spawn += power.value;
                break;

            case POWER_TYPE.P_RESURRECT:
                coef_resurrect += power.value;
                break;

            case POWER_TYPE.A_DAMAGES:
                if (power.activated)
                    damages_boost += power.value * 10;
                break;

            case POWER_TYPE.A_FRENZY:
                if (power.activated)
                   coef_autoTapSpeed = 22.5f;
                break;

            case POWER_TYPE.A_INVICIBLE:
                if (power.activated)
                    invicible = true;
                break;

            case POWER_TYPE.A_FREEZE:
                if (power.activated)
                    freeze = true;
                break;

            case POWER_TYPE.A_XP:
                if (power.activated)
                    xp_boost += power.value * 10;
                break;

            case POWER_TYPE.A_DEFENSE:
                if (power.activated)
                    defense_boost += power.value * 10;
                break;

            case POWER_TYPE.A_LIFE:
                if (power.activated)
                    life_boost += power.value * 10;
                break;

            case POWER_TYPE.A_MIRROR:
                if (power.activated)
                    coef_mirror += power.value;
                break;
        }
    }
}
