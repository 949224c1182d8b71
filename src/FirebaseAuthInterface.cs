using UnityEngine;
using Firebase.Auth;
using Firebase.Extensions;

/// <summary>
/// Signs the player in to Firebase with a mail and password (the menu's mail dialog), as
/// GooglePlayInterface does with Play Games, and keeps the access token both of them set.
/// </summary>
public class FirebaseAuthInterface
{
	public static FirebaseAuthInterface instance = new FirebaseAuthInterface();

	/// <summary>
	/// Empty until a sign-in succeeds; GooglePlayInterface.Authenticated() tests it.
	/// </summary>
	public static string googleAccessToken;

	public void SignInWithGoogleAccount(string mail, string password, DialogUI dialogUIWait = null)
	{
		FirebaseAuth auth = FirebaseAuth.DefaultInstance;

		// The continuations touch the engine (the user, the dialog), so they run on its thread.
		auth.SignInWithEmailAndPasswordAsync(mail, password).ContinueWithOnMainThread(task => {
			if (task.IsCanceled) {
				Debug.LogError("SignInWithEmailAndPasswordAsync was canceled.");
				DYM_Dialog.SendLater("Sign in cancelled", DYM_Dialog.TYPE.MESSAGE);
				dialogUIWait?.Close();
				return;
			}
			if (task.IsFaulted) {
				Debug.LogError("SignInWithEmailAndPasswordAsync encountered an error: " + task.Exception);
				DYM_Dialog.SendLater("Failed to sign in", DYM_Dialog.TYPE.MESSAGE);
				dialogUIWait?.Close();
				return;
			}
			FirebaseUser newUser = task.Result;
			Debug.LogFormat("User signed in successfully: {0} ({1})", newUser.DisplayName, newUser.UserId);

			Data.user.SetGoogleID(newUser.UserId);
			newUser.TokenAsync(false).ContinueWithOnMainThread(tokenTask => {
				googleAccessToken = tokenTask.Result;
				Debug.Log("User token received");

				dialogUIWait?.Close();
			});
		});
	}
}
