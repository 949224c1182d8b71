/// <summary>
/// Integer enums naming attribute kinds, attribute owners, cell display states and daily offer
/// kinds, each numbered from zero.
/// </summary>
public enum ATTRIBUTES {
   STRENGTH = 0,
   MANA = 1,
   DEFENSE = 2,
   LIFE = 3,
}

public enum ATTRIBUTES_TYPE {
   MONSTER = 0,
   ITEM = 1,
}

public enum CELL_SHOW {
   SHOW = 0,
   CLAIM = 1,
   HIDE = 2,
   NO_CARD = 3,
   C100 = 4,
}

public enum DAILYOFFER_TYPE {
   POWER = 0,
   EQUIPMENT = 1,
   COUNT = 2,
   INVALID = 3,
}
