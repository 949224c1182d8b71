// Stand-in for the Facebook SDK (Facebook.Unity): no network. The Graph "service" is a data file
// (setting GAME_FACEBOOK, default <persistentDataPath>/facebook.json, created if missing with one local
// user and no friends): {"me": id, "users": [{"id", "first_name", "name", "friends": [ids], "picture": path}]}.
// Login signs in the user named by "me" and keeps the session in <persistentDataPath>/facebook_session.json;
// FB.API answers "/<id or me>[/friends|/picture][?fields=...]" from the file on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Only GET exists here; the SDK's HttpMethod also has POST and DELETE.
    /// </summary>
    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    class Result : IGraphResult, ILoginResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public Texture2D Texture { get; set; }

        public Result(object json)
        {
            RawResult = json == null ? "" : JsonConvert.SerializeObject(json);
            ResultDictionary = json == null ? new Dictionary<string, object>() : (Dictionary<string, object>)Plain(JToken.FromObject(json));
        }

        public static Result Failure(string message, int code)
        {
            Result r = new Result(new Dictionary<string, object> { { "error", new Dictionary<string, object> {
                { "message", message }, { "type", "OAuthException" }, { "code", code } } } });
            r.Error = message;
            return r;
        }

        static object Plain(JToken token)
        {
            if (token is JObject o)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (JProperty p in o.Properties()) d[p.Name] = Plain(p.Value);
                return d;
            }
            if (token is JArray a)
            {
                List<object> l = new List<object>();
                foreach (JToken t in a) l.Add(Plain(t));
                return l;
            }
            return ((JValue)token).Value;
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        [JsonProperty] public string TokenString { get; internal set; }
        [JsonProperty] public string UserId { get; internal set; }
        [JsonProperty] public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        class User
        {
            public string id;
            public string first_name;
            public string name;
            public List<string> friends = new List<string>();
            public string picture;
        }

        class Graph
        {
            public string me;
            public List<User> users = new List<User>();
        }

        static HideUnityDelegate hideUnity;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        static string DataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_FACEBOOK");
                return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "facebook.json") : path;
            }
        }
        static string SessionPath { get { return Path.Combine(Application.persistentDataPath, "facebook_session.json"); } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            hideUnity = onHideUnity;
            StandInRunner.Later(() => {
                IsInitialized = true;
                if (File.Exists(SessionPath))
                {
                    AccessToken token = JsonConvert.DeserializeObject<AccessToken>(File.ReadAllText(SessionPath));
                    if (Load().users.Exists(u => u.id == token.UserId))
                        AccessToken.CurrentAccessToken = token;
                }
                Debug.Log("Facebook: initialized" + (IsLoggedIn ? ", logged in as " + AccessToken.CurrentAccessToken.UserId : ""));
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp()
        {
            Debug.Log("Facebook: app activated");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // No dialog is shown, every requested permission is granted and Cancelled is never
            // set, whereas the SDK lets the player decline permissions or cancel the login, which
            // gives a cancelled result.
            if (hideUnity != null) hideUnity(false);
            StandInRunner.Later(() => {
                Result result;
                Graph graph = Load();
                if (!IsInitialized)
                    result = Result.Failure("FB.Init() has not been called", 1);
                else if (!graph.users.Exists(u => u.id == graph.me))
                    result = Result.Failure("No local user \"" + graph.me + "\" in " + DataPath, 1);
                else
                {
                    AccessToken token = new AccessToken {
                        UserId = graph.me,
                        TokenString = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Replace('+', '-').Replace('/', '_'),
                        Permissions = new List<string>(permissions ?? new string[0])
                    };
                    AccessToken.CurrentAccessToken = token;
                    File.WriteAllText(SessionPath, JsonConvert.SerializeObject(token));
                    result = new Result(new Dictionary<string, object> { { "access_token", token.TokenString }, { "user_id", token.UserId },
                        { "granted_permissions", string.Join(",", token.Permissions) } });
                }
                if (hideUnity != null) hideUnity(true);
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            if (File.Exists(SessionPath)) File.Delete(SessionPath);
        }

        /// <summary>
        /// The method argument is ignored and every query is answered as a read, whereas the SDK
        /// sends the request with the given method.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            StandInRunner.Later(() => {
                Result result = Answer(query);
                if (callback != null) callback(result);
            });
        }

        static Result Answer(string query)
        {
            if (!IsInitialized) return Result.Failure("FB.Init() has not been called", 1);
            if (!IsLoggedIn) return Result.Failure("An active access token must be used to query information about the current user.", 2500);

            string path = query, fields = "id,name";
            int q = query.IndexOf('?');
            if (q >= 0)
            {
                path = query.Substring(0, q);
                // Only the fields parameter is read; others such as limit are dropped here, while
                // the Graph API applies them.
                foreach (string pair in query.Substring(q + 1).Split('&'))
                    if (pair.StartsWith("fields=")) fields = Uri.UnescapeDataString(pair.Substring(7));
            }
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1 || parts.Length > 2) return Result.Failure("Unknown path components: " + path, 2500);

            Graph graph = Load();
            string id = parts[0] == "me" ? AccessToken.CurrentAccessToken.UserId : parts[0];
            User user = graph.users.Find(u => u.id == id);
            if (user == null) return Result.Failure("Unsupported get request. Object with ID '" + id + "' does not exist.", 100);

            if (parts.Length == 1)
            {
                Dictionary<string, object> fieldValues = new Dictionary<string, object>();
                foreach (string field in fields.Split(','))
                {
                    // Only id, first_name and name are known; any other field, such as email or
                    // picture, fails here, although the Graph API's User node has them.
                    string value = field == "id" ? user.id : field == "first_name" ? user.first_name : field == "name" ? NameOf(user) : null;
                    if (value == null) return Result.Failure("(#100) Tried accessing nonexisting field (" + field + ") on node type (User)", 100);
                    fieldValues[field] = value;
                }
                return new Result(fieldValues);
            }
            if (parts[1] == "friends")
            {
                List<object> data = new List<object>();
                foreach (string friendId in user.friends)
                {
                    User friend = graph.users.Find(u => u.id == friendId);
                    if (friend != null) data.Add(new Dictionary<string, object> { { "name", NameOf(friend) }, { "id", friend.id } });
                }
                // The answer carries no paging entry, unlike the Graph API, whose friend lists
                // include paging cursors.
                return new Result(new Dictionary<string, object> { { "data", data },
                    { "summary", new Dictionary<string, object> { { "total_count", data.Count } } } });
            }
            if (parts[1] == "picture")
            {
                Result result = new Result(null);
                result.Texture = Picture(user);
                return result;
            }
            return Result.Failure("(#100) Tried accessing nonexisting field (" + parts[1] + ") on node type (User)", 100);
        }

        static string NameOf(User user)
        {
            return string.IsNullOrEmpty(user.name) ? user.first_name : user.name;
        }

        /// <summary>The user's picture file (a path relative to the data file's folder is allowed), or a plain grey silhouette without one.</summary>
        static Texture2D Picture(User user)
        {
            Texture2D texture;
            if (!string.IsNullOrEmpty(user.picture))
            {
                string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DataPath)), user.picture);
                texture = new Texture2D(2, 2);
                if (File.Exists(file) && texture.LoadImage(File.ReadAllBytes(file)))
                    return texture;
                Debug.LogWarning("Facebook: cannot read picture " + file);
            }
            texture = new Texture2D(50, 50);
            Color32[] pixels = new Color32[50 * 50];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(200, 200, 200, 255);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        static Graph Load()
        {
            string path = DataPath;
            if (!File.Exists(path))
            {
                Graph graph = new Graph();
                graph.me = RandomNumberGenerator.GetInt32(100000000, 999999999).ToString() + RandomNumberGenerator.GetInt32(1000000, 9999999).ToString();
                graph.users.Add(new User { id = graph.me, first_name = Environment.UserName, name = Environment.UserName });
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonConvert.SerializeObject(graph, Formatting.Indented));
            }
            return JsonConvert.DeserializeObject<Graph>(File.ReadAllText(path));
        }

        /// <summary>
        /// The SDK has no such method: this returns the static state to not initialized, logged out
        /// and without a hide callback.
        /// </summary>
        internal static void ResetStandIn()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            hideUnity = null;
        }
    }
}
