// Stand-in for Firebase Invites (Firebase.Invites): SendInviteAsync logs the invite and gives it a
// generated invitation id (no contact picker, one recipient). A received invite comes from DeliverInvite
// (a stand-in method for the host and tests): one delivered before the game subscribes is raised as the
// start-up invite on a later frame, otherwise InviteNotReceived is raised once at start-up; an invite
// delivered later is raised at once. The setting GAME_INVITE is a deep link the game was opened with: it is
// delivered when the game subscribes (so raised as the start-up invite). After start-up, a link that is not an absolute URI raises ErrorReceived.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Invites
{
    public class Invite
    {
        public string TitleText { get; set; }
        public string MessageText { get; set; }
        public string CallToActionText { get; set; }
        public Uri DeepLinkUrl { get; set; }
    }

    public class SendInviteResult
    {
        public IEnumerable<string> InvitationIds { get; internal set; }
    }

    public class InviteReceivedEventArgs : EventArgs
    {
        public string InvitationId { get; internal set; }
        public Uri DeepLink { get; internal set; }
    }

    public class InviteErrorReceivedEventArgs : EventArgs
    {
        public string ErrorMessage { get; internal set; }
    }

    public static class FirebaseInvites
    {
        static EventHandler<InviteReceivedEventArgs> inviteReceived;
        static EventHandler<EventArgs> inviteNotReceived;
        static EventHandler<InviteErrorReceivedEventArgs> errorReceived;
        static bool startupScheduled, started;
        static InviteReceivedEventArgs startupInvite;
        static readonly HashSet<string> receivedIds = new HashSet<string>();

        public static event EventHandler<InviteReceivedEventArgs> InviteReceived
        {
            add { inviteReceived += value; ScheduleStartup(); }
            remove { inviteReceived -= value; }
        }

        public static event EventHandler<EventArgs> InviteNotReceived
        {
            add { inviteNotReceived += value; ScheduleStartup(); }
            remove { inviteNotReceived -= value; }
        }

        public static event EventHandler<InviteErrorReceivedEventArgs> ErrorReceived
        {
            add { errorReceived += value; ScheduleStartup(); }
            remove { errorReceived -= value; }
        }

        public static Task<SendInviteResult> SendInviteAsync(Invite invite)
        {
            if (invite == null || string.IsNullOrEmpty(invite.TitleText) || string.IsNullOrEmpty(invite.MessageText))
                return Task.FromException<SendInviteResult>(new FirebaseException("An invite needs a title and a message."));
            string id = NewId();
            Debug.Log("Firebase Invites: sent \"" + invite.TitleText + "\" / \"" + invite.MessageText + "\" [" +
                      invite.CallToActionText + "] " + invite.DeepLinkUrl + " as " + id);
            return Task.FromResult(new SendInviteResult { InvitationIds = new List<string> { id } });
        }

        public static Task ConvertInvitationAsync(string invitationId)
        {
            lock (receivedIds)
            {
                if (invitationId == null || !receivedIds.Remove(invitationId))
                    return Task.FromException(new FirebaseException("Unknown invitation id: " + invitationId));
            }
            Debug.Log("Firebase Invites: converted " + invitationId);
            return Task.CompletedTask;
        }

        /// <summary>Stand-in: the player opens an invite with this deep link (a new invitation id unless given).</summary>
        public static void DeliverInvite(string deepLink, string invitationId = null)
        {
            Uri uri;
            if (!Uri.TryCreate(deepLink, UriKind.Absolute, out uri))
            {
                Debug.Log("Firebase Invites: cannot read the link " + deepLink);
                if (started) errorReceived?.Invoke(null, new InviteErrorReceivedEventArgs { ErrorMessage = "Invalid deep link: " + deepLink });
                return;
            }
            InviteReceivedEventArgs args = new InviteReceivedEventArgs { InvitationId = invitationId ?? NewId(), DeepLink = uri };
            lock (receivedIds) receivedIds.Add(args.InvitationId);
            if (started)
                inviteReceived?.Invoke(null, args);
            else
                startupInvite = args;
        }

        static void ScheduleStartup()
        {
            if (startupScheduled) return;
            startupScheduled = true;
            string link = Environment.GetEnvironmentVariable("GAME_INVITE");
            if (!string.IsNullOrEmpty(link))
                DeliverInvite(link);
            StandInRunner.Later(() => {
                started = true;
                if (startupInvite != null)
                    inviteReceived?.Invoke(null, startupInvite);
                else
                    inviteNotReceived?.Invoke(null, EventArgs.Empty);
                startupInvite = null;
            });
        }

        internal static void ResetStandIn()
        {
            inviteReceived = null;
            inviteNotReceived = null;
            errorReceived = null;
            startupScheduled = started = false;
            startupInvite = null;
            lock (receivedIds) receivedIds.Clear();
        }

        static string NewId()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }
    }
}
