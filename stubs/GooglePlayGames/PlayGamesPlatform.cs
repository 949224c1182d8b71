// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi): the signed-in
// player is the one in <persistentDataPath>/playgames.json ({"id", "name"}). The first sign-in of a run is
// the automatic one at launch: it succeeds only for a player who signed in on this device before (the file
// exists); a later sign-in (the player's own) creates the file with a generated id if missing. Sign-in
// answers on a later frame; server auth codes are single-use and redeemed by the
// Firebase Auth stand-in; achievement steps are kept in <persistentDataPath>/playgames_achievements.json;
// scores are POSTed (through WWW) to the game's server stand-in (GoogleCloudInterface.baseUrl + "leaderboard/<board>");
// the leaderboard screen (the scores read back from there) and the achievements screen are written to the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        internal bool requestServerAuthCode;

        public class Builder
        {
            readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();

            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                config.requestServerAuthCode = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return config;
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        internal string playerId, playerName, idToken;

        public string userName { get { return playerName ?? ""; } }
        public string id { get { return playerId ?? ""; } }
        internal bool authenticated { get { return playerId != null; } }
        public bool underage { get { return false; } }

        public void Authenticate(Action<bool, string> callback)
        {
            bool automatic = !PlayGamesPlatform.signInAsked;
            PlayGamesPlatform.signInAsked = true;
            StandInRunner.Later(() => {
                string path = Path.Combine(Application.persistentDataPath, "playgames.json");
                if (!File.Exists(path) && automatic)
                {
                    if (PlayGamesPlatform.DebugLogEnabled) Debug.Log("Play Games: no player signed in on this device yet");
                    if (callback != null) callback(false, "Sign-in required");
                    return;
                }
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, JsonConvert.SerializeObject(new Dictionary<string, string> {
                        { "id", "g" + RandomNumberGenerator.GetInt32(100000000, 999999999) + RandomNumberGenerator.GetInt32(100000000, 999999999) },
                        { "name", Environment.UserName } }));
                }
                Dictionary<string, string> player = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
                playerId = player["id"];
                playerName = player["name"];
                idToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Replace('+', '-').Replace('/', '_');
                if (PlayGamesPlatform.DebugLogEnabled) Debug.Log("Play Games: signed in " + playerName + " (" + playerId + ")");
                if (callback != null) callback(true, "");
            });
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        static readonly Dictionary<string, string[]> authCodes = new Dictionary<string, string[]>();

        public static bool DebugLogEnabled { get; set; }
        internal static bool signInAsked;

        readonly PlayGamesClientConfiguration config;
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        PlayGamesPlatform(PlayGamesClientConfiguration config)
        {
            this.config = config;
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null) instance = new PlayGamesPlatform(new PlayGamesClientConfiguration());
                return instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform(configuration);
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        /// <summary>A new single-use code for the signed-in player, when the configuration asks for one; null otherwise.</summary>
        public string GetServerAuthCode()
        {
            if (!user.authenticated || !config.requestServerAuthCode) return null;
            string code = "4/" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(36)).Replace('+', '-').Replace('/', '_');
            lock (authCodes) authCodes[code] = new[] { user.playerId, user.playerName };
            return code;
        }

        /// <summary>Stand-in link to the Firebase Auth stand-in: the {id, name} of the player a code was issued to, once; null if unknown or used.</summary>
        internal static string[] RedeemServerAuthCode(string code)
        {
            lock (authCodes)
            {
                string[] player;
                if (code == null || !authCodes.TryGetValue(code, out player)) return null;
                authCodes.Remove(code);
                return player;
            }
        }

        public string GetIdToken()
        {
            return user.authenticated ? user.idToken : "";
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
        {
            bool success = user.authenticated;
            if (success)
            {
                Dictionary<string, int> progress = Achievements();
                int value;
                progress.TryGetValue(achievementId, out value);
                progress[achievementId] = value + steps;
                File.WriteAllText(AchievementsPath, JsonConvert.SerializeObject(progress, Formatting.Indented));
                if (DebugLogEnabled) Debug.Log("Play Games: achievement " + achievementId + " at " + progress[achievementId] + " steps");
            }
            StandInRunner.Later(() => { if (callback != null) callback(success); });
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                StandInRunner.Later(() => { if (callback != null) callback(false); });
                return;
            }
            string body = JsonConvert.SerializeObject(new Dictionary<string, object> {
                { "playerId", user.playerId }, { "name", user.playerName }, { "score", score } });
            WWW www = new WWW(GoogleCloudInterface.baseUrl + "leaderboard/" + Uri.EscapeDataString(board), Encoding.UTF8.GetBytes(body));
            StandInRunner.When(() => www.isDone, () => {
                bool success = www.error == null;
                if (DebugLogEnabled) Debug.Log("Play Games: score " + score + " to " + board + (success ? " posted" : " failed"));
                if (callback != null) callback(success);
            });
        }

        /// <summary>Logs the scores the server stand-in holds for that board, as the screen would list them.</summary>
        public void ShowLeaderboardUI(string leaderboardId)
        {
            WWW www = new WWW(GoogleCloudInterface.baseUrl + "leaderboard/" + Uri.EscapeDataString(leaderboardId));
            StandInRunner.When(() => www.isDone, () => {
                string scores = www.error != null ? "(none)" : www.text.TrimEnd();
                Debug.Log("Play Games: leaderboard screen " + leaderboardId + " for " + user.userName + "\n" + scores);
            });
        }

        public void ShowAchievementsUI()
        {
            StringBuilder text = new StringBuilder("Play Games: achievements screen for " + user.userName);
            foreach (KeyValuePair<string, int> achievement in Achievements())
                text.Append("\n  " + achievement.Key + ": " + achievement.Value + " steps");
            Debug.Log(text.ToString());
        }

        static string AchievementsPath { get { return Path.Combine(Application.persistentDataPath, "playgames_achievements.json"); } }

        static Dictionary<string, int> Achievements()
        {
            return File.Exists(AchievementsPath)
                ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(AchievementsPath))
                : new Dictionary<string, int>();
        }

        internal static void ResetStandIn()
        {
            instance = null;
            signInAsked = false;
            Social.Active = null;
            lock (authCodes) authCodes.Clear();
        }
    }
}
