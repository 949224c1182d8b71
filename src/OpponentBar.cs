/*
 * Shows a player's life bar, life number and level. Init stores the player, and Refresh, which
 * needs it, redraws.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpponentBar : MonoBehaviour {
	public Image imageBarLife;
	public Text textLevel;
	public Text textLife;

	protected Player player;

	public void Init(Player player) {
		this.player = player;

		Refresh();
	}

	public void Refresh() {
		// The life ratio is divided in ff, then converted to float.
		imageBarLife.fillAmount = player.currentLife / player.maxLife;
        // Life that is not positive is shown as 0.
        if (player.currentLife.IsPositive())
            textLife.text = player.currentLife.ToString();
        else
            textLife.text = "0";
        textLevel.text = player.monster.attributes.level.ToString();
	}
}
