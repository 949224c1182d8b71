/*
 * Writes a player's localized stat labels and their current damage, defense and max life. Defense
 * shows two decimals, and debug mode also prints the raw attributes.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatSection : MonoBehaviour {
	public Text textDamages;
	public Text textDefense;
	public Text textLife;

	public Text textDamagesValue;
	public Text textDefenseValue;
	public Text textLifeValue;

    public Text text_attribs;

	public void Refresh(Player player) {
		// A null player leaves the previous values on screen.
		if (player == null)
			return;

		textDamages.text = Local.Get("DAMAGES");
		textDefense.text = Local.Get("Defense");
		textLife.text = Local.Get("Life");
		textDamagesValue.text = player.GetDamages().ToString();
		textDefenseValue.text = player.GetDefense().ToString("0.00");
		textLifeValue.text = player.GetMaxLife().ToString();
        if (Game.debug && text_attribs != null)
            text_attribs.text = player.attributes.ToString();
	}
}
