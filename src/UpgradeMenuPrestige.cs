/*
 * Runs a prestige screen that lists the current monster's equipment for one selected body member,
 * lets the player drag a card into a forging slot, and spends prestige points to raise or unlock
 * that equipment's attributes. Refresh rebuilds the card list from monster.equipmentDeck and
 * re-hides the list entries that mirror the card in the slot or the one being dragged. Update runs
 * the drag: a press picks up a card, holding moves it, and releasing either places it in the slot
 * or destroys it and shows its list entry again. RefreshPrestigePts assigns monster, so it must
 * run before anything reads that field.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;

public class UpgradeMenuPrestige : UpgradeMenu {
   public GameObject go_ButtonAdd;
   public Text text_prestigePts;
   public Text text_prestigePrice;
   public GameObject zone_Buttons;
   public Text text_force;
   public Text text_defense;
   public Text text_mana;
   public Text text_life;
   public Text text_forcePts;
   public Text text_defensePts;
   public Text text_manaPts;
   public Text text_lifePts;
   public RectTransform rectTransform_card;
   [HideInInspector]
   public MEMBERS_TYPE memberType;
   /// <summary>
   /// Assigned only in RefreshPrestigePts; Refresh depends on that call coming first.
   /// </summary>
   DYM_Monster monster;
   public RectTransform rectTransformParentEquipmentZone;
   public RectTransform rectTransformFrontCanvas;
   /// <summary>
   /// Cards come in pairs: movingCard and forgingCard are the visible copies, and the matching
   /// Hidden field is the list entry hidden while its copy is shown.
   /// </summary>
   public EquipmentCard movingCard, movingCardHidden, forgingCard, forgingCardHidden;
   public ScrollRect scrollRect;
   public EquipmentCard equipmentCardPrefab;
   public Image[] imageMemberButton;
   public RectTransform deckZone;
   /// <summary>
   /// Starts at -1 so the first refresh plays the punch animation unless the prestige win is itself
   /// -1.
   /// </summary>
   private int oldPrestigeWin = -1;

   public override void Init(UpgradeMenuController upgradeMenuController) {
      base.Init(upgradeMenuController);
      Refresh();
   }

   public override void Refresh() {
      Debug.Log("Refresh()");
      if(player == null) {
         Debug.LogError("NULL player");
         return;
      }
      // Must come before the deck loop because it sets monster.
      RefreshPrestigePts();
      go_ButtonAdd.SetActive(Game.debug);

      // Unity's Destroy takes effect after the current frame's update, so childCount and indexes
      // stay stable while this loop runs.
      for(int i = 0; i < rectTransformParentEquipmentZone.childCount; i++) {
         Transform child = rectTransformParentEquipmentZone.GetChild(i);
         UnityEngine.Object.Destroy(child.gameObject);
      }

      // Only equipment of the selected member gets a card; when a new card matches the equipment
      // in the slot or being dragged, the Hidden reference is moved to it, because the old entry
      // has just been destroyed.
      foreach(Equipment equipment in monster.equipmentDeck) {
         if (equipment.member == memberType) {
            EquipmentCard equipmentCard = CreateEquipmentCard(equipment);
            if (forgingCard != null && equipment == forgingCard.equipment) {
               forgingCardHidden = equipmentCard;
               ShowCard(forgingCardHidden, false);
            }
            if (movingCard != null && equipment == movingCard.equipment) {
               movingCardHidden = equipmentCard;
               ShowCard(movingCardHidden, false);
            }
         }
      }

      // Indexes imageMemberButton by each member's integer value up to 3; the selected member's
      // button is white and the others grey at 0.7, and each label is localized from the enum
      // name.
      for (MEMBERS_TYPE i = MEMBERS_TYPE.BODY; (int) i < 4; ++i) {
         imageMemberButton[(int) i].color = (i == memberType) ? Color.white : new Color(0.7f, 0.7f, 0.7f);
         imageMemberButton[(int) i].GetComponentInChildren<Text>(true).text = Local.Get(i.ToString());
      }

      RefreshMovingCards();
   }

   public override void Close() {
      for (int i = 0; i < rectTransformParentEquipmentZone.childCount; i++) {
         Transform child = rectTransformParentEquipmentZone.GetChild(i);
         UnityEngine.Object.Destroy(child.gameObject);
      }
   }

   /// <summary>
   /// Without a forging card the attribute buttons are hidden. Otherwise each attribute row is
   /// hidden when its cost is negative, and the label says ADD when the value exceeds the baseline
   /// and UNLOCK otherwise.
   /// </summary>
   public void RefreshMovingCards() {
      if (forgingCard == null) {
         zone_Buttons.SetActive(false);
         return;
      }
      forgingCard.Refresh();
      zone_Buttons.SetActive(true);
      Equipment equipment = forgingCard.equipment;
      // Baseline for the ADD/UNLOCK choice: unique items start at 1, others at 0. A unique item
      // with strength 1 gets cost -1, so its strength row is hidden.
      float unique = equipment.IsUnique() ? 1 : 0;
      int cost = GetCost(forgingCard.equipment, ATTRIBUTES.STRENGTH);
      text_force.transform.parent.gameObject.SetActive(cost >= 0);
      text_forcePts.text = cost.ToString();
      text_force.text = (equipment.attributes.strength > unique) ? "ADD 1 STRENGTH" : "UNLOCK STRENGTH";
      cost = GetCost(forgingCard.equipment, ATTRIBUTES.DEFENSE);
      text_defense.transform.parent.gameObject.SetActive(cost >= 0);
      text_defensePts.text = cost.ToString();
      text_defense.text = (equipment.attributes.defense > unique) ? "ADD 1 DEFENSE" : "UNLOCK DEFENSE";
      cost = GetCost(forgingCard.equipment, ATTRIBUTES.MANA);
      text_mana.transform.parent.gameObject.SetActive(cost >= 0);
      text_manaPts.text = cost.ToString();
      text_mana.text = (equipment.attributes.mana > unique) ? "ADD 1 MANA" : "UNLOCK MANA";
      cost = GetCost(forgingCard.equipment, ATTRIBUTES.LIFE);
      text_life.transform.parent.gameObject.SetActive(cost >= 0);
      text_lifePts.text = cost.ToString();
      text_life.text = (equipment.attributes.life > unique) ? "ADD 1 LIFE" : "UNLOCK LIFE";
   }

   /// <summary>
   /// Shows current points and the prestige gain with a leading plus sign; the gain text only
   /// pulses when the gain differs from the last value shown.
   /// </summary>
   public void RefreshPrestigePts() {
      if(player == null) {
         Debug.LogError("NULL player");
         return;
      }
      monster = player.monster;
      text_prestigePts.text = monster.prestigePoints.ToString();
      text_prestigePrice.text = "+" + monster.GetPrestigeWin().ToString();

      if(oldPrestigeWin != monster.GetPrestigeWin()) {
         oldPrestigeWin = monster.GetPrestigeWin();
         // Scale is reset to one so each punch starts from normal size rather than from a scale
         // left mid-animation.
         text_prestigePrice.transform.localScale = Vector3.one;
         iTween.PunchScale(text_prestigePrice.gameObject, Vector3.one, 0.5f);
      }
   }

   private EquipmentCard CreateEquipmentCard(Equipment equipment) {
      if(equipment == null) {
         Debug.LogError("NULL Param");
      }
      // New cards are parented under the list and placed at local zero, leaving placement to the
      // parent's layout; binding and refreshing fill in the card's content.
      EquipmentCard newEquipmentCard = Instantiate(equipmentCardPrefab, rectTransformParentEquipmentZone);
      newEquipmentCard.transform.localPosition = Vector3.zero;
      newEquipmentCard.Set(equipment);
      newEquipmentCard.Refresh();

      return newEquipmentCard;
   }

   /// <summary>
   /// Accepts null so callers can pass Hidden fields that were never set; Hide takes the inverse of
   /// show.
   /// </summary>
   private void ShowCard(EquipmentCard equipmentCard, bool show) {
      if (equipmentCard != null) {
         equipmentCard.Hide(!show);
      }
   }

   private void Update() {
      Vector3 mousePosition = InputInterface.position();
      if(InputInterface.ClicDown()) {
         // Presses are ignored while the reward screen's background is active.
         if(Game.instance.rewardScreen.background.activeInHierarchy == true) {
            return;
         }

         // Pressing on the slot lifts the forging card: it becomes the moving card and the slot is
         // emptied, so the release decides again where it ends up.
         if(RectTransformUtility.RectangleContainsScreenPoint(rectTransform_card, mousePosition, Camera.main) && forgingCard != null) {
            movingCard = forgingCard;
            movingCardHidden = forgingCardHidden;
            forgingCardHidden = null;
            forgingCard = null;
            return;
         } else if (RectTransformUtility.RectangleContainsScreenPoint(deckZone, mousePosition, Camera.main)) {
            for (int i = 0; i < rectTransformParentEquipmentZone.childCount; i++) {
               RectTransform rectTransformChild = rectTransformParentEquipmentZone.GetChild(i) as RectTransform;
               if (RectTransformUtility.RectangleContainsScreenPoint(rectTransformChild, mousePosition, Camera.main)) {
                  RectTransform rectTransform = Instantiate(rectTransformChild, rectTransformChild.position, Quaternion.identity, rectTransform_card);
                  rectTransform.sizeDelta = new Vector2(133, 200);
                  movingCardHidden = rectTransformChild.GetComponent<EquipmentCard>();
                  movingCard = rectTransform.GetComponent<EquipmentCard>();

                  // The copy is bound to the same equipment object as the list entry, so clearing
                  // isNew marks the deck item itself.
                  movingCard.Set(movingCardHidden.equipment);
                  movingCard.equipment.isNew = false;
                  ShowCard(movingCardHidden, false);
                  // Scrolling is turned off so dragging a card does not also scroll the list.
                  scrollRect.enabled = false;
                  return;
               }
            }
         }
      }
      if(InputInterface.Clic()) {
         if(movingCard != null) {
            // Uses the front canvas depth as z so the dragged card stays on that canvas plane
            // while following the pointer.
            Vector3 pos = Camera.main.ScreenToWorldPoint(InputInterface.position());
            pos.z = rectTransformFrontCanvas.position.z;
            movingCard.transform.position = pos;
         }
      } else {
         // On release: inside the slot the card replaces any forging card (whose list entry is
         // shown again and copy destroyed) and snaps to the slot; outside, the copy is destroyed
         // and its list entry restored.
         if(movingCard != null) {
            if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform_card, mousePosition, Camera.main)) {
               if(forgingCard != null) {
                  ShowCard(forgingCardHidden, true);
                  Destroy(forgingCard.gameObject);
                  forgingCard = null;
                  forgingCardHidden = null;
               }
               forgingCard = movingCard;
               forgingCardHidden = movingCardHidden;
               forgingCard.gameObject.transform.position = rectTransform_card.transform.position;
            } else {
               Destroy(movingCard.gameObject);
               Debug.Log("Restore hidden");
               ShowCard(movingCardHidden, true);
            }
            // Both release paths re-enable scrolling, clear drag state and update the attribute
            // buttons for whatever is now in the slot.
            scrollRect.enabled = true;
            movingCard = null;
            movingCardHidden = null;
            RefreshMovingCards();
         }
      }
   }

   void OnClickPrestige() {
      if (!Game.debug) {
         // Logged before Prestige runs, so the zone recorded is the one the player prestiged from.
         FirebaseAnalytics.LogEvent("prestige", "current_zone", player.monster.currentZone);
      }
      player.monster.Prestige();
      Refresh();
      // The play state restarts after the menu has refreshed to the post-prestige points.
      upgradeMenuController.statePlay.Restart();
   }

   public void OnClickOpenPrestigeWindow() {
      const int PRESTIGE_LOCK_ZONE = 301;
      // Below zone 301 only a message is shown; otherwise a yes/no dialog runs OnClickPrestige on
      // yes.
      if (player.monster.currentZone < PRESTIGE_LOCK_ZONE) {
         DYM_Dialog.Send(Local.Get("Zone " + PRESTIGE_LOCK_ZONE + " requiered"), DYM_Dialog.TYPE.MESSAGE);
      } else {
         DYM_Dialog.Send("Revive and gain " + monster.GetPrestigeWin().ToString() + " pts?", DYM_Dialog.TYPE.YES_NO, OnClickPrestige);
      }
   }

   public void OnClickMember(int member) {
      // Selecting the member already shown does nothing. Otherwise the slot card stays, but its
      // hidden entry is cleared because the list about to be rebuilt may not contain it.
      if((int)memberType != member) {
         memberType = (MEMBERS_TYPE) member;
         forgingCardHidden = null;
         Refresh();
      }
   }

   public void OnClickAddPrestigePoints() {
      // Debug-only grant of 10 points; the button is active only when Game.debug is set.
      player.monster.prestigePoints += 10;
      Refresh();
   }

   public void OnClickAddForce() {
      AddAttribute(ATTRIBUTES.STRENGTH);
   }

   public void OnClickAddMana() {
      AddAttribute(ATTRIBUTES.MANA);
   }

   public void OnClickAddDefense() {
      AddAttribute(ATTRIBUTES.DEFENSE);
   }

   public void OnClickAddLife() {
      AddAttribute(ATTRIBUTES.LIFE);
   }

   /// <summary>
   /// Unique items: values above 1 are scaled by 100 on their excess, so 2.0 gives 100 and cost
   /// (int)max(1, 211.7 - 109) = 102, while 1.5 gives 50 and max(1, -3.15) = 1; values up to 1
   /// return -1. Other items with a positive value use the same formula directly, so 100 also costs
   /// 102 and 10 costs 1. A zero value returns a flat unlock price by category: 50 for NORMAL, 1500
   /// for RARE, 10000 otherwise.
   /// </summary>
   private static int GetCost(Equipment equipment, ATTRIBUTES attribute) {
      float attributeValue = equipment.attributes.Get(attribute);
      if (equipment.IsUnique()) {
         if (attributeValue > 1) {
            attributeValue = 100 * (attributeValue - 1);
            return (int) Mathf.Max(1, (2.117f * attributeValue) - 109);
         } else {
            return -1;
         }
      } else if (attributeValue > 0) {
         return (int) Mathf.Max(1, (2.117f * attributeValue) - 109);
      }
      switch(equipment.category) {
         case ITEM_CATEGORY.NORMAL: return 50;
         case ITEM_CATEGORY.RARE: return 1500;
         default: return 10000;
      }
   }

   private void AddAttribute(ATTRIBUTES attribute) {
      float modifier = 1;
      if(forgingCard.equipment.category == ITEM_CATEGORY.UNIQUE) {
         // Unique items grow by 0.01 per purchase, matching GetCost's 100-times scaling, so one
         // step costs the same as one whole point on a normal item.
         modifier = 0.01f;
      }
      int cost = GetCost(forgingCard.equipment, attribute);
      // Nothing happens when points are short; otherwise points are spent, the attribute added and
      // both the points text and the card description pulse.
      if(player.monster.prestigePoints >= cost) {
         text_prestigePts.transform.localScale = Vector3.one;
         iTween.PunchScale(text_prestigePts.gameObject, Vector3.one, 0.5f);
         forgingCard.textDescription.transform.localScale = Vector3.one;
         iTween.PunchScale(forgingCard.textDescription.gameObject, Vector3.one, 0.5f);
         player.monster.prestigePoints -= cost;
         forgingCard.equipment.Add(attribute, modifier);

         forgingCard.Refresh();

         // Rebuilds the list so the deck card shows the new value; the rebuild re-hides the slot
         // card's list entry.
         Refresh();

         // Equipment whose active value is not -1 is re-applied to the player and stats refreshed,
         // so the change takes effect at once.
         if(forgingCard.equipment.active != -1) {
            player.AffectEquipments();
            RefreshStat();
         }
      }
   }
}
