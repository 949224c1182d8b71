using UnityEngine;

/// <summary>
/// The player's monster against one opponent at a time. Each round is one hit of an attacker on a
/// defender.
/// </summary>
public class Fight
{
    const float CRITICAL_COEF = 2f;

    public Player player;
    Player opponent;

    public Fight(DYM_Monster monster)
    {
        player = new Player(monster);
        Player.currentPlayer = player;
    }

    /// <summary>
    /// A new opponent; the player starts the fight with full life.
    /// </summary>
    public Player InitFight(DYM_Monster monster)
    {
        opponent = new Player(monster);
        player.AffectEquipments();
        player.AffectPowers(true);
        player.currentLife = player.maxLife;
        return opponent;
    }

    /// <summary>
    /// 0 while both live, 1 when the opponent is KO (player wins), 2 when the player is KO.
    /// </summary>
    public int GetWinner()
    {
        if (opponent == null)
            return 0;
        if (!opponent.currentLife.IsPositive())
            return 1;
        if (!player.currentLife.IsPositive())
            return 2;
        return 0;
    }

    /// <summary>
    /// One hit of attacker on defender. Damage D = attacker.GetDamages(), twice on a critical hit
    /// (chance CRITICAL_HIT_DEFAULT + critical_boost), reduced by the defense: D x D / (D + defense);
    /// none on an invincible defender. The attacker heals coef_vampiric of it and takes back the
    /// defender's coef_mirror of it. attackerDamages is what the attacker lost (negative: healed),
    /// defenserDamages what the defender lost. True when the hit alone took the defender's whole
    /// life (a KO in one hit). Nothing happens when either side is KO.
    /// </summary>
    public bool PlayRound(Player attacker, Player defenser, out ff attackerDamages, out ff defenserDamages, out bool critical)
    {
        attackerDamages = 0;
        defenserDamages = 0;
        critical = false;
        if (!attacker.currentLife.IsPositive() || !defenser.currentLife.IsPositive())
            return false;

        ff damages = attacker.GetDamages();
        critical = Random.value < Parameters.CRITICAL_HIT_DEFAULT + attacker.parameters.critical_boost;
        if (critical)
            damages *= CRITICAL_COEF;
        damages = damages * damages / (damages + defenser.GetDefense());
        if (defenser.parameters.invicible)
            damages = 0;

        defenser.currentLife -= damages;
        defenserDamages = damages;

        attackerDamages = damages * defenser.parameters.coef_mirror - damages * attacker.parameters.coef_vampiric;
        attacker.currentLife -= attackerDamages;
        if (attacker.currentLife > attacker.maxLife)
            attacker.currentLife = attacker.maxLife;

        return damages >= defenser.maxLife;
    }
}
