/*
 * Runs a daily login reward: Check compares the stored last-claim day with today to set the shared
 * readyToClaim flag, Refresh rebuilds a strip of 15 reward cells from the saved claim count, and
 * Claim grants the current reward through WinReward and saves progress. Progress runs in blocks of
 * 100 days, and day 100 of each block pays out every entry of rewardList at once. Refresh must run
 * before Claim, because only Refresh loads nbDays from PlayerPrefs.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;

public class DailyReward : MonoBehaviour
{
    const bool debug = false;

    /// <summary>
    /// Holds the day number of the last claim, counted from DateTime.MinValue.
    /// </summary>
    const string LAST_PLAYED_DAY_KEY = "LastPlayedDay";
    /// <summary>
    /// Holds how many rewards have been claimed in total.
    /// </summary>
    const string NB_PLAYED = "NbPlayed";
    [System.Serializable]
    public struct Reward
    {
        public REWARD_TYPE rewardType;
        public int amount;
    }

    public Reward[] rewardList;

    public static int nbDays;
    /// <summary>
    /// Static, so it is shared by every instance and by the static Check.
    /// </summary>
    public static bool readyToClaim = false;
    public static DailyReward instance;

    public Transform transformContent;
    public CellDailyReward prefabCellDailyReward;

    public Text playedDays;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    public void Awake()
    {
        instance = this;
        Check();
    }

    public void Refresh()
    {
        Check();

        // The label shows the day about to be claimed, so it is one more than the count of claims.
        nbDays = PlayerPrefs.GetInt(NB_PLAYED, 0);
        playedDays.text = Local.Get("PLAYED_DAYS", (1 + nbDays).ToString());

        foreach (Transform t in transformContent)
        {
            Destroy(t.gameObject);
        }

        // Example with 15 rewards and nbDays 95: offset 0, stripStart 90, so the cells show days
        // 91 to 105.
        int offset = nbDays / 100 * 100;
        int stripStart = (nbDays % 100 / rewardList.Length) * rewardList.Length;
        // True when the next claim is day 100 of the block; then every cell shows the claim state
        // with the number 100.
        bool isCompleted = nbDays % 100 == 99;
        for (int k = 0; k < 15; k++)
        {
            int day = stripStart + k + 1 + offset;
            CELL_SHOW show;
            if (isCompleted)
            {
                show = CELL_SHOW.CLAIM;
            }
            else if (day == offset + 100)
            {
                show = CELL_SHOW.C100;
            }
            else if ((offset / 100) != (day / 100))
            {
                show = CELL_SHOW.NO_CARD;
            }
            else if (day == 1 + nbDays && readyToClaim)
            {
                show = CELL_SHOW.CLAIM;
            }
            else if (k > nbDays)
            {
                show = CELL_SHOW.HIDE;
            }
            else
            {
                show = CELL_SHOW.SHOW;
            }
            var cell = Instantiate<CellDailyReward>(prefabCellDailyReward, transformContent);
            // The reward comes from rewardList[k], not from day, so rewardList needs at least 15
            // entries. Otherwise this index goes out of range.
            cell.Set(isCompleted ? 100 : day, rewardList[k].rewardType, rewardList[k].amount, show);
        }
    }


    public static void Check()
    {
        var today = (System.DateTime.Today - System.DateTime.MinValue).Days;
        // In debug mode the day is random, so a claim is nearly always ready.
        if (Game.debug) today = UnityEngine.Random.Range(1, 10000);

        var lastDay = PlayerPrefs.GetInt(LAST_PLAYED_DAY_KEY, -1);
        // On first run the stored value is -1, so a claim is always ready then. Days are counted
        // from year 1, so the same day of another year differs.
        if (lastDay != today)
        {
            readyToClaim = true;
        }
    }

    public void Claim()
    {
        if (readyToClaim && Player.currentPlayer != null)
        {
            var today = (System.DateTime.Today - System.DateTime.MinValue).Days;
            // The 100th day of a block grants the whole reward list instead of one entry.
            if (nbDays % 100 == 99)
            {
                foreach (var r in rewardList) WinReward(r);
            }
            else
            {
                int stripStart = (nbDays % 100 / rewardList.Length) * rewardList.Length;
                // nbDays % 100 - stripStart always falls between 0 and rewardList.Length - 1, matching
                // the cell Refresh shows as claimable.
                Reward reward = rewardList[nbDays % 100 - stripStart];
                WinReward(reward);
            }
            readyToClaim = false;
            nbDays += 1;
            if (!Game.debug)
            {
                FirebaseAnalytics.LogEvent("daily_reward", "days", nbDays);
            }

            AchievementService.instance.Increment(Achievement.TYPE.NB_PLAYED_DAYS);

            // Today is saved only after the reward is given, so a new claim is possible the next
            // calendar day.
            PlayerPrefs.SetInt(LAST_PLAYED_DAY_KEY, today);
            PlayerPrefs.SetInt(NB_PLAYED, nbDays);
            PlayerPrefs.Save();
            // Hides the reward panel after a successful claim.
            gameObject.SetActive(false);
        }
    }

    void WinReward(Reward reward)
    {
        var state = StateMachine.GetProcess<StatePlay>();
        switch (reward.rewardType)
        {
            case REWARD_TYPE.GEMS:
                // Gems refresh the upgrade menu only when the play state exists.
                Data.user.Earn(reward.amount);
                state?.upgradeMenuController.RefreshGems(true);
                break;

            // Each card type creates amount new items of its rarity; other reward types grant
            // nothing.
            case REWARD_TYPE.EQUIPMENT_RARE_CARD:
                for (int i = 0; i < reward.amount; i++)
                    Player.currentPlayer.GenerateNewEquipment(ITEM_CATEGORY.RARE);
                break;

            case REWARD_TYPE.EQUIPMENT_LEGENDARY_CARD:
                for (int i = 0; i < reward.amount; i++)
                    Player.currentPlayer.GenerateNewEquipment(ITEM_CATEGORY.LEGENDARY);
                break;

            case REWARD_TYPE.EQUIPMENT_UNIQUE_CARD:
                for (int i = 0; i < reward.amount; i++)
                    Player.currentPlayer.GenerateNewEquipment(ITEM_CATEGORY.UNIQUE);
                break;

            case REWARD_TYPE.POWER_RARE_CARD:
                for (int i = 0; i < reward.amount; i++)
                    Player.currentPlayer.GenerateNewPower(ITEM_CATEGORY.RARE);
                break;

            case REWARD_TYPE.POWER_LEGENDARY_CARD:
                for (int i = 0; i < reward.amount; i++)
                    Player.currentPlayer.GenerateNewPower(ITEM_CATEGORY.LEGENDARY);
                break;
        }
        // Hides the play screen's daily reward button after any reward.
        if (state != null)
            state.button_dailyReward.SetActive(false);
    }
}
