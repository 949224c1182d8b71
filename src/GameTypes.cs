/// <summary>
/// Parts of a monster. BODY to LEGS are the drawn parts (loops run BODY..LEGS, tabs index 0..3);
/// FULL_BODY is the one part of a monster made from a photo.
/// </summary>
public enum MEMBERS_TYPE {
   BODY = 0,
   HEAD = 1,
   ARMS = 2,
   LEGS = 3,
   FULL_BODY = 4,
   MAX = 5,
}

/// <summary>
/// Flags of the stats an equipment gives (strength 1, mana 2, defense 4, life 8), as
/// Equipment.UpdateCategory builds them; 17 to 36 are the unique items. Card art is
/// Resources cards/equipments/NAME.
/// </summary>
public enum EQUIPMENT_TYPE {
   BRUTE = 1,
   MAGICIAN = 2,
   ATTACKER = 3,
   PROTECTOR = 4,
   KNIGHT = 5,
   MONK = 6,
   PALADIN = 7,
   FARMER = 8,
   BARBARIAN = 9,
   PRIEST = 10,
   BERSERKER = 11,
   TANK = 12,
   KING = 13,
   SORCERER = 14,
   CHUCK_NORRIS = 15,
   INVALID = 16,
   UNIQUE_ACHILLE = 17,
   UNIQUE_AZOTH = 18,
   UNIQUE_BALMUNG = 19,
   UNIQUE_BLUTGANG = 20,
   UNIQUE_DURANDAL = 21,
   UNIQUE_EXCALIBUR = 22,
   UNIQUE_GALAAD = 23,
   UNIQUE_GUNGNIR = 24,
   UNIQUE_HERMES = 25,
   UNIQUE_KAVACHA = 26,
   UNIQUE_KUNEE = 27,
   UNIQUE_MASAMUNE = 28,
   UNIQUE_MJOLLNIR = 29,
   UNIQUE_OMPHALOS = 30,
   UNIQUE_PARASHU = 31,
   UNIQUE_ROSTAM = 32,
   UNIQUE_ASCALON = 33,
   UNIQUE_THYRSE = 34,
   UNIQUE_VIDAR = 35,
   UNIQUE_ANGURVADEL = 36,
}

/// <summary>
/// NORMAL to NORRIS follow the number of stats of an equipment minus one (UpdateCategory); the
/// card sprite arrays of Game are indexed by it.
/// </summary>
public enum ITEM_CATEGORY {
   NORMAL = 0,
   RARE = 1,
   LEGENDARY = 2,
   NORRIS = 3,
   UNIQUE = 4,
   INVALID = 5,
}

/// <summary>
/// Tiers by position (Power.type): before A_DAMAGES NORMAL, up to A_FIRE_BALL RARE, then LEGENDARY
/// up to INVALID. P_ passive while in a slot, A_ activable for a time, C_ consumable, S_ special
/// for merges. Card art is Resources cards/powers/NAME.
/// </summary>
public enum POWER_TYPE {
   P_AUTOTAP = 0,
   P_DAMAGES,
   P_DEFENSE,
   P_LIFE,
   P_MAGIC,
   P_MANA,
   P_MANA_MAX,
   P_XP,
   P_LUCK_CAT,
   P_LUCK_POWER,
   P_LUCK_EQU,
   A_LIFE_POTION,
   C_MANA_POTION,
   C_GEMS,

   A_DAMAGES,
   P_DAMAGES2,
   P_DEFENSE2,
   P_LIFE2,
   P_CRITICAL,
   P_VAMPIRIC,
   A_FRENZY,
   A_DEFENSE,
   A_LIFE,
   A_XP,
   A_MIRROR,
   C_KILL,
   C_JUMP_10,
   C_BACK_100,
   C_EQU_SLOT,
   C_POWER_SLOT,
   C_ATTRIBUTES,
   S_FUSION_GHOST,

   A_FIRE_BALL,
   A_ICE_BALL,
   P_DAMAGES3,
   P_DEFENSE3,
   P_LIFE3,
   P_RESURRECT,
   A_INVICIBLE,
   A_FREEZE,
   A_LIFE_DRAIN,
   C_RESET,
   S_MUTATION,

   INVALID,
}

/// <summary>
/// Daily rewards; CellDailyReward's sprites are indexed by it.
/// </summary>
public enum REWARD_TYPE {
   GEMS = 0,
   EQUIPMENT_RARE_CARD = 1,
   EQUIPMENT_LEGENDARY_CARD = 2,
   EQUIPMENT_UNIQUE_CARD = 3,
   POWER_RARE_CARD = 4,
   POWER_LEGENDARY_CARD = 5,
}

/// <summary>
/// Sort orders of the equipment deck, cycled by the sort button up to COUNT (DYM_Monster.Sort).
/// </summary>
public enum SORT_EQUIPMENT {
   SORT_LEVEL = 0,
   SORT_CATEGORY = 1,
   SORT_TYPE = 2,
   COUNT = 3,
}

/// <summary>
/// Sort orders of the power deck, cycled by the sort button up to COUNT (DYM_Monster.Sort).
/// </summary>
public enum SORT_POWER {
   SORT_LEVEL = 0,
   SORT_CATEGORY = 1,
   SORT_TYPE = 2,
   COUNT = 3,
}

public partial class Tutorial {
   /// <summary>
   /// One-time hints.
   /// </summary>
   public enum TUTORIAL_TYPE {
      ATTRIBUTES_PANEL,
      CLICK_ON_FORCE,
      EQUIPMENT_ACTIVATE,
      POWER_ACTIVATE,
      FUSION,
      BROWSE,
      SKELETON,
      DO_CROP,
      BRIGHTNESS,
   }
}
