/*
 * Runs the attribute tab, where the player spends distributable points on four attributes. Init
 * labels the rows and calls Refresh, which shows values and shows add buttons only while points
 * remain. Each upgrade also refreshes the controller, this tab and the stat section. A second
 * consecutive upgrade of the same attribute shows a bulk-upgrade frame, and Update hides it four
 * seconds after the last such click.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;


public class UpgradeMenuAttributes : UpgradeMenu {

    [SerializeField] private Text textStrength;
    [SerializeField] private Text textMana;
    [SerializeField] private Text textDefense;
    [SerializeField] private Text textLife;

    [SerializeField] private Text textStrengthValue;
    [SerializeField] private Text textManaValue;
    [SerializeField] private Text textDefenseValue;
    [SerializeField] private Text textLifeValue;
    [SerializeField] private Text pointsToDistributeValue;

    public GameObject go_buttonAdd;
    public GameObject buttonStrenght;
    public GameObject buttonLife;
    public GameObject buttonDefense;
    public GameObject buttonMana;
    public RectTransform tab100Attributes;

    /// <summary>
    /// Time at which Update hides the bulk frame; -1 means no pending hide.
    /// </summary>
    float tab100HideTime = -1;
    /// <summary>
    /// The last attribute upgraded through the single-point path; the bulk buttons reuse it, so
    /// they act on whichever attribute was clicked most recently.
    /// </summary>
    int previousAttributeUpgrade1 = -1;


    public override void Init(UpgradeMenuController upgradeMenuController) {
        base.Init(upgradeMenuController);
        // The bulk frame starts hidden each time the tab is opened.
        tab100Attributes.gameObject.SetActive(false);
        textStrength.text = Local.Get("Strength");
        textMana.text = Local.Get("Mana");
        textDefense.text = Local.Get("Defense");
        textLife.text = Local.Get("Life");

        Refresh();
    }

    public override void Refresh() {

        // Init runs from the controller's Init, which sets player first, so a null here means the
        // tab was refreshed before the controller was given a player.
        if (player == null) {
            Debug.LogError("UpgradeMenuAttributes.Refresh() : NULL player");
            return;
        }

        textStrengthValue.text = player.monster.attributes.strength.ToString();

        // Locked attributes show a dash instead of their value; strength has no unlock check and
        // always shows its value.
        textManaValue.text = Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_MANA, player.monster.maxZone) ? player.monster.attributes.mana.ToString() : "-";
        textDefenseValue.text = Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_DEFENSE, player.monster.maxZone) ? player.monster.attributes.defense.ToString() : "-";
        textLifeValue.text = Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_LIFE, player.monster.maxZone) ? player.monster.attributes.life.ToString() : "-";

        // Add buttons appear only while points remain, and only for unlocked attributes;
        // strength's button needs just the points.
        if (player.monster.attributes.pointsToDistribute > 0) {
            pointsToDistributeValue.text = Local.Get("PointsDistribute") + " : " + "<color=red>" + player.monster.attributes.pointsToDistribute.ToString() + "</color>";
            buttonStrenght.gameObject.SetActive(true);
            buttonLife.gameObject.SetActive(Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_LIFE, player.monster.maxZone));
            buttonDefense.gameObject.SetActive(Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_DEFENSE, player.monster.maxZone));
            buttonMana.gameObject.SetActive(Progress.IsUnlocked(Progress.UNLOCK.ATTRIBUTE_MANA, player.monster.maxZone));
        } else {
            pointsToDistributeValue.text = Local.Get("PointsDistribute") + " : 0";
            buttonStrenght.gameObject.SetActive(false);
            buttonLife.gameObject.SetActive(false);
            buttonDefense.gameObject.SetActive(false);
            buttonMana.gameObject.SetActive(false);
        }
        // The button that adds points via OnClickAddAttributes is visible only in debug mode.
        go_buttonAdd.SetActive(Game.debug);

        if (Tutorial.instance.IsAvailable(Tutorial.TUTORIAL_TYPE.CLICK_ON_FORCE)) {
            if (player.monster.attributes.pointsToDistribute > 0) {
                // The tutorial hand is drawn only once there is a point to spend, offset from the
                // strength button.
                HandMoveTo.Create(0, buttonStrenght.transform.position - new Vector3(-0.1f, 0.25f), "Increase your force!");
            }
        }
    }

    public void OnClickUpgrade(int attribute) {
        OnClickUpgrade(attribute, 1);
    }
    public void OnClickUpgrade1() {
        OnClickUpgrade(previousAttributeUpgrade1, 1);
    }
    public void OnClickUpgrade10() { 
        OnClickUpgrade(previousAttributeUpgrade1, 10);
    }
    public void OnClickUpgrade100() {
        OnClickUpgrade(previousAttributeUpgrade1, 100);
    }

    /// <summary>
    /// Spends step points on the attribute whose index is cast to ATTRIBUTES, then re-applies
    /// equipment and refreshes every view. The tutorial step is marked used even when the click
    /// spends nothing.
    /// </summary>
    public void OnClickUpgrade(int attribute, int step) {

        Tutorial.instance.Use(Tutorial.TUTORIAL_TYPE.CLICK_ON_FORCE);

        // A step larger than the remaining points spends nothing and only hides the bulk frame,
        // e.g. OnClickUpgrade100 with 23 points left.
        if (player.monster.attributes.pointsToDistribute >= step) {

            ATTRIBUTES attributes = (ATTRIBUTES)attribute;
            float value = player.monster.attributes.Get(attributes);
            player.monster.attributes.Set(attributes, value + step);
            player.monster.attributes.pointsToDistribute -= step;
            player.AffectEquipments();

            upgradeMenuController.Refresh();
            Refresh();
            RefreshStat();

            // The frame is shown only for a repeat of the same attribute with at least 10 points
            // still left. With 25 points, a first click on attribute 2 stores 2 and hides the
            // frame; a second click leaves 23 points, so the frame appears at (425, 0) with a
            // 4-second deadline.
            if (previousAttributeUpgrade1 == attribute && player.monster.attributes.pointsToDistribute >= 10) {
                // Each qualifying click pushes the deadline back, so the frame stays up while the
                // player keeps clicking.
                tab100HideTime = Time.time + 4;
                // The position is set only on first appearance; switching to a new attribute goes
                // through the hide branch first.
                if (!tab100Attributes.gameObject.activeInHierarchy) {
                    // show frame 100
                    tab100Attributes.gameObject.SetActive(true);
                    switch (attribute) {
                        case 0: tab100Attributes.anchoredPosition = new Vector2(-141, 105); break;
                        case 1: tab100Attributes.anchoredPosition = new Vector2(425, 105); break;
                        case 2: tab100Attributes.anchoredPosition = new Vector2(425, 0); break;
                        case 3: tab100Attributes.anchoredPosition = new Vector2(-141, 0); break;
                    }
                }
            } else {
                // hide frame 100
                tab100Attributes.gameObject.SetActive(false);
                // Remembering the attribute here makes the next click on it a repeat.
                previousAttributeUpgrade1 = attribute;
                tab100HideTime = -1;
            }

        } else {
            // hide frame 100
            tab100Attributes.gameObject.SetActive(false);
        }
    }

    public void OnClickAddAttributes() {
        player.monster.attributes.pointsToDistribute++;
        this.Refresh();
    }

    private void Update() {
        // A deadline of -1 is skipped, so the frame only hides after being armed by a repeat
        // click.
        if (tab100HideTime > 0 && tab100HideTime < Time.time) {
            // hide frame 100
            tab100Attributes.gameObject.SetActive(false);
            tab100HideTime = -1;
        }
    }
}
