using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Firebase;
using Firebase.Auth;
using Firebase.Messaging;
using Firebase.Invites;

using Facebook.Unity;

using UnityEngine;


public class PushInterface : MonoBehaviour
{
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_IPHONE
	private const bool debug = true;
	public static PushInterface instance = null;
	public enum STATUS
	{
		WAITING,
		READY
	};

	public static string urlScheme;
	public static STATUS status = STATUS.WAITING;
	public float timeOutGetPushToken = float.MaxValue;

	private void Awake()
	{
		if (PushInterface.instance != null)
		{
			Debug.LogError("Not a null singleton!");
		}
		PushInterface.instance = this; 

		Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
		Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
		Debug.Log("Awake PushInterface Done");
	}

	public void Start()
	{
		Firebase.Invites.FirebaseInvites.InviteReceived += OnInviteReceived;
		Firebase.Invites.FirebaseInvites.InviteNotReceived += OnInviteNotReceived;
		Firebase.Invites.FirebaseInvites.ErrorReceived += OnErrorReceived;
		timeOutGetPushToken = Time.time + 3.0f;
		Debug.Log("Start PushInterface Done");
	}

	void Update()
	{
		if (urlScheme != null)
		{
			Debug.Log("Url Scheme : " + urlScheme);
			if (Data.user != null)
			{
				DYM_Monster monster = Data.user.FindMonster(urlScheme);
				if (monster == null)
				{
					monster = new DYM_Monster(urlScheme);
				}
				Debug.Log("Adding Monster " + monster.id);
				Data.user.AddMonster(monster);
				urlScheme = null;
			}
		}
	}

	public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
	{
		UnityEngine.Debug.Log("Received Registration Token: " + token.Token);

		Data.user.pushToken = token.Token;
		status = STATUS.READY;
	}


	public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
	{
		if (e.Message == null)
		{
			UnityEngine.Debug.Log("e.Message NULL");
			return;
		}
		UnityEngine.Debug.Log("Data.Count '" + e.Message.Data.Count + "'");
		foreach (KeyValuePair<string, string> keyValuePair in e.Message.Data)
		{
			UnityEngine.Debug.Log("Dictionary[" + keyValuePair.Key + "]=" + keyValuePair.Value + "");
		}
		
		if (e.Message.Notification == null)
		{
			UnityEngine.Debug.Log("e.Message.Notification NULL");
			return;
		}

		UnityEngine.Debug.Log("Received a new message Title : " + e.Message.Notification.Title);
		UnityEngine.Debug.Log("Received a new message Body : " + e.Message.Notification.Body);
		string title = e.Message.Notification.Title;
		string body = e.Message.Notification.Body;
		if (string.IsNullOrEmpty(title)) {
			DYM_Dialog.SendLater(body, DYM_Dialog.TYPE.MESSAGE);
		} else {
			DYM_Dialog.SendLater(title + ": " + body, DYM_Dialog.TYPE.MESSAGE);
		}
		AndroidNativeFunctions.ShowToast(string.IsNullOrEmpty(title) ? body : title);
	}

	private void OnInviteReceived(object sender, InviteReceivedEventArgs e)
	{
		UnityEngine.Debug.Log("OnInviteReceived");
		if (e.InvitationId != string.Empty)
		{
			Firebase.Invites.FirebaseInvites.ConvertInvitationAsync(e.InvitationId).ContinueWith(HandleConversionResult);
		}
		if (e.DeepLink.ToString() != string.Empty)
		{
			UnityEngine.Debug.Log("e.DeepLink = " + e.DeepLink);
			UnityEngine.Debug.Log("e.DeepLink.Scheme = " + e.DeepLink.Scheme);
			UnityEngine.Debug.Log("e.DeepLink.LocalPath = " + e.DeepLink.LocalPath);
			UnityEngine.Debug.Log("e.DeepLink.AbsolutePath = " + e.DeepLink.AbsolutePath);
			if (e.DeepLink.LocalPath.Length == 17)
			{
				urlScheme = e.DeepLink.LocalPath.Substring(1);
			}
		}
	}

	private void OnInviteNotReceived(object sender, EventArgs e)
	{
		UnityEngine.Debug.Log("No Invite or Deep Link received on start up");
	}

	private void OnErrorReceived(object sender, InviteErrorReceivedEventArgs e)
	{
		UnityEngine.Debug.LogError("Error occurred received the invite: " + e.ErrorMessage);
	}

	private void HandleConversionResult(Task convertTask)
	{
		if (convertTask.IsCanceled)
		{
			Debug.Log("Conversion canceled.");
		}
		else if (convertTask.IsFaulted)
		{
			Debug.Log("Conversion encountered an error:");
			Debug.Log(convertTask.Exception.ToString());
		}
		else if (convertTask.IsCompleted)
		{
			Debug.Log("Conversion completed successfully!");
			Debug.Log("ConvertInvitation: Successfully converted invitation");
		}
	}
	public void SendInvite(DYM_Monster monster)
	{
		string title = Local.Get("Check out my monster on Draw Your Monster!");
		string message = Local.Get("I draw a wonderful monster named %s try it now", "\""+monster.name+"\"");
		Invite invite = new Firebase.Invites.Invite
		{
			TitleText = title,
			MessageText = message,
			CallToActionText = Local.Get("PLAY!"),
			DeepLinkUrl = new Uri("https://invite.example/"+monster.id)
		};
		
		Debug.Log("Scheme = " + "https://invite.example/" + monster.id);
		FirebaseInvites.SendInviteAsync(invite).ContinueWith(HandleSentInvite);
	}

	private void HandleSentInvite(Task<SendInviteResult> sendTask)
	{
		if (sendTask.IsCanceled)
		{
			Debug.Log("Invitation canceled.");
		}
		else if (sendTask.IsFaulted)
		{
			Debug.Log("Invitation encountered an error:");
			Debug.Log(sendTask.Exception.ToString());
		}
		else if (sendTask.IsCompleted)
		{
			Debug.Log("SendInvite: " + new List<string>(sendTask.Result.InvitationIds).Count + " invites sent successfully.");
			foreach (string invitationId in sendTask.Result.InvitationIds)
			{
				Debug.Log("SendInvite: Invite code: " + invitationId);
			}
		}
	}
#endif
}
