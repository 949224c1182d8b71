/*
 * Draws an equipment item as a card in one of three states: hidden, face-down (reverse) or
 * face-up. Set must run first. It caches the stat Text components found under each stat object,
 * stores the equipment, loads its illustration from Resources by type name and calls Refresh.
 * Refresh reads the inherited hidden and reverse flags and sets child objects, sprites and texts
 * to match, so any change to a flag needs another Refresh call.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class EquipmentCard : ItemCard {
	public Text textTitle;
	public Text textDescription;
	public Text textCategory;
	/// <summary>
	/// These are found in Set from the stat objects, including inactive children, and stay null
	/// until Set has run.
	/// </summary>
	private Text textStrenght;
	private Text textDefense;
	private Text textMana;
	private Text textLife;
	public GameObject gameObjectStrenght;
	public GameObject gameObjectDefense;
	public GameObject gameObjectMana;
	public GameObject gameObjectLife;
	public GameObject gameObjectClicked;
	public GameObject gameObjectNew;
	public GameObject glowUnique;
	public Image imageIllustration;
	public Image imageContour;
	public Image imageMember;
	public Sprite[] memberIcons;
	public Sprite sprite_reverse;

	public Equipment equipment { get; private set; }

	public void Set(Equipment equipment) {
		if (equipment == null)
			return;

		textStrenght = gameObjectStrenght.GetComponentInChildren<Text>(true);
		textDefense = gameObjectDefense.GetComponentInChildren<Text>(true);
		textMana = gameObjectMana.GetComponentInChildren<Text>(true);
		textLife = gameObjectLife.GetComponentInChildren<Text>(true);

		this.equipment = equipment;
		// The path is built from the type name, so type X loads cards/equipments/X.
		imageIllustration.sprite = (Sprite)Resources.Load("cards/equipments/" + equipment.type.ToString(), typeof(Sprite));

		Refresh();
	}

	public void Hide(bool hide = true) {
		hidden = hide;
		Refresh();
	}

	public override void Refresh() {
		// There is nothing to draw before Set has stored an equipment.
		if (equipment == null)
			return;

		if (hidden) {
			imageIllustration.gameObject.SetActive(false);
			imageContour.gameObject.SetActive(false);
			imageMember.gameObject.SetActive(false);
			gameObjectStrenght.SetActive(false);
			gameObjectDefense.SetActive(false);
			gameObjectMana.SetActive(false);
			gameObjectLife.SetActive(false);
			glowUnique.SetActive(false);
			gameObjectClicked.SetActive(false);
			gameObjectNew.SetActive(false);
		} else {
			imageIllustration.gameObject.SetActive(true);
			imageContour.gameObject.SetActive(true);
			gameObjectClicked.SetActive(false);

			if (reverse) {
                textTitle.text = "EQUIPMENT";
                textTitle.color = Color.black;
                imageMember.gameObject.SetActive(false);
				textDescription.text = string.Empty;
				// On the back, the contour sprite is chosen by category index, and only UNIQUE
				// items glow.
				imageContour.sprite = Game.instance.cardEqu[(int)equipment.category];
				gameObjectStrenght.SetActive(false);
				gameObjectDefense.SetActive(false);
				gameObjectMana.SetActive(false);
				gameObjectLife.SetActive(false);
				if (equipment.category == ITEM_CATEGORY.UNIQUE)
					glowUnique.SetActive(true);
				else
					glowUnique.SetActive(false);
			} else {
				glowUnique.SetActive(false);
				// Front backgrounds exist for four categories. Any index of 4 or more uses the
				// last one, so category 5 draws background 3.
				int backgroundIndex = (int)equipment.category;
				if (backgroundIndex >= 4)
					backgroundIndex = 3;
				imageContour.sprite = Game.instance.cardEquBG[backgroundIndex];

				string titleString = equipment.type.ToString();
				// Removes the 7-character prefix, so a type named UNIQUE_X gets the title X.
				if (titleString.StartsWith("UNIQUE_")) {
					titleString = titleString.Substring(7);
				}
				textTitle.text = titleString;
				imageMember.gameObject.SetActive(true);
				gameObjectNew.SetActive(equipment.isNew);
				// Unique stats are multipliers. Each is shown only when above 1 and is printed as
				// a percentage, so 1.25 reads 125%. Other items show any stat above 0 as the raw
				// number.
				if (equipment.IsUnique()) {
					gameObjectStrenght.SetActive(equipment.attributes.strength > 1);
					gameObjectDefense.SetActive(equipment.attributes.defense > 1);
					gameObjectMana.SetActive(equipment.attributes.mana > 1);
					gameObjectLife.SetActive(equipment.attributes.life > 1);
					textStrenght.text = equipment.attributes.strength.ToString("0%");
					textDefense.text = equipment.attributes.defense.ToString("0%");
					textMana.text = equipment.attributes.mana.ToString("0%");
					textLife.text = equipment.attributes.life.ToString("0%");
				} else {
					gameObjectStrenght.SetActive(equipment.attributes.strength > 0);
					gameObjectDefense.SetActive(equipment.attributes.defense > 0);
					gameObjectMana.SetActive(equipment.attributes.mana > 0);
					gameObjectLife.SetActive(equipment.attributes.life > 0);
					textStrenght.text = equipment.attributes.strength.ToString();
					textDefense.text = equipment.attributes.defense.ToString();
					textMana.text = equipment.attributes.mana.ToString();
					textLife.text = equipment.attributes.life.ToString();
				}
				textDescription.text = equipment.GetDescription();
				textCategory.text = equipment.GetCategory();

				// Arm items choose their icon by comparing strength and mana. Higher mana gives
				// icon 4 and higher strength gives icon 5. A tie at zero uses the member's own
				// index, and any other tie, such as 3 and 3, gives icon 5.
				if (equipment.member == MEMBERS_TYPE.ARMS) {
					if (equipment.attributes.strength < equipment.attributes.mana) {
						imageMember.sprite = memberIcons[4];
					} else if (equipment.attributes.strength > equipment.attributes.mana) {
						imageMember.sprite = memberIcons[5];
					} else {
						if (equipment.attributes.strength == 0)
							imageMember.sprite = memberIcons[(int)equipment.member];
						else {
							imageMember.sprite = memberIcons[5];
						}
					}
				} else
					imageMember.sprite = memberIcons[(int)equipment.member];
			}
		}
	}
}
