using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A monster in a fight: its attributes with the worn equipment, the parameters of its active
/// powers, and its life and mana.
/// </summary>
public class Player
{
    public static Player currentPlayer;

    const float LIFE_PER_POINT = 10f;
    const float MANA_PER_POINT = 10f;

    public DYM_Monster monster;
    public Parameters parameters = new Parameters();
    // The monster's attributes plus its worn equipment.
    public Attributes attributes;

    public ff currentLife;
    public ff maxLife;

    // Slots (Item.active): equipment head 0, body 1, arms 2-3, legs 4-5; powers 0-4.
    public Equipment[] equipmentDeckActive = new Equipment[6];
    public Power[] powerDeckActive = new Power[5];

    int _currentMana;

    public Player(DYM_Monster monster)
    {
        this.monster = monster;
        AffectEquipments();
        AffectPowers(true);
        currentLife = maxLife;
        currentMana = GetMaxMana();
    }

    /// <summary>
    /// Kept between 0 and GetMaxMana().
    /// </summary>
    public int currentMana
    {
        get { return _currentMana; }
        set { _currentMana = Mathf.Clamp(value, 0, GetMaxMana()); }
    }

    /// <summary>
    /// Rebuilds the worn slots from each equipment's active, then the attributes: the monster's,
    /// plus the worn equipment, plus the set bonus (each piece of a type worn va &gt; 1 times adds
    /// Equipment.GetBonus(type) x its stats' sum x (va-1)/5), then times the unique items.
    /// </summary>
    public void AffectEquipments()
    {
        for (int i = 0; i < equipmentDeckActive.Length; i++)
            equipmentDeckActive[i] = null;
        foreach (Equipment equipment in monster.equipmentDeck)
        {
            if (equipment.active >= 0 && equipment.active < equipmentDeckActive.Length)
                equipmentDeckActive[equipment.active] = equipment;
        }

        attributes = new Attributes(monster.attributes);
        Dictionary<EQUIPMENT_TYPE, int> sets = new Dictionary<EQUIPMENT_TYPE, int>();
        foreach (Equipment equipment in equipmentDeckActive)
        {
            if (equipment == null || equipment.IsUnique())
                continue;
            attributes.Affect(equipment);
            int count;
            sets.TryGetValue(equipment.type, out count);
            sets[equipment.type] = count + 1;
        }
        foreach (Equipment equipment in equipmentDeckActive)
        {
            if (equipment != null && !equipment.IsUnique() && sets[equipment.type] > 1)
                attributes.Add(Equipment.GetBonus(equipment.type), equipment.attributes.Somme() * (sets[equipment.type] - 1) / 5f);
        }
        foreach (Equipment equipment in equipmentDeckActive)
        {
            if (equipment != null && equipment.IsUnique())
                attributes.Affect(equipment);
        }
        RefreshLife();
    }

    /// <summary>
    /// With refreshActive, rebuilds the power slots from each power's active; then the parameters
    /// again from the powers in the slots (Parameters.Affect1 for all, then Affect2).
    /// </summary>
    public void AffectPowers(bool refreshActive)
    {
        if (refreshActive)
        {
            for (int i = 0; i < powerDeckActive.Length; i++)
                powerDeckActive[i] = null;
            foreach (Power power in monster.powerDeck)
            {
                if (power.active >= 0 && power.active < powerDeckActive.Length)
                    powerDeckActive[power.active] = power;
            }
        }

        parameters = new Parameters();
        foreach (Power power in powerDeckActive)
            parameters.Affect1(power);
        foreach (Power power in powerDeckActive)
            parameters.Affect2(power);
        RefreshLife();
        currentMana = currentMana;
    }

    void RefreshLife()
    {
        maxLife = GetMaxLife();
        if (currentLife > maxLife)
            currentLife = maxLife;
    }

    /// <summary>
    /// Damage of a hit: strength x strength_boost x damages_boost.
    /// </summary>
    public ff GetDamages()
    {
        return (ff)attributes.strength * parameters.strength_boost * parameters.damages_boost;
    }

    /// <summary>
    /// defense x defense_boost.
    /// </summary>
    public float GetDefense()
    {
        return attributes.defense * parameters.defense_boost;
    }

    /// <summary>
    /// 10 per life point, x life_boost.
    /// </summary>
    public ff GetMaxLife()
    {
        return (ff)(LIFE_PER_POINT * attributes.life) * parameters.life_boost;
    }

    /// <summary>
    /// 10 per mana point plus 10, x mana_boost.
    /// </summary>
    public int GetMaxMana()
    {
        return (int)(MANA_PER_POINT * (1 + attributes.mana) * parameters.mana_boost);
    }

    /// <summary>
    /// 6 per mana point plus 12, x manaRegeneration.
    /// </summary>
    public int GetManaRegenerationByMinute()
    {
        return (int)(6 * (2 + attributes.mana) * parameters.manaRegeneration);
    }

    /// <summary>
    /// A power drops after a KO with probability POWER_SPAWN_DEFAULT x power_spawn.
    /// </summary>
    public bool LuckGainPower()
    {
        return Random.value < Parameters.POWER_SPAWN_DEFAULT * parameters.power_spawn;
    }

    public bool LuckGainEquipment()
    {
        return Random.value < Parameters.EQUIPMENT_SPAWN_DEFAULT * parameters.equipment_spawn;
    }

    /// <summary>
    /// A new power for the zone (category from luck unless given), shown and added to the deck or
    /// the storage.
    /// </summary>
    public Item GenerateNewPower(ITEM_CATEGORY category = ITEM_CATEGORY.INVALID)
    {
        Power power = Power.GetRandom(monster.currentZone, category, parameters.luck_boost);
        Win(power);
        AchievementService.instance.Increment(Achievement.TYPE.NB_POWERS);
        return power;
    }

    public Item GenerateNewEquipment(ITEM_CATEGORY category = ITEM_CATEGORY.INVALID)
    {
        Equipment equipment = Equipment.GetRandom(monster.currentZone, parameters.luck_boost, category);
        Win(equipment);
        AchievementService.instance.Increment(Achievement.TYPE.NB_EQUIPMENTS);
        return equipment;
    }

    void Win(Item item)
    {
        // Shown before it is added: the reward screen skips an item whose deck is already full.
        Game.instance.rewardScreen.ShowReward(item);
        monster.Add(item);
        Game.instance.rewardScreen.RefreshStorage();
        if (item.category >= ITEM_CATEGORY.LEGENDARY && item.category < ITEM_CATEGORY.INVALID)
            AchievementService.instance.Increment(Achievement.TYPE.NB_LEGENDARY_FOUND);
        Data.user.localSaveRequest = true;
    }
}
