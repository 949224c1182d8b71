/*
 * Plays fights through GameRun. MakeMonster creates one monster through the menu in its own Play
 * and returns the path of its monster.json; tests rewrite that save with Edit to set zones, levels
 * and decks, then a later Play starts the fight from the menu. Edit runs only between Plays, when
 * no game process holds the file. Power and Equipment build deck entries in the save's own form,
 * and Taps and Drag expand gestures into touch commands. Results are read from printed screens and
 * afterwards from the save and user.json.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static GameRun;

/// <summary>
/// The fight and its menus, played from the start: a monster is made in the menu, then fought with.
/// Some set-ups change the monster's save between runs, as a player who got that far would have it.
/// </summary>
public class PlayTests
{
    /// <summary>
    /// Saving straight after choosing the in-app method gives a monster with its default parts and
    /// no drawing.
    /// </summary>
    static readonly string[] make = { "click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_InApp", "click StateCreateMonster.OnClick_Save" };
    /// <summary>
    /// Opens the carousel's current monster and starts its fight; the half-second wait lets the
    /// fight screen come up before further commands.
    /// </summary>
    static readonly string[] play = { "click StateMenu.OnClick_Play", "click StateDetailMonster.OnClick_Play", "wait 0.5" };

    /// <summary>Makes a monster in the menu; returns the path of its save.</summary>
    static string MakeMonster(GameRun run)
    {
        // The first id in monstersId is the monster just made, since each GameRun starts from an
        // empty data folder.
        run.Play(make);
        string user = File.ReadAllText(Path.Combine(run.settings["GAME_DATA"], "user.json"));
        string id = JsonNode.Parse(user)["monstersId"][0].GetValue<string>();
        return Path.Combine(run.settings["GAME_DATA"], id, "monster.json");
    }

    static void Edit(string path, Action<JsonNode> edit)
    {
        // Parses, changes and rewrites the whole save, so every field not touched by edit is
        // written back as it was read.
        JsonNode monster = JsonNode.Parse(File.ReadAllText(path));
        edit(monster);
        File.WriteAllText(path, monster.ToJsonString());
    }

    static JsonNode Power(string type, int level = 1, int active = -1)
    {
        // active 0 or 1 puts the power in that active slot, which the AutoTap test relies on; the
        // default -1 keeps it out of both. Power("P_AUTOTAP", 6, 1) is a level 6 autotap in slot
        // 1.
        return JsonNode.Parse("{\"category\":0,\"active\":" + active + ",\"_typeStr\":\"" + type + "\",\"_level\":" + level + "}");
    }

    static JsonNode Equipment(int type, int member)
    {
        // Only defense is set, at 3, so the forge's one added defense shows as 4 in the save.
        return JsonNode.Parse("{\"category\":0,\"active\":-1,\"_type\":" + type + ",\"member\":" + member +
            ",\"attributes\":{\"_strength\":0.0,\"_mana\":0.0,\"_defense\":3.0,\"_life\":0.0}}");
    }

    static string[] Taps(int count)
    {
        // Each tap is a press and release at the screen centre followed by a 0.04 s pause;
        // Taps(10) is 30 commands.
        return Enumerable.Range(0, count).SelectMany(i => new[] { "touch 540 960", "release", "wait 0.04" }).ToArray();
    }

    static string[] Drag(int x0, int y0, int x1, int y1)
    {
        // Adds a touch at the midpoint, so Drag(90, 1260, 270, 1260) passes through (180, 1260);
        // the waits hold the card before release and let the drop settle after it.
        return new[] { "touch " + x0 + " " + y0, "touch " + (x0 + x1) / 2 + " " + (y0 + y1) / 2, "touch " + x1 + " " + y1, "wait 0.1", "release", "wait 0.2" };
    }

    /// <summary>
    /// Taps through zones until kills and level rise, then forces a boss zone with no taps to check
    /// the loss, and finally plays a mini-boss zone with no server.
    /// </summary>
    [Fact]
    public void TapsKillOpponentsThroughZonesAndBossesAndALossGoesBack()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            // Fifteen rounds of ten taps, each round followed by a screen dump; Script flattens
            // the nested arrays into one command list.
            string output = run.Play(Script(play, Enumerable.Range(0, 15).Select(i => Script(Taps(10), "screen")).ToArray()));
            Assert.Contains("KO(True)", output);
            Assert.Contains("Increment Achievement CgkIhJz4m6sIEAIQAQ / NB_KILL_MONSTERS", output);
            Assert.Contains("[textTitle] Monsters killed", output);
            Assert.DoesNotContain("Exception", output);
            JsonNode monster = JsonNode.Parse(File.ReadAllText(save));
            // The save shows the progress: more than six zones reached and a level above 1.
            Assert.True(monster["maxZone"].GetValue<int>() > 6, output);
            Assert.True(monster["attributes"]["_level"].GetValue<int>() > 1);

            // On a boss zone, a monster that does not tap loses and goes back four zones.
            Edit(save, m => { m["_currentZone"] = 25; m["maxZone"] = 25; });
            // Six seconds without a tap let the boss win, and the fall of four zones from 25 gives
            // the zone 21 that the screen must show.
            output = run.Play(Script(play, "screen", "wait 6", "screen"));
            Assert.Contains("[text_nameOpponent] Boss", output);
            Assert.Contains("KO(False)", output);
            Assert.Contains("[text_zone] Zone 21", output);
            Assert.Contains("[text_previousBossFight] 1", output);
        }

        // With no boss list yet (no server), a mini-boss zone fights another opponent.
        using (var offline = new GameRun())
        {
            // This GameRun never starts the server, so GAME_SERVER points at port 1 and no boss
            // list can be fetched.
            Edit(MakeMonster(offline), m => { m["_currentZone"] = 5; m["maxZone"] = 5; });
            string output = offline.Play(Script(play, "screen"));
            Assert.Contains("[text_zone] Zone 5", output);
            Assert.DoesNotContain("NullReferenceException", output);
        }
    }

    /// <summary>
    /// Puts a damage power in slot 0 and a level 6 autotap in slot 1, drags between the two slots
    /// at y 1260 in the powers drawer, closes the drawer and fires slot 1.
    /// </summary>
    [Fact]
    public void AutoTapKillsAndAPowerSwappedInTheDrawerSpendsManaFromItsNewSlot()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            Edit(save, m =>
            {
                m["maxZone"] = 20;
                m["unlockedPowers"] = 2;
                m["powerDeck"] = new JsonArray(Power("A_DAMAGES", 1, 0), Power("P_AUTOTAP", 6, 1));
            });
            string output = run.Play(Script(play, "screen", "click UpgradeMenuController.OnClickUpgradeMenu 4", "wait 1",
                Drag(90, 1260, 270, 1260), "click UpgradeMenuController.OnClickUpgradeMenu 4", "wait 0.5",
                "click StatePlay.OnClickActivePower 1", "screen", "wait 3", "screen"));
            // Full mana of 20 shows first; firing slot 1 after the swap must cost 10 of it.
            Assert.Contains("[textMana] 20/20", output);
            Assert.Contains("[textMana] 10/20", output);
            // One card under each of the two slots: none piled up while the drawer hid them.
            Assert.Equal(2, output.Split("> screen")[2].Split("[textPowerName]").Length - 1);
            // Autotap keeps killing during the three-second wait, with no touch at all.
            Assert.Contains("KO(True)", output);
            Assert.DoesNotContain("Exception", output);
        }
    }

    /// <summary>
    /// 25 zones a background, 20 backgrounds round: zone 526 shows the three layers of background 1.
    /// A fight plays a theme unless the music is off; a language with no strings file reads English.
    /// </summary>
    [Fact]
    public void AZoneShowsItsBackgroundAFightPlaysAThemeAndTextsFallBackToEnglish()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            // No strings file exists for this language, so the English texts checked below are the
            // fallback.
            run.settings["GAME_LANGUAGE"] = "French";
            string save = MakeMonster(run);
            // Zone 526: (526 - 1) / 25 = 21 backgrounds in, and 21 mod 20 = 1, which gives
            // background B01.
            Edit(save, m => { m["_currentZone"] = 526; m["maxZone"] = 526; });
            string output = run.Play("click StateMenu.OnClick_Play", "screen", "click StateDetailMonster.OnClick_Play", "wait 0.5", "screen");
            Assert.Contains("[textZone] Zone 526 (best 526)", output);
            // Only the last screen dump, the fight's, is searched for the layers and the theme.
            string fight = output.Substring(output.LastIndexOf("> screen"));
            foreach (string layer in new[] { "[imageBackground] picture B01-0", "[imageMiddleground] picture B01-1", "[imageForeground] picture B01-2" })
                Assert.Contains(layer, fight);
            Assert.Contains("[audioSourceTheme] plays theme", fight);

            // Music is switched off in settings first; after that, nothing at all may print as
            // playing.
            output = run.Play(Script("click StateMenu.OnClick_Settings", "click StateSettings.OnClick_Music", "click StateSettings.OnClick_Back", play, "screen"));
            Assert.Contains("screen: StatePlay", output);
            Assert.DoesNotContain("plays", output);
        }
    }

    /// <summary>
    /// Gives three attribute points, three equipment cards and six power cards, then buys gems and
    /// works through each upgrade tab. It spends a point, wears, sells and sorts equipment, buys
    /// storage, places and merges powers, and buys an active slot.
    /// </summary>
    [Fact]
    public void UpgradeMenusSpendAttributesWearSellSortEquipmentAndBuySlots()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            Edit(save, m =>
            {
                m["maxZone"] = 60;
                m["attributes"]["pointsToDistribute"] = 3;
                m["equipmentDeck"] = new JsonArray(Equipment(4, 1), Equipment(5, 1), Equipment(6, 0));
                m["powerDeck"] = new JsonArray(Power("P_DAMAGES"), Power("P_DAMAGES"), Power("P_DAMAGES"), Power("P_LIFE"), Power("P_LIFE"), Power("P_DEFENSE", 2));
            });
            // The gems purchase pays for the storage and slot purchases, and each Yes confirms a
            // price dialog.
            string output = run.Play(Script(play,
                "click PurchaseService.OnClickPurchase gems_1000",
                "click UpgradeMenuController.OnClickUpgradeMenu 2", "wait 1",
                "click UpgradeMenuAttributes.OnClickUpgrade 0", "screen",
                "click UpgradeMenuController.OnClickUpgradeMenu 3", "wait 1",
                "click UpgradeMenuEquipment.OnClickMember 1", "wait 0.1",
                Drag(210, 560, 90, 1260), "screen",
                Drag(70, 560, 990, 1260),
                "click UpgradeMenuEquipment.OnClickSort",
                "click UpgradeMenuEquipment.OnClickAddStorage", "click DialogUI.OnClick_Yes", "wait 0.1", "screen",
                "click UpgradeMenuController.OnClickUpgradeMenu 4", "wait 1",
                Drag(70, 560, 90, 1260), "screen",
                Drag(70, 560, 210, 560),
                "click UpgradeMenuPowers.OnClickMergeAll", "click DialogUI.OnClick_Yes", "wait 0.1",
                "click UpgradeMenuPowers.OnClickAddPowerActiveSlot", "click DialogUI.OnClick_Yes", "wait 0.1",
                "screen", "click StatePlay.OnClickClose"));
            // Spending one of the three points leaves 2; storage grows to 25 slots with two cards
            // in use.
            Assert.Contains("[textTitle2] Attributes (2)", output);
            Assert.Contains("[textNumberOfSlots] 2/25", output);
            Assert.DoesNotContain("Exception", output);
            JsonNode monster = JsonNode.Parse(File.ReadAllText(save));
            Assert.Equal(2f, monster["attributes"]["_strength"].GetValue<float>());
            Assert.Equal(25, monster["maxEquipments"].GetValue<int>());
            Assert.Equal(2, monster["unlockedPowers"].GetValue<int>());
            // The list's second card is worn; the first is sold.
            Assert.Equal(5, monster["equipmentDeck"].AsArray().Single(e => e["active"].GetValue<int>() == 0)["_type"].GetValue<int>());
            Assert.Equal(2, monster["equipmentDeck"].AsArray().Count);
            // Merges: two damages (level 2 after a drop on the deck), two lives by merge-all.
            Assert.Equal(4, monster["powerDeck"].AsArray().Count);
            Assert.Equal(1, monster["powerDeck"].AsArray().Count(p => p["active"].GetValue<int>() == 0));
        }
    }

    /// <summary>
    /// Earns gems from the daily reward and a purchase, buys and refreshes shop offers, tries
    /// prestige too early and forges one defense. A restart then checks that gems and offers
    /// persist and that prestige from zone 301 resets the monster to zone 1.
    /// </summary>
    [Fact]
    public void ShopPrestigeForgeDailyRewardAndGemsSurviveARestart()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            Edit(save, m =>
            {
                m["maxZone"] = 300;
                m["_currentZone"] = 300;
                m["prestigePoints"] = 100;
                m["equipmentDeck"] = new JsonArray(Equipment(6, 0));
            });
            // Zone 300 is one short of the prestige threshold, so opening the prestige window
            // shows the refusal, and OK dismisses it before the forge drag.
            string output = run.Play(Script(play,
                "click StatePlay.OnClickReward", "wait 0.1", "click CellDailyReward.OnClick_Claim", "wait 0.1",
                "click PurchaseService.OnClickPurchase gems_100", "wait 0.1", "screen",
                "click UpgradeMenuController.OnClickUpgradeMenu 0", "wait 1", "screen",
                "click DailySpecialOfferUI.OnClick_Buy", "click DialogUI.OnClick_Yes", "wait 0.1",
                "click UpgradeMenuShop.OnClick_RefreshDSO", "click DialogUI.OnClick_Yes", "wait 0.6", "screen",
                Taps(1), "wait 0.1", Taps(1),
                "click UpgradeMenuController.OnClickUpgradeMenu 1", "wait 1",
                "click UpgradeMenuPrestige.OnClickOpenPrestigeWindow", "wait 0.1", "screen", "click DialogUI.OnClick_OK",
                Drag(70, 560, 540, 1260),
                "click UpgradeMenuPrestige.OnClickAddDefense", "screen"));
            Assert.Contains("[text_userGemsValue] 101", output);
            Assert.Contains("[message] Reach zone 301 first", output);
            Assert.Contains("ADD 1 DEFENSE", output);
            Assert.DoesNotContain("Exception", output);
            JsonNode user = JsonNode.Parse(File.ReadAllText(Path.Combine(run.settings["GAME_DATA"], "user.json")));
            // One offer bought and a refresh for 10 gems.
            int gems = user["gems"].GetValue<int>();
            // The screen showed 101 before the shop, and the 10-gem refresh alone would leave 91,
            // so the offer must have cost gems too.
            Assert.True(gems < 91, "gems " + gems);
            // The shop file is kept to compare with the file after the restart.
            string shop = File.ReadAllText(Directory.GetFiles(run.settings["GAME_DATA"], "shop_*.json").Single());
            JsonNode monster = JsonNode.Parse(File.ReadAllText(save));
            // AddDefense raised the card's defense from 3 to 4 and spent prestige points.
            Assert.Equal(4f, monster["equipmentDeck"][0]["attributes"]["_defense"].GetValue<float>());
            Assert.True(monster["prestigePoints"].GetValue<int>() < 100);

            // After a restart: the same gems, offers and monster; from zone 301 the monster revives.
            Edit(save, m => m["_currentZone"] = 301);
            // Zone 301 meets the threshold, so the prestige window's Yes revives the monster at
            // zone 1, in the save as well as on screen.
            output = run.Play(Script(play, "screen", "click UpgradeMenuController.OnClickUpgradeMenu 0", "wait 1", "screen",
                "click UpgradeMenuController.OnClickUpgradeMenu 1", "wait 1",
                "click UpgradeMenuPrestige.OnClickOpenPrestigeWindow", "click DialogUI.OnClick_Yes", "wait 1.5", "screen"));
            Assert.Contains("[text_userGemsValue] " + gems, output);
            // The restarted game must have read the shop from its file and left it unchanged.
            Assert.Equal(shop, File.ReadAllText(Directory.GetFiles(run.settings["GAME_DATA"], "shop_*.json").Single()));
            Assert.Contains("[text_zone] Zone 1", output);
            Assert.Equal(1, JsonNode.Parse(File.ReadAllText(save))["_currentZone"].GetValue<int>());
        }
    }

    /// <summary>
    /// One plain damage card is dragged to the sell zone twice; afterwards the user has 4 gems and
    /// the deck is empty.
    /// </summary>
    [Fact]
    public void APlainPowerSoldOnTheSellZoneIsGoneFromTheDeckList()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            Edit(save, m => { m["maxZone"] = 60; m["powerDeck"] = new JsonArray(Power("P_DAMAGES")); });
            // The same press after the sale finds no card to sell again.
            run.Play(Script(play, "click UpgradeMenuController.OnClickUpgradeMenu 4", "wait 1",
                Drag(70, 560, 990, 1260), Drag(70, 560, 990, 1260), "click StatePlay.OnClickClose"));
            JsonNode user = JsonNode.Parse(File.ReadAllText(Path.Combine(run.settings["GAME_DATA"], "user.json")));
            Assert.Equal(4, user["gems"].GetValue<int>());
            Assert.Empty(JsonNode.Parse(File.ReadAllText(save))["powerDeck"].AsArray());
        }
    }

    /// <summary>
    /// A monster of level 10 shows its experience from the fight's start; the power hints point at
    /// cards of the first deck powers, which wait for their tab; the shop redraws offers whose hour
    /// ran out.
    /// </summary>
    [Fact]
    public void XpShowsFromTheStartPowerHintsWaitForTheirTabAndExpiredShopOffersAreRedrawn()
    {
        // Sets up a level 10 monster with experience and two life cards, plus a shop file with one
        // XP offer and a refresh date long past.
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            Edit(save, m =>
            {
                m["maxZone"] = 60;
                m["attributes"]["_level"] = 10;
                m["attributes"]["xp"] = JsonNode.Parse("{\"mantissa\":1.3,\"exponent\":2}");
                m["powerDeck"] = new JsonArray(Power("P_LIFE"), Power("P_LIFE"));
            });
            // The shop file is named after the monster's folder, which is its id.
            string shop = Path.Combine(run.settings["GAME_DATA"], "shop_" + Path.GetFileName(Path.GetDirectoryName(save)) + ".json");
            File.WriteAllText(shop, "{\"refreshDate\":\"2020-01-01T00:00:00Z\",\"equipments\":[],\"powers\":[{\"category\":0,\"active\":-1,\"_typeStr\":\"P_XP\",\"_level\":1}]}");
            // Section 1 of the powers tab is opened and dumped, and a card is dragged to the deck.
            // Sections 0 and 2 are then visited and section 1 is reopened for the last screen
            // dump.
            string output = run.Play(Script(play, "screen", "click UpgradeMenuController.OnClickUpgradeMenu 0", "wait 1",
                "click UpgradeMenuController.OnClickUpgradeMenu 4", "wait 1", "click UpgradeMenuPowers.OnClickSelectSection 1", "wait 1", "screen",
                Drag(70, 560, 90, 1260), "wait 1", "click UpgradeMenuPowers.OnClickSelectSection 0", "wait 1", "click UpgradeMenuPowers.OnClickSelectSection 2", "wait 1",
                "click UpgradeMenuPowers.OnClickSelectSection 1", "wait 1", "screen"));
            // The first screen dump, right after the fight starts, must already show the
            // experience percentage.
            Assert.Contains("[textXPPercent]", output.Split("> screen")[1]);
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("[text] Activate your power now!", output);
            Assert.Contains("[text] Put a card on top of another one to merge them", output);
            // Opening the shop rewrote the file with a new refresh date, so the old date is gone.
            Assert.DoesNotContain("2020", File.ReadAllText(shop));
        }
    }

    /// <summary>
    /// Makes two monsters and gives the first one high strength and a level 10 autotap. The second
    /// gets a name, zones, strength and one card in each deck, and the first fights until the
    /// second shows up as an opponent.
    /// </summary>
    [Fact]
    public void AnotherOfTheUsersMonstersIsFoughtAsACopyAndKeepsItsZonesAndDecks()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            run.Play(make);
            string user = File.ReadAllText(Path.Combine(run.settings["GAME_DATA"], "user.json"));
            string other = Path.Combine(run.settings["GAME_DATA"], JsonNode.Parse(user)["monstersId"][1].GetValue<string>(), "monster.json");
            Edit(save, m => { m["maxZone"] = 20; m["attributes"]["_strength"] = 1000; m["powerDeck"] = new JsonArray(Power("P_AUTOTAP", 10, 0)); });
            Edit(other, m =>
            {
                m["name"] = "Sparky";
                m["_currentZone"] = 7;
                m["maxZone"] = 9;
                m["attributes"]["_strength"] = 3;
                m["equipmentDeck"] = new JsonArray(Equipment(6, 0));
                m["powerDeck"] = new JsonArray(Power("P_LIFE", 1, 0));
            });
            // About one fight in a hundred takes the other monster; a fight lasts about a second.
            string[] fights = Script(play, Enumerable.Range(0, 300).Select(i => new[] { "wait 1", "screen" }).ToArray());
            string output = "";
            // Up to five Plays of 300 one-second waits, stopping as soon as Sparky has been
            // fought.
            for (int i = 0; i < 5 && !output.Contains("[text_nameOpponent] Sparky"); i++)
                output = run.Play(fights);
            Assert.Contains("[text_nameOpponent] Sparky", output);
            // The second monster's own screen must still show its saved zones and strength, so
            // fighting its copy changed nothing in its save.
            output = run.Play("click StateMenu.OnClick_NextMonster", "click StateMenu.OnClick_Play", "screen");
            Assert.Contains("[textZone] Zone 7 (best 9)", output);
            Assert.Contains("[textStrength] Strength : 3", output);
            JsonNode sparky = JsonNode.Parse(File.ReadAllText(other));
            // Its decks still hold one card each after the fights.
            Assert.Single(sparky["equipmentDeck"].AsArray());
            Assert.Single(sparky["powerDeck"].AsArray());
        }
    }

    /// <summary>
    /// From zone 99, with strength and life at 1000, two taps reach zone 100; the achievements
    /// screen must then show the zone step as reached and claimable.
    /// </summary>
    [Fact]
    public void ZoneReachedCountsTheBestZoneAndUnlocksItsFirstStepAtZone100()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            string save = MakeMonster(run);
            Edit(save, m => { m["_currentZone"] = 99; m["maxZone"] = 99; m["attributes"]["_strength"] = 1000; m["attributes"]["_life"] = 1000; });
            string output = run.Play(Script(play, Taps(2), "wait 1.5", "click StatePlay.OnClickClose",
                "click StateDetailMonster.OnClick_Back", "click StateMenu.OnClick_Success", "screen"));
            Assert.Contains("Increment Achievement CgkIhJz4m6sIEAIQBQ / ZONE_ACCESS", output);
            Assert.Contains("Zone reached : 100 / 400 Claim 2 gems!", output);
        }
    }
}
