 /*
  * Shows a gem shop of offers held in a JSON_Shop, with a countdown to the next regeneration. Init
  * recreates and loads the shop only when the monster id changes or no shop exists, then Refresh
  * either regenerates expired offers or redraws the current ones. Buying an offer, or paying 10
  * gems to regenerate early, goes through a yes/no dialog whose callback spends gems, updates the
  * shop and redraws the offers and the gem counter.
  */
 using System.Collections.Generic;
 using System;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeMenuShop : UpgradeMenu {
   const bool debug = false;
   const string LAST_REFRESH_KEY = "LastRefresh";
   /// <summary>
   /// Also used by Update as the number of seconds in an hour.
   /// </summary>
   public const float REFRESH_DELAY = 3600;

   public List<PurchaseObjectCard> purchaseObjectsList;

   [NonSerialized]
   public JSON_Shop shop;

   string idMonster;
   public DailySpecialOfferUI dailySpecialOfferUIPrefab;
   public RectTransform rt_dailySpecialOffersParent;
   public PowerCard powerCardPrefab;
   public EquipmentCard equipmentCardPrefab;

   /// <summary>
   /// Seconds left before regeneration; reloaded from the shop and counted down each frame in
   /// Update.
   /// </summary>
   private float timeBeforeRefresh;
   private int hours, minutes, seconds;
   public Text text_videoText, text_videoDesc;
   public Text text_timeLeftRefresh;
   public Text text_priceGemsRefresh;

   public override void Init(UpgradeMenuController upgradeMenuController) {
      base.Init(upgradeMenuController);
      // Keeps the loaded shop across repeated opens for the same monster.
      if(idMonster != player.monster.id || shop == null) {
         shop = new JSON_Shop();
         if(!shop.Load())
            shop.refreshDate = string.Empty;

         idMonster = player.monster.id;
      }
      Debug.Log("timeBeforeRefresh=" + timeBeforeRefresh);
      text_videoText.text = Local.Get("BUY_VIDEO");
      text_videoDesc.text = Local.Get("BUY_VIDEO_DESC");
      Refresh();
   }

   void Update() {
      // While time remains, the countdown and refresh price are shown and the time is split into
      // hh:mm:ss. Example: 3725.4 gives hours 1, minutes (int)125.4 / 60 = 2, seconds (int)(3725.4
      // - 3600 - 120) = 5, shown as 01:02:05.
      if(timeBeforeRefresh > 0) {
         if(!text_timeLeftRefresh.gameObject.activeInHierarchy) {
            text_timeLeftRefresh.gameObject.SetActive(true);
            text_priceGemsRefresh.gameObject.SetActive(true);
         }
         timeBeforeRefresh -= Time.deltaTime;
         hours = (int)(timeBeforeRefresh / REFRESH_DELAY);
         minutes = (int)(timeBeforeRefresh - (3600 * hours)) / 60;
         seconds = (int) (timeBeforeRefresh - (3600 * hours) - (60 * minutes));

         text_timeLeftRefresh.text = hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
      } else {
         // At zero or below both texts are hidden, and only toggled when currently active.
         if (text_timeLeftRefresh.gameObject.activeInHierarchy) {
             text_timeLeftRefresh.gameObject.SetActive(false);
             text_priceGemsRefresh.gameObject.SetActive(false);
         }
      }
   }

   public override void Refresh() {
      timeBeforeRefresh = shop.GetRemainingTime();
      // Offers are generated automatically once the time ran out.
      if (timeBeforeRefresh < 0) {
         GenerateDailyOffers(true);
      } else {
         // A timer of exactly zero redraws the existing offers without regenerating them.
         RefreshDailyOffers(false);
      }
      upgradeMenuController.RefreshGems(false);
   }

    public void PurchaseDailyOffer(Item item) {
        if (item == null) {
            Debug.LogError("Trying to purchase NULL special offer");
            return;
        }
       // The price is read before the dialog, and the callback charges that captured amount.
       int offerPrice = item.GetPrice();

        DYM_Dialog.Send("Do you want to buy this item for " + offerPrice + " gems ?", DYM_Dialog.TYPE.YES_NO, () => {
            // When Consume reports failure the offers stay untouched and only a message is shown.
            bool result = Data.user.Consume(offerPrice);
            if (result == false) {
                DYM_Dialog.Send("You don't have enough gems to buy this item.", DYM_Dialog.TYPE.MESSAGE);
                return;
            }

            player.monster.Add(item);
            Game.instance.rewardScreen.ShowReward(item);
            // Removing the bought offer and saving keeps it from reappearing when the shop is
            // loaded again.
            shop.offers.Remove(item);
            shop.Save();

            RefreshDailyOffers(false); // REFRESH OTHER DAILY OFFERS
            upgradeMenuController.RefreshGems(false); // REFRESH TOP GEMS
        });
    }

    /// <summary>
    /// With time left, early regeneration costs 10 gems behind a confirmation; once expired it
    /// regenerates for free.
    /// </summary>
    public void OnClick_RefreshDSO() {
        timeBeforeRefresh = shop.GetRemainingTime();
        if (timeBeforeRefresh > 0) {
            DYM_Dialog.Send("Refresh Shop offers for 10 gems ?", DYM_Dialog.TYPE.YES_NO, () => {
                bool result = Data.user.Consume(10);
                if (result == true) {
                    GenerateDailyOffers(true);
                    upgradeMenuController.RefreshGems(false); // REFRESH TOP GEMS
                }
            });
        } else {
            GenerateDailyOffers(true);
        }
    }

   void GenerateDailyOffers(bool refreshed) {
      shop.Generate();
      // The timer is read back from the newly generated shop so the countdown restarts.
      timeBeforeRefresh = shop.GetRemainingTime();
      RefreshDailyOffers(refreshed);
    }

    void RefreshDailyOffers(bool refreshed) {
      // Old offer widgets are destroyed before the null check, so a missing shop or offer list
      // leaves the panel empty.
      foreach(Transform transform in rt_dailySpecialOffersParent.transform) {
         Destroy(transform.gameObject);
      }
      if(shop == null || shop.offers == null)
         return;

      foreach(Item item in shop.offers) {
         var dailySpecialOfferUiTemp = Instantiate(dailySpecialOfferUIPrefab, rt_dailySpecialOffersParent);
         // Newly generated offers get a punch animation on their icon; plain redraws do not.
         if(refreshed) {
            iTween.PunchScale(dailySpecialOfferUiTemp.rt_imageIcon.gameObject, Vector3.one * 1.5f, 0.5f);
         }
         dailySpecialOfferUiTemp.Set(item, this);
      }
   }

   /// <summary>
   /// No per-close cleanup for the shop.
   /// </summary>
   public override void Close() {}

}
