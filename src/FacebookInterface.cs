/*
 * Drives the Facebook SDK life cycle and the social data built on it. Update waits in START until
 * GooglePlayInterface reports authentication, then InitFacebook moves status to INITIALISING and
 * on to INITIALIZED or CANNOT_INITIALIZE. When a user is logged in, GetFriendsID fetches the
 * friend list and stores it on Data.user. If the list changed, it pushes the user through
 * GoogleCloudInterface before LeaderboardService downloads scores. Login records the Facebook ID
 * and logs a Firebase login event, then runs the same friends fetch. Profile picture and
 * first-name queries either store their result here and on Data.user, or pass it to a caller's
 * callback. StateMenu's Facebook loading effect is switched on when a friends fetch starts and off
 * on its failure paths.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using Firebase.Analytics;
using System;

public class FacebookInterface : MonoBehaviour {
#region CALLBACKS
    public delegate void BoolCallback(bool success);
    public delegate void StringCallback(string callString);
    public delegate void TextureCallback(Texture2D texture);
    public delegate void ListStringCallback(List<string> callListString);
#endregion

    /// <summary>
    /// Only Awake sets START, and Update acts only in START, so CANNOT_INITIALIZE is never left
    /// again.
    /// </summary>
    public enum STATUS
    {
        START,
        INITIALISING,
        INITIALIZED,
        CANNOT_INITIALIZE,
        COUNT
    };

    const bool debug = true;
    public static FacebookInterface instance {
        get {
            return _instance;
        }
    }
    public STATUS status { get; private set; }
    public Texture2D profilePic { get; private set; }
    public string username { get; private set; }
    public bool LoggedIn { get { return FB.IsLoggedIn; } }
    public bool IsInitialized { get { return FB.IsInitialized; } }
    static FacebookInterface _instance;
    /// <summary>
    /// The first instance keeps the static reference, but every instance still runs its own Update.
    /// </summary>
    void Awake() {
        status = STATUS.START;
        if(_instance == null)
            _instance = this;
    }
    void Update() {
        // Polled every frame; InitFacebook moves status out of START on both branches, so it runs
        // once.
        if(status == STATUS.START) {
            if(GooglePlayInterface.Authenticated()) {
                InitFacebook();
            }
        }
    }

    void InitFacebook() {
        // When the SDK is already initialized, this skips FB.Init and goes straight to the friends
        // fetch. That fetch returns early and hides the loading effect if nobody is logged in.
        if (!FB.IsInitialized) {
            Debug.Log("FB Not Initialized : FB.Init()");
            status = STATUS.INITIALISING;
            FB.Init(InitCallback, OnHideUnity);
        } else {
            Debug.Log("FB Already Initialized : FB.ActivateApp()");
            status = STATUS.INITIALIZED;
            FB.ActivateApp();
            GetFriendsID();
        }
    }

    /// <summary>
    /// Runs after FB.Init completes. Either way it ends by refreshing the menu's Facebook button.
    /// </summary>
    void InitCallback() {
        Debug.Log("FB InitCallback");
        if (FB.IsInitialized) {
            Debug.Log("FB Init Callback : Initialized");
            status = STATUS.INITIALIZED;
            FB.ActivateApp();
            if (FB.IsLoggedIn) { //already logged
                GetFriendsID();
            } else {
                Debug.Log("Wait to log in");
            }
        } else {
            status = STATUS.CANNOT_INITIALIZE;
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
        // The menu refreshes its Facebook button only when it is the running state.
        StateMachine.GetProcess<StateMenu>()?.RefreshFB();
    }

    private void OnHideUnity(bool isGameShown) {
        // While the SDK hides the game, timeScale 0 freezes time-based updates; 1 restores normal
        // speed.
        if (!isGameShown) {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        } else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

#region LOGIN/OUT

    public void LoginFB() {
        Debug.Log("LoginFB()");
        if(FB.IsLoggedIn) {
            Debug.LogError("Facebook: already logged in");
            return;
        }
        var perms = new List<string>(){"public_profile", "user_friends"};
        // Both read permissions are requested together; the outcome arrives in AuthCallback.
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }

    void AuthCallback(ILoginResult result) {
        // Branches on FB.IsLoggedIn, not on result fields, so a cancel and an error both take the
        // else path.
        if (FB.IsLoggedIn) {
            Debug.Log("AuthCallback - FB.IsLoggedIn");
            AccessToken aToken = AccessToken.CurrentAccessToken;
            Debug.Log(aToken.UserId);
            foreach (string perm in aToken.Permissions) {
                Debug.Log(perm);
            }

            //check that the user has the same ID on facebook
            if(!string.IsNullOrEmpty(Data.user.idFB) && !Data.user.idFB.Equals(aToken.UserId)) {
                // Runs only when an ID is already stored and differs; on a first login the stored
                // ID is empty and the new one is simply recorded.
                DYM_Dialog.SendLater("Oh, It seems that your Facebook Account have changed!");
                // Drops the cached scores of the previous account.
                LeaderboardService.instance.userScores = null;
            }
                
            Data.user.SetFacebookID(aToken.UserId);
            FirebaseAnalytics.LogEvent(
                FirebaseAnalytics.EventLogin,
                FirebaseAnalytics.ParameterSource,
                "Facebook"
                );
            GetFriendsID();
        } else {
            Debug.Log("User cancelled login " + result.Error);
            // With Game.debug set, the raw SDK error is shown; otherwise a fixed message is shown.
            if(Game.debug) DYM_Dialog.Send(result.Error);
            else         DYM_Dialog.Send("Oops! Facebook did not respond, please try again later.");
            
            StateMenu state = StateMachine.GetProcess<StateMenu>();
            if (state != null) state.loadingEffectFacebook.SetActive(false);
            LeaderboardService.RefreshRequest();
        }
    }

    /// <summary>
    /// Only logs. Callers still check the result themselves, so an error result that is not null
    /// still reaches their code.
    /// </summary>
    private void HandleResult(IResult result) {
        if (result == null) {
            Debug.LogError("Null Response\n");
            return;
        }

        if (!string.IsNullOrEmpty(result.Error)) {
            Debug.LogError("Error Response:\n" + result.Error);
        } else if (result.Cancelled) {
            Debug.LogError("Cancelled Response:\n" + result.RawResult);
        }
    }

    public void LogoutFB() {
        Debug.Log("LogoutFB()");
        FB.LogOut();
    }
#endregion

#region PROFILE
    public void GetProfilePic() {
        Debug.Log("GetProfilePic");
        if(!FB.IsInitialized || !FB.IsLoggedIn) {
            Debug.LogWarning("Should not try to get profile pic when user is not logged in.");
        }
        // On any non-null result the texture is stored. If a score entry exists for the player,
        // the texture is copied into it and a leaderboard refresh is requested.
        FB.API("/me/picture", HttpMethod.GET, delegate (IGraphResult result) {
            HandleResult(result);
            if (result != null) {
                profilePic = result.Texture;
                if (LeaderboardService.instance.myScore != null) {
                    LeaderboardService.instance.myScore.profilePic = profilePic;
                    LeaderboardService.RefreshRequest();
                }
            } else {
                Debug.LogError("GetProfilePic() Failed");
            }
        });
    }
    /// <summary>
    /// Unlike the parameterless overload, this one returns when not initialized or logged out. The
    /// callback is not called then, nor when the result is null.
    /// </summary>
    public void GetProfilePic(string idFB, TextureCallback profilePicCallback) {
        if(profilePicCallback == null) {
            Debug.LogError("Get Profile Pic : Null callback");
            return;
        }
        Debug.Log("GetProfilePic with ID " + idFB);
        if (!FB.IsInitialized || !FB.IsLoggedIn) {
            Debug.LogWarning("Should not try to get profile pic when user is not logged in.");
            return;
        }
        FB.API("/" + idFB + "/picture", HttpMethod.GET, delegate (IGraphResult result) {
            HandleResult(result);
            if (result != null) {
                profilePicCallback(result.Texture);
            }
        });
    }
    /// <summary>
    /// Acts only on failure; on success it does nothing.
    /// </summary>
    void GetFriendsIDDone(bool success, string reason) {
        if(!success) {
            DYM_Dialog.Send(Game.debug ? reason : "Something went wrong with Facebook!");
            StateMenu state = StateMachine.GetProcess<StateMenu>();
            if (state == null) return;
            state.loadingEffectFacebook.SetActive(false);
        }
    }
    public void GetFriendsID() {
        if(!FB.IsInitialized || !FB.IsLoggedIn) {
            Debug.LogWarning("Should not try to get friends ID when user is not logged in.");
            StateMenu stateErr = StateMachine.GetProcess<StateMenu>();
            if (stateErr == null) return;
            stateErr.loadingEffectFacebook.SetActive(false);
            return;
        }

        StateMenu state = StateMachine.GetProcess<StateMenu>();
        if (state != null) state.loadingEffectFacebook.SetActive(true);

        Debug.Log("GetFriendsID()");
        FB.API("/me/friends", HttpMethod.GET, delegate (IGraphResult result) {
            HandleResult(result);
            // An empty raw result counts as failure, as does a null one.
            if (result == null || string.IsNullOrEmpty(result.RawResult)) {
                Debug.LogError("Get Friends ID : Raw result is null");
                GetFriendsIDDone(false, "Get Friends ID : Raw result is null");
                return;
            }
            FB_FriendsResponse fbResponse = FB_FriendsResponse.CreateFromJSON(result.RawResult);
            if (fbResponse == null || fbResponse.data == null) {
                Debug.LogError("Error parsing data json");
                GetFriendsIDDone(false, "Error parsing data json");
                return;
            }

            //check if friends are the same or not
            bool changeFriends = false;
            // Stored [a, b] against response [a, c]: the counts match, but c is not stored, so the
            // loop marks a change.
            if (Data.user.friendsFB.Count != fbResponse.data.Count) {
                changeFriends = true;
            } else {
                Debug.Log("Friends ID Callback : Count same " + Data.user.friendsFB.Count);
                foreach (FB_User friend in fbResponse.data) {
                    if (!Data.user.friendsFB.Contains(friend.id)) {
                        changeFriends = true;
                        break;
                    }
                }
                // Even with identical friends, a missing leaderboard cache forces the cloud
                // update.
                if (!LeaderboardService.instance.CacheExists()) {
                    //leaderboard cache doesn't exists so we need to update the user just to download the scores
                    changeFriends = true;
                }
            }

            if (changeFriends) {
                Debug.Log("changeFriends = " + changeFriends);
                // The stored list is replaced wholesale and saved locally before the cloud update
                // starts.
                Data.user.friendsFB.Clear();
                foreach (FB_User friend in fbResponse.data) {
                    Debug.Log("Friend " + friend.name + " : " + friend.id);
                    Data.user.friendsFB.Add(friend.id);
                }
                Data.user.Save();
                // The coroutine reports back through RetrieveResult, which downloads scores on
                // success.
                StartCoroutine(GoogleCloudInterface.instance.UpdateUser(Data.user, RetrieveResult));
            } else {
                // An unchanged list skips the cloud update and goes straight to downloading
                // scores.
                RetrieveResult(true, null);
            }
        });
    }

    /// <summary>
    /// Shared end point of both paths in GetFriendsID; failure reuses GetFriendsIDDone to show the
    /// dialog and stop the loading effect.
    /// </summary>
    void RetrieveResult(bool success, string reason) {
        if (success) {
            LeaderboardService.instance.DownloadScores();
        } else {
            GetFriendsIDDone(false, reason);
        }
    }

    public void GetUsername() {
        if(!FB.IsInitialized || !FB.IsLoggedIn) {
            Debug.LogWarning("Should not try to get user name when user is not logged in.");
        }
        Debug.Log("GetUsername()");
        // Asks the Graph API only for the first_name field of the logged-in user.
        FB.API("/me?fields=first_name", HttpMethod.GET, delegate (IGraphResult result) {
            HandleResult(result);
            // An error response (e.g. when logged out) has no "first_name" key and sets no name.
            if (result != null && result.ResultDictionary != null && result.ResultDictionary.ContainsKey("first_name")) {
                // The name is saved through the local-save flag and is not saved at once.
                username = (string)result.ResultDictionary["first_name"];
                Data.user.name = username;
                Data.user.localSaveRequest = true;
            }
        });
    }
    public void GetUsername(string idFB, StringCallback usernameCallback) {
        if(usernameCallback == null) {
            Debug.LogError("Null parameter");
            return;
        }
        if(!FB.IsInitialized || !FB.IsLoggedIn) {
            Debug.LogWarning("Should not try to get user name when user is not logged in.");
            return;
        }
        // For idFB "123" the path is "/123/?fields=first_name". The callback runs only when that
        // key is present.
        FB.API("/" + idFB + "/?fields=first_name", HttpMethod.GET, delegate (IGraphResult result) {
            HandleResult(result);
            if (result != null && result.ResultDictionary != null && result.ResultDictionary.ContainsKey("first_name")) {
                usernameCallback((string)result.ResultDictionary["first_name"]);
            }
        });
    }
#endregion
}
