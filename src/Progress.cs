/// <summary>
/// What the player's best zone opens, in the order the game opens it. Prestige itself asks for zone
/// 301 (UpgradeMenuPrestige); its screen opens earlier so the goal can be seen.
/// </summary>
public static class Progress
{
    public enum UNLOCK
    {
        ATTRIBUTE_SCREEN,
        ATTRIBUTE_LIFE,
        EQUIPMENTS_SCREEN,
        ATTRIBUTE_DEFENSE,
        POWERS_AUTOTAP,
        ATTRIBUTE_MANA,
        POWERS,
        SHOP_SCREEN,
        PRESTIGE_SCREEN
    }

    // Zone reached for each UNLOCK, same order as the enum.
    static readonly int[] ZONES = { 2, 5, 10, 15, 20, 25, 30, 50, 100 };

    public static bool IsUnlocked(UNLOCK unlock, int maxZone)
    {
        return maxZone >= ZONES[(int)unlock];
    }
}
