/*
 * Plays the game through GameRun, which starts a local server, runs scripted clicks, waits and
 * screen dumps, and returns the captured output; tests assert on that output and on files left in
 * the game's data folder and the server's folders. Helpers seed data first: Facebook data with two
 * friends, users and drawn monsters on the server, a saved Play Games sign-in. The later tests
 * start the scene in this process with StartScene, step frames with EngineLoop, call the services
 * directly and wait on their state with FramesUntil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>
/// The outside services and the game's server: each job played from the start with the server stand-in,
/// then the rules of the leaderboard, the boss cache and the download queue run in-process.
/// </summary>
public class ServiceTests
{
    /// <summary>
    /// Facebook ids of the player and two friends; WriteFacebook, PutUser and the leaderboard
    /// checks all key their data by these strings, so a friend entry and its server record line up.
    /// </summary>
    const string Me = "1000000000000001", Bob = "1000000000000002", Eve = "1000000000000003";
    /// <summary>
    /// Monster id used as its folder name on the server and, once downloaded, in the game's data
    /// folder.
    /// </summary>
    const string MonsterId = "a1b2c3d4e5f60718";

    /// <summary>The Facebook stand-in's data: the player and friends Bob and Eve; Bob has a picture file.</summary>
    static void WriteFacebook(string gameData)
    {
        Directory.CreateDirectory(gameData);
        File.WriteAllBytes(Path.Combine(gameData, "bob.png"), Disc(32).EncodeToPNG());
        File.WriteAllText(Path.Combine(gameData, "facebook.json"), "{\"me\":\"" + Me + "\",\"users\":[" +
            "{\"id\":\"" + Me + "\",\"first_name\":\"Ann\",\"friends\":[\"" + Bob + "\",\"" + Eve + "\"]}," +
            "{\"id\":\"" + Bob + "\",\"first_name\":\"Bob\",\"picture\":\"bob.png\"},{\"id\":\"" + Eve + "\",\"first_name\":\"Eve\"}]}");
    }

    /// <summary>A user the server keeps, as its own UpdateUser would have stored it.</summary>
    static void PutUser(string server, string idFB, string name, int maxZone)
    {
        Directory.CreateDirectory(Path.Combine(server, "users"));
        File.WriteAllText(Path.Combine(server, "users", idFB + ".json"), "{\"idFB\":\"" + idFB + "\",\"name\":\"" + name + "\",\"maxZone\":" + maxZone + "}");
    }

    /// <summary>A drawn monster on the server (body and head: picture and mesh each), made by the game's own classes.</summary>
    static void PutMonster(string server, string id, string name)
    {
        // One folder per monster id, holding monster.json plus a PNG and a mesh JSON for each
        // member: the five files the invite test expects in the game's copy.
        string folder = Path.Combine(server, "monsters", id);
        Directory.CreateDirectory(folder);
        DYM_Monster monster = new DYM_Monster(id) { name = name };
        monster.body = new DYM_Body(monster);
        // Only BODY and HEAD are made, so a request for ARMS.png from this folder finds nothing,
        // which the download queue test relies on.
        foreach (MEMBERS_TYPE type in new[] { MEMBERS_TYPE.BODY, MEMBERS_TYPE.HEAD })
        {
            monster.body.CreateMember(type);
            Texture2D picture = Disc(64);
            File.WriteAllBytes(Path.Combine(folder, type + ".png"), picture.EncodeToPNG());
            DYM.Mesh mesh = new DYM.Mesh { texture = picture };
            mesh.ParseTexture(false);
            mesh.Save(Path.Combine(folder, type + ".json"));
        }
        File.WriteAllText(Path.Combine(folder, "monster.json"), JsonUtility.ToJson(monster));
    }

    /// <summary>
    /// Draws a red filled disc centred in a transparent square: a pixel is red when its squared
    /// distance from the centre is under size*size/9, so for size 64 the centre is 32 and the
    /// squared radius limit is 455 after integer division, about 21.3 pixels.
    /// </summary>
    static Texture2D Disc(int size)
    {
        Texture2D texture = new Texture2D(size, size);
        for (int x = 0; x < size; x++)
            for (int y = 0; y < size; y++)
                texture.SetPixel(x, y, (x - size / 2) * (x - size / 2) + (y - size / 2) * (y - size / 2) < size * size / 9 ? Color.red : new Color(0f, 0f, 0f, 0f));
        texture.Apply();
        return texture;
    }

    /// <summary>A player who signed in to Play Games on this device before (the stand-in's data).</summary>
    static void ReturningPlayer(GameRun run)
    {
        // Written under this run's GAME_DATA so the game finds the earlier sign-in at launch; the
        // id g42 comes back as the playerId of the posted score.
        Directory.CreateDirectory(run.settings["GAME_DATA"]);
        File.WriteAllText(Path.Combine(run.settings["GAME_DATA"], "playgames.json"), "{\"id\":\"g42\",\"name\":\"Ann\"}");
    }

    /// <summary>
    /// Creates a monster in app, saves it, opens its detail and plays one fight; tests append more
    /// steps after it through Script.
    /// </summary>
    static readonly string[] NewMonsterAndFight = { "click StateMenu.OnClick_AddMonster", "click StateSelectCreationMethod.OnClick_InApp",
        "click StateCreateMonster.OnClick_Save", "wait 1", "click StateDetailMonster.OnClick_Play", "wait 2" };

    [Fact]
    public void PlayGamesSignInFromTheMenuThenFacebookLoginAndLogout()
    {
        using (var run = new GameRun())
        {
            run.StartServer();
            WriteFacebook(run.settings["GAME_DATA"]);
            // The FB button is pressed four times: the menu's Play Games sign-in, then the
            // Facebook login question accepted, then the logout question accepted, then once more
            // to show the login question again.
            string output = run.Play("wait 5", "click StateMenu.OnClick_FB", "screen", "wait 1",
                "click StateMenu.OnClick_FB", "screen", "click DialogUI.OnClick_Yes", "wait 2",
                "click StateMenu.OnClick_FB", "screen", "click DialogUI.OnClick_Yes", "wait 1", "click StateMenu.OnClick_FB", "screen");
            // The launch-time sign-in fails on a new device; the menu's succeeds and Facebook starts.
            Assert.Contains("Error: Failed to sign in into Play Games Servcies.", output);
            Assert.Contains("[message] Try to sign in with Google Play. Please wait...", output);
            Assert.Contains("Log: User token received", output);
            Assert.Contains("Log: FB Init Callback : Initialized", output);
            int login = output.IndexOf("[message] Do you want to login with Facebook?");
            int logout = output.IndexOf("[message] Do you want to logout from Facebook?");
            // Index order checks that the login question came before the logout question; one more
            // login question must follow the logout.
            Assert.True(login > 0 && logout > login);
            Assert.Contains("Log: AuthCallback - FB.IsLoggedIn", output);
            Assert.Contains("Log: LogoutFB()", output);
            Assert.True(output.LastIndexOf("[message] Do you want to login with Facebook?") > logout);
        }
    }

    [Fact]
    public void MailSignInStoresTheUserOnTheServer()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer();
            // Text is typed by calling each input field's text setter by object name before OK
            // submits.
            string output = run.Play("wait 1", "click inputFieldMail/UnityEngine.UI.InputField.set_text ann@example.org",
                "click inputFieldPassword/UnityEngine.UI.InputField.set_text secret1", "click StateMenu.OnClickMail_OK", "screen", "wait 1", "screen");
            Assert.Contains("[message] Authenticate with Google Account.", output);
            Assert.Contains("Log: User token received", output);
            Assert.Single(Directory.GetFiles(Path.Combine(server, "users")));
            // Only the last dump is searched, so the earlier authenticate message does not count:
            // after success no dialog remains.
            Assert.DoesNotContain("[message]", output.Substring(output.LastIndexOf("> screen")));

            // Same run and server, so the address signed in above is already known and only the
            // password differs.
            output = run.Play("wait 1", "click inputFieldMail/UnityEngine.UI.InputField.set_text ann@example.org",
                "click inputFieldPassword/UnityEngine.UI.InputField.set_text wrong-password", "click StateMenu.OnClickMail_OK", "wait 1", "screen");
            Assert.Contains("[message] Failed to sign in", output);
        }
    }

    [Fact]
    public void FriendsLeaderboardShownInTheMenuAndTheFightWithPicturesCached()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer();
            string data = run.settings["GAME_DATA"];
            WriteFacebook(data);
            ReturningPlayer(run);
            PutUser(server, Bob, "Bob", 12);
            PutUser(server, Eve, "Eve", 3);
            // Script joins the plain steps and the shared array into one list, so the menu is
            // dumped before the fight and again after it.
            string output = run.Play(Script("wait 1", "click StateMenu.OnClick_FB", "click DialogUI.OnClick_Yes", "wait 2", "screen",
                NewMonsterAndFight, "screen"));
            string menu = output.Substring(0, output.IndexOf("click StateMenu.OnClick_AddMonster"));
            // Ranked by maxZone, highest first: Bob 12, Eve 3, then the player at 0.
            Assert.Contains("[textName] Bob\n  [textScore] 12\n  [textRank] 1", menu);
            Assert.Contains("[textName] Eve\n  [textScore] 3\n  [textRank] 2", menu);
            Assert.Contains("[textName] Ann\n  [textScore] 0\n  [textRank] 3", menu);
            // Both friends' pictures are cached as fb_ files, Eve's too, though her Facebook entry
            // has no picture.
            Assert.True(File.Exists(Path.Combine(data, "fb_" + Bob + ".png")) && File.Exists(Path.Combine(data, "fb_" + Eve + ".png")));
            // In the fight, the next friend to beat (the one just above the player) is shown.
            Assert.Contains("Log: Next high score : Eve / 3", output);
        }
    }

    [Fact]
    public void ScoreAndAchievementStepsPostedAndThePlayGamesScreensShowThem()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer();
            ReturningPlayer(run);
            string output = run.Play(NewMonsterAndFight);
            // Facebook's start answers once the player has left the menu.
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("Log: Increment ID CgkIhJz4m6sIEAIQBg success ? : True", output);
            Assert.Contains("Log: Post Score success : True", output);
            // One fight from the shared script posts score 1; the same fragment must show in the
            // server's leaderboard file and on the leaderboard screen.
            string posted = "\"playerId\":\"g42\",\"name\":\"Ann\",\"score\":1";
            Assert.Contains(posted, File.ReadAllText(Path.Combine(server, "leaderboard", "CgkIhJz4m6sIEAIQAw.txt")));
            // A second Play on the same run opens the leaderboard, then the success screen's Play
            // Games view with the achievement steps.
            output = run.Play("wait 1", "click StateMenu.OnClickShowLeaderboard", "wait 1", "click StateMenu.OnClick_Success", "click StateSuccess.OnClick_GooglePlay");
            Assert.Contains(posted, output);
            Assert.Contains("CgkIhJz4m6sIEAIQBg: 1 steps", output);
        }
    }

    [Fact]
    public void RewardedVideosFromTheChestAndTheShopGiveTheirRewards()
    {
        using (var run = new GameRun())
        {
            PutMonster(run.StartServer(), "3333333333333333", "Chest");
            // The chest's video is accepted, then the upgrade menu is opened with argument 0 and
            // its buy-video offer accepted; each wait 2 lets a video finish before the dump.
            string output = run.Play(Script(NewMonsterAndFight, "click AdvertService.OnClickChest", "screen", "click DialogUI.OnClick_Yes", "wait 2",
                "screen", "click UpgradeMenuController.OnClickUpgradeMenu 0", "click AdvertService.OnClickBuyVideo", "click DialogUI.OnClick_Yes", "wait 2", "screen"));
            Assert.Contains("[message] Watch a video to open the chest and win an equipment card?", output);
            Assert.Contains("Log: Ads: rewardedVideo finished", output);
            // The chest's equipment card on the reward screen, then the shop's 5 gems.
            Assert.Contains("[textCategory]", output);
            // Only the last dump is read, so 5 gems is the balance after the shop video.
            Assert.Contains("[text_userGemsValue] 5", output.Substring(output.LastIndexOf("> screen")));
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Fact]
    public void PushMessageIsShown()
    {
        using (var run = new GameRun())
        {
            // Title and body separated by a pipe; the game shows them as title: body in a dialog
            // and logs a toast with the title.
            run.settings["GAME_PUSH"] = "New boss|Come and fight it";
            string output = run.Play("wait 1", "screen");
            Assert.Contains("[message] New boss: Come and fight it", output);
            Assert.Contains("Log: Toast: New boss", output);
        }
    }

    [Fact]
    public void InviteAddsThatMonsterDownloadedInTheMenuAndItsDetailSendsItsLink()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer();
            PutMonster(server, MonsterId, "Grumpy");
            // The link ends with the monster id, which the game adds and downloads into the run's
            // data folder.
            run.settings["GAME_INVITE"] = "https://invite.example/" + MonsterId;
            string output = run.Play("wait 1", "click StateMenu.OnClick_NextMonster", "click StateMenu.OnClick_PreviousMonster", "screen", "wait 2", "screen",
                "click StateMenu.OnClick_Play", "click StateDetailMonster.OnClick_Invite", "wait 1");
            Assert.Contains("Log: Adding Monster " + MonsterId, output);
            Assert.Contains("Log: Conversion completed successfully!", output);
            Assert.Matches("\\[textMonsterName\\] [0-9]+%", output);
            Assert.Contains("[textMonsterName] Grumpy\nZone 1", output);
            foreach (string file in new[] { "monster.json", "BODY.png", "BODY.json", "HEAD.png", "HEAD.json" })
                Assert.True(File.Exists(Path.Combine(run.settings["GAME_DATA"], MonsterId, file)), file);
            Assert.Matches("Firebase Invites: sent .*\"Grumpy\".*https://invite.example/" + MonsterId, output);
            Assert.Contains("SendInvite: Invite code: ", output);
        }
    }

    [Fact]
    public void BossesAndTheChestDownloadedAtTheStart()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer();
            PutMonster(server, "3333333333333333", "Chest");
            PutMonster(server, MonsterId, "Big Boss");
            // The server's list is a bare array of ids; the game's own bosses.json holds the
            // monsters' data, names included.
            File.WriteAllText(Path.Combine(server, "bosses.json"), "[\"" + MonsterId + "\"]");
            string output = run.Play("wait 1");
            Assert.Contains("Log: StartCoroutine GetBosses", output);
            string game = run.settings["GAME_DATA"];
            Assert.Contains("Big Boss", File.ReadAllText(Path.Combine(game, "bosses.json")));
            Assert.True(File.Exists(Path.Combine(game, "3333333333333333", "monster.json")));
        }
    }

    /// <summary>The game's scene started in this process on that data folder, with its server at serverUrl.</summary>
    static List<string> StartScene(string gameData, string serverUrl)
    {
        // Set before Reset and Data.Load so loading and every server call use this run's folder
        // and server.
        Environment.SetEnvironmentVariable("GAME_DATA", gameData);
        GoogleCloudInterface.baseUrl = serverUrl;
        EngineLoop.Reset();
        Data.Load();
        List<string> log = new List<string>();
        Application.logMessageReceived += (message, stackTrace, type) => { lock (log) log.Add(message); };
        Scene.Build();
        EngineLoop.RunFrame();
        return log;
    }

    /// <summary>
    /// Runs at most 300 frames, stopping once done holds, then asserts done so a state never
    /// reached fails instead of looping forever.
    /// </summary>
    static void FramesUntil(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++)
            EngineLoop.RunFrame();
        Assert.True(done());
    }

    [Fact]
    public void LeaderboardAsksAgainOnlyAfterTheDelayAndIsReadBackAfterARestart()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer(), game = run.settings["GAME_DATA"];
            PutUser(server, Bob, "Bob", 30);
            PutUser(server, Eve, "Eve", 5);
            StartScene(game, run.settings["GAME_SERVER"]);
            // The player is set by hand with max zone 10 and both friends, so three scores are
            // expected: Bob 30, player 10, Eve 5.
            Data.user.SetFacebookID(Me);
            Data.user.name = "Ann";
            Data.user.maxZone = 10;
            Data.user.friendsFB.AddRange(new[] { Bob, Eve });
            LeaderboardService board = LeaderboardService.instance;
            board.DownloadScores();
            FramesUntil(() => board.userScores.scores.Count == 3);
            Assert.Equal(0, board.GetRank(new JSON_Score()));

            // Eve's new best is not asked for within the delay; after it, she leads and the player is last.
            PutUser(server, Eve, "Eve", 50);
            // Asked again at once, inside the delay, so after 30 frames Eve still has her old 5.
            board.DownloadScores();
            for (int i = 0; i < 30; i++) EngineLoop.RunFrame();
            Assert.Equal(5, board.FindUserScore(Eve).maxZone);
            // A last update stored an hour back, in the current culture's date form, passes the
            // delay, so the next call downloads.
            PlayerPrefs.SetString(LeaderboardService.LAST_UPDATE_SCORES, DateTime.Now.AddHours(-1).ToString());
            board.DownloadScores();
            FramesUntil(() => board.userScores.scores[0].idFB == Eve);
            // With Eve 50, Bob 30 and the player 10 last, the next higher score is Bob's and none
            // is below.
            Assert.Equal(Bob, board.GetNextHighScore().idFB);
            Assert.Null(board.GetPreviousHighScore());

            // A date stored under another locale (day first) cannot be read: the scores are asked for again.
            PutUser(server, Bob, "Bob", 70);
            // A stored value that does not parse is handled like an expired one, so the scores are
            // asked for again.
            PlayerPrefs.SetString(LeaderboardService.LAST_UPDATE_SCORES, "31/12/2025 10:00:00");
            board.DownloadScores();
            FramesUntil(() => board.userScores.scores[0].idFB == Bob);

            // After a restart the board is read back with the player's own score.
            Data.user.Save();
            StartScene(game, run.settings["GAME_SERVER"]);
            // The board read back holds Bob 70, Eve 50 and the player 10, so the player ranks 3.
            Assert.Equal(3, LeaderboardService.instance.GetRank(LeaderboardService.instance.myScore));

            // A player who is not in the board read back (the saved game gone) has no neighbour in it.
            File.Delete(Path.Combine(game, "user.json"));
            StartScene(game, run.settings["GAME_SERVER"]);
            Assert.Null(LeaderboardService.instance.GetPreviousHighScore());
        }
    }

    [Fact]
    public void AFacebookNameAnsweredWithAnErrorSetsNoName()
    {
        using (var run = new GameRun())
        {
            string game = run.settings["GAME_DATA"];
            WriteFacebook(game);
            run.StartServer();
            List<string> log = StartScene(game, run.settings["GAME_SERVER"]);
            Facebook.Unity.FB.Init(null);
            FramesUntil(() => Facebook.Unity.FB.IsInitialized);
            // The player's own name asked while logged out, then the name of a user Facebook does not know.
            FacebookInterface.instance.GetUsername();
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame();
            Facebook.Unity.FB.LogInWithReadPermissions(null, null);
            FramesUntil(() => Facebook.Unity.FB.IsLoggedIn);
            List<string> names = new List<string>();
            FacebookInterface.instance.GetUsername(Bob, names.Add);
            // This id is in no user entry of the Facebook data, so its answer is an error and adds
            // nothing to names.
            FacebookInterface.instance.GetUsername("1000000000000009", names.Add);
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame();
            Assert.Equal(new[] { "Bob" }, names);
            Assert.Null(FacebookInterface.instance.username);
            lock (log) Assert.DoesNotContain(log, line => line.Contains("Exception"));
        }
    }

    [Fact]
    public void ServerCallParametersWriteNullForWhatIsNotSet()
    {
        // Fresh parameters write size 100 and page 1, and null rather than an empty object for
        // filters and sort.
        JSON_CallParam param = new JSON_CallParam();
        Assert.Equal("{\"size\":100,\"page\":1,\"filters\":null,\"sort\":null}", param.ToJson());
        // A null filter value is still written, as JSON null; filters keep insertion order and a
        // descending sort writes -1.
        param.AddFilter("deletedAt", null);
        param.AddFilter("name", "Grumpy");
        param.SetSortDescending("maxZone");
        Assert.Equal("{\"size\":100,\"page\":1,\"filters\":{\"deletedAt\":null,\"name\":\"Grumpy\"},\"sort\":{\"maxZone\":-1}}", param.ToJson());
    }

    static void WriteBossCache(string game, string updatedAt, params string[] ids)
    {
        Directory.CreateDirectory(game);
        // Uses MonstersCache's own ToJson so the file has the format the game reads, with bare
        // monsters built from ids only.
        File.WriteAllText(Path.Combine(game, "bosses.json"), new MonstersCache { updatedAt = updatedAt, monsters = new List<string>(ids).ConvertAll(id => new DYM_Monster(id)) }.ToJson());
    }

    [Fact]
    public void BossListKeptFortyEightHoursThenAskedAgainAndABossBodyFetchedOnDemand()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer(), game = run.settings["GAME_DATA"];
            PutMonster(server, "3333333333333333", "Chest");
            PutMonster(server, MonsterId, "Server Boss");
            File.WriteAllText(Path.Combine(server, "bosses.json"), "[\"" + MonsterId + "\"]");
            // On a first launch the list is still downloading: a boss's body cannot be asked for yet.
            StartScene(game, run.settings["GAME_SERVER"]);
            // No cache exists yet on this first launch; the call only has to not throw while the
            // list is downloading.
            BossCacheService.instance.LoadBody(1);

            // 47 hours old is inside the 48-hour keep, so the cached two ids are used, not the
            // server's list.
            WriteBossCache(game, DateTime.Now.AddHours(-47).ToString(), "b000000000000001", "b000000000000002");
            StartScene(game, run.settings["GAME_SERVER"]);
            for (int i = 0; i < 30; i++) EngineLoop.RunFrame();
            // Index 3, past the end of a two-boss list, still yields the second boss, while a
            // negative index yields null.
            Assert.Equal("b000000000000002", BossCacheService.instance.GetBoss(3).id);
            Assert.Null(BossCacheService.instance.GetBoss(-1));

            // 49 hours is past the keep, so the server's list replaces the cache and boss 0 is the
            // server's boss, with no files cached yet.
            WriteBossCache(game, DateTime.Now.AddHours(-49).ToString(), "b000000000000001", "b000000000000002");
            StartScene(game, run.settings["GAME_SERVER"]);
            FramesUntil(() => BossCacheService.instance.GetBoss(0).id == MonsterId);
            Assert.False(BossCacheService.instance.GetBoss(0).IsInCache());

            BossCacheService.instance.LoadBody(0);
            // downloadProgress reaching 1 marks the body download done, after which it is in the
            // body cache.
            FramesUntil(() => BossCacheService.instance.GetBoss(0).downloadProgress == 1f);
            Assert.True(BossCacheService.instance.GetBoss(0).IsInBodyCache());
        }
    }

    [Fact]
    public void DownloadQueueReportsEachFilesShareAndAFailureThenMovesOn()
    {
        using (var run = new GameRun())
        {
            string server = run.StartServer(), game = run.settings["GAME_DATA"];
            PutMonster(server, MonsterId, "Grumpy");
            StartScene(game, run.settings["GAME_SERVER"]);
            string url = run.settings["GAME_SERVER"] + "monsters/" + MonsterId + "/", folder = Path.Combine(game, "files") + "/";
            Queue<DownloadService.SubRequest> files = new Queue<DownloadService.SubRequest>();
            // ARMS.png was never put on the server, so the middle file fails.
            foreach (string file in new[] { "BODY.png", "ARMS.png", "HEAD.png" })
                files.Enqueue(new DownloadService.SubRequest(url + file, folder + file));
            DYM_Monster monster = new DYM_Monster("progress");
            bool? first = null, second = null;
            DownloadService.instance.RequestDownload(files, monster, ok => first = ok);
            // A second request queued behind the first, which must still run after the first
            // fails.
            DownloadService.instance.RequestDownload(url + "monster.json", folder + "monster.json", ok => second = ok);
            List<float> progress = new List<float>();
            FramesUntil(() => {
                if (!progress.Contains(monster.downloadProgress)) progress.Add(monster.downloadProgress);
                return second.HasValue;
            });
            // Each of the three files is a third; the missing one fails the request, the queue goes on.
            Assert.Equal(new[] { 0f, 1f / 3, 2f / 3 }, progress);
            Assert.False(first);
            Assert.True(second);
            // HEAD.png still arrives after the failed ARMS.png, so a failed file does not stop the
            // rest of its request.
            Assert.True(File.Exists(folder + "HEAD.png") && File.Exists(folder + "monster.json") && !File.Exists(folder + "ARMS.png"));
        }
    }
}
