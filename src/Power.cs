/*
 * Power is an item whose type fixes its category by enum range and makes it activable (A_ prefix)
 * or consumable (C_ prefix). Its level sets its value through a quadratic curve that reaches 1
 * from level 15. Only the type name and level are serialized, so OnDeserialize must run after
 * loading to rebuild the type, flags, category and value. Powers are rolled by GetRandom, combined
 * by Merge, timed through Activate and endTime, and spent by Action, which changes both players,
 * monster slots, the zone and the play-state UI. Descriptions, durations and prices are all
 * derived from type, value and level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Power : Item
{
    /// <summary>
    /// BONUS_ACTIVABLE and BONUS_MAGIC match the ×10 and ×16 factors Parameters.Affect2 applies to
    /// activable and fire or ice powers, so the descriptions show the real effect.
    /// </summary>
    public const float BONUS_ACTIVABLE = 10;
    public const float BONUS_MAGIC = 16;
    public const float BONUS_NORMAL = 2f;
    public const float BONUS_RARE = 4f;
    public const float BONUS_LEGENDARY = 8f;


    /// <summary>
    /// These runtime fields are not serialized; the type setter and level setter rebuild them.
    /// </summary>
    [NonSerialized]
    POWER_TYPE _type;

    [SerializeField]
    string _typeStr;

    [NonSerialized]
    bool _activable;

    [NonSerialized]
    bool _consumable;

    [NonSerialized]
    float _value;

    [SerializeField]
    int _level;

    /// <summary>
    /// -1 means the power was never activated. The power counts as activated while endTime is later
    /// than Time.time.
    /// </summary>
    [NonSerialized]
    public float endTime = -1;

    /// <summary>
    /// Sets the type before the level so that the category, flags and value are all filled in.
    /// </summary>
    public Power(POWER_TYPE type)
    {
        this.type = type;
        level = 1;
    }

    /// <summary>
    /// Leaves the type at its enum default and the level and value at 0 until the caller sets them,
    /// as GetRandom does.
    /// </summary>
    public Power()
    { }

    /// <summary>
    /// The base constructor copies the category and stamps spawnTime. The type setter then
    /// recomputes the category from the type anyway.
    /// </summary>
    public Power(Power power) : base(power)
    {
        type = power.type;
        level = power.level;
    }

    public POWER_TYPE type
    {
        get { return _type; }
        // Derives the category from the enum order: types before A_DAMAGES are NORMAL, those up to
        // A_FIRE_BALL are RARE, and the rest are LEGENDARY. Any category assigned earlier is
        // replaced.
        set
        {
            _type = value;
            _typeStr = value.ToString();
            _activable = _type.ToString().StartsWith("A_");
            _consumable = _type.ToString().StartsWith("C_");

            if (_type < POWER_TYPE.A_DAMAGES)
                category = ITEM_CATEGORY.NORMAL;
            else if (_type < POWER_TYPE.A_FIRE_BALL)
                category = ITEM_CATEGORY.RARE;
            else
                category = ITEM_CATEGORY.LEGENDARY;
        }
    }

    public bool activable { get { return _activable; } }
    public bool consumable { get { return _consumable; } }
    public bool activated { get { return endTime > Time.time; } }
    public float value { get { return _value; } }
    public int level
    {
        get { return _level; }
        set
        {
            _level = value;
            // Value by level: 0 → 0, 1 → 0.1043, 6 → 0.5448, 14 → 0.9688, and 15 or above → 1.
            _value = _level < 15 ? -0.0027f * _level * _level + 0.107f * _level : 1;
        }
    }

    public string ToJSON()
    {
        // JsonUtility writes the public and [SerializeField] fields, including inherited ones, and
        // skips the [NonSerialized] runtime fields.
        return JsonUtility.ToJson(this);
    }

    public float GetRemainingTime()
    {
        // Negative once the power has expired, and also when it was never activated (endTime -1).
        return endTime - Time.time;
    }

    public static Power GetRandom(int currentZone, ITEM_CATEGORY forcedCategory = ITEM_CATEGORY.INVALID, float luck = 1.0f)
    {
        Power item = new Power() { isNew = true, };

        //TUTORIAL FORCE TRANSFORMATION FIRST POWER
        if (forcedCategory == ITEM_CATEGORY.INVALID && !Progress.IsUnlocked(Progress.UNLOCK.POWERS, currentZone))
        {
            item.category = ITEM_CATEGORY.NORMAL;
            item.type = POWER_TYPE.P_AUTOTAP;
            item.level = 1;
            return item;
        }

        // A forced category is used only if it comes before INVALID in the enum. It only steers
        // which type range is picked, because the type setter on the next step overwrites the
        // category.
        if (forcedCategory < ITEM_CATEGORY.INVALID)
            item.category = forcedCategory;
        else
            item.category = GetRandomCategory(luck);

        item.type = GetRandomType(item.category);

        // The integer Random.Range excludes its upper bound, so the level falls in 1 to zone/500.
        // Zone 1200 gives 1 or 2, and any zone below 1000 gives 1. Levels are then capped at 6.
        item.level = UnityEngine.Random.Range(1, currentZone / 500 + 1);

        if (item.level > 6)
            item.level = 6;

        return item;
    }

    public override string ToString()
    {
        return "Power:" + type.ToString();
    }

    /// <summary>
    /// A power merges only with a different instance of the same level. The type must also match,
    /// unless either side is S_FUSION_GHOST or S_MUTATION.
    /// </summary>
    public bool IsMergeable(Power power2)
    {
        if (power2 == null)
        {
            Debug.LogError("NULL parameter");
            return false;
        }

        if (power2 == this)
            return false;

        if (_level != power2._level)
            return false;

        if (type != power2.type && type != POWER_TYPE.S_FUSION_GHOST && power2.type != POWER_TYPE.S_FUSION_GHOST && type != POWER_TYPE.S_MUTATION && power2.type != POWER_TYPE.S_MUTATION)
            return false;

        return true;
    }

    public void Activate()
    {
        if (activable == false)
            return;

        endTime = Time.time + GetDuration();
    }

    public bool Merge(Power power2)
    {
        if (IsMergeable(power2) == false)
            return false;

        // Raising the level through the setter recomputes the value, so two level 2 powers become
        // one level 3 power with value 0.2967. power2 itself is left unchanged here.
        level++;

        //Fusion ghost : le niveau de la fusion est gardé
        if (type == POWER_TYPE.S_FUSION_GHOST)
            type = power2.type;

        // A reroll happens only when exactly one side is a mutation. If both are mutations, the
        // power stays S_MUTATION. A ghost merged with a mutation has already become S_MUTATION on
        // the line above, so the XOR is false and no reroll happens.
        if (type == POWER_TYPE.S_MUTATION ^ power2.type == POWER_TYPE.S_MUTATION) //XOR
        {
            // The rolled category only picks the type range; the type setter then sets the
            // category to match that type.
            category = GetRandomCategory(Player.currentPlayer.parameters.luck_boost);
            type = GetRandomType(category);
        }

        // The tutorial step and the fusion achievement are counted only for successful merges.
        Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.FUSION);
        AchievementService.instance.Increment(Achievement.TYPE.NB_FUSION);

        return true;
    }

    /// <summary>
    /// Hides the base roll so that UNIQUE becomes LEGENDARY. NORRIS also ends up with a
    /// legendary-range type, so powers never keep UNIQUE or NORRIS.
    /// </summary>
    public static new ITEM_CATEGORY GetRandomCategory(float luck)
    {
        ITEM_CATEGORY category = Item.GetRandomCategory(luck);

        if (category == ITEM_CATEGORY.UNIQUE)
            category = ITEM_CATEGORY.LEGENDARY;

        return category;
    }

    public static POWER_TYPE GetRandomType(ITEM_CATEGORY category)
    {
        switch (category)
        {
            case ITEM_CATEGORY.NORMAL:
                // The integer Random.Range excludes its maximum, so this picks from type 0 up to
                // the type just before A_DAMAGES.
                return (POWER_TYPE)UnityEngine.Random.Range(0, (int)POWER_TYPE.A_DAMAGES);

            case ITEM_CATEGORY.RARE:
                // From A_DAMAGES up to just before A_FIRE_BALL, the first LEGENDARY type.
                return (POWER_TYPE)UnityEngine.Random.Range((int)POWER_TYPE.A_DAMAGES, (int)POWER_TYPE.A_FIRE_BALL);

            case ITEM_CATEGORY.LEGENDARY:
            case ITEM_CATEGORY.NORRIS:
            case ITEM_CATEGORY.UNIQUE:
                return (POWER_TYPE)UnityEngine.Random.Range((int)POWER_TYPE.A_FIRE_BALL, (int)POWER_TYPE.INVALID);
        }


        // Reached for INVALID or any category not handled above.
        Debug.LogError("Get random type : Invalid category ( " + category + ")");
        return POWER_TYPE.INVALID;
    }

    public void Action(Player attacker, Player defenser)
    {
        // Mana is charged at level × 10 for every type, before the switch, even for types without
        // a case. For example, a level 3 power costs 30.
        attacker.currentMana -= level * 10;

        switch (type)
        {
            case POWER_TYPE.A_LIFE_POTION:
                // Heals maxLife × value × magic_boost, capped at maxLife. At level 1 with magic 1,
                // this is 10.43% of max life.
                attacker.currentLife += attacker.maxLife * value * attacker.parameters.magic_boost;

                if (attacker.currentLife > attacker.maxLife)
                    attacker.currentLife = attacker.maxLife;
                break;

            case POWER_TYPE.C_MANA_POTION:
                // The refill to maximum happens after the level × 10 charge, so that charge has no
                // lasting effect for this type.
                attacker.currentMana = attacker.GetMaxMana();

                // For stackable consumables the level acts as a use count. Above 1 it is
                // decremented, which also recomputes value; at 1 the power is removed and the
                // powers are re-applied.
                if (level <= 1)
                {
                    attacker.monster.Remove(this);
                    attacker.AffectPowers(true);
                }
                else
                    level--;

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    if (stateplay != null)
                        stateplay.RefreshPowers();
                }
                break;

            case POWER_TYPE.A_LIFE_DRAIN:
                // Removes a share of the defender's current life equal to value: 10.43% at level
                // 1, and all of it from level 15.
                defenser.currentLife *= (1.0f - value);
                break;
                
            case POWER_TYPE.C_JUMP_10:
                if (level <= 1)
                {
                    attacker.monster.Remove(this);
                    attacker.AffectPowers(true);
                }
                else
                    level--;

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    if (stateplay != null)
                    {
                        stateplay.SetZone(attacker.monster.currentZone + 10);
                        stateplay.RefreshPowers();
                    }
                }
                break;

            case POWER_TYPE.C_BACK_100:
                if (level <= 1)
                {
                    attacker.monster.Remove(this);
                    attacker.AffectPowers(true);
                }
                else
                    level--;

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    if (stateplay != null)
                    {
                        stateplay.SetZone(attacker.monster.currentZone - 100);
                        stateplay.RefreshPowers();
                    }
                }
                break;
            case POWER_TYPE.C_RESET:
                if (level <= 1)
                {
                    attacker.monster.Remove(this);
                    attacker.AffectPowers(true);
                }
                else
                    level--;

                // The attribute reset runs after the use is counted. Equipment is then re-applied
                // so its bonuses rebuild on the cleared attributes.
                attacker.monster.attributes.Reset();
                attacker.AffectEquipments();

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    stateplay?.upgradeMenuController.Refresh();
                }
                break;
            case POWER_TYPE.C_KILL:
                if (level <= 1)
                {
                    attacker.monster.Remove(this);
                    attacker.AffectPowers(true);
                }
                else
                    level--;

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    if (stateplay != null)
                    {
                        stateplay.SetZone(attacker.monster.currentZone + 1);
                        stateplay.RefreshPowers();
                    }
                }
                break;

            case POWER_TYPE.C_ATTRIBUTES:
                if (level <= 1)
                {
                    attacker.monster.Remove(this);
                    attacker.AffectPowers(true);
                }
                else
                    level--;

                attacker.monster.attributes.pointsToDistribute++;

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    if (stateplay != null)
                    {
                        stateplay.upgradeMenuAttributes.Refresh();
                        stateplay.RefreshPowers();
                    }
                }
                break;

            case POWER_TYPE.C_GEMS:
                // Pays half of GetPrice and removes the whole power at once, whatever its level.
                Data.user.Earn(GetPrice() / 2);
                attacker.monster.Remove(this);
                attacker.AffectPowers(true);
                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    stateplay?.RefreshPowers();
                    stateplay?.upgradeMenuController.RefreshGems(true);
                }
                break;

            case POWER_TYPE.C_EQU_SLOT:
                // Adds as many equipment slots as the power's level, then removes the whole power.
                attacker.monster.maxEquipments += level;
                attacker.monster.Remove(this);
                attacker.AffectPowers(true);

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    stateplay?.RefreshPowers();
                }
                break;

            case POWER_TYPE.C_POWER_SLOT:
                // Adds as many power slots as the power's level, then removes the whole power.
                attacker.monster.maxPowers += level;
                attacker.monster.Remove(this);
                attacker.AffectPowers(true);

                {
                    StatePlay stateplay = StateMachine.GetProcess<StatePlay>();
                    stateplay?.RefreshPowers();
                }
                break;
        }

    }

    /// <summary>
    /// Repeats the level setter's curve; both must use the same formula for loaded and built powers
    /// to agree.
    /// </summary>
    public static float GetDefaultValue(int level)
    {
        return level < 15 ? -0.0027f * level * level + 0.107f * level : 1;
    }

    /// <summary>
    /// Goes through the type setter so that the flags and category are rebuilt from the stored
    /// name, then restores the value from the level.
    /// </summary>
    public void OnDeserialize()
    {
        type = GetPower(_typeStr);
        _value = GetDefaultValue(_level);
    }

    /// <summary>
    /// Scans each enum value from P_AUTOTAP up to INVALID and compares names. A name with no match
    /// yields INVALID.
    /// </summary>
    public static POWER_TYPE GetPower(string powerStr)
    {
        for (POWER_TYPE p = POWER_TYPE.P_AUTOTAP; p < POWER_TYPE.INVALID; p++)
        {
            if (p.ToString().CompareTo(powerStr) == 0)
                return p;
        }

        return POWER_TYPE.INVALID;
    }

    public override string GetName()
    {
        return Local.Get(type.ToString());
    }

    /// <summary>
    /// Builds a prefix from the activable and consumable flags. It then fills the localized
    /// D_&lt;type&gt; text with a value string and, for some types, a duration; durationStr stays
    /// null otherwise.
    /// </summary>
    public override string GetDescription()
    {
        string valStr = null;
        string durationStr = null;
        string prefix = string.Empty;

        if (activable)
            prefix = "<color=blue>Activable:</color> ";
        if (consumable)
            prefix += "<color=red>Consumable:</color> ";

        switch (type)
        {
            case POWER_TYPE.P_AUTOTAP:
                // Shown as taps per second.
                valStr = (value * Parameters.MAX_AUTOTAP_PER_SECOND).ToString("0.00");
                break;

            case POWER_TYPE.A_DAMAGES:
            case POWER_TYPE.A_XP:
            case POWER_TYPE.A_DEFENSE:
            case POWER_TYPE.A_LIFE:
                // Uses the same ×10 as Affect2, so level 1 reads 104%.
                valStr = (value * BONUS_ACTIVABLE).ToString("0%");
                durationStr = GetDuration().ToString();
                break;

            case POWER_TYPE.A_FRENZY:
            case POWER_TYPE.A_INVICIBLE:
            case POWER_TYPE.A_FREEZE:
                // For these types the description shows the duration as GetDuration counts it:
                // value times 30 for frenzy, 20 for invincible and freeze.
                valStr = (value * (type == POWER_TYPE.A_FRENZY ? 30 : 20)).ToString("0.00");
                break;


            case POWER_TYPE.P_DAMAGES2:
            case POWER_TYPE.P_DEFENSE2:
            case POWER_TYPE.P_LIFE2:
                valStr = (value * 4).ToString("0%");
                break;

            case POWER_TYPE.P_DAMAGES3:
            case POWER_TYPE.P_DEFENSE3:
            case POWER_TYPE.P_LIFE3:
                valStr = (value * 8).ToString("0%");
                break;

            case POWER_TYPE.A_FIRE_BALL:
            case POWER_TYPE.A_ICE_BALL:
                valStr = (value * BONUS_MAGIC).ToString("0%");
                durationStr = GetDuration().ToString();
                break;

            case POWER_TYPE.P_CRITICAL:
                valStr = (value * 0.4f).ToString("0%");
                break;

            case POWER_TYPE.C_GEMS:
                // Shows the gem reward, which is half the price, matching what Action pays.
                valStr = (GetPrice() / 2).ToString();
                break;
            case POWER_TYPE.C_MANA_POTION:
            case POWER_TYPE.C_KILL:
            case POWER_TYPE.C_POWER_SLOT:
            case POWER_TYPE.C_EQU_SLOT:
            case POWER_TYPE.C_ATTRIBUTES:
            case POWER_TYPE.C_BACK_100:
            case POWER_TYPE.C_RESET:
            case POWER_TYPE.C_JUMP_10:
                // For these consumables the level is the shown amount, which is the number of uses
                // or slots.
                valStr = level.ToString();
                break;
            default:
                // Any other type shows its raw value as a percent, so level 1 reads 10%.
                valStr = value.ToString("0%");
                break;
        }

        return prefix + Local.Get("D_" + type.ToString(), valStr, durationStr);
    }

    /// <summary>
    /// Durations are in seconds and truncated to int. For example, A_XP at level 1 lasts
    /// (int)(0.1043 × 180) = 18. Types without a case return 0, so Activate sets endTime to now and
    /// activated stays false.
    /// </summary>
    public int GetDuration()
    {
        switch (type)
        {
            case POWER_TYPE.A_INVICIBLE:
            case POWER_TYPE.A_FREEZE:
                return (int)(value * 20);

            case POWER_TYPE.A_DAMAGES:
            case POWER_TYPE.A_DEFENSE:
            case POWER_TYPE.A_LIFE:
                return (int)(value * 35);

            case POWER_TYPE.A_MIRROR:
            case POWER_TYPE.A_FRENZY:
                return (int)(value * 30);

            case POWER_TYPE.A_XP:
                return (int)(value * 180);

            case POWER_TYPE.A_FIRE_BALL:
            case POWER_TYPE.A_ICE_BALL:
                return (int)(value * 40);

            case POWER_TYPE.A_LIFE_DRAIN:
                return 5;
        }

        return 0;
    }

    /// <summary>
    /// The price is 1.5 × ratio × 1.5^(level − 1), truncated. A rare level 3 power costs 1.5 × 50 ×
    /// 2.25 = 168, and a level 1 P_AUTOTAP, whose ratio is BONUS_ACTIVABLE, costs 15.
    /// </summary>
    public override int GetPrice()
    {
        float ratio;

        switch (category)
        {
            case ITEM_CATEGORY.NORMAL:
                ratio = 30f;
                break;
            case ITEM_CATEGORY.RARE:
                ratio = 50f;
                break;
            case ITEM_CATEGORY.LEGENDARY:
                ratio = 90f;
                break;

            default:
                ratio = 30f;
                break;
        }

        if (type == POWER_TYPE.P_AUTOTAP)
            ratio = BONUS_ACTIVABLE;

        return (int)(1.5f * ratio * Mathf.Pow(1.5f, (level - 1)));
    }
}
