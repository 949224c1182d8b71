/*
 * Runs the power-deck screen of the upgrade menu. It lists inactive deck powers for the selected
 * tab, shows the equipped powers in the active slots, and handles dragging cards to activate,
 * swap, merge or sell them. Update drives the whole drag: a press picks a card, holding moves it
 * and highlights the slot under it, and release applies the result to the monster's deck. Most
 * actions only set refreshRequest. The actual Refresh then runs once at the end of the next
 * Update, so several requests in one frame rebuild the screen only once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeMenuPowers : UpgradeMenu
{
    private const bool debug = false;

    const string MERGE_ALL_MESSAGE = "This will automatically merge all your powers that can be merged. Do you confirm ?";

	/// <summary>
	/// Tabs group powers by type through GetTab. COUNT is not a tab; it sizes tabNumbers and bounds
	/// the tab loops.
	/// </summary>
	public enum POWER_TAB
    {
        DAMAGES,
        DEFENSE,
        MAGIC,
        SPECIAL,
        COUNT
    }

    /// <summary>
    /// Selected tab. Only inactive powers whose GetTab result matches this value get a card in the
    /// scrolling list.
    /// </summary>
    public POWER_TAB powerTab;

    [SerializeField] private PowerCard powerCardPrefab;

    [SerializeField] private RectTransform powerCardsParent;

    /// <summary>
    /// Slots 0 to 4 hold the active power cards. Update treats index 5 as the sell target and does
    /// not tint it, so the array needs at least six entries.
    /// </summary>
    [SerializeField] private Image[] activePowerCardsParents;

    public RectTransform rectTransformFrontCanvas;
    public Image[] imageTabButton;

    public ParticleSystem effectMerge;

    public GameObject gameObject_addCard;
    public Transform transform_addActivePowerSlot;

    public RectTransform viewPort;

    public ScrollRect scrollRect;

    public Text textNumberOfSlots;

    /// <summary>
    /// Card under the pointer during a drag. For a deck card this is a clone on the front canvas.
    /// For an active slot it is the slot's own card. In both cases it is destroyed on release.
    /// </summary>
    public PowerCard movingCard;
    /// <summary>
    /// Original deck card that was hidden while its clone is dragged. It is destroyed when its
    /// power moves to a slot or is merged away; otherwise it is shown again.
    /// </summary>
    public PowerCard powerCardHidden;

    /// <summary>
    /// Drop target while holding: -1 means none, 0 to 4 an active slot, and 5 the sell area. It is
    /// recomputed every frame the button is held.
    /// </summary>
    private int movingCardIndex = -1;

    /// <summary>
    /// Set by Refresh so that the tutorial hints are checked once after the cards are rebuilt.
    /// </summary>
    private bool tutoCheck;

    private bool refreshRequest;

    private DYM_Monster monster;

    private SORT_POWER sortType;

    /// <summary>
    /// Per-tab counts of inactive powers, rebuilt on each Refresh and shown on the tab buttons.
    /// </summary>
    readonly private int[] tabNumbers = new int[(int)POWER_TAB.COUNT];

    override public void Init(UpgradeMenuController upgradeMenuController)
    {
        // refreshRequest defers building the cards to the next Update, so the first display
        // happens one frame after Init.
        base.Init(upgradeMenuController);
        scrollRect.enabled = true;
        monster = player.monster;
        refreshRequest = true;
    }

    override public void Refresh()
    {
        // Unity defers Destroy to the end of the frame. The old children stay in the hierarchy
        // until then while the new cards are added.
        foreach (Transform transform in powerCardsParent.transform)
        {
            Destroy(transform.gameObject);
        }

        RefreshActivePowers();
        // Shown as deck size over capacity, for example "12/20". Active powers are included
        // because the whole powerDeck is counted.
        textNumberOfSlots.text = monster.powerDeck.Count.ToString() + "/" + monster.maxPowers.ToString();

        for(int i=0; i<(int)POWER_TAB.COUNT; i++) tabNumbers[i] = 0;

        foreach (Power power in monster.powerDeck)
        {
            // Powers with active >= 0 sit in a slot and were already drawn by RefreshActivePowers,
            // so they are left out of both the list and the counts.
            if (power.active >= 0) continue;

            POWER_TAB tab = GetTab(power);
            tabNumbers[(int)tab]++;

            if (powerTab == tab)
            {
                CreatePowerCard(power);
            }
        }
        
        for (POWER_TAB i = POWER_TAB.DAMAGES; i < POWER_TAB.COUNT; i++)
        {
            // The selected tab is drawn white and the others a darker grey. Each label is the
            // localized tab name followed by its count, for example "MAGIC (3)".
            imageTabButton[(int)i].color = (i == powerTab) ? Color.white : new Color(0.7f, 0.7f, 0.7f);
            imageTabButton[(int)i].GetComponentInChildren<Text>().text = Local.Get(i.ToString()) + " (" + tabNumbers[(int)i] + ")";
        }

        upgradeMenuController.statePlay.RefreshPowers();

        gameObject_addCard.SetActive(Game.debug);

        upgradeMenuController.RefreshGems(false);

        tutoCheck = true;
    }

    /// <summary>
    /// Returns the card currently shown for a power, looking first in the deck list and then in the
    /// active slots. It returns null when the power has no card, for instance because it belongs to
    /// a tab that is not selected.
    /// </summary>
    private PowerCard FindPowerCard(Power power)
    {
        for (int i = 0; i < powerCardsParent.childCount; i++)
        {
            RectTransform child = powerCardsParent.GetChild(i) as RectTransform;
            PowerCard card = child.GetComponent<PowerCard>();
            if (card != null && card.power == power)
            {
                return card;
            }
        }

        for (int i = 0; i < activePowerCardsParents.Length; i++)
        {
            Image cardParent = activePowerCardsParents[i];
            PowerCard card = cardParent.GetComponentInChildren<PowerCard>();
            if (card != null && card.power == power)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Turns the mergeable marker on for every shown, non-hidden card the dragged power can merge
    /// with, and off for all others. When movingCard is null it clears every marker, which is why
    /// drag end and Close call it after clearing movingCard.
    /// </summary>
    private void CheckMovingCard()
    {
        for (int i = 0; i < powerCardsParent.childCount; i++)
        {
            RectTransform child = powerCardsParent.GetChild(i) as RectTransform;
            PowerCard card = child.GetComponent<PowerCard>();
            if (card != null)
            {
                if (movingCard != null && !card.hidden && movingCard.power.IsMergeable(card.power))
                {
                    card.gameObjectMergeable.SetActive(true);
                }
                else
                {
                    card.gameObjectMergeable.SetActive(false);
                }
            }
        }

        for (int i = 0; i < activePowerCardsParents.Length; i++)
        {
            Image cardParent = activePowerCardsParents[i];
            PowerCard card = cardParent.GetComponentInChildren<PowerCard>();
            if (card != null)
            {
                if (movingCard != null && !card.hidden && movingCard.power.IsMergeable(card.power))
                {
                    card.gameObjectMergeable.SetActive(true);
                }
                else
                {
                    card.gameObjectMergeable.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Clears and redraws the five active slots. Example with unlockedPowers = 2: slots 0 and 1 are
    /// shown for powers, slot 2 is shown with the add-slot button moved onto it, and slots 3 and 4
    /// are hidden. From 5 on, the button is hidden and every slot is shown.
    /// </summary>
    public void RefreshActivePowers()
    {
        if (player.monster.unlockedPowers >= 5)
            transform_addActivePowerSlot.gameObject.SetActive(false);

        for (int i=0; i<5; i++)
        {
            Image cardParent = activePowerCardsParents[i];

            Transform parent = cardParent.transform;

            foreach (Transform transform in parent.transform)
            {
                Destroy(transform.gameObject);
            }

            if (i > player.monster.unlockedPowers)
            {
                cardParent.gameObject.SetActive(false);
            }
            else
            {
                cardParent.gameObject.SetActive(true);
                if (i == player.monster.unlockedPowers)
                {
                    transform_addActivePowerSlot.gameObject.SetActive(true);
                    transform_addActivePowerSlot.position = parent.position;
                }
            }
        }

        // Each non-null entry of powerDeckActive gets its card. CreatePowerCard places it in the
        // slot given by power.active.
        foreach (Power power in player.powerDeckActive)
        {
            if (power == null) continue;
            CreatePowerCard(power);
        }
    }

    /// <summary>
    /// Gem price of the next active slot: 2 × 3.4^level, truncated. Level 0 costs 2, level 1 costs
    /// 6 (6.8), and level 2 costs 23 (23.12).
    /// </summary>
    static int UnlockedPowerprice(int level)
    {
        return (int)(2f * Mathf.Pow(3.4f, level));
    }

    public void OnClickAddPowerActiveSlot()
    {
        // The price is fixed when the dialog opens, from the current unlockedPowers value.
        int price = UnlockedPowerprice(player.monster.unlockedPowers);

        DYM_Dialog.Send(Local.Get("ADDACTIVESLOTS", price.ToString()), DYM_Dialog.TYPE.YES_NO,
            delegate ()
            {
                // Consume decides whether the purchase happens. On success the slot count goes up,
                // the slots are redrawn, and both a local save request and a monster save are
                // made.
                if (Data.user.Consume(price))
                {
                    upgradeMenuController.RefreshGems(false);
                    player.monster.unlockedPowers++;
                    RefreshActivePowers();
                    Data.user.localSaveRequest = true;
                    player.monster.Save();
                }
                else
                {
                    DYM_Dialog.Send("You don't have enough gems.", DYM_Dialog.TYPE.MESSAGE);
                }
            });
    }

    /// <summary>
    /// Maps a power type to its tab. Any type not listed here, including ones added later, lands in
    /// SPECIAL.
    /// </summary>
    static public POWER_TAB GetTab(Power power)
    {
        switch (power.type)
        {
            case POWER_TYPE.P_MAGIC:
            case POWER_TYPE.P_MANA:
            case POWER_TYPE.P_MANA_MAX:
            case POWER_TYPE.A_FIRE_BALL:
            case POWER_TYPE.A_ICE_BALL:
            case POWER_TYPE.C_MANA_POTION:
                return POWER_TAB.MAGIC;

            case POWER_TYPE.P_AUTOTAP:
            case POWER_TYPE.P_DAMAGES:
            case POWER_TYPE.A_DAMAGES:
            case POWER_TYPE.P_DAMAGES2:
            case POWER_TYPE.P_CRITICAL:
            case POWER_TYPE.A_FRENZY:
            case POWER_TYPE.C_KILL:
            case POWER_TYPE.P_VAMPIRIC:
            case POWER_TYPE.P_DAMAGES3:
                return POWER_TAB.DAMAGES;

            case POWER_TYPE.P_DEFENSE:
            case POWER_TYPE.P_LIFE:
            case POWER_TYPE.A_LIFE_POTION:
            case POWER_TYPE.A_DEFENSE:
            case POWER_TYPE.A_LIFE:
            case POWER_TYPE.P_DEFENSE2:
            case POWER_TYPE.P_LIFE2:
            case POWER_TYPE.A_MIRROR:
            case POWER_TYPE.A_INVICIBLE:
            case POWER_TYPE.P_DEFENSE3:
            case POWER_TYPE.P_LIFE3:
                return POWER_TAB.DEFENSE;

            default:
                return POWER_TAB.SPECIAL;
        }
    }

    /// <summary>
    /// Instantiates a card for a power in its slot when active is not -1, otherwise in the
    /// scrolling list. The size is forced to 133×200 and the card is centred in its parent.
    /// </summary>
    private PowerCard CreatePowerCard(Power power)
    {
        if (power == null)
            Debug.LogError("NULL Param");

        RectTransform parent = null;
        if (power.active != -1)
        {
            parent = activePowerCardsParents[power.active].rectTransform;
        }
        else
        {
            parent = powerCardsParent;
        }

        PowerCard powerCard = Instantiate(powerCardPrefab, parent);
        RectTransform rect = powerCard.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(133, 200);
        rect.localPosition = Vector3.zero;
        powerCard.Set(power);
        return powerCard;
    }

    void Update()
    {
        // Pointer position in screen space. It is used for hit tests against the RectTransforms
        // with Camera.main.
        Vector3 posClick = InputInterface.position();

        if (InputInterface.ClicDown())
        {
            // Presses are ignored while any dialog or the reward screen is open, so no drag can
            // start behind them.
            if (DYM_Dialog.NbOpenDialogs > 0) return;

            if (Game.instance.rewardScreen.background.activeInHierarchy)
            { // tutorial skip
                return;
            }

            // A deck card can only be picked where the viewport shows it. Cards scrolled outside
            // the viewport are not hit even if their rects still overlap the pointer.
            if (RectTransformUtility.RectangleContainsScreenPoint(viewPort, posClick, Camera.main))
            {
                for (int i = 0; i < powerCardsParent.childCount; i++)
                {
                    RectTransform child = powerCardsParent.GetChild(i) as RectTransform;
                    if (RectTransformUtility.RectangleContainsScreenPoint(child, posClick, Camera.main))
                    {
                        if (movingCard != null)
                        {
                            Destroy(movingCard.gameObject);
                        }

                        // The drag uses a clone parented to the front canvas, so it draws above
                        // the list. The original stays in place, hidden, until the drop is
                        // resolved.
                        RectTransform item = Instantiate(child, child.position, Quaternion.identity, rectTransformFrontCanvas);
                        item.sizeDelta = new Vector2(133, 200);
                        movingCard = item.GetComponent<PowerCard>();

                        powerCardHidden = child.GetComponent<PowerCard>(); // store the hidden power card
                        Power p = powerCardHidden.power;
                        p.isNew = false; // dirty fix
                        movingCard.Set(p); // force update since it's dirty
                        movingCard.gameObjectClicked.SetActive(true);

                        powerCardHidden.Hide(true);

                        CheckMovingCard();

                        // Scrolling is disabled during the drag so that moving the card does not
                        // scroll the list. It is re-enabled on release.
                        scrollRect.enabled = false;

                        return;
                    }
                }
            }

            // No clone is made for active slots: the slot's own card becomes movingCard and
            // nothing is hidden.
            for (int i = 0; i < activePowerCardsParents.Length; i++)
            {
                Transform transform = activePowerCardsParents[i].transform;

                if (transform.childCount > 0)
                {
                    PowerCard card = transform.GetComponentInChildren<PowerCard>();
                    if (card == null) continue;
                    RectTransform child = card.GetComponent<RectTransform>();
                    if (RectTransformUtility.RectangleContainsScreenPoint(child, posClick, Camera.main))
                    {
                        movingCard = card;
                        movingCard.gameObjectClicked.SetActive(true);
                        CheckMovingCard();
                        return;
                    }
                }
            }
        }

        if (InputInterface.Clic())
        {
            if (movingCard != null)
            {
                // The card follows the pointer in world space. Its z is taken from the front
                // canvas so it stays on that canvas's plane.
                Vector3 posWorld = Camera.main.ScreenToWorldPoint(InputInterface.position());
                posWorld.z = rectTransformFrontCanvas.position.z;
                movingCard.transform.position = posWorld;

                movingCardIndex = -1;
                // The loop starts at -1 so that the sell area (index 5) is tested first, then only
                // the unlocked slots. With unlockedPowers = 2 it checks 5, 0 and 1. A slot within
                // 0.5 world units of the card turns yellow, and the last match in that order
                // becomes the target.
                for (int i = -1; i < activePowerCardsParents.Length && i < player.monster.unlockedPowers; i++)
                {
                    int id = (i >= 0) ? i : 5;

                    if (Vector3.Distance(activePowerCardsParents[id].transform.position, movingCard.transform.position) < 0.5f)
                    {
                        if (id != 5)
                        {
                            activePowerCardsParents[id].color = Color.yellow;
                        }
                        movingCardIndex = id;
                    }
                    else
                    {
                        if (id != 5)
                        {
                            activePowerCardsParents[id].color = Color.grey;
                        }
                    }
                }
            }
        }
        else
        { // released
            // Release branch: this runs in every frame the button is up. The movingCard check
            // limits it to the first frame after a drag.
            if (movingCard != null)
            {
                bool needRefresh = false;

                // deactivated power, do in powerDeck 
                if (movingCardIndex != -1)
                {
                    if (movingCardIndex == 5)
                    { // sell
                        // Powers above level 1 or above the NORMAL category need a confirmation.
                        // Both answers request a refresh, so the list is rebuilt whether the sale
                        // happens or not. Common level-1 powers are sold at once.
                        if (movingCard.power.level > 1 || movingCard.power.category > ITEM_CATEGORY.NORMAL)
                        {
                            Power soldPower = movingCard.power;

                            // The sale value is the price divided by RATIO_BUY_SOLD with integer
                            // division, so any remainder is dropped.
                            int winGems = movingCard.power.GetPrice() / Item.RATIO_BUY_SOLD;
                            DYM_Dialog.Send(Local.Get("SELL_RARE", winGems.ToString()), DYM_Dialog.TYPE.YES_NO,
                                delegate () {
                                    player.monster.Remove(soldPower);
                                    Data.user.Earn(winGems);
                                    upgradeMenuController.RefreshGems(true);
                                    refreshRequest = true;
                                },
                                delegate ()
                                {
                                    refreshRequest = true;
                                }
                                );
                        }
                        else
                        {
                            Data.user.Earn(movingCard.power.GetPrice() / Item.RATIO_BUY_SOLD);
                            upgradeMenuController.RefreshGems(true);
                            player.monster.Remove(movingCard.power);
                            needRefresh = true;
                        }
                    }
                    else
                    {
                        Transform transform = activePowerCardsParents[movingCardIndex].transform;
                        PowerCard card = transform.GetComponentInChildren<PowerCard>();

                        if (card != null)
                        {
                            // Dropping a slot card back on its own slot changes nothing. Onto
                            // another card, the two are merged if Merge succeeds; otherwise their
                            // active indices are swapped. A deck power has active -1, so after the
                            // swap the slot's previous power returns to the deck.
                            if (card != movingCard)
                            {
                                if (player.monster.Merge(card.power, movingCard.power))
                                {
                                    ParticleSystem mergeFx = Instantiate<ParticleSystem>(effectMerge, card.transform.position, card.transform.rotation, Game.instance.frontCanvas.transform);
                                    Destroy(mergeFx.gameObject, 1.5f);
                                }
                                else
                                {
                                    int active = movingCard.power.active;
                                    movingCard.power.active = movingCardIndex;
                                    card.power.active = active;
                                }
                                needRefresh = true;
                            }
                        }
                        else
                        {
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("active_card", "power", movingCard.power.type.ToString());
                            // Empty slot: the dragged power is activated there, with no full
                            // refresh. RefreshActivePowers below draws its new slot card.
                            player.monster.Activate(movingCard.power, movingCardIndex);
                        }

                        // Once the power sits in a slot or has merged, its hidden deck card is no
                        // longer needed.
                        if (powerCardHidden != null)
                        {
                            Destroy(powerCardHidden.gameObject);
                            powerCardHidden = null;
                        }
                    }
                }
                else
                {
                    // Dropped over the list: the drop first tries to merge the dragged power into
                    // the deck card under the pointer. The inequality check keeps a card from
                    // merging with its own power.
                    if (RectTransformUtility.RectangleContainsScreenPoint(viewPort, posClick, Camera.main))
                    {
                        bool merged = false;

                        for (int i = 0; i < powerCardsParent.childCount; i++)
                        {
                            RectTransform child = powerCardsParent.GetChild(i) as RectTransform;
                            if (RectTransformUtility.RectangleContainsScreenPoint(child, posClick, Camera.main))
                            {
                                PowerCard card = child.GetComponent<PowerCard>();
                                if ( card != null && card.power != movingCard.power && player.monster.Merge(card.power, movingCard.power))
                                {
                                    ParticleSystem mergeFx = Instantiate<ParticleSystem>(effectMerge, movingCard.transform.position, movingCard.transform.rotation, card.transform);
                                    Destroy(mergeFx.gameObject, 1.5f);

                                    if (powerCardHidden != null)
                                    {
                                        Destroy(powerCardHidden.gameObject);
                                        powerCardHidden = null;
                                    }
                                    card.Refresh();
                                    merged = true;
                                    break;
                                }
                            }
                        }

                        if (!merged)
                        {
                            // An unmerged drop over the list deactivates an active power. If its
                            // tab is showing, only its card is recreated. Otherwise the view
                            // switches to its tab and fully refreshes.
                            if (movingCard.power.active >= 0)
                            {
                                movingCard.power.active = -1;
                                if (powerTab == GetTab(movingCard.power)) // we need to re-create the card
                                {
                                    CreatePowerCard(movingCard.power);
                                }
                                else // we need to refresh
                                {
                                    powerTab = GetTab(movingCard.power);
                                    needRefresh = true;
                                }
                            }
                        }
                    }

                    // Any drop that did not consume the deck card (outside the viewport, or no
                    // merge) shows the original again in its old place.
                    if (powerCardHidden != null)
                    {
                        powerCardHidden.Hide(false);
                        powerCardHidden = null;
                    }
                }

                // This runs after every drop, whatever the outcome, before the screen and the play
                // state's powers are refreshed.
                player.AffectPowers(true);

                if (needRefresh)
                {
                    refreshRequest = true;
                }
                else
                {
                    // Without a full refresh, the slots are redrawn here anyway. When the drag
                    // started from a slot, movingCard is that slot's card and is destroyed just
                    // below.
                    RefreshActivePowers();
                }

                RefreshStat();

                upgradeMenuController.Refresh();
                upgradeMenuController.statePlay.RefreshPowers();
                scrollRect.enabled = true;

                Destroy(movingCard.gameObject);
                movingCard = null;
                movingCardIndex = -1;

                CheckMovingCard();
            }
        }

        // The hint waits until no iTween is animating this object and runs only once per Refresh.
        // If any power is already active, the activation tutorial is marked as used instead of
        // shown.
        if (tutoCheck && GetComponent<iTween>() == null)
        {
            tutoCheck = false;

            if (DYM_Dialog.NbOpenDialogs <= 0 && HandMoveTo.IsReady())
            {
                if (Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.POWER_ACTIVATE))
                {
                    bool ok = true;
                    foreach (Power power in monster.powerDeck)
                    {
                        if (power.active >= 0)
                        {
                            Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.POWER_ACTIVATE);
                            ok = false;
                        }
                    }

                    // The first deck power has a card only in its own tab, so the hint waits
                    // until that tab is shown.
                    if (ok && monster.powerDeck.Count >= 1)
                    {
                        Power power = monster.powerDeck[0];
                        PowerCard card = FindPowerCard(power);

                        if (card != null)
                            HandMoveTo.Create(0, card.transform.position, activePowerCardsParents[0].transform.position, "Activate your power now!");
                    }
                }
                else if (Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.FUSION) && monster.powerDeck.Count >= 2)
                {
                    Power power1 = monster.powerDeck[1];
                    Power power0 = monster.powerDeck[0];

                    // The merge hint uses only the first two deck entries, so it shows only when
                    // those two can be merged, and only once both cards are shown.
                    PowerCard card1 = FindPowerCard(power1);
                    PowerCard card0 = FindPowerCard(power0);
                    if (power1.IsMergeable(power0) && card1 != null && card0 != null)
                    {
                        Vector3 pos1 = card1.transform.position;
                        Vector3 pos0 = card0.transform.position;


                        HandMoveTo.Create(0, pos1, pos0, "Put a card on top of another one to merge them");
                    }
                }
            }
        }

        // Doing the rebuild last means any change requested earlier in this frame, or by a dialog
        // callback, is shown with a single Refresh.
        if (refreshRequest)
        {
            refreshRequest = false;
            Refresh();
        }
    }

    public void OnClickSort()
    {
        // Steps to the next sort mode and wraps from COUNT back to SORT_LEVEL. The deck itself is
        // re-sorted, not just the view.
        sortType = (SORT_POWER)((int)sortType + 1);
        if (sortType == SORT_POWER.COUNT) sortType = SORT_POWER.SORT_LEVEL;
        player.monster.Sort(sortType);
        refreshRequest = true;
    }

    public void OnClickMergeAll()
    {
        DYM_Dialog.Send(MERGE_ALL_MESSAGE, DYM_Dialog.TYPE.YES_NO, OnClickMergeAllYes);
    }

    public void OnClickMergeAllYes()
    {
        // The merges happen without a merge effect, and the stats are updated straight away. The
        // cards are rebuilt on the next Update.
        player.monster.MergeAllPowers();
        refreshRequest = true;
        RefreshStat();
    }

    /// <summary>
    /// The dialog shows the gems that inactive NORMAL powers would give, each price divided by
    /// RATIO_BUY_SOLD with the remainder dropped.
    /// </summary>
    public void OnClickDelete()
    {
        int gems = 0;
        foreach (Power power in player.monster.powerDeck)
        {
            if (power.active >= 0) continue;
            if (power.category == ITEM_CATEGORY.NORMAL)
            {
                gems += power.GetPrice() / Item.RATIO_BUY_SOLD;
            }
        }

        DYM_Dialog.Send(Local.Get("SELL_NORMAL", gems.ToString()), DYM_Dialog.TYPE.YES_NO, OnClickDeleteYes);
    }

    public void OnClickDeleteYes()
    {
        // The total is recomputed at confirmation, because the deck may have changed while the
        // dialog was open.
        int gems = 0;
        foreach (Power power in player.monster.powerDeck)
        {
            if (power.active >= 0) continue;
            if (power.category == ITEM_CATEGORY.NORMAL)
            {
                gems += power.GetPrice() / Item.RATIO_BUY_SOLD;
            }
        }

        player.monster.RemovePowers(ITEM_CATEGORY.NORMAL);
        Data.user.Earn(gems);
        refreshRequest = true;
        upgradeMenuController.RefreshGems(true);
    }

    public void OnClickSelectSection(int tab)
    {
        powerTab = (POWER_TAB)tab;
        refreshRequest = true;
    }

    // for debug
    public void OnClickAddPowers()
    {
        // Debug helper. An empty deck always receives the same level-4 P_AUTOTAP; later calls add
        // a random power for the current zone. The view then switches to the new power's tab.
        Power power = new Power();
        if (player.monster.powerDeck.Count <= 0)
        { // give the first one always the same one
            power.type = POWER_TYPE.P_AUTOTAP;
            power.category = ITEM_CATEGORY.NORMAL;
            power.level = 4;
        }else
        {
            power = Power.GetRandom(player.monster.currentZone, ITEM_CATEGORY.INVALID ,1);
        }
        
        player.monster.Add(power);

        powerTab = GetTab(power);

        upgradeMenuController.Refresh();
        Game.instance.rewardScreen.ShowReward(power);

        refreshRequest = true;
    }

    public void OnClickAddStorage()
    {
        // In debug builds storage grows by 5 for free, and the method returns before the purchase
        // path.
        if (Game.debug)
        {
            upgradeMenuController.RefreshGems(false);
            player.monster.maxPowers += 5;
            refreshRequest = true;
            Data.user.localSaveRequest = true;
            player.monster.Save();
            return;
        }

        // Each purchase adds 5 slots above a base of 15. With maxPowers = 20, number = 1 and the
        // price is 10. With 30, number = 3 and the price is 10 × 1.96 = 19. With 15, number = 0
        // and the price is 7.
        int number = (player.monster.maxPowers-15) / 5;
        int price = (int)(10f * Mathf.Pow(1.4f, (number - 1) ));

        DYM_Dialog.Send(Local.Get("ADD5SLOTS", price.ToString()), DYM_Dialog.TYPE.YES_NO,
            delegate ()
            {
                if (Data.user.Consume(price))
                {
                    upgradeMenuController.RefreshGems(false);
                    player.monster.maxPowers += 5;
                    refreshRequest = true;
                    Data.user.localSaveRequest = true;
                    player.monster.Save();
                }
                else
                {
                    DYM_Dialog.Send("You don't have enough gems.", DYM_Dialog.TYPE.MESSAGE);
                }
            });
    }

    /// <summary>
    /// Removes the listed cards and any card left over from an unfinished drag. CheckMovingCard
    /// then clears the merge markers on the slot cards, which stay in place.
    /// </summary>
    override public void Close()
    {
        foreach (Transform transform in powerCardsParent.transform)
        {
            Destroy(transform.gameObject);
        }

        if (powerCardHidden != null)
        {
            Destroy(powerCardHidden.gameObject);
            powerCardHidden = null;
        }

        if (movingCard != null)
        {
            Destroy(movingCard.gameObject);
            movingCard = null;
            CheckMovingCard();
        }
    }
}
