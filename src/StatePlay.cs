/*
 * Runs the fight screen for one of the user's monsters. Init reads the monster from extra, spawns
 * its model, wraps it in a Fight and calls PrepareFight, which picks and spawns an opponent. Each
 * frame Update regenerates mana, plays auto and touch taps through Tap, plays timed opponent
 * rounds and calls KO when the fight reports a winner. KO grants XP and items, moves the zone
 * through SetZone and sets restartTime; while that is pending Update returns early, then Restart
 * clears the opponent and calls PrepareFight again. Exit destroys the models, posts a deferred
 * best zone and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using Firebase.Analytics;

public class StatePlay : StateProcess
{
    private const bool debug = true;
    /// <summary>
    /// Set in Awake and read through Instance.
    /// </summary>
    private static StatePlay instance = null;
    /// <summary>
    /// Seconds between mana credits in Update; each credit adds one twelfth (5/60) of the
    /// per-minute regeneration.
    /// </summary>
    private const float MANA_REGENERATION_DELAY = 5f;
    /// <summary>
    /// Pause in seconds between a KO and the next opponent, counted through restartTime.
    /// </summary>
    private const float RESTART_DELAY = 1f;
    private float manaRegenerationTimer;
    /// <summary>
    /// Divides the opponent's hit delay and multiplies the auto-tap rate; nothing in this class
    /// changes it from 1.
    /// </summary>
    private float speed = 1f;
    /// <summary>
    /// Earliest Time.time at which SetZone may post a new best zone online; Init pushes it five
    /// minutes ahead.
    /// </summary>
    private float delayUpdateUser = -1f;
    /// <summary>
    /// Set when a new best zone arrived while posting was held back, so Exit can post it on
    /// leaving.
    /// </summary>
    private bool maxZoneChanged;
    private const float DELAY_POST_SCORES = 60f * 5;
    private const float DELAY_GET_SCORES = 60f * 5;
    /// <summary>
    /// Starts at -1 so the first Update asks for leaderboard scores, then again every five minutes.
    /// </summary>
    private float delayGetScores = -1f;

    public GameObject prefabOnomatCrit, prefabOnomatKO, prefabOnomatBlam;
    public Transform frontZone;
    /// <summary>
    /// Time.time at which Update calls Restart; -1 or below means no restart is pending.
    /// </summary>
    public float restartTime = -1;
    public GameObject prefabFXKillOpponent;
    public ParticleSystem psRainbow;
    public ParticleSystem particleCoffre;

    /// <summary>
    /// Time.time of the opponent's next round; PrepareFight resets it to 0 so a new opponent
    /// strikes on the next frame.
    /// </summary>
    float nextHit;
    const float OPPONENT_HIT_DELAY = 0.3f;
    /// <summary>
    /// Time.time of the next automatic tap; it starts at 0, so auto-tap fires on the first frame it
    /// is enabled.
    /// </summary>
    float autoTapTimer;
    const int SAME_MONSTER_FIGHTS_LIMIT = 4;
    /// <summary>
    /// True in zones that are multiples of 25, set by SetZone and cleared after a boss is beaten.
    /// </summary>
    bool fightingBoss;
    /// <summary>
    /// True only while the opponent is the chest monster loaded in PrepareFight; KO pays gems and
    /// items for it.
    /// </summary>
    bool fightingCoffre;
    Fight fight;
    Player player;
    Player opponent;
    public Text text_zone, text_nameOpponent, text_nbKill;
    /// <summary>
    /// Win and loss counts for the auto-play ratio in RefreshScreen; a resurrection counts as
    /// neither.
    /// </summary>
    int nbWin;
    int nbLost;
    public Transform opponentPosition;
    public Transform herosPosition;
    public MonsterBar monsterBar;
    public OpponentBar opponentBar;
    public UpgradeMenuController upgradeMenuController;
    public UpgradeMenuEquipment upgradeMenuEquipments;
    public UpgradeMenuPowers upgradeMenuPowers;
    public UpgradeMenuAttributes upgradeMenuAttributes;
    public UpgradeMenuPrestige upgradeMenuPrestige;
    public UpgradeMenuShop upgradeMenuShop;
    public PowerCard powerCardPrefab;
    public EquipmentCard equipmentCardPrefab;
    public RectTransform sectionPowers;
    public Button[] buttonActivePowersList;
    public Text[] textManaPowersList;
    public Image[] activePowersOpponentList;
    FightAnimator meFightAnimator;
    FightAnimator opponentFightAnimator;
    /// <summary>
    /// Touch count seen last frame; Update taps only when the count rises, so a held finger taps
    /// once.
    /// </summary>
    int touchCount;
    /// <summary>
    /// Set from the player's last PlayRound in Tap; a non-boss win with it set skips to the zone
    /// before the next multiple of 5.
    /// </summary>
    public bool maxHit;
    public GameObject gameObject_previousBossFight;
    public Text text_previousBossFight;
    /// <summary>
    /// Consecutive boss losses shown on screen; cleared on a boss win and in Init.
    /// </summary>
    int previousBossFight;
    public StatSection statSectionDebug;

    public StatePlay()
    {

    }

    public static StatePlay Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        if (instance != null && instance != this)
            Destroy(gameObject);
        dialogDailyReward.gameObject.SetActive(false);
        instance = this;
    }

    /// <summary>
    /// Index of the player's monster in the user's list, so PrepareFight can skip it when picking
    /// another of the user's monsters.
    /// </summary>
    int currentMonsterId;
    /// <summary>
    /// Needs extra to hold a DYM_Monster, and returns to the menu if it is missing or its model
    /// fails to generate.
    /// </summary>
    public override void Init()
	{
        DYM_Monster monster = extra as DYM_Monster;
        if (monster == null)
		{
			Debug.LogError("Invalid or NULL extra Monster");
			StateMachine.SetState(typeof(StateMenu));
			return;
		}

        RefreshClaim();

        Game.instance.rewardScreen.gameObject.SetActive(true);

        monster.CheckDefaultWeapon();

        // Auto-play gives the monster an autotap power in active slot 0 if it has none, then
        // raises its unlock and deck limits.
        if (Game.autoPlay)
        {
            if (!monster.HasCard(POWER_TYPE.P_AUTOTAP))
            {
                Power autotap = new Power()
                {
                    type = POWER_TYPE.P_AUTOTAP,
                    category = ITEM_CATEGORY.NORMAL,
                    level = 6
                };
                monster.powerDeck.Add(autotap);
				monster.Activate(autotap, 0);
            }
            monster.unlockedPowers = 5;
            monster.maxEquipments = 200;
            monster.maxPowers = 200;
        }

        GameObject go = monster.Generate();
		if (go == null)
		{
			Debug.LogError("Monster Ungenerated");
			StateMachine.SetState(typeof(StateMenu));
			return;
		}
        go.transform.SetParent(herosPosition);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one * 300;

        // The hero gets a new FightAnimator here, while the opponent's is looked up on its
        // generated model in PrepareFight.
        meFightAnimator = go.AddComponent<FightAnimator>();

		fight = new Fight(monster);
		player = fight.player;
		monsterBar.Init(player);

		// SetZone must run before PrepareFight, which reads the fightingBoss flag that SetZone
		// sets.
		SetZone(player.monster.currentZone);

        PrepareFight();

        upgradeMenuController.gameObject.SetActive(true);
        upgradeMenuController.Set(player, this);
        upgradeMenuController.Refresh();

        previousBossFight = 0;
        gameObject_previousBossFight.SetActive(false);

        player.monster.attributes.level = player.monster.attributes.level; //Set XP requirement
        // Clamps XP into the current level's range: with thresholds 100 and 200, an XP of 50
        // becomes 100 and 250 becomes 200.
        if (player.monster.attributes.xp < player.monster.attributes.GetPreviousLevel())
            player.monster.attributes.xp = player.monster.attributes.GetPreviousLevel();
        if (player.monster.attributes.xp > player.monster.attributes.GetNextLevel())
            player.monster.attributes.xp = player.monster.attributes.GetNextLevel();

        AdvertService.instance.ChestNextAlarm();

        Game.instance.rewardScreen.RefreshStorage();

        RefreshFBScore();
        RefreshManaPowers();

        // Keeps SetZone from posting a new best zone online during the first five minutes; it sets
        // maxZoneChanged instead.
        delayUpdateUser = Time.time + DELAY_POST_SCORES;

        upgradeMenuController.rectTransformGems.gameObject.SetActive(false);

        currentMonsterId = Data.user.FindMonsterIndex(player.monster.id);

        if (AudioService.instance != null)
            AudioService.instance.ChangeTheme();
    }

    /// <summary>
    /// Returns null while the boss list, the boss or its body is still downloading, so the caller
    /// falls back to another opponent and a later fight can use the boss once cached.
    /// </summary>
    DYM_Monster DownloadBoss(int bossIndex)
    {
        DYM_Monster monster = BossCacheService.instance.GetBoss(bossIndex);
        if (monster == null)
        {
            return null;
        }
        if (!monster.IsInCache())
        {
            monster.Download(false);
            return null;
        }
        if (!monster.IsInBodyCache())
        {
            monster.DownloadBody(false, null);
            return null;
        }
        // Both decks are emptied before the boss is handed back, so it enters the fight without
        // cards.
        monster.equipmentDeck.Clear();
        monster.powerDeck.Clear();
        return monster;
    }

    /// <summary>
    /// Picks the opponent in priority order: a cached boss, about 1% another of the user's
    /// monsters, 0.5% the chest monster above zone 50, else a random monster; a model that fails to
    /// generate falls back to a random one.
    /// </summary>
    void PrepareFight()
	{
        fightingCoffre = false;
        DYM_Monster opponentMonster = null;

        // Zones 5, 10, 15 and 20 of each block of 25, and boss zones, ask for boss (zone - 1) /
        // 25: zone 30 gives modulo 5 and boss 1, zone 25 gives boss 0.
        int modulo = player.monster.currentZone % 25;
        if (fightingBoss || modulo == 5 || modulo == 10 || modulo == 15 || modulo == 20)
            opponentMonster = DownloadBoss((player.monster.currentZone - 1) / 25);

        // About 1% of fights pick another of the user's own monsters. Drawing from maxId-1 values
        // and skipping past currentMonsterId never picks the current one: with 4 monsters and
        // current 1, draws 0,1,2 map to 0,2,3. The opponent is a copy read from that monster's
        // files, so the user's monster keeps its zones, attributes and decks.
        if (opponentMonster == null && Random.value < 0.01f)
        {
            int maxId = Data.user.GetNumberOfMonsters();
            if (maxId > 1)
            {
                int id = Random.Range(0, maxId - 1);
                if (id >= currentMonsterId)
                    id++;
                opponentMonster = new DYM_Monster(Data.user.GetMonster(id).id);
                opponentMonster.Load();
                opponentMonster.equipmentDeck.Clear();
                opponentMonster.powerDeck.Clear();
            }
        }

        if (opponentMonster == null && player.monster.currentZone > 50 && Random.value < 0.005f)
        {
            // The chest monster is used only when cached and loadable; otherwise the random
            // fallback below runs.
            opponentMonster = BossCacheService.instance.GetCoffre();
            if (opponentMonster.IsInCache())
            {
                if (opponentMonster.Load())
                {
                    fightingCoffre = true;
                }
                else
                    opponentMonster = null;
            }
            else
                opponentMonster = null;
        }

        if (opponentMonster == null)
        {
            // Random opponents carry no name, so the label is cleared.
            opponentMonster = DYM_Monster.CreateRandomAspect(player.monster.currentZone);
            text_nameOpponent.text = string.Empty;
        }
        else
        {
	        if (fightingBoss)
				text_nameOpponent.color = Color.red;
	        else
		        text_nameOpponent.color = Game.instance.yellow;
			text_nameOpponent.text = opponentMonster.name;
        }
        // Bosses and the chest monster are applied with the flag set; the random fallback below
        // passes only fightingBoss and clears the chest state.
        opponentMonster.Apply(player.monster.currentZone, fightingBoss || fightingCoffre);
        GameObject opponentObject = opponentMonster.Generate();
        if (opponentObject == null)
		{
			opponentMonster = DYM_Monster.CreateRandomAspect(player.monster.currentZone);
			opponentMonster.Apply(player.monster.currentZone, fightingBoss);
			opponentObject = opponentMonster.Generate();
            fightingCoffre = false;
        }

		if (opponentObject != null)
		{
            opponentObject.transform.localScale = fightingBoss ? new Vector3(2, 2, 2) : new Vector3(1.4f, 1.4f, 1.4f);
            opponentObject.transform.SetParent(opponentPosition);
			opponentObject.transform.localPosition = Vector3.zero;
			opponentObject.transform.localRotation = Quaternion.identity;
			opponentObject.name = fightingBoss ? "AnimatedBoss" : "AnimatedMonsterOpponent";
			// Can be null; later calls on it go through ?..
			opponentFightAnimator = opponentObject.GetComponent<FightAnimator>();

            if (fightingCoffre)
            {
                ParticleSystem particle = GameObject.Instantiate(particleCoffre);
                particle.transform.SetParent(opponentObject.transform);
                particle.transform.localPosition = new Vector3(0.3f, 1.57f, -1);
            }
        }

        // InitFight returns the opponent's Player, which Update and Tap pass to PlayRound.
        opponent = fight.InitFight(opponentMonster);
		opponentBar.Init(opponent);

        nextHit = 0;
        Refresh();
	}

	void Refresh()
	{
		RefreshScreen();
		RefreshPowers();
	}

    /// <summary>
    /// Runs the daily reward check and shows the reward button only when a reward is ready to
    /// claim.
    /// </summary>
    public void RefreshClaim()
    {
        DailyReward.Check();
        if(DailyReward.readyToClaim)
            button_dailyReward.SetActive(true);
        else
            button_dailyReward.SetActive(false);
    }

	void RefreshScreen()
	{
		text_zone.text = "Zone " + player.monster.currentZone;
        monsterBar.Refresh();
        opponentBar.Refresh();
        if (Game.debug)
        {
            statSectionDebug.gameObject.SetActive(true);
            statSectionDebug.Refresh(opponent);
        }
        else
			statSectionDebug.gameObject.SetActive(false);

        if (Game.autoPlay)
        {
            text_nbKill.gameObject.SetActive(true);
            // Shows wins/losses and the win rate, for example 3 wins and 1 loss give 3/1 = 75.00%.
            text_nbKill.text = nbWin + "/" + nbLost + " = " + ((float)nbWin / (nbWin + nbLost)).ToString("0.00%");
        }
        else
            text_nbKill.gameObject.SetActive(false);
    }

	/// <summary>
	/// Shows one button per unlocked power slot, reusing the PowerCard child already there and
	/// destroying it when the slot is empty.
	/// </summary>
	public void RefreshPowers()
	{
		// The power bar shows only with the Attributes menu or no menu open, and once powers are
		// unlocked for the monster's best zone.
		if (upgradeMenuController.currentMenu == UpgradeMenuController.UpgradeMenuType.Attributes ||
            upgradeMenuController.currentMenu == UpgradeMenuController.UpgradeMenuType.None)
			sectionPowers.gameObject.SetActive(Progress.IsUnlocked(Progress.UNLOCK.POWERS_AUTOTAP, player.monster.maxZone));
		else
			sectionPowers.gameObject.SetActive(false);

		for (int i = 0; i < player.powerDeckActive.Length; ++i)
		{
			// Slots at or past unlockedPowers stay hidden; with 3 unlocked, slots 0 to 2 show.
			if (i >= player.monster.unlockedPowers)
			{
				buttonActivePowersList[i].gameObject.SetActive(false);
				continue;
			}
			buttonActivePowersList[i].gameObject.SetActive(true);
			PowerCard pc = buttonActivePowersList[i].GetComponentInChildren<PowerCard>(true);
			Power power = player.powerDeckActive[i];
			if (power == null)
			{
				if (pc != null)
					Destroy(pc.gameObject);
				continue;
			}

			// A power's active field should match its slot; a mismatch is logged and the card is
			// still drawn.
			if (power.active != i)
				Debug.LogError("Incorrect power assignment");

            Transform pcPos = buttonActivePowersList[i].transform;

            // A card is created once per slot and reused on later refreshes, then resized and
            // rescaled each time.
            if (pc == null)
				pc = Instantiate<PowerCard>(powerCardPrefab, pcPos);
            RectTransform rc = pc.GetComponent<RectTransform>();
            rc.sizeDelta = new Vector2(133, 200);
            pc.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            pc.transform.localPosition = Vector3.zero;
			pc.Set(power);
			pc.Refresh();
		}
	}

    /// <summary>
    /// Each frame handles, in order: Escape and debug keys, mana, the pending restart, leaderboard
    /// polling, auto-tap, the winner check, touch taps, then the opponent's timed round.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            OnClickClose();

        if (Game.debug && Input.GetKey(KeyCode.P))
            Win(player.GenerateNewPower());
        if (Game.debug && Input.GetKey(KeyCode.E))
            Win(player.GenerateNewEquipment());

        if (manaRegenerationTimer < Time.time)
        {
            manaRegenerationTimer = Time.time + MANA_REGENERATION_DELAY;
            // With integer math, 120 per minute gives 120 * 5 / 60 = 10 mana every 5 seconds.
            player.currentMana += player.GetManaRegenerationByMinute() * (int)MANA_REGENERATION_DELAY / 60;
            RefreshManaPowers();
        }

        // During the restart pause nothing below runs, so no taps, rounds or KOs happen until
        // Restart has prepared a new opponent.
        if (restartTime > 0)
        {
            if (restartTime < Time.time)
            {
                restartTime = -1;
                Restart();
            }
            return;
        }

        if (delayGetScores < Time.time)
        {
            delayGetScores = Time.time + DELAY_GET_SCORES;
            // Scores are downloaded only when the user has friends in the list.
            if (Data.user.friendsFB.Count > 0)
                LeaderboardService.instance.DownloadScores();
        }
        
        if (LeaderboardService.instance != null && LeaderboardService.RefreshRequiert())
            RefreshFBScore();

        if (autoTapTimer < Time.time && player.parameters.coef_autoTapSpeed > 0.001f)
        {
            // The auto-tap interval is 1 / (coefficient * speed): a coefficient of 2 at speed 1
            // taps every 0.5 seconds.
            autoTapTimer = Time.time + 1f / (player.parameters.coef_autoTapSpeed * speed);
            Tap(true);
        }

        // Winner 1 is the player and 2 the opponent; any other value means the fight goes on.
        int winner = fight.GetWinner();
        if (winner == 1)
            KO(true);
        else if (winner == 2)
            KO(false);

        // A rise in the touch count is a new tap, ignored while any dialog is open.
        if (InputInterface.touchCount() > this.touchCount && DYM_Dialog.NbOpenDialogs == 0)
        {
            AchievementService.instance.Increment(Achievement.TYPE.NB_TOTAL_TAP);
            Tap(false);
        }


        touchCount = InputInterface.touchCount();

        // The opponent attacks every 0.3 seconds divided by speed, unless the player's freeze
        // parameter is set.
        if (Time.time > nextHit && !player.parameters.freeze)
        {
            nextHit = Time.time + OPPONENT_HIT_DELAY / speed;

            if (opponent.currentLife.IsPositive())
                opponentFightAnimator?.PlayRandomAttack();

            // Same call as in Tap with the roles swapped; in both, the first out value is shown at
            // the attacker's position.
            fight.PlayRound(opponent, player, out ff opponentHitDamages, out ff playerHitDamages, out bool critical);
            if (Settings.instance.showDamagesOpponent)
            {
                ShowText(playerHitDamages, herosPosition.position, critical, true);
                ShowText(opponentHitDamages, opponentPosition.position, false, true);
            }
            RefreshScreen();
        }

        if (Game.debug)
        {
            if (Input.GetKey(KeyCode.E))
                player.GenerateNewEquipment();
            if (Input.GetKeyDown(KeyCode.C))
                AdvertService.instance.alarmNextChest = -1;
        }
    }

	/// <summary>
	/// Destroys both models, stops weather, alarms and music, posts a best zone that was held back,
	/// closes the reward screen and saves.
	/// </summary>
	public override void Exit()
	{
		for (int i = 0; i < herosPosition.childCount; ++i)
			Destroy(herosPosition.GetChild(i).gameObject);
		for (int i = 0; i < opponentPosition.childCount; ++i)
			Destroy(opponentPosition.GetChild(i).gameObject);

		BackgroundService.instance.StopWeathers();

		upgradeMenuController.gameObject.SetActive(false);

        AdvertService.instance.ChestStopAlarm();

        if (maxZoneChanged)
        {
            Data.user.onlineSaveRequest = true;
            GooglePlayInterface.PostScore(Data.user.maxZone);
        }

        sectionPowers.gameObject.SetActive(false);

        Game.instance.rewardScreen.gameObjectStorage.SetActive(false);
        Game.instance.rewardScreen.Close();

        if (AudioService.instance != null)
            AudioService.instance.StopTheme();

        Save();
	}

    private void Save()
    {
        Data.Save();
    }

    /// <summary>
    /// Clamps the zone to at least 1 and flags boss zones (multiples of 25). When the zone beats
    /// the user's best, it records it, logs analytics and posts online at most once per five
    /// minutes.
    /// </summary>
    public void SetZone(int zone)
	{
		if (zone < 1)
			zone = 1;

		if (zone % 25 == 0)
			fightingBoss = true;
		else
			fightingBoss = false;
		
		player.monster.currentZone = zone;
		if (Data.user.maxZone < player.monster.currentZone)
		{
			Data.user.maxZone = player.monster.currentZone;
			// "Zone reached" holds the user's best zone; Check unlocks its steps (100, 400, ...).
			AchievementService.instance.Set(Achievement.TYPE.ZONE_ACCESS, Data.user.maxZone);
			AchievementService.instance.Check(AchievementService.instance.GetAchievement(Achievement.TYPE.ZONE_ACCESS));

            // Analytics fire every 5 best zones outside debug and auto-play; every 25 zones also
            // updates the maxZone user property.
            if (!Game.debug && !Game.autoPlay &&Data.user.maxZone % 5 == 0)
            {
                if (Data.user.maxZone % 25 == 0)
                    FirebaseAnalytics.SetUserProperty("maxZone", Data.user.maxZone.ToString());
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventPostScore, "maxZone", Data.user.maxZone);
            }

            // Once the five-minute window has passed, posts now and clears the deferred flag;
            // otherwise Exit posts later.
            if (delayUpdateUser < Time.time)
            {
                maxZoneChanged = false;
                if (Data.user.friendsFB.Count > 0)
                    Data.user.onlineSaveRequest = true;
                GooglePlayInterface.PostScore(Data.user.maxZone);
			    delayUpdateUser = Time.time + DELAY_POST_SCORES;
            }
            else maxZoneChanged = true;
		}

		BackgroundService.instance.SetZone(zone);
    }

	public void OnClickClose()
	{
        upgradeMenuController.CloseUpgradeMenu();
		StateMachine.SetState(typeof(StateDetailMonster), player.monster);
	}

	public void OnClickActivePower(int active)
	{
		if (active < 0 || active >= player.powerDeckActive.Length)
		{
			Debug.LogError("Active out of range : " + active);
			return;
		}

        Button button = buttonActivePowersList[active];

        // Empty slots hold no PowerCard, so the click does nothing.
        PowerCard card = button.GetComponentInChildren<PowerCard>();
		if (card == null)
			return;

        Power power = card.power;

        // Level 3 needs 30 mana; when the card is not activable or mana is short, only a
        // consumable power still acts.
        if (card.activable && player.currentMana >= power.level * 10)
		{
			card.Activate();
			power.Action(player, opponent);
			monsterBar.Refresh();
			RefreshManaPowers();
		}
		else if (power.consumable)
			power.Action(player, opponent);
	}

    public void OnClickReward()
    {
        dialogDailyReward.gameObject.SetActive(true);
        dialogDailyReward.Refresh();
    }

    public void OnClickRewardClaim()
    {
        button_dailyReward.SetActive(false);
    }

    /// <summary>
    /// Ends a fight with effects and XP. A win hands out rewards and moves to the next zone. A loss
    /// may resurrect, and a boss loss sets the zone back. win marks that something was earned and
    /// triggers a save.
    /// </summary>
    void KO(bool victory)
    {
        Debug.Log("KO(" + victory + ")");

        bool win = false;
        if (Settings.instance.showFX)
		{
            GameObject goOnomat = Instantiate(victory ? prefabOnomatKO : prefabOnomatBlam, frontZone);
				goOnomat.transform.localScale = Vector3.one * 7;
			iTween.PunchScale(goOnomat, Vector3.one * 10, 0.5f);
            Destroy(goOnomat, 0.5f);
		}

		// When WinXP returns true the upgrade menus refresh; auto-play also re-equips items.
		if (player.monster.attributes.WinXP(victory, player))
        {
             if (Game.autoPlay)
                player.AffectEquipments();
            upgradeMenuController.Refresh();

            if (upgradeMenuAttributes.gameObject.activeInHierarchy)
                upgradeMenuAttributes.Refresh();
        }

        RefreshScreen();

        if (victory)
        {
            nbWin++;
            AchievementService.instance.Increment(Achievement.TYPE.NB_KILL_MONSTERS);

			opponentFightAnimator?.PlayDeath();
            
			if (player.LuckGainPower() && Progress.IsUnlocked(Progress.UNLOCK.POWERS_AUTOTAP, player.monster.maxZone))
			{
				win = true;
				Win(player.GenerateNewPower());
			}
			if (player.LuckGainEquipment() && Progress.IsUnlocked(Progress.UNLOCK.EQUIPMENTS_SCREEN, player.monster.maxZone))
			{
				win = true;
				Win(player.GenerateNewEquipment());
			}
			if (Settings.instance.showFX)
			{
                GameObject goFX = Instantiate(prefabFXKillOpponent, opponentPosition.transform.position + Vector3.up * 2, Quaternion.identity, opponentPosition.transform);
				Destroy(goFX, 3);
			}

            // Zone 26 preloads boss body 1, the boss PrepareFight asks for in zones 30 to 50,
            // since (zone - 1) / 25 is 1 there.
            if(player.monster.currentZone % 25 == 1)
                BossCacheService.instance.LoadBody(player.monster.currentZone / 25);

            if (fightingCoffre)
            {
                // Random.Range with ints excludes the maximum, so this pays 1 to 7 gems and then 1
                // to 3 power and equipment pairs.
                Data.user.Earn(Random.Range(1, 8));
                upgradeMenuController.RefreshGems(true);
                
                win = true;
                int nb = Random.Range(1, 4);
                for (int i = 0; i < nb; i++)
                {
                    Win(player.GenerateNewPower());
                    Win(player.GenerateNewEquipment());
                }
            }
            
            if (fightingBoss)
			{
                win = true;
                previousBossFight = 0;
                gameObject_previousBossFight.SetActive(false);
                AchievementService.instance.Increment(Achievement.TYPE.NB_KILL_BOSS);
                BackgroundService.instance.ResetSlide();
                // A bonus item comes only for a boss beaten at or above the monster's best zone;
                // it is equipment only if that screen is unlocked, else a power.
                if (player.monster.currentZone >= player.monster.maxZone)
				{
					if (Random.value > 0.5f && Progress.IsUnlocked(Progress.UNLOCK.EQUIPMENTS_SCREEN, player.monster.maxZone))
						Win(player.GenerateNewEquipment());
					else
						Win(player.GenerateNewPower());
				}
				if (Settings.instance.showFX)
                {
                    psRainbow.gameObject.SetActive(true);
                    psRainbow.time = 0;
                    psRainbow.Play();
				}
                fightingBoss = false;
                AudioService.instance.ChangeTheme();
            }
            else if (maxHit)
                player.monster.currentZone = player.monster.currentZone / 5 * 5 + 4;

			if (upgradeMenuPrestige.gameObject.activeInHierarchy)
				upgradeMenuPrestige.RefreshPrestigePts();

            SetZone(player.monster.currentZone + 1);

			upgradeMenuController.Refresh();

            // Passing the next higher leaderboard score reorders the list.
            if (!isPlayerFirst && nextHighScore != null && player.monster.currentZone > nextHighScore.maxZone)                
                LeaderboardService.instance.ReorderScores();


            if (win)
                Save();


        }
        else
        {
            meFightAnimator.PlayDeath();
            AchievementService.instance.Increment(Achievement.TYPE.NB_DEATHS);

            // Resurrection refills life and returns before the loss is counted and before a
            // restart is requested, so the same fight goes on.
            if (Random.value < player.parameters.coef_resurrect)
            {
                Debug.Log("Res");
                player.currentLife = player.GetMaxLife();
                return;
            }

            nbLost++;
			if (fightingBoss)
			{
                previousBossFight++;
                gameObject_previousBossFight.SetActive(true);
                text_previousBossFight.text = "" + previousBossFight;
				// Losing to a boss drops 4 zones, for example from 25 to 21.
				SetZone(player.monster.currentZone - 4);
			}
        }
		// Both outcomes wait RESTART_DELAY seconds before Restart brings a new opponent.
		RestartRequest();
    }

	/// <summary>
	/// Points the equipment or power menu at the won item's member or tab and refreshes the visible
	/// menus; a null item only refreshes them.
	/// </summary>
	void Win(Item item)
	{
		if (item is Equipment)
		{
			Equipment equipment = item as Equipment;
			upgradeMenuEquipments.memberType = equipment.member;
		}
		
		if (item is Power)
		{
			Power power = item as Power;
			upgradeMenuPowers.powerTab = UpgradeMenuPowers.GetTab(power);
		}

		upgradeMenuController.Refresh();

		if (upgradeMenuEquipments.gameObject.activeInHierarchy)
			upgradeMenuEquipments.Refresh();

		if (upgradeMenuPowers.gameObject.activeInHierarchy)
			upgradeMenuPowers.Refresh();
	}

	void RestartRequest()
	{
		restartTime = Time.time + RESTART_DELAY;
	}

    public void Restart()
    {
        // A defeated opponent's model stays 1.09 seconds, giving the PlayDeath started in KO time
        // to show; otherwise it is removed at once.
        var delay = opponent.currentLife.IsPositive() ? 0 : 1.09f;
        for (int i = 0; i < opponentPosition.childCount; ++i)
            Destroy(opponentPosition.GetChild(i).gameObject, delay);

        // Reapplying the zone recomputes fightingBoss before PrepareFight reads it.
        SetZone(player.monster.currentZone);
        PrepareFight();
    }

	/// <summary>
	/// One player attack; auto is true for auto-taps, which skip the touch effect in AddFX.
	/// </summary>
	void Tap(bool auto)
	{
		if (player.currentLife.IsPositive())
			meFightAnimator.PlayRandomAttack();

		// maxHit keeps this round's result for KO.
		maxHit = fight.PlayRound(player, opponent, 
		                   out ff playerHitDamages, 
		                   out ff opponentHitDamages, out bool critical);

		AddFX(InputInterface.position(), playerHitDamages, opponentHitDamages, auto, critical);
		RefreshScreen();
	}

    /// <summary>
    /// nextHighScore and isPlayerFirst are set in RefreshFBScore and read in KO to decide when to
    /// reorder scores.
    /// </summary>
    public ScoreCell fbScore;
    public ScoreCell fbPreviousScore;
    JSON_Score nextHighScore;
    bool isPlayerFirst;

    /// <summary>
    /// Hides both score cells when there are fewer than two leaderboard entries; otherwise shows
    /// the next higher score (none when the player leads) and the previous one.
    /// </summary>
    public void RefreshFBScore()
    {
        Debug.Log("RefreshFBScore()");
           if (fbScore == null)
            return;

        Debug.Log("Refresh FB active : " + FacebookInterface.instance.LoggedIn);
        if (LeaderboardService.instance.userScores.scores.Count < 2)
        {
            fbScore.gameObject.SetActive(false);
            fbPreviousScore?.gameObject.SetActive(false);
            return;
        }
        fbScore.gameObject.SetActive(true);
        fbPreviousScore?.gameObject.SetActive(true);

        isPlayerFirst = LeaderboardService.instance.IsPlayerFirst();
        nextHighScore = isPlayerFirst ? null : LeaderboardService.instance.GetNextHighScore();
        var playerPreviousScore = LeaderboardService.instance.GetPreviousHighScore();
        Debug.Log("isPlayerFirst : " + isPlayerFirst);
        if (nextHighScore != null)
            Debug.Log("Next high score : " + nextHighScore.name + " / " + nextHighScore.maxZone);
        if (nextHighScore == null)
            fbScore.gameObject.SetActive(false);
        else
            fbScore.Set(nextHighScore);
        if (playerPreviousScore != null)
            fbPreviousScore?.Set(playerPreviousScore);
        else
            fbPreviousScore?.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the level * 10 mana cost under each activable power, blue when affordable and orange
    /// when not; empty and passive slots hide the text.
    /// </summary>
    private void RefreshManaPowers()
    {
        for (int i = 0; i < player.powerDeckActive.Length; i++)
        {
            Power power = player.powerDeckActive[i];
            Text textPower = textManaPowersList[i];
            if (power == null)
                textPower.gameObject.SetActive(false);
            else if (power.activable)
            {
                textPower.gameObject.SetActive(true);
                int manaPower = power.level * 10;
                textPower.text = manaPower.ToString();
                if (player.currentMana >= manaPower)
                    textPower.color = new Color(0.2f, 0.6f, 0.8f);
                else
                    textPower.color = new Color(1, 0.5f, 0);
            }
            else
                textPower.gameObject.SetActive(false);
        }
    }








	/// <summary>
	/// Touch effects used round robin; indexFX wraps at the pool length.
	/// </summary>
	public ParticleSystem[] poolFX;
	int indexFX = 0;
	/// <summary>
	/// Damage labels reused round robin; the list grows when the label at indexText is still
	/// animating.
	/// </summary>
	public List<MoveTo> poolMoveTo;
	int indexText = 0;
	public MoveTo prefabMoveTo;
    public Transform parentFX;
	
	void AddFX(Vector3 screenPos, ff damagesPlayer, ff damagesOpponent, bool auto, bool critical)
	{
        // The touch effect is only for manual taps; z = 90 sets the depth that ScreenToWorldPoint
        // uses.
        if (Settings.instance.showFX && !auto)
        {
            var fx = poolFX[indexFX];
            screenPos.z = 90;
            fx.transform.position = Game.instance.myCamera.ScreenToWorldPoint(screenPos);
            fx.time = 0;
            fx.Play(true);

            indexFX = (indexFX + 1) % poolFX.Length;
        }

        if (Settings.instance.showDamagesPlayer)
		{
            ShowText(damagesOpponent, opponentPosition.position, critical, auto);
			ShowText(damagesPlayer, herosPosition.position, false, auto);            
        }
    }

	/// <summary>
	/// Zero damage shows nothing; negative values show as green positive numbers.
	/// </summary>
	void ShowText(ff damages, Vector3 position, bool critical, bool auto)
	{
        if (damages == 0)
            return;

        MoveTo mt = poolMoveTo.Count > 0 ? poolMoveTo[indexText] : null;
		// With an empty list or a busy label, a new one is inserted at indexText: with 3 busy
		// labels and index 1, the list grows to 4 and the next index is 2.
		if (mt == null || mt.gameObject.activeInHierarchy)
		{
			mt = Instantiate(prefabMoveTo, parentFX);
			poolMoveTo.Insert(indexText, mt);
		}
		else
            mt.gameObject.SetActive(true);
        if (damages > 0)
		{

			if (auto)
				mt.text.color = new Color(0.968f, 0.4930f, 0, 0.9f);
			else
				mt.text.color = new Color(0.968f, 0.2930f, 0, 0.7f);
		}
		else
		{
			damages = -damages;
			mt.text.color = new Color(0, 0.968f, 0.2930f, 0.5f);
		}
		mt.text.text = damages.ToString();
		mt.transform.position = position + new Vector3(Random.Range(-0.7f, 0.7f), Random.Range(2.5f, 4.3f));
		// Critical hits use twice the normal scale.
		mt.transform.localScale = critical ? Vector3.one * 0.018f : Vector3.one * 0.009f;
		// Each label starts at a random spot above the position and targets one unit higher.
		mt.target = mt.transform.position + Vector3.up * 1;
		mt.startTime = Time.time;
		mt.startPosition = mt.transform.position;
		mt.delay = 1;
		indexText = (indexText + 1) % poolMoveTo.Count;
	}

    /// <summary>
    /// The daily reward button toggled by RefreshClaim, and the dialog hidden in Awake and opened
    /// by OnClickReward.
    /// </summary>
    public GameObject button_dailyReward;
    public DailyReward dialogDailyReward;
}
