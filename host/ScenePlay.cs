using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>
    /// The inspector values of the fight: StatePlay's slots and pools, the upgrade drawer and its five
    /// menus laid out on screen (in canvas units, one a screen pixel, from the screen's centre (540, 960)),
    /// the reward screen, the daily reward and the achievement and purchase services.
    /// </summary>
    static void WirePlay()
    {
        Game game = Find<Game>();
        game.myCamera.gameObject.tag = "MainCamera";
        Find<BackgroundService>().weathers = Children(null, "weather", 5, t => t.gameObject);

        StatePlay play = Find<StatePlay>();
        Replace(ref play.dialogDailyReward, Find<DailyReward>());
        play.buttonActivePowersList = Children(play.sectionPowers, "buttonActivePower", 5, t => t.gameObject.AddComponent<Button>());
        play.textManaPowersList = Array.ConvertAll(play.buttonActivePowersList, b => Children(b.transform, "textMana", 1, t => t.gameObject.AddComponent<Text>())[0]);
        play.activePowersOpponentList = Children(play.transform, "activePowerOpponent", 5, t => t.gameObject.AddComponent<Image>());
        play.poolFX = Children(play.transform, "fx", 5, t => t.gameObject.AddComponent<ParticleSystem>());
        play.poolMoveTo = new List<MoveTo>();

        // The drawer sits outside the screen so its Start (which hides it) runs once at the start,
        // before any fight, as statePlay and player are still unset.
        UpgradeMenuController controller = play.upgradeMenuController;
        controller.gameObject.SetActive(false);
        controller.transform.SetParent(null);
        roots.Add(controller.gameObject);
        typeof(UpgradeMenuController).GetField("upgradeMenus", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller,
            new List<UpgradeMenu> { play.upgradeMenuShop, play.upgradeMenuPrestige, play.upgradeMenuAttributes, play.upgradeMenuEquipments, play.upgradeMenuPowers });
        controller.textTitle = Children(controller.transform, "textTitle", 5, t => t.gameObject.AddComponent<Text>());
        // The gems count sits in its frame, and the reward screen's storage counts in theirs.
        controller.text_userGemsValue.transform.SetParent(controller.rectTransformGems, false);
        game.rewardScreen.textStorageEquipments.transform.SetParent(game.rewardScreen.gameObjectStorage.transform, false);
        game.rewardScreen.textStoragePowers.transform.SetParent(game.rewardScreen.gameObjectStorage.transform, false);
        Unify(controller);
        Unify(play);
        Unify(play.upgradeMenuEquipments);
        Unify(play.upgradeMenuPowers);
        Unify(play.upgradeMenuAttributes);
        Unify(play.upgradeMenuPrestige);
        Unify(play.upgradeMenuShop);
        Unify(Find<DailyReward>());
        Unify(game.rewardScreen);

        // Equipment: the stored list at the bottom, the six worn slots (head, body, two arms, two legs)
        // and the sell zone above it.
        UpgradeMenuEquipment equipments = play.upgradeMenuEquipments;
        Grid(equipments.scrollRect, equipments.rectTransformParentEquipmentZone, equipments.viewPort);
        equipments.activeEquipmentCardsParents = Children(equipments.transform, "slot", 7, t => t.gameObject.AddComponent<Image>());
        for (int i = 0; i < 7; i++) Place(equipments.activeEquipmentCardsParents[i].rectTransform, -450 + 150 * i, 300, 133, 200);
        equipments.textSetBonus = Children(equipments.transform, "textSetBonus", 6, t => t.gameObject.AddComponent<Text>());
        equipments.imageMemberButton = Tabs(equipments.transform, "buttonMember", 4);
        equipments.textBonusSection = Children(equipments.transform, "textBonus", 4, t => t.gameObject.AddComponent<Text>());

        // Powers: the deck list at the bottom, five active slots and the sell zone above it.
        UpgradeMenuPowers powers = play.upgradeMenuPowers;
        Grid(powers.scrollRect, (RectTransform)Private(powers, "powerCardsParent"), powers.viewPort);
        Image[] powerSlots = Children(powers.transform, "slot", 6, t => t.gameObject.AddComponent<Image>());
        for (int i = 0; i < 6; i++) Place(powerSlots[i].rectTransform, -450 + 180 * i, 300, 133, 200);
        typeof(UpgradeMenuPowers).GetField("activePowerCardsParents", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(powers, powerSlots);
        powers.imageTabButton = Tabs(powers.transform, "buttonTab", (int)UpgradeMenuPowers.POWER_TAB.COUNT);

        // Prestige: the forge above the deck list.
        UpgradeMenuPrestige prestige = play.upgradeMenuPrestige;
        prestige.imageMemberButton = Tabs(prestige.transform, "buttonMember", 4);
        Grid(prestige.scrollRect, prestige.rectTransformParentEquipmentZone, prestige.deckZone);
        Place(prestige.rectTransform_card, 0, 300, 133, 200);

        // Each forge upgrade text and its cost sit on its own button, which hides when the upgrade is
        // not offered, in the zone that hides with an empty forge.
        Text[] texts = { prestige.text_force, prestige.text_defense, prestige.text_mana, prestige.text_life };
        Text[] costs = { prestige.text_forcePts, prestige.text_defensePts, prestige.text_manaPts, prestige.text_lifePts };
        Transform[] buttons = Children(prestige.zone_Buttons.transform, "buttonAdd", 4, t => t);
        for (int i = 0; i < 4; i++)
        {
            texts[i].transform.SetParent(buttons[i], false);
            costs[i].transform.SetParent(buttons[i], false);
        }

        // Cards held while dragging are set at run time, not in the inspector.
        Unset(equipments, "movingCard", "movingCardHidden");
        Unset(powers, "movingCard", "powerCardHidden");
        Unset(prestige, "movingCard", "movingCardHidden", "forgingCard", "forgingCardHidden");

        play.upgradeMenuShop.purchaseObjectsList = new List<PurchaseObjectCard>();

        // Every equipment card draws its member's icon (body, head, arms, legs, then mana and
        // strength arms) and each stat's value on the text of that stat's frame.
        foreach (GameObject root in roots)
            foreach (EquipmentCard card in root.GetComponentsInChildren<EquipmentCard>(true))
            {
                card.memberIcons = new Sprite[6];
                foreach (GameObject stat in new[] { card.gameObjectStrenght, card.gameObjectDefense, card.gameObjectMana, card.gameObjectLife })
                    Children(stat.transform, "text", 1, t => t.gameObject.AddComponent<Text>());
            }

        // Fifteen days of rewards: gems most days, a card every few days, more on the last ones.
        DailyReward daily = Find<DailyReward>();
        REWARD_TYPE[] types = { REWARD_TYPE.GEMS, REWARD_TYPE.GEMS, REWARD_TYPE.EQUIPMENT_RARE_CARD, REWARD_TYPE.GEMS, REWARD_TYPE.POWER_RARE_CARD,
            REWARD_TYPE.GEMS, REWARD_TYPE.GEMS, REWARD_TYPE.EQUIPMENT_RARE_CARD, REWARD_TYPE.GEMS, REWARD_TYPE.EQUIPMENT_LEGENDARY_CARD,
            REWARD_TYPE.GEMS, REWARD_TYPE.POWER_RARE_CARD, REWARD_TYPE.GEMS, REWARD_TYPE.POWER_LEGENDARY_CARD, REWARD_TYPE.EQUIPMENT_UNIQUE_CARD };
        int[] amounts = { 1, 2, 1, 3, 1, 4, 5, 2, 5, 1, 8, 2, 10, 1, 1 };
        daily.rewardList = new DailyReward.Reward[types.Length];
        for (int i = 0; i < types.Length; i++) daily.rewardList[i] = new DailyReward.Reward { rewardType = types[i], amount = amounts[i] };
    }

    /// <summary>count new children of parent (when null, a scene root left asleep: the weathers, which a zone wakes), each given its component by make.</summary>
    static T[] Children<T>(Transform parent, string name, int count, Func<Transform, T> make)
    {
        var list = new T[count];
        for (int i = 0; i < count; i++)
        {
            GameObject go = new GameObject(name + i);
            go.SetActive(parent != null);
            if (parent != null) go.transform.SetParent(parent, false);
            list[i] = make(go.transform);
        }
        return list;
    }

    /// <summary>Tab buttons: an image each with its label.</summary>
    static Image[] Tabs(Transform parent, string name, int count)
    {
        return Children(parent, name, count, t =>
        {
            Children(t, "text", 1, l => l.gameObject.AddComponent<Text>());
            return t.gameObject.AddComponent<Image>();
        });
    }

    static void Place(RectTransform rect, float x, float y, float width, float height)
    {
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
    }

    /// <summary>A drawer's list over its view: its cards in rows of seven 140 x 200 cells from the top left, scrolled in the view.</summary>
    static void Grid(ScrollRect scroll, RectTransform content, RectTransform view)
    {
        Place(view, 0, -500, 1080, 400);
        Place(content, 0, -500, 1080, 400);
        content.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(140, 200);
        scroll.content = content;
        scroll.viewport = view;
    }

    static void Unset(object target, params string[] fields)
    {
        foreach (string name in fields)
        {
            FieldInfo f = target.GetType().GetField(name);
            UnityEngine.Object.Destroy(((Component)f.GetValue(target)).gameObject);
            f.SetValue(target, null);
        }
    }

    static object Private(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>Points every field of type T in the scene at the scene's own T, dropping the placeholders.</summary>
    static void Unify<T>(T real) where T : Component
    {
        foreach (GameObject root in roots)
            foreach (MonoBehaviour c in root.GetComponentsInChildren<MonoBehaviour>(true))
                for (Type k = c.GetType(); k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.FieldType == typeof(T) && f.GetValue(c) is T value && value != real && value != null)
                        {
                            UnityEngine.Object.Destroy(value.gameObject);
                            f.SetValue(c, real);
                        }
    }
}
