/*
 * Signs the player in to Google Play Games and, through it, to Firebase, and wraps the leaderboard
 * and achievement calls. Start configures and activates the Play Games platform, then runs
 * SignInWithPlayGames, which exchanges the Play Games server auth code for a Firebase user. It
 * stores that user's token in FirebaseAuthInterface.googleAccessToken and the user ID in
 * Data.user. AuthenticateUser is a second sign-in path that skips Firebase and takes the Play
 * Games ID token directly. The static helpers rely on Start having activated the platform, and
 * IncrementAchievement acts only once Authenticated finds a token.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Firebase.Auth;
using Firebase.Analytics;
using Firebase.Extensions;

public class GooglePlayInterface : MonoBehaviour
{
	private const bool debug = true;
	
    //  -----------------------------------------------------------------------------
    //  attributes

	//  singleton
	private static GooglePlayInterface _instance;
	/// <summary>
	/// Set in Awake, so it is null until this component has awoken; if several instances exist, the
	/// last one to wake replaces the others.
	/// </summary>
	public static GooglePlayInterface instance {
		get{ return _instance;}
	}

	static Action<bool> qa;

    //  -----------------------------------------------------------------------------
    //  init and configuration


	private void Awake()
	{
		_instance = this;
	}
	
	void Start()
	{
		// Requests a server auth code (false means no forced refresh), which SignInWithPlayGames
		// later exchanges for a Firebase credential.
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.RequestServerAuthCode(false)
				.Build();
		
		// InitializeInstance must run before Activate; Activate routes Social.localUser and the
		// other Social calls to Play Games.
		PlayGamesPlatform.InitializeInstance( config );
		
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();

		// Authentication ...
		SignInWithPlayGames();
	}


    //  -----------------------------------------------------------------------------
    //  Firebase signin


	public void SignInWithPlayGames( DialogUI dialogUIWait = null )
	{
		// Chains three asynchronous steps: Play Games authentication, then Firebase sign-in with
		// the auth code, then the token fetch. Each exit from that chain closes the optional wait
		// dialog.
		FirebaseAuth auth = FirebaseAuth.DefaultInstance;
		
		Social.localUser.Authenticate ((bool success, string message) => {
			if (success) {
				String serverAuth = PlayGamesPlatform.Instance.GetServerAuthCode();
				// On the Play Games failure paths, messages are shown only when a dialog was
				// passed, so the sign-in run by Start fails without any message. The Firebase
				// failure paths below show their message either way.
				if (string.IsNullOrEmpty(serverAuth))
				{
					Debug.LogError("Sign in into Play Games Servcies but failed to get the auth code");	
					if (dialogUIWait != null) {
						DYM_Dialog.SendLater( 
							"Sign in into Play Games Servcies but failed to get the auth code",
							DYM_Dialog.TYPE.MESSAGE
						);
						dialogUIWait?.Close();			
					}
					return;
				}		
				Debug.Log("Auth code received");
				
				Credential credential = PlayGamesAuthProvider.GetCredential(serverAuth);
				// The continuations touch the engine (the user, the dialog), so they run on its thread.
				auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task => {
					// Canceled and faulted are checked first because reading task.Result on a task
					// that did not complete successfully throws.
					if (task.IsCanceled) {
						Debug.LogError("SignInWithCredentialAsync was canceled.");
						
						DYM_Dialog.SendLater( 
							"Sign in cancelled",
							DYM_Dialog.TYPE.MESSAGE
						);
						dialogUIWait?.Close();			
						return;
					}
					if (task.IsFaulted) {
						Debug.LogError("SignInWithCredentialAsync encountered an error: " + task.Exception);
						
						DYM_Dialog.SendLater( 
							"Failed to sign in",
							DYM_Dialog.TYPE.MESSAGE
						);
						dialogUIWait?.Close();			
						return;
					}	
					FirebaseUser newUser = task.Result; // Firebase user.	
					Debug.LogFormat("User signed in successfully: {0} ({1})", newUser.DisplayName, newUser.UserId);				
					// Records a standard login event with the source set to PlayGames.
					FirebaseAnalytics.LogEvent( FirebaseAnalytics.EventLogin,
							FirebaseAnalytics.ParameterSource, "PlayGames");
					
					// SET GOOGLE ID
					Data.user.SetGoogleID( newUser.UserId );					
					
					// Passing false returns the cached token unless it has expired; the dialog
					// closes only after the token request completes.
					newUser.TokenAsync(false).ContinueWithOnMainThread(tokenTask => {
						if (tokenTask.IsCanceled || tokenTask.IsFaulted) {
							Debug.LogError("TokenAsync failed: " + tokenTask.Exception);
							DYM_Dialog.SendLater("Failed to sign in", DYM_Dialog.TYPE.MESSAGE);
							dialogUIWait?.Close();
							return;
						}
						// This static token is what Authenticated tests before any achievement is
						// incremented.
						FirebaseAuthInterface.googleAccessToken = tokenTask.Result;
						Debug.Log("User token received");
						
						// close progress UI
						dialogUIWait?.Close();				
					});
				});
			} else {
				Debug.LogError("Failed to sign in into Play Games Servcies.");
				
				if (dialogUIWait != null) {
					DYM_Dialog.SendLater( 
						"Failed to sign in into Play Games Servcies.",
						DYM_Dialog.TYPE.MESSAGE
					);
					dialogUIWait?.Close();			
				}
			}	
        });
	}
	
	
    private void Setup()
    {
		AuthenticateUser();
    }


    /// <summary>
    /// Returns true when a token is already cached. Otherwise it falls back to the Play Games ID
    /// token and caches that as a side effect. It returns false only when both are empty.
    /// </summary>
    public static bool Authenticated()
    {
		if(string.IsNullOrEmpty(FirebaseAuthInterface.googleAccessToken)) {
			FirebaseAuthInterface.googleAccessToken = PlayGamesPlatform.Instance.GetIdToken();
			if(string.IsNullOrEmpty(FirebaseAuthInterface.googleAccessToken)) {
				return false;
			}
			
		}
		return true;
        
    }


	/// <summary>
	/// Unlike SignInWithPlayGames, this path does no Firebase sign-in. It removes the dialog by
	/// destroying its GameObject, and on failure it shows the message at once with Send.
	/// </summary>
	public void AuthenticateUser(DialogUI dialogUI = null)
	{
		Debug.Log("AuthenticateUser()");
		Social.localUser.Authenticate( (bool success, string message) =>  {
			if (success)
			{
				string log_str = "Username: " + Social.localUser.userName +
				                 "\nUser ID: " + Social.localUser.id +
				                 "\nIsUnderage: " + Social.localUser.underage;
				Debug.Log(log_str);

				// Overwrites any token cached by the Firebase path with the Play Games ID token,
				// which may be empty.
				FirebaseAuthInterface.googleAccessToken = PlayGamesPlatform.Instance.GetIdToken();
				Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>> googleAccessToken set=" + !string.IsNullOrEmpty(FirebaseAuthInterface.googleAccessToken) );
				Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>> googleIdToken=" + Social.localUser.id );	

				// Save user ID
				if( string.IsNullOrEmpty(Data.user.name) )
					Data.user.name = Social.localUser.userName;
				Data.user.SetGoogleID( Social.localUser.id );
				
				// close progress UI
				if (dialogUI != null) {
					Destroy(dialogUI.gameObject);
				}
							
			}
			else
			{
				Debug.LogError("AuthenticateUser() failed " + message);
				if (dialogUI != null) {
					Destroy(dialogUI.gameObject);

					// Nothing else to do, print error
					DYM_Dialog.Send("AuthenticateUser() failed " + message,
						DYM_Dialog.TYPE.MESSAGE);
				}
			}
		});
	}


    public static void ShowAchievementsScreen()
    {		
        Social.ShowAchievementsUI();
    }

    public static void ShowLeaderboardScreen()
    {
        // PostScore uses the same leaderboard ID, so both must change together.
        PlayGamesPlatform.Instance.ShowLeaderboardUI("CgkIhJz4m6sIEAIQAw");
    }

    public static void PostScore(int score)
    {
		Debug.Log("GooglePlayInterface.PostScore(" + score + ")");
		
        // Reports through the Social API routed to Play Games by Activate; the result is only
        // logged.
        Social.ReportScore(score, "CgkIhJz4m6sIEAIQAw", (bool success) => {
            Debug.Log("Post Score success : " + success);
        });
    }

    // Increments an existing Achievement by 1 progress
    public static void IncrementAchievement(Achievement.TYPE achievementType)
    {
        // Enum values without a case leave the ID empty and are rejected below with a warning.
        string achievementId = string.Empty;
        switch (achievementType)
        {
            case Achievement.TYPE.NB_KILL_MONSTERS:
                achievementId = "CgkIhJz4m6sIEAIQAQ";
                break;
            case Achievement.TYPE.NB_KILL_BOSS:
                achievementId = "CgkIhJz4m6sIEAIQBA";
                break;
            case Achievement.TYPE.ZONE_ACCESS:
                achievementId = "CgkIhJz4m6sIEAIQBQ";
                break;
            case Achievement.TYPE.NB_CREATED_MONSTERS:
                achievementId = "CgkIhJz4m6sIEAIQBg";
                break;
            case Achievement.TYPE.NB_TOTAL_TAP:
                achievementId = "CgkIhJz4m6sIEAIQBw";
                break;
            case Achievement.TYPE.NB_EQUIPMENTS:
                achievementId = "CgkIhJz4m6sIEAIQCA";
                break;
            case Achievement.TYPE.NB_POWERS:
                achievementId = "CgkIhJz4m6sIEAIQCQ";
                break;
            case Achievement.TYPE.NB_CHESTS:
                achievementId = "CgkIhJz4m6sIEAIQCg";
                break;
            case Achievement.TYPE.NB_FUSION:
                achievementId = "CgkIhJz4m6sIEAIQCw";
                break;
            case Achievement.TYPE.NB_PRESTIGES:
                achievementId = "CgkIhJz4m6sIEAIQDA";
                break;
			case Achievement.TYPE.NB_LEGENDARY_FOUND:
				achievementId = "CgkIhJz4m6sIEAIQDQ";
				break;
			case Achievement.TYPE.NB_PLAYED_DAYS:
				achievementId = "CgkIhJz4m6sIEAIQDg";
				break;
            default:
                break;
        }
        if (string.IsNullOrEmpty(achievementId))
        {
            Debug.LogWarning("Achievement ID invalid");
            return;
        }
        Debug.Log("Increment Achievement " + achievementId + " / " + achievementType);

		// When Authenticated is false, the increment is skipped without a message. Exceptions from
		// the platform are caught and logged so they do not reach the calling game code.
		try
		{
			if (Authenticated())
			{
				// Adds one step of progress; the callback captures achievementId only for logging.
				PlayGamesPlatform.Instance.IncrementAchievement(achievementId, 1, (bool success) => {
					Debug.Log("Increment ID " + achievementId + " success ? : " + success);
				});
			}
		}
		catch(Exception e)
		{
            Debug.Log("Failed IncrementAchievement: " + e);
		}
		
    }


}
