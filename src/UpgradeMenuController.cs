/*
 * Drives the bottom upgrade drawer: the enum value of each tab indexes both the upgradeMenus list
 * and the textTitle labels. Set must run first, since it supplies the player, the monster used by
 * Refresh and the play state. OnClickUpgradeMenu switches or toggles tabs, moves the HUD, chest
 * and daily panels and slides the chosen menu in; CloseUpgradeMenu undoes this and sets
 * currentMenu to None. Refresh updates tab visibility, title colours and badge counts, and
 * GetOpenDrawerSize gives the HUD height for the open tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#region SimpleJSON
using SimpleJSON;
#endregion

public class UpgradeMenuController : MonoBehaviour {

    #region Public variables

    /// <summary>
    /// Shop to Powers are indexes 0 to 4; Count bounds the loops, and None sorts after Count, so
    /// the currentMenu &lt; Count checks keep it from indexing the lists.
    /// </summary>
    public enum UpgradeMenuType { Shop, Prestige, Attributes, Equipment, Powers, Count, None }

    public StatePlay statePlay;

    public StatSection statSection;

    public UpgradeMenuType currentMenu;
    /// <summary>
    /// Assigned only in Set; Refresh and OnClickUpgradeMenu use it without a null check.
    /// </summary>
    DYM_Monster monster;

    public Player player;

    #endregion

    #region Private variables

    [SerializeField] private RectTransform menuRectTransform;
    public RectTransform rectDaily;
    public float VERTICAL_CLOSED_POS = 44;

    [SerializeField] private List<UpgradeMenu> upgradeMenus;

    public Text[] textTitle;

    public Text text_userGemsValue;

    public GameObject button_DarkZone;

    /// <summary>
    /// Deck sizes at the last look at each tab; Refresh shows the difference as a new-item badge.
    /// Being static, they are shared by every controller.
    /// </summary>
    public static int previousEquipments = 0;
    public static int previousPowers = 0;
    
    public RectTransform rectTransformGems;
    public ParticleSystem effectGems;
    public GameObject button_Attributes;
    public GameObject button_Equipments;
    public GameObject button_Shop;
    public GameObject button_Prestige;
    public GameObject button_Power;

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// CloseUpgradeMenu hides the gems and sets None; RefreshGems then re-shows them at 1225
    /// without the particle effect, before the whole drawer is deactivated.
    /// </summary>
    void Start() {
        CloseUpgradeMenu();
        RefreshGems(false);
        this.gameObject.SetActive(false);
    }

    #endregion

    #region Public methods
    /// <summary>
    /// Records that the debug offset was applied, so the menu is moved back only if it had been
    /// raised.
    /// </summary>
    bool debugged = false;
    public void Refresh() {

        if (player == null) 
            return;

        if (Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_SCREEN, this.player.monster.maxZone)) {
            button_Attributes.SetActive(true);
        } else {
            button_Attributes.SetActive(Game.debug);
        }

        if (Progress.IsUnlocked(Progress.UNLOCK.EQUIPMENTS_SCREEN, this.player.monster.maxZone)) {
            button_Equipments.SetActive(true);
        } else {
            // Before its unlock, the equipment tab still appears once the deck holds more than one
            // item, and the powers tab below once it holds any.
            button_Equipments.SetActive(Game.debug || player.monster.equipmentDeck.Count > 1);
        }

        if (Progress.IsUnlocked(Progress.UNLOCK.SHOP_SCREEN, this.player.monster.maxZone)) {
            button_Shop.SetActive(true);
        } else {
            button_Shop.SetActive(Game.debug);
        }

        if (Progress.IsUnlocked(Progress.UNLOCK.PRESTIGE_SCREEN, this.player.monster.maxZone)) {
            button_Prestige.SetActive(true);
        } else {
            button_Prestige.SetActive(Game.debug);
        }

        if (Progress.IsUnlocked(Progress.UNLOCK.POWERS_AUTOTAP, this.player.monster.maxZone)) {
            button_Power.SetActive(true);
        } else {
            button_Power.SetActive(Game.debug || player.monster.powerDeck.Count > 0);
        }

        // Tabs : title == translated ==> save translated value ! 
        textTitle[0].text = Local.Get("Shop");
        textTitle[1].text = Local.Get("Prestige");
        textTitle[2].text = Local.Get("Attributes");
        textTitle[3].text = Local.Get("Equipments");
        textTitle[4].text = Local.Get("Powers");

        // The open tab's title is orange and the others black; None and Count fall outside the
        // loop.
        for (UpgradeMenuType i = UpgradeMenuType.Shop; i < UpgradeMenuType.Count; i++) {
            textTitle[(int)i].color = i == currentMenu ? new Color(1, 0.5f, 0) : Color.black;
        }

        if (monster.attributes.pointsToDistribute > 0) {
            textTitle[2].text += " (" + monster.attributes.pointsToDistribute + ")";
        }

        // E.g. previousEquipments 3 and a deck of 5 make the title read "Equipments (2)".
        if (monster.equipmentDeck.Count > previousEquipments) {
            textTitle[3].text += " (" + (monster.equipmentDeck.Count - previousEquipments) + ")";
        }

        if (monster.powerDeck.Count > previousPowers) {
            textTitle[4].text += " (" + (monster.powerDeck.Count - previousPowers) + ")";
        }
        statSection.Refresh(this.player);

        if (Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.ATTRIBUTES_PANEL)) {
            if (monster.attributes.pointsToDistribute > 0 && Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_SCREEN, this.player.monster.maxZone)) {
                HandMoveTo.Create(0, button_Attributes.transform.position - new Vector3(0, 0.4f), "Open attributes panel");
            }
        }

        if (Game.debug) {
            debugged = true;
            // Debug raises the menu to 88; on leaving debug it returns to 44.
            menuRectTransform.anchoredPosition = new Vector2(menuRectTransform.anchoredPosition.x, 44 + 44);
        } else {
            if (debugged) {
                menuRectTransform.anchoredPosition = new Vector2(menuRectTransform.anchoredPosition.x, 44);
            }
        }
    }

    public void Set(Player player, StatePlay statePlay) {
        this.player = player;
        this.monster = player.monster;
        this.statePlay = statePlay;
        // Taking the counts here means items already owned when the player is set produce no
        // badge.
        previousEquipments = monster.equipmentDeck.Count;
        previousPowers = monster.powerDeck.Count;
        statSection.Refresh(this.player);
    }

    public void RefreshGems(bool win = true) {

        // Reactivating also places the gems at the open tab's height from GetOpenDrawerSize.
        if (!rectTransformGems.gameObject.activeInHierarchy) {
            rectTransformGems.gameObject.SetActive(true);
            rectTransformGems.anchoredPosition = new Vector2(rectTransformGems.anchoredPosition.x, GetOpenDrawerSize());
        }

        // Only a changed gem count animates; win false skips the particle burst but not the punch.
        if (text_userGemsValue.text.CompareTo(Data.user.gems.ToString()) != 0) {
            text_userGemsValue.text = Data.user.gems.ToString();
            if (win && Settings.instance.showFX) { 
                effectGems.time = 0;
                effectGems.Play();
            }
            // Resetting the scale first makes each punch start from normal size.
            text_userGemsValue.transform.localScale = Vector3.one;
            iTween.PunchScale(text_userGemsValue.gameObject, Vector3.one, 0.5f);
        }
    }

    public void OnClickUpgradeMenu(int type) {
        
        UpgradeMenuType mtype = (UpgradeMenuType)type;
        // The cast above cannot fail, so the bounds are checked here instead.
        if (type < 0 || type > (int)UpgradeMenuType.None) {
            Debug.LogError("On Click Upgrade Menu : Invalid type");
            return;
        }

        bool upgradeMenuHasAppeared = true;

        switch (mtype) {
            // Opening a tab clears its badge, even when the click closes it again.
            case UpgradeMenuType.Powers: previousPowers = monster.powerDeck.Count; break;
            case UpgradeMenuType.Equipment: previousEquipments = monster.equipmentDeck.Count; break;
            case UpgradeMenuType.Attributes: Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.ATTRIBUTES_PANEL); break;
        }

        // Clicking the open tab toggles the drawer closed.
        if (currentMenu == mtype) {
            this.CloseUpgradeMenu();
        } else {

            // close the menu
            if (currentMenu < UpgradeMenuType.Count) upgradeMenus[(int)currentMenu].Close();

            // The powers section is hidden behind every tab except Attributes, which keeps it when
            // unlocked.
            switch (mtype) {
                case UpgradeMenuType.Shop:
                case UpgradeMenuType.Prestige:
                case UpgradeMenuType.Equipment:
                case UpgradeMenuType.Powers:
                    statePlay.sectionPowers.gameObject.SetActive(false);
                    break;
                default:
                    statePlay.sectionPowers.gameObject.SetActive(Progress.IsUnlocked(Progress.UNLOCK.POWERS_AUTOTAP, this.player.monster.maxZone));
                    break;
            }
            // currentMenu must change before GetOpenDrawerSize is called below, since that reads
            // it.
            currentMenu = mtype;
            // The dark zone, which closes on click, covers the screen for every tab but
            // Attributes.
            button_DarkZone.SetActive(currentMenu != UpgradeMenuType.Attributes);
            upgradeMenus[type].Init(this);

            // HUD position move from or move to
            upgradeMenuHasAppeared = currentMenu == UpgradeMenuType.Attributes;

            if (upgradeMenuHasAppeared) {

                // hide HUD 
                rectTransformGems.gameObject.SetActive(false);
                // Attributes hides the gems, raises the powers section to 580 and slides it up
                // from one unit below; chest and daily go to 800 the same way.
                statePlay.sectionPowers.anchoredPosition = new Vector2(statePlay.sectionPowers.anchoredPosition.x, GetOpenDrawerSize());

                // and move from down to up
                iTween.MoveFrom(statePlay.sectionPowers.gameObject, statePlay.sectionPowers.position - Vector3.up, 0.5f);

                // hide chest

                RectTransform chest = AdvertService.instance.buttonChest;
                chest.anchoredPosition = new Vector2(chest.anchoredPosition.x, 800);
                iTween.MoveFrom(chest.gameObject, chest.position - Vector3.up, 0.5f);
                rectDaily.anchoredPosition = new Vector2(rectDaily.anchoredPosition.x, 800);
                iTween.MoveFrom(rectDaily.gameObject, rectDaily.position - Vector3.up, 0.5f);

            } else {

                // show HUD
                rectTransformGems.gameObject.SetActive(true);
                // Other tabs put the powers section back at 247 and the gems at the tab's height,
                // 1440 or 1093.
                statePlay.sectionPowers.anchoredPosition = new Vector2(statePlay.sectionPowers.anchoredPosition.x, 247);
                rectTransformGems.anchoredPosition = new Vector2(rectTransformGems.anchoredPosition.x, GetOpenDrawerSize());

            }

            // Setup gameobject state
            for (UpgradeMenuType i = UpgradeMenuType.Shop; i < UpgradeMenuType.Count; i++) {
                if (i == mtype) {
                    upgradeMenus[(int)i].gameObject.SetActive(true);
                    // Resetting to initialPosition before MoveFrom makes each opening slide up one
                    // unit from the same place, whatever a previous tween left.
                    upgradeMenus[(int)i].transform.position = upgradeMenus[(int)i].initialPosition;
                    iTween.MoveFrom(upgradeMenus[(int)i].gameObject, upgradeMenus[(int)i].initialPosition - Vector3.up, 0.5f);
                } else {
                    upgradeMenus[(int)i].gameObject.SetActive(false);
                }
            }
        }

        // Runs in both branches so title colours and badges match the new state.
        Refresh();
    }

    /// <summary>
    /// Initialising every tab lets each capture its initial position and player before any is
    /// opened.
    /// </summary>
    public void InitAll() {
        foreach (UpgradeMenu u in upgradeMenus) {
            u.Init(this);
        }
    }

    public void CloseUpgradeMenu() {

        // show W Hhealth & power bar
        if (statePlay != null) {
            statePlay.sectionPowers.anchoredPosition = new Vector2(statePlay.sectionPowers.anchoredPosition.x, 247);
            iTween.MoveFrom(statePlay.sectionPowers.gameObject, statePlay.sectionPowers.position + Vector3.up, 0.5f);
        }
        
        // hide the menu
        if (currentMenu < UpgradeMenuType.Count) upgradeMenus[(int)currentMenu].Close();
        // With statePlay null, the ?. chain skips the whole call, including the arguments, so
        // player is not read before Set.
        statePlay?.sectionPowers?.gameObject.SetActive(Progress.IsUnlocked(Progress.UNLOCK.POWERS_AUTOTAP, this.player.monster.maxZone));

        // move chest back
        RectTransform chest = AdvertService.instance.buttonChest;
        // Chest and daily return to 475, sliding down from one unit above.
        chest.anchoredPosition = new Vector2(chest.anchoredPosition.x, 475);
        iTween.MoveFrom(chest.gameObject, chest.position + Vector3.up, 0.5f);
        rectDaily.anchoredPosition = new Vector2(rectDaily.anchoredPosition.x, 475);
        iTween.MoveFrom(rectDaily.gameObject, rectDaily.position + Vector3.up, 0.5f);

        rectTransformGems.gameObject.SetActive(false);

        for (UpgradeMenuType i = UpgradeMenuType.Shop; i < UpgradeMenuType.Count; i++) {
            upgradeMenus[(int)i].gameObject.SetActive(false);
        }

        // None makes the next tab click open rather than toggle, and gives GetOpenDrawerSize 1225.
        currentMenu = UpgradeMenuType.None;
        button_DarkZone.SetActive(false);
    }

    public void OnClick_DarkZone() {
        this.CloseUpgradeMenu();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Anchored heights for the gems and powers section per open tab; Count and any other value
    /// fall back to 1440.
    /// </summary>
    private float GetOpenDrawerSize() {
        switch (currentMenu) {
            case UpgradeMenuType.Attributes: return 580;
            case UpgradeMenuType.Shop:
            case UpgradeMenuType.Prestige:
            case UpgradeMenuType.Equipment:
                return 1440;
            case UpgradeMenuType.Powers: return 1093;
            case UpgradeMenuType.None: return 1225;
            default: return 1440;
        }
    }

    #endregion
}
