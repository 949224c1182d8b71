/*
 * Shows a power as a card and lets the player trigger it. Set stores the power, loads its art,
 * tints the active effect by category and calls Refresh. Activate starts an activable power and
 * calls AffectPowers on the current player. While the power runs, Update shows a countdown. On the
 * first frame after it ends, Update turns those visuals off and calls AffectPowers again. Both
 * paths refresh the stat section when a StatePlay process exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerCard : ItemCard {
	[SerializeField] Text textPowerName;
	[SerializeField] Text textPowerClickedName;
	[SerializeField] Text textPowerDesc;
	[SerializeField] Text textCategory;
	[SerializeField] Text textPowerLevel;
	[SerializeField] Text textCountdown;
	private Power _power;
	public Power power { get { return _power; } }
	/// <summary>
	/// This is false once the power is running, so a second Activate call does nothing.
	/// </summary>
	public bool activable { get { return !power.activated && power.activable; } }
	public GameObject gameObjectNew;
	public GameObject gameObjectClicked;
	public Image imageContour;
	public Image imageIllustration;
	public Image imageActivable;
	public ParticleSystem effectActive;
	public GameObject gameObjectMergeable;

	/// <summary>
	/// Holds last frame's activation state so Update reacts only once when the power stops.
	/// </summary>
	private bool previousActivated;

	public void Activate() {
		if (!activable)
			return;
		power.Activate();
		iTween.PunchScale(gameObject, Vector3.one * 0.5f, 0.5f);
		Player.currentPlayer.AffectPowers(false);
		Refresh();

		// The stat panel is only reached through the play state, so when that lookup returns null
		// the refresh is skipped.
		StatePlay statePlay = StateMachine.GetProcess<StatePlay>();
		if (statePlay != null)
			statePlay.upgradeMenuController.statSection.Refresh(Player.currentPlayer);
	}

	public void Hide(bool hide = true) {
		if (gameObject != null) {
			hidden = hide;
			Refresh();
		}
	}

	public Power GetPower() {
		return _power;
	}

	private void Update() {
		if (power != null && power.activated) {
			previousActivated = true;
			if (Settings.instance.showFX)
				effectActive.gameObject.SetActive(true);
			textCountdown.gameObject.SetActive(true);
			// The remaining time is rounded to a whole number on every frame.
			textCountdown.text = power.GetRemainingTime().ToString("0");
		} else if (previousActivated) {
			previousActivated = false;
			effectActive.gameObject.SetActive(false);
			textCountdown.gameObject.SetActive(false);
			Player.currentPlayer.AffectPowers(false);
			iTween.ShakeRotation(gameObject, Vector3.back * 30.0f, 0.5f);
			Refresh();
			StatePlay statePlay = StateMachine.GetProcess<StatePlay>();
			if (statePlay != null)
				statePlay.upgradeMenuController.statSection.Refresh(Player.currentPlayer);
		}
	}

	public void Set(Power power) {
		if (power == null)
			return;

		this._power = power;
		imageIllustration.sprite = (Sprite)Resources.Load("cards/powers/" + _power.type.ToString(), typeof(Sprite));

		textCountdown.gameObject.SetActive(false);
		effectActive.gameObject.SetActive(false);
		var effectMain = effectActive.main;
		// Only normal, legendary and rare powers tint the effect; other categories keep the
		// prefab's color.
		switch (power.category) {
		case ITEM_CATEGORY.NORMAL:
			effectMain.startColor = Color.grey;
			break;
		case ITEM_CATEGORY.LEGENDARY:
			effectMain.startColor = Color.cyan;
			break;
		case ITEM_CATEGORY.RARE:
			effectMain.startColor = new Color(0.75f, 0.25f, 0.25f);
			break;
		}

		Refresh();
	}

	public override void Refresh() {
		// The clicked and mergeable overlays are cleared on every redraw.
		gameObjectClicked.SetActive(false);
		gameObjectMergeable.SetActive(false);
		if (hidden) {
			textPowerName.text = string.Empty;
			textPowerLevel.text = string.Empty;
			textCountdown.text = string.Empty;
			imageIllustration.gameObject.SetActive(false);
			imageContour.gameObject.SetActive(false);
			imageActivable.gameObject.SetActive(false);
			gameObjectClicked.SetActive(false);
			gameObjectNew.SetActive(false);
		} else {
			imageContour.gameObject.SetActive(true);
			// The back shows only the category sprite in white, while the front fills in the name,
			// description, category and level.
			if (reverse) {
				textPowerName.text = string.Empty;
				textPowerLevel.text = string.Empty;
				imageContour.color = Color.white;
				imageContour.sprite = Game.instance.cardPow[(int)power.category];
			} else {
				imageIllustration.gameObject.SetActive(true);
				imageContour.sprite = Game.instance.cardPowBG[(int)power.category];
				textPowerName.text = Local.Get(power.type.ToString());
				textPowerClickedName.text = Local.Get(power.type.ToString());
				textPowerDesc.text = power.GetDescription();
				textCategory.text = power.GetCategory();
				textPowerLevel.text = "Level " + power.level;
				gameObjectNew.SetActive(_power.isNew);
				// The activable marker shows for powers that can be triggered or consumed.
				if (power.activable || power.consumable)
					imageActivable.gameObject.SetActive(true);
				else
					imageActivable.gameObject.SetActive(false);
			}
		}
	}
}
