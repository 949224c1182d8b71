// Stand-in for Firebase Authentication (Firebase.Auth) and its error type (Firebase.FirebaseException):
// accounts are kept in <persistentDataPath>/firebase_auth.json on this machine. A Play Games credential
// (a server auth code issued by the Play Games stand-in) signs in the account of that player, creating it
// the first time; the first email/password sign-in with an email opens its account, later ones are checked
// against the stored password hash (a wrong password fails).
// Users get a generated id and an ID token that expires after an hour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Firebase
{
    /// <summary>
    /// This exception carries only a message, while the SDK's FirebaseException also has an
    /// ErrorCode that callers can test.
    /// </summary>
    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message) { }
    }
}

namespace Firebase.Auth
{
    public class Credential
    {
        internal string provider;
        internal string code;
    }

    public static class PlayGamesAuthProvider
    {
        public static Credential GetCredential(string serverAuthCode)
        {
            return new Credential { provider = "playgames.google.com", code = serverAuthCode };
        }
    }

    public class FirebaseUser
    {
        internal Account account;
        string token;
        DateTime tokenExpiry;

        public string UserId { get { return account.uid; } }
        public string DisplayName { get { return account.displayName; } }

        /// <summary>The user's ID token: the cached one unless forceRefresh or expired.</summary>
        public Task<string> TokenAsync(bool forceRefresh)
        {
            lock (this)
            {
                if (forceRefresh || token == null || DateTime.UtcNow >= tokenExpiry)
                {
                    tokenExpiry = DateTime.UtcNow.AddHours(1);
                    string payload = JsonConvert.SerializeObject(new Dictionary<string, object> {
                        { "user_id", account.uid }, { "exp", new DateTimeOffset(tokenExpiry).ToUnixTimeSeconds() } });
                    // The token is not verifiable: its header names no algorithm and its last part
                    // is random bytes, unlike Firebase ID tokens, which carry an RS256 signature a
                    // server can check.
                    token = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"none\"}")) + "." +
                            Base64Url(Encoding.UTF8.GetBytes(payload)) + "." + Base64Url(RandomNumberGenerator.GetBytes(32));
                }
                return Task.FromResult(token);
            }
        }

        static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    internal class Account
    {
        public string uid;
        public string provider;
        public string providerAccount;
        public string email;
        public string passwordHash;
        public string displayName;
    }

    public class FirebaseAuth
    {
        static FirebaseAuth defaultInstance;
        static readonly object gate = new object();

        class Store
        {
            public List<Account> accounts = new List<Account>();
        }

        Store store;
        readonly Dictionary<string, FirebaseUser> users = new Dictionary<string, FirebaseUser>();

        public static FirebaseAuth DefaultInstance
        {
            get
            {
                lock (gate)
                {
                    if (defaultInstance == null)
                        defaultInstance = new FirebaseAuth();
                    return defaultInstance;
                }
            }
        }

        internal static void ResetStandIn()
        {
            lock (gate) defaultInstance = null;
        }

        static string StorePath { get { return Path.Combine(Application.persistentDataPath, "firebase_auth.json"); } }

        FirebaseAuth()
        {
            store = File.Exists(StorePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(StorePath)) : new Store();
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            lock (gate)
            {
                if (credential == null || credential.provider != "playgames.google.com")
                    return Fail("The supplied auth credential is malformed or has expired.");
                string[] player = GooglePlayGames.PlayGamesPlatform.RedeemServerAuthCode(credential.code);
                if (player == null)
                    return Fail("The supplied auth credential is malformed or has expired.");
                Account account = store.accounts.Find(a => a.provider == credential.provider && a.providerAccount == player[0]);
                if (account == null)
                {
                    account = new Account { uid = NewUid(), provider = credential.provider, providerAccount = player[0] };
                    store.accounts.Add(account);
                }
                account.displayName = player[1];
                return SignedIn(account);
            }
        }

        /// <summary>Signs in the account of that email; the first sign-in with an email opens its account with that password.</summary>
        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            lock (gate)
            {
                if (string.IsNullOrEmpty(email) || !email.Contains("@"))
                    return Fail("The email address is badly formatted.");
                Account account = store.accounts.Find(a => a.email != null && a.email.Equals(email, StringComparison.OrdinalIgnoreCase));
                // An unknown email opens a new account here, whereas Firebase fails this sign-in
                // and leaves account creation to CreateUserWithEmailAndPasswordAsync.
                if (account == null)
                {
                    if (password == null || password.Length < 6)
                        return Fail("The given password is invalid. Password should be at least 6 characters.");
                    account = new Account { uid = NewUid(), provider = "password", email = email, passwordHash = Hash(password) };
                    store.accounts.Add(account);
                }
                else if (account.passwordHash != Hash(password))
                    return Fail("The password is invalid or the user does not have a password.");
                return SignedIn(account);
            }
        }

        /// <summary>
        /// Signing in sets no current user: this FirebaseAuth has no CurrentUser property or
        /// StateChanged event, which the SDK updates on sign-in.
        /// </summary>
        Task<FirebaseUser> SignedIn(Account account)
        {
            Save();
            Debug.Log("Firebase Auth: signed in " + account.uid + " (" + account.provider + ")");
            return Task.FromResult(UserOf(account));
        }

        static Task<FirebaseUser> Fail(string message)
        {
            return Task.FromException<FirebaseUser>(new FirebaseException(message));
        }

        FirebaseUser UserOf(Account account)
        {
            if (account == null) return null;
            FirebaseUser user;
            if (!users.TryGetValue(account.uid, out user))
                users[account.uid] = user = new FirebaseUser { account = account };
            return user;
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(store, Formatting.Indented));
        }

        static string NewUid()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] uid = new char[28];
            for (int i = 0; i < uid.Length; i++)
                uid[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
            return new string(uid);
        }

        static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
        }
    }
}
