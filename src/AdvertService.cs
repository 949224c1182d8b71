/*
 * Offers rewarded Unity Ads videos in two ways: a chest button that pops up during StatePlay, and
 * a button that buys in-game currency. Both set winEquipment and open a DYM_Dialog, and a yes
 * answer calls ShowRewardedVideo. HandleShowResult then grants an equipment item and counts a
 * chest, or earns 5 through Data.user. In autoplay the dialog and the video are skipped. A
 * finished-video counter kept in PlayerPrefs also grants a UNIQUE item on every hundredth video.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class AdvertService : MonoBehaviour
{
    public static AdvertService instance;

    string gameId = "YOUR_UNITY_ADS_GAME_ID";

    public Sprite chestOpen;
    public Sprite chestClose;
    public RectTransform buttonChest;
    public Image imageChest;
    /// <summary>
    /// While it holds float.MaxValue Update never shows a chest. It is only re-armed by
    /// ChestNextAlarm, and ChestStopAlarm puts it back to this value.
    /// </summary>
    public float alarmNextChest = float.MaxValue;

    const float POP_RANGE_DELAY = 300f;
    const float DISAPPEAR_DELAY = 60f;
    const float DISAPPEAR_DURATION = 5f;
    Vector3 initialScale;

    bool disappearing;
    /// <summary>
    /// Read by HandleShowResult: true gives chest equipment, false gives the currency reward.
    /// </summary>
    bool winEquipment = true;

    void Awake()
    {
        instance = this;
    }

    void Start ()
    {
        Advertisement.Initialize(gameId);

        buttonChest.gameObject.SetActive(false);
        initialScale = buttonChest.transform.localScale;
        disappearing = false;
    }
	
	void Update ()
    {
        // Disparition progressive
        if (disappearing)
        {
            // Shrinks by 1% per frame until it is under 10% of the original scale. That takes
            // about 229 frames, so the speed depends on frame rate, and Disappear later restores
            // the scale.
            if (buttonChest.transform.localScale.x > initialScale.x*0.1f)
            {
                buttonChest.transform.localScale *= 0.99f;
            }
        }

        // Affichage automatique d'un coffre s'il y a une videoAds de chargée
        if (alarmNextChest < Time.time && StateMachine.GetProcess<StatePlay>() != null)
        {
            if (Advertisement.IsReady())
            {
                if (Game.autoPlay)
                {
                    OnClickDialogAdvertYes();
                }
                else
                {
                    imageChest.sprite = chestClose;
                    buttonChest.gameObject.SetActive(true);

                    // After 60 seconds StartDisappear starts the shrinking, and 5 seconds after
                    // that Disappear hides the button.
                    Invoke("StartDisappear", DISAPPEAR_DELAY);
                }
            }

            // Re-armed whether or not an ad was ready, so an unready ad simply waits for the next
            // window.
            ChestNextAlarm();
        }

    }

    // appelé par l'UI button chest
    public void OnClickChest()
    {
        imageChest.sprite = chestOpen;

        // Set before the dialog opens because HandleShowResult reads it only after the video ends.
        winEquipment = true;
        DYM_Dialog.Send(Local.Get("OPEN_CHEST"), DYM_Dialog.TYPE.CHEST, OnClickDialogAdvertYes, OnClickDialogAdvertNo);
    }

    // Buy diamonds
    public void OnClickBuyVideo()
    {
        winEquipment = false;
        DYM_Dialog.Send(Local.Get("BUY_VIDEO"), DYM_Dialog.TYPE.CHEST, OnClickDialogAdvertYes, OnClickDialogAdvertNo);
    }

    // si l'on clique non au dialog de video
    public void OnClickDialogAdvertNo()
    {
        imageChest.sprite = chestClose;
    }

    // Si l'on clique oui au dialog de video
    public void OnClickDialogAdvertYes()
    {
        buttonChest.gameObject.SetActive(false);
        ShowRewardedVideo();
    }

    public void WinReward(bool unique)
    {
        if (Player.currentPlayer != null && Player.currentPlayer.monster != null)
        {
            if (unique)
            {
                Player.currentPlayer.GenerateNewEquipment(ITEM_CATEGORY.UNIQUE);
            }
            else
            {
                // About a 20% chance of a legendary item, otherwise a rare one.
                Player.currentPlayer.GenerateNewEquipment(Random.value > 0.8f ? ITEM_CATEGORY.LEGENDARY : ITEM_CATEGORY.RARE);
            }
        }
    }

    // Déclenche une alarme pour display un coffre
    public void ChestNextAlarm()
    {
        // Picks a delay of 300 to 600 seconds from now.
        alarmNextChest = Time.time + Random.Range(POP_RANGE_DELAY, 600);
    }

    public void ChestStopAlarm()
    {
        alarmNextChest = float.MaxValue;
    }

    void StartDisappear()
    {
        Invoke("Disappear", DISAPPEAR_DURATION);
        disappearing = true;
    }

    void Disappear()
    {
        disappearing = false;
        buttonChest.transform.localScale = initialScale;
        buttonChest.gameObject.SetActive(false);
    }

    void ShowRewardedVideo()
    {
        // In autoplay a rare or legendary item is given with no video, no chest count and no
        // currency, whatever winEquipment holds.
        if (Game.autoPlay)
        {
            WinReward(false);
            return;
        }

        ShowOptions options = new ShowOptions();
        // The result arrives later through HandleShowResult.
        options.resultCallback = HandleShowResult;

        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventViewItem, FirebaseAnalytics.ParameterContent, "video");

        Advertisement.Show("rewardedVideo", options);
    }

    private void HandleShowResult(ShowResult result)
    {
        // SUCCESS
        if (result == ShowResult.Finished)
        {
            // The count survives between sessions. With 99 stored, the next finished video makes
            // it 100, resets it to 0 and grants a UNIQUE item on top of the normal reward.
            int fiole = PlayerPrefs.GetInt("fiole", 0);
            fiole++;

            if (fiole >= 100)
            {
                PlayerPrefs.SetInt("fiole", 0);
                WinReward(true);
            }
            else
            {
                PlayerPrefs.SetInt("fiole", fiole);
                PlayerPrefs.Save();
            }

            if (winEquipment)
            {
                WinReward(false);
                AchievementService.instance.Increment(Achievement.TYPE.NB_CHESTS);
            }
            else
            {
                Data.user.Earn(5);

                StatePlay process = StateMachine.GetProcess<StatePlay>();
                // Outside StatePlay the currency is still earned, but no shop refresh happens.
                if (process == null) return;

                process.upgradeMenuShop.Refresh();
            }
        }
        // KO
        else if (result == ShowResult.Failed)
        {
            // A skipped video falls through both branches and does nothing.
            DYM_Dialog.Send(Local.Get("Video failed to show. Do you have Internet connexion?"), DYM_Dialog.TYPE.MESSAGE);
        }
    }
}
