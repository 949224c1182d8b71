/*
 * Adds a mana bar and an animated experience circle to the opponent bar. Refresh sets the target
 * value, and Update moves toward it each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterBar : OpponentBar {
	public Image imageCircleXP;
	public Image imageBarMana;
	public Text textXPPercent;
	public Text textMana;
	public ParticleSystem starburst;

	private float xpDest = -1;
	private float xpCurrent = -1;

	private float previousPercent = -1;

	public void Init(Player player) {
		base.Init(player);
		xpCurrent = player.monster.attributes.level;
	}

	public void Refresh() {
		xpDest = player.monster.attributes.GetPercentXP();
		// If the gap is larger than 5, the animation is skipped and the value jumps straight to
		// the target.
		if (Mathf.Abs(xpDest - xpCurrent) > 5.0f)
			xpCurrent = xpDest;

		imageBarMana.fillAmount = (float)player.currentMana / player.GetMaxMana();
		textMana.text = player.currentMana + "/" + player.GetMaxMana();

		base.Refresh();
	}
		
	// Update is called once per frame
	public void Update () {
		if (xpCurrent < xpDest) {
			// The value climbs 0.25 per second, so one full circle takes four seconds.
			xpCurrent += Time.deltaTime * 0.25f;
			if (xpCurrent > xpDest)
				xpCurrent = xpDest;
			// The fractional part fills the circle. When it wraps, for example from 0.98 to 0.02,
			// the starburst plays.
			float percent = xpCurrent % 1;
			if (previousPercent > percent && Settings.instance.showFX) {
				starburst.time = 0.0f;
				starburst.Play();
				imageCircleXP.transform.localScale = Vector3.one;
				iTween.PunchScale(imageCircleXP.gameObject, Vector3.one, 0.5f);
			}
			previousPercent = percent;
			imageCircleXP.fillAmount = percent;
			textXPPercent.text = percent.ToString("0%");
		}
	}
}
