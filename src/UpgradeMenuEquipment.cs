/*
 * Builds and runs the equipment screen of the upgrade menu, where the monster's stored equipment
 * is shown for one body part at a time and worn equipment sits in fixed slots. Refresh fills the
 * storage zone for the current tab and calls RefreshBody, which rebuilds the slot cards and then
 * RefreshSetBonus for the bonus texts. Update drives dragging: a press clones a card onto the
 * front canvas, holding moves it and marks the slot under it, and releasing equips, unequips or
 * sells it. Most changes only set refreshRequest, and the end of Update turns that flag into one
 * Refresh per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeMenuEquipment : UpgradeMenu
{
    /// <summary>
    /// Slot images by slot index: 0 head, 1 body, 2 and 3 arms, 4 and 5 legs, as RefreshBody and
    /// the drag code use them. Index 6 is the sell drop target, so the array needs at least seven
    /// entries.
    /// </summary>
    public Image[] activeEquipmentCardsParents;
    /// <summary>
    /// Indexed by an equipment's active value, so entry i labels slot i.
    /// </summary>
    public Text[] textSetBonus;
    public Image[] imageMemberButton;
    public RectTransform rectTransformParentEquipmentZone;
    public RectTransform viewPort;
    public EquipmentCard equipmentCardPrefab;
    public ScrollRect scrollRect;
    public RectTransform rectTransformFrontCanvas;
    public Text textTitle;
    public Text[] textBonusSection;
    public GameObject go_buttonAdd;
    public Text textNumberOfSlots;

    /// <summary>
    /// Clone that follows the pointer while a card is dragged, or null when nothing is dragged.
    /// </summary>
    public EquipmentCard movingCard;
    /// <summary>
    /// Slot under the dragged card, set by CheckMember each held frame; -1 means no target.
    /// </summary>
    private int movingCardIndex = -1;
    /// <summary>
    /// The card that was pressed, hidden for the length of the drag and shown again on release.
    /// </summary>
    public EquipmentCard movingCardHidden;

    public MEMBERS_TYPE memberType;

    /// <summary>
    /// Cached in Init and used by the tutorial check; Refresh and RefreshBody read player.monster
    /// again themselves.
    /// </summary>
    DYM_Monster monster;

    /// <summary>
    /// Per body part count of stored (not worn) equipment, used in the tab button labels.
    /// </summary>
    private int[] tabNumbers = new int[4];

    /// <summary>
    /// Set by Refresh so that Update runs the tutorial hint check once after each rebuild.
    /// </summary>
    private bool tutoCheck;
    /// <summary>
    /// Deferred rebuild flag; Update calls Refresh at its end when it is set, which lets dialog
    /// callbacks and button handlers request a rebuild without doing it on the spot.
    /// </summary>
    private bool refreshRequest;

    // ---------------------------------------------------------------
    // Name :  Init()
    // Desc :  Overide
    // ---------------------------------------------------------------
    public override void Init(UpgradeMenuController upgradeMenuController)
    {
        base.Init(upgradeMenuController);

        scrollRect.enabled = true;
        // ----     Variables locales    ----
        monster = player.monster;
        // The first Update after Init builds the screen.
        refreshRequest = true;
    }

    // ---------------------------------------------------------------
    // Name :  Refresh()
    // Desc :  Overide
    // ---------------------------------------------------------------
    public override void Refresh()
    {
        // ----     Verifications des prérequis    ----
        if (player == null)
        {
            // Nothing below can run without the player, whose monster holds the equipment deck.
            Debug.LogError("NULL player");
            return;
        }

        // ----     Destruction des equipements passés     ----
        for (int i = 0; i < rectTransformParentEquipmentZone.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so the children stay in place and
            // indexing by childCount walks all of them.
            Transform fils = rectTransformParentEquipmentZone.GetChild(i);
            Destroy(fils.gameObject);
        }

        // ----     Variables locales    ----
        DYM_Monster monster = player.monster;

        // ----     On place les nouveaux equipements passés    ----
        foreach (Equipment equipment in monster.equipmentDeck)
        {
            // Only stored equipment is counted and listed here; worn equipment is drawn by
            // RefreshBody.
            if (equipment.active < 0)
            {
                // Counted for every body part before the tab filter, so each tab button can show
                // how many items it holds. These counts start at zero because RefreshBody, called
                // further down, clears them after they are used.
                tabNumbers[(int)equipment.member]++;

                if (equipment.member != memberType)
                {
                    continue;
                }
                CreateEquipmentCard(equipment);
            }
        }

        // The count covers the whole deck, worn items included, against the storage limit.
        textNumberOfSlots.text = monster.equipmentDeck.Count.ToString() + "/" + monster.maxEquipments.ToString();

        // Walks the enum from BODY up to the value 3 and uses its integer value as the button
        // index. The selected tab is white, the others grey, and each label reads the localised
        // part name followed by the stored count in parentheses.
        for (MEMBERS_TYPE membertype = MEMBERS_TYPE.BODY; (int)membertype < 4; membertype++)
        {
            imageMemberButton[(int)membertype].color = (membertype == memberType) ? Color.white : new Color(.7f, .7f, .7f);
            imageMemberButton[(int)membertype].GetComponentInChildren<Text>().text = Local.Get(membertype.ToString()) + " (" + tabNumbers[(int)membertype] + ")";
        }

        // Also resets tabNumbers for the next Refresh, since the labels above are already written.
        RefreshBody();

        upgradeMenuController.RefreshGems(false);

        // The add-equipment button is only visible in debug mode.
        go_buttonAdd.SetActive(Game.debug);

        tutoCheck = true;
    }


    /// <summary>
    /// Rebuilds the worn-equipment slots: removes their cards, tints the slots that belong to the
    /// current tab and creates a card for each equipped item.
    /// </summary>
    public void RefreshBody()
    {
        for (int i = 0; i < activeEquipmentCardsParents.Length; i++)
        {
            foreach (Transform fils in activeEquipmentCardsParents[i].transform)
            {
                // Only card objects are removed, so any other children of a slot survive.
                if (fils.GetComponent<EquipmentCard>() != null)
                {
                    Destroy(fils.gameObject);
                }
            }
        }

        // Slots of the selected body part turn orange; both arm slots and both leg slots light up
        // together.
        activeEquipmentCardsParents[0].color = (memberType == MEMBERS_TYPE.HEAD) ? Game.instance.orange : Color.white;
        activeEquipmentCardsParents[1].color = (memberType == MEMBERS_TYPE.BODY) ? Game.instance.orange : Color.white;
        activeEquipmentCardsParents[2].color = (memberType == MEMBERS_TYPE.ARMS) ? Game.instance.orange : Color.white;
        activeEquipmentCardsParents[3].color = (memberType == MEMBERS_TYPE.ARMS) ? Game.instance.orange : Color.white;
        activeEquipmentCardsParents[4].color = (memberType == MEMBERS_TYPE.LEGS) ? Game.instance.orange : Color.white;
        activeEquipmentCardsParents[5].color = (memberType == MEMBERS_TYPE.LEGS) ? Game.instance.orange : Color.white;

        for (int mt = 0; mt < 4; mt++)
        {
            // Clearing here is what keeps the per-tab counts from adding up across calls to
            // Refresh.
            tabNumbers[mt] = 0;
        }

        DYM_Monster monster = player.monster;
        foreach (Equipment equipment in monster.equipmentDeck)
        {
            // A non-negative active value is the slot index the item is worn in.
            if (equipment.active >= 0)
            {
                CreateEquipmentCard(equipment);
            }
        }
        RefreshSetBonus();
    }

    // -------------------------------------------
    // Name :  CreateEquipmentCard(Equipment equipment)
    // -------------------------------------------
    void CreateEquipmentCard(Equipment equipment)
    {
        // The error is only logged; execution goes on to read equipment.active.
        if (equipment == null)
        {
            Debug.LogError("NULL Param");
        }
        RectTransform parent = null;
        // S'il est porté
        if (equipment.active != -1)
        {
            // Worn items go into the slot image whose index equals their active value.
            parent = activeEquipmentCardsParents[equipment.active].rectTransform;
        }
        // Sinon
        else
        {
            parent = rectTransformParentEquipmentZone;
        }

        // Création de l'objet
        EquipmentCard go = Instantiate(equipmentCardPrefab, parent);
        // Mise à zero de la position
        go.transform.localPosition = Vector3.zero;

        // Application de l'items
        go.Set(equipment);
        // Rafraichissement de l'objet
        go.Refresh();
    }

    // ---------------------------------------------------------------
    // Name :  RefreshSetBonus()
    // ---------------------------------------------------------------
    private void RefreshSetBonus()
    {
        // First pass: how many worn items share each equipment type. Empty slots are null and
        // skipped.
        Dictionary<EQUIPMENT_TYPE, int> bonus = new Dictionary<EQUIPMENT_TYPE, int>();
        for (int index = 0; index < player.equipmentDeckActive.Length; index++)
        {
            Equipment equipment = player.equipmentDeckActive[index];
            if (equipment == null)
            {
                continue;
            }
            if (bonus.ContainsKey(equipment.type))
            {
                bonus[equipment.type]++;
            }
            else
            {
                bonus.Add(equipment.type, 1);
            }
        }
        for (int index = 0; index < textSetBonus.Length; index++)
        {
            textSetBonus[index].text = string.Empty;
        }

        Attributes att = new Attributes();
        foreach (Equipment equipment in player.equipmentDeckActive)
        {
            if (equipment == null)
            {
                continue;
            }
            // Every worn item adds its own share. Example: three worn items of one type whose
            // attribute sums are 10 each give setCount 3, so each adds 10 × 2 / 5 = 4 to the bonus
            // stat of that type, 12 in all, and each of the three slots reads "Bonus x3".
            int setCount = bonus[equipment.type];
            if (setCount > 1)
            {
                textSetBonus[equipment.active].text = "Bonus x" + setCount.ToString();
                att.Add(Equipment.GetBonus(equipment.type), (equipment.attributes.Somme() * (setCount - 1) / 5f));
            }
            else
            {
                textSetBonus[equipment.active].text = string.Empty;
            }
        }

        // Positive totals fill textBonusSection from the top in the fixed order STR, MANA, DEF,
        // LIFE, and the remaining entries up to index 3 are cleared, so the array needs four
        // entries.
        int nbShow = 0;

        if (att.strength > 0)
        {
            // Adding 0.8 before formatting with no decimals makes any positive total show at least
            // +1: 0.1 becomes 0.9, shown as 1, and 12 becomes 12.8, shown as 13.
            textBonusSection[nbShow].text = "<color=#AA0000>+" + (att.strength + 0.8f).ToString("0") + " STR</color>";
            nbShow++;
        }

        if (att.mana > 0)
        {
            textBonusSection[nbShow].text = "<color=#0000AA>+" + (att.mana + 0.8f).ToString("0") + " MANA</color>";
            nbShow++;
        }

        if (att.defense > 0)
        {
            textBonusSection[nbShow].text = "<color=#005500>+" + (att.defense + 0.8f).ToString("0") + " DEF</color>";
            nbShow++;
        }

        if (att.life > 0)
        {
            textBonusSection[nbShow].text = "<color=black>+" + (att.life + 0.8f).ToString("0") + " LIFE</color>";
            nbShow++;
        }

        for (int index = nbShow; index < 4; index++)
        {
            textBonusSection[index].text = string.Empty;
        }
    }

    /// <summary>
    /// Shows or hides a card, and does nothing if the card is null.
    /// </summary>
    private void ShowCard(EquipmentCard equipmentCard, bool show)
    {
        if (equipmentCard != null)
        {
            equipmentCard.Hide(!show);
        }
    }

    /// <summary>
    /// Runs each frame: starts a drag on press, tracks it while held, applies it on release, then
    /// runs the tutorial hint check and any pending Refresh.
    /// </summary>
    private void Update()
    {
        if (InputInterface.ClicDown())
        {
            // Presses are ignored while a dialog or the reward screen is open, so no drag starts
            // behind them.
            if (DYM_Dialog.NbOpenDialogs > 0)
            {
                return;
            }
            if (Game.instance.rewardScreen.background.activeInHierarchy)
            {
                return;
            }

            Vector3 mousePosition = InputInterface.position();

            // Dans le container ?
            if (RectTransformUtility.RectangleContainsScreenPoint(viewPort, mousePosition, Camera.main))
            {
                int nbOfChild = rectTransformParentEquipmentZone.childCount;
                for (int index = 0; index < nbOfChild; index++)
                {
                    RectTransform rt = rectTransformParentEquipmentZone.GetChild(index) as RectTransform;
                    // Si il click sur le rectTransform
                    if (RectTransformUtility.RectangleContainsScreenPoint(rt, mousePosition, Camera.main))
                    {
                        // Cree un clone
                        RectTransform clone = Instantiate(rt, rt.position, Quaternion.identity, rectTransformFrontCanvas);
                        // The clone gets a fixed 133 × 200 size on the front canvas, whatever size
                        // the original card had.
                        clone.sizeDelta = new Vector2(133.0f, 200.0f);
                        movingCard = clone.GetComponent<EquipmentCard>();
                        movingCardHidden = rt.GetComponent<EquipmentCard>();
                        movingCard.Set(movingCardHidden.equipment);
                        movingCard.equipment.isNew = false;
                        movingCard.gameObjectNew.SetActive(false);
                        movingCard.gameObjectClicked.SetActive(true);
                        movingCardHidden.Hide(true);

                        // The scroll view is turned off so that dragging a storage card doesn't
                        // also scroll the list; release turns it back on.
                        scrollRect.enabled = false;
                        return;
                    }
                }
            }
            // No storage card was hit, so the press is tested against the card in each worn slot.
            for (int i = 0; i < activeEquipmentCardsParents.Length; i++)
            {
                Transform parent = activeEquipmentCardsParents[i].transform;
                if (parent.childCount > 0)
                {
                    EquipmentCard card = parent.GetComponentInChildren<EquipmentCard>();
                    if (card == null)
                    {
                        continue;
                    }
                    RectTransform rt = card.GetComponent<RectTransform>();
                    // Si il click sur le rectTransform
                    if (RectTransformUtility.RectangleContainsScreenPoint(rt, mousePosition, Camera.main))
                    {
                        // Cree un clone
                        RectTransform clone = Instantiate(rt, rt.position, Quaternion.identity, rectTransformFrontCanvas);
                        clone.sizeDelta = new Vector2(133.0f, 200.0f);
                        movingCard = clone.GetComponent<EquipmentCard>();
                        movingCardHidden = rt.GetComponent<EquipmentCard>();
                        movingCard.Set(movingCardHidden.equipment);
                        movingCard.equipment.isNew = false;
                        movingCard.gameObjectNew.SetActive(false);
                        movingCard.gameObjectClicked.SetActive(true);
                        movingCardHidden.Hide(true);
                        return;
                    }
                }
            }
        }

        if (InputInterface.Clic())
        {
            // S'il y a un objet à déplacer
            if (movingCard != null)
            {
                // Recuperer le point dans le monde
                Vector3 worldPoint = Camera.main.ScreenToWorldPoint(InputInterface.position());
                // The z value is taken from the front canvas so the clone stays on that canvas
                // plane.
                worldPoint.z = rectTransformFrontCanvas.position.z;
                movingCard.transform.position = worldPoint;

                // On applique la couleur
                movingCardIndex = -1;
                switch (movingCard.equipment.member)
                {
                    case MEMBERS_TYPE.HEAD:
                        CheckMember(activeEquipmentCardsParents, movingCard.transform, 0);
                        break;
                    case MEMBERS_TYPE.BODY:
                        CheckMember(activeEquipmentCardsParents, movingCard.transform, 1);
                        break;
                    case MEMBERS_TYPE.ARMS:
                        CheckMember(activeEquipmentCardsParents, movingCard.transform, 2);
                        CheckMember(activeEquipmentCardsParents, movingCard.transform, 3);
                        break;
                    case MEMBERS_TYPE.LEGS:
                        CheckMember(activeEquipmentCardsParents, movingCard.transform, 4);
                        CheckMember(activeEquipmentCardsParents, movingCard.transform, 5);
                        break;
                }
                CheckMember(activeEquipmentCardsParents, movingCard.transform, 6);
            }
        }
        else if (movingCard != null)
        {
            // On applique le deck
            bool refreshOnlyCards = false;
            if (movingCardIndex != -1)
            {
                // Dropped on slot 6: the item is sold.
                if (movingCardIndex == 6)
                {
                    // Items above NORMAL ask for confirmation first. Removal and payment happen
                    // only in the Yes callback, so soldEquipment keeps a reference to the equipment
                    // after the dragged clone is destroyed below.
                    if (movingCard.equipment.category > ITEM_CATEGORY.NORMAL)
                    {
                        Equipment soldEquipment = movingCard.equipment;
                        // An item sells for a tenth of its price (RATIO_BUY_SOLD), with integer
                        // division. Prices under 10 give no gems.
                        int winGems = movingCard.equipment.GetPrice() / Item.RATIO_BUY_SOLD;

                        DYM_Dialog.Send(Local.Get("SELL_RARE", winGems.ToString()), DYM_Dialog.TYPE.YES_NO,
                            () =>
                            {
                                player.monster.Remove(soldEquipment);
                                Data.user.Earn(winGems);
                                upgradeMenuController.RefreshGems(true);
                                refreshRequest = true;
                            });
                    }
                    else
                    {
                        // Normal items are sold at once, with no confirmation.
                        Data.user.Earn(movingCard.equipment.GetPrice() / Item.RATIO_BUY_SOLD);
                        player.monster.Remove(movingCard.equipment);
                        upgradeMenuController.RefreshGems(true);
                    }
                }
                else
                {
                    // Dropped on a slot that fits its body part: the item is worn in that slot.
                    player.monster.Activate(movingCard.equipment, movingCardIndex);
                    Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.EQUIPMENT_ACTIVATE);
                }
                refreshOnlyCards = true;
            }
            else
            {
                // S'il etait actif
                if (movingCard.equipment.active != -1)
                {
                    // On le desactive et met le tabs corespondant
                    memberType = movingCard.equipment.member;
                    refreshOnlyCards = true;
                }
                movingCard.equipment.active = -1;
            }
            // Runs after every release, whatever the outcome.
            player.AffectEquipments();

            if (refreshOnlyCards)
            {
                refreshRequest = true;
            }
            else
            {
                RefreshBody();
            }
            RefreshStat();


            movingCardIndex = -1;
            scrollRect.enabled = true;
            // The clone is destroyed and the pressed card shown again; when a rare sale is waiting
            // for confirmation, the item stays in storage until Yes is pressed.
            Destroy(movingCard.gameObject);
            movingCard = null;
            movingCardHidden.Hide(false);
            movingCardHidden = null;

        }


        // CHECK TUTO
        if (tutoCheck && GetComponent<iTween>() == null)
        {
            tutoCheck = false;
            if ((DYM_Dialog.NbOpenDialogs <= 0) && (HandMoveTo.IsReady()) && (Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.EQUIPMENT_ACTIVATE)))
            {
                Equipment availableEquipment = null;
                foreach (Equipment equipment in monster.equipmentDeck)
                {
                    // The loop keeps the last stored item of the current tab, not the first.
                    if ((equipment.active < 0) && (equipment.member == memberType))
                    {
                        availableEquipment = equipment;
                    }
                }
                if (availableEquipment != null)
                {
                    // Target slot for the hint: arms point to slot 3 and legs to slot 4, one slot
                    // of each pair.
                    int placeId = 0;
                    switch (availableEquipment.member)
                    {
                        case MEMBERS_TYPE.HEAD:
                            placeId = 0;
                            break;
                        case MEMBERS_TYPE.BODY:
                            placeId = 1;
                            break;
                        case MEMBERS_TYPE.ARMS:
                            placeId = 3;
                            break;
                        case MEMBERS_TYPE.LEGS:
                            placeId = 4;
                            break;
                    }

                    EquipmentCard card = FindEquipmentCard(availableEquipment);
                    HandMoveTo.Create(0.0f, card.transform.position, activeEquipmentCardsParents[placeId].transform.position, "Activate your equipment now!");
                }
            }
        }

        // Done last, so all changes made this frame are shown by a single rebuild.
        if (refreshRequest)
        {
            refreshRequest = false;
            Refresh();
        }
    }

    void LateUpdate()
    {
    }

    /// <summary>
    /// Linear search of the storage cards for the one showing this exact equipment object, compared
    /// by reference; null when none matches.
    /// </summary>
    EquipmentCard FindEquipmentCard(Equipment equipment)
    {
        for (int i = 0; i < rectTransformParentEquipmentZone.childCount; i++)
        {
            RectTransform rt = rectTransformParentEquipmentZone.GetChild(i) as RectTransform;
            EquipmentCard card = rt.GetComponent<EquipmentCard>();
            if ((card != null) && (card.equipment == equipment))
            {
                return card;
            }
        }
        return (null);
    }


    /// <summary>
    /// Marks one slot for the dragged card: closer than 0.5 world units turns it yellow and makes
    /// it the drop target, otherwise a slot turns red and the sell target 6 turns white.
    /// </summary>
    void CheckMember(Image[] destCel, Transform movingCardTransform, int index)
    {
        if (Vector3.Distance(destCel[index].transform.position, movingCardTransform.position) < 0.5f)
        {
            destCel[index].color = Color.yellow;
            movingCardIndex = index;
        }
        else
        {
            destCel[index].color = (index == 6) ? Color.white : Color.red;
        }
    }

    private SORT_EQUIPMENT sortType;
    public void OnClickSort()
    {
        // Steps to the next sort mode and wraps from COUNT back to SORT_LEVEL.
        sortType++;
        if (sortType == SORT_EQUIPMENT.COUNT)
        {
            sortType = SORT_EQUIPMENT.SORT_LEVEL;
        }
        player.monster.Sort(sortType);
        refreshRequest = true;
    }

    /// <summary>
    /// Adds five storage slots: free in debug mode, otherwise for gems after a confirmation.
    /// </summary>
    public void OnClickAddStorage()
    {
        if (Game.debug)
        {
            upgradeMenuController.RefreshGems(false);
            player.monster.maxEquipments += 5;
            refreshRequest = true;
            Data.user.localSaveRequest = true;
            player.monster.Save(false);
        }
        else
        {
            // Integer division runs first, then the power. With 20 slots the exponent is 0 and the
            // price 10; with 25 it is 15; with 30 it is 22.5, cut to 22 by the cast; with 15 the
            // exponent is -1 and the price 6.
            int price = (int)(10.0f * Mathf.Pow(1.5f, (((player.monster.maxEquipments - 15) / 5) - 1)));

            DYM_Dialog.Send(Local.Get("ADD5SLOTS", price.ToString()), DYM_Dialog.TYPE.YES_NO,
                () =>
                {
                    // Consume decides whether the purchase goes through; when it returns false,
                    // the slot count is left as it was and a message is shown.
                    if (Data.user.Consume(price))
                    {
                        upgradeMenuController.RefreshGems(false);
                        player.monster.maxEquipments += 5;
                        refreshRequest = true;
                        Data.user.localSaveRequest = true;
                        player.monster.Save(false);
                    }
                    else
                    {
                        DYM_Dialog.Send("You don't have enough gems.", DYM_Dialog.TYPE.MESSAGE);
                    }
                });
        }
    }

    public void OnClickMember(int member)
    {
        // The button passes the body part as its integer value.
        memberType = (MEMBERS_TYPE)member;
        refreshRequest = true;
    }

    /// <summary>
    /// Asks to sell all stored normal items, showing what they would earn at the same
    /// tenth-of-price rate.
    /// </summary>
    public void OnClickDelete()
    {
        int winGem = 0;
        foreach (Equipment item in player.monster.equipmentDeck)
        {
            if ((item.active < 0) && (item.category == ITEM_CATEGORY.NORMAL))
            {
                winGem += item.GetPrice() / Item.RATIO_BUY_SOLD;
            }
        }
        DYM_Dialog.Send(Local.Get("SELL_NORMAL", winGem.ToString()), DYM_Dialog.TYPE.YES_NO, OnClickDeleteYes);
    }

    /// <summary>
    /// Recounts the payout at confirmation time, so it matches the deck when Yes is pressed rather
    /// than when the prompt opened.
    /// </summary>
    public void OnClickDeleteYes()
    {
        int winGem = 0;
        foreach (Equipment item in player.monster.equipmentDeck)
        {
            if ((item.active < 0) && (item.category == ITEM_CATEGORY.NORMAL))
            {
                winGem += item.GetPrice() / Item.RATIO_BUY_SOLD;
            }
        }
        player.monster.RemoveEquipments(ITEM_CATEGORY.NORMAL);
        Data.user.Earn(winGem);
        refreshRequest = true;
        upgradeMenuController.RefreshGems(true);
    }

    /// <summary>
    /// Debug helper: adds a random item for the current zone and shows it on the reward screen.
    /// </summary>
    public void OnClickAddEquipment()
    {
        Equipment equiment = Equipment.GetRandom(player.monster.currentZone, 1.0f, ITEM_CATEGORY.INVALID);
        // Only the non-unique types, below INVALID, are forced onto the current tab's body part.
        if (equiment.type < EQUIPMENT_TYPE.INVALID)
        {
            equiment.member = memberType;
        }
        // The controller refresh runs at once; this screen's rebuild waits for the next Update.
        player.monster.Add(equiment);
        upgradeMenuController.Refresh();
        refreshRequest = true;
        Game.instance.rewardScreen.ShowReward(equiment);
    }

    /// <summary>
    /// Same as OnClickAddEquipment, but the item is drawn with the UNIQUE category.
    /// </summary>
    public void OnClickAddEquipmentUnique()
    {
        Equipment equiment = Equipment.GetRandom(player.monster.currentZone, 1.0f, ITEM_CATEGORY.UNIQUE);
        if (equiment.type < EQUIPMENT_TYPE.INVALID)
        {
            equiment.member = memberType;
        }
        player.monster.Add(equiment);
        upgradeMenuController.Refresh();
        refreshRequest = true;
        Game.instance.rewardScreen.ShowReward(equiment);
    }

    /// <summary>
    /// Removes the storage cards and any dragged clone; the slot cards are left for RefreshBody to
    /// rebuild.
    /// </summary>
    public override void Close()
    {
        for (int i = 0; i < rectTransformParentEquipmentZone.childCount; i++)
        {
            Transform fils = rectTransformParentEquipmentZone.GetChild(i);
            Destroy(fils.gameObject);
        }
        if (movingCard != null)
        {
            Destroy(movingCard.gameObject);
        }
    }
}
