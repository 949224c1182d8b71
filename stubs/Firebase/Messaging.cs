// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): the device's registration token is
// generated once and kept in <persistentDataPath>/firebase_messaging_token.txt; it is raised to each
// TokenReceived subscriber on a later frame. Push messages come from DeliverMessage (a stand-in method
// for the host and tests), which raises MessageReceived. The setting GAME_PUSH ("title|body") is a message
// that arrives once while the game runs: a few frames after the game subscribes to MessageReceived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseNotification
    {
        public string Title { get; internal set; }
        public string Body { get; internal set; }
    }

    public class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; internal set; }
        public FirebaseNotification Notification { get; internal set; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }
        public TokenReceivedEventArgs(string token) { Token = token; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; private set; }
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
    }

    public static class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;
        static EventHandler<MessageReceivedEventArgs> messageReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                StandInRunner.Later(() => {
                    if (tokenReceived != null && Array.IndexOf(tokenReceived.GetInvocationList(), value) >= 0)
                        value(null, new TokenReceivedEventArgs(Token()));
                });
            }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add
            {
                string push = Environment.GetEnvironmentVariable("GAME_PUSH");
                if (messageReceived == null && !string.IsNullOrEmpty(push))
                {
                    string[] parts = push.Split(new[] { '|' }, 2);
                    StandInRunner.Later(() => DeliverMessage(parts[0], parts.Length > 1 ? parts[1] : null), 5);
                }
                messageReceived += value;
            }
            remove { messageReceived -= value; }
        }

        /// <summary>Stand-in: a push message arrives (title and body of its notification; data optional, null title or body allowed).</summary>
        public static void DeliverMessage(string title, string body, IDictionary<string, string> data = null)
        {
            FirebaseMessage message = new FirebaseMessage {
                Data = data ?? new Dictionary<string, string>(),
                Notification = title == null && body == null ? null : new FirebaseNotification { Title = title, Body = body }
            };
            Debug.Log("Firebase Messaging: message received \"" + title + "\"");
            messageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
        }

        internal static void ResetStandIn()
        {
            tokenReceived = null;
            messageReceived = null;
        }

        static string Token()
        {
            string path = Path.Combine(Application.persistentDataPath, "firebase_messaging_token.txt");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Convert.ToBase64String(RandomNumberGenerator.GetBytes(108)).Replace('+', '-').Replace('/', '_'));
            }
            return File.ReadAllText(path);
        }
    }
}
