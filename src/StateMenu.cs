/*
 * Main menu: shows the version and build date, bounces the title, and lets the user browse their
 * monsters in a carousel whose index is saved in PlayerPrefs under "SMI". Init reloads monsters
 * and builds the view, and Update polls downloads, leaderboard refresh requests and taps.
 * RefreshMonster animates monsters in and out and manages the Play and add buttons. RefreshFB
 * rebuilds the leaderboard cells. Exit closes the leaderboard and saves the carousel index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StateMenu : StateProcess
{
	public Text text_version;

	public Text text_date;

	public GameObject titleDraw;

	public GameObject titleYour;

	public GameObject titleMonster;

	public GameObject newSuccess;

	public GameObject buttonAddMonster;

	public GameObject loadingEffectFacebook;

	public GameObject sectionPowers;

	public GameObject gems;

	public Text text_gems;

	public ScoreCell scoreCellPrefab;

	public RectTransform scoresRectParent;

	public GameObject panelLeaderboard;

	private DYM_Monster monster;

	/// <summary>
	/// Ranges from 0 to the monster count. The count itself is an extra slot that shows the
	/// add-monster button.
	/// </summary>
	private int selectedMonsterIndex;

	public Image buttonPlay;

	public Transform monsterStartPos;

	/// <summary>
	/// Chooses which way outgoing and incoming monsters slide.
	/// </summary>
	private bool originDirectionRight = true;

	private FightAnimator fightAnimator;

	public Image leftArrow;

	public Image rightArrow;

	public GameObject facebookButton;

	public GameObject facebookButtonDeco;

	public GameObject loadingEffectUser;

	public GameObject dialogLoginMail;

	public InputField inputFieldMail;

	public InputField inputFieldPassword;

	/// <summary>
	/// Time of the last Google Play sign-in attempt, used for a 5-second throttle.
	/// </summary>
	public float previousSignIn;

	public Text textMonsterName;

	public override void Init()
	{
		this.text_version.text = CurrentBundleVersion.version;
		this.text_date.text = CurrentBundleVersion.compileTime;
		this.selectedMonsterIndex = PlayerPrefs.GetInt("SMI", 0);
		// Random durations make the three title words bounce out of step.
		iTween.PunchScale(this.titleDraw, Vector3.one * 0.5f, UnityEngine.Random.Range(0.5f, 1.5f));
		iTween.PunchScale(this.titleYour, Vector3.one * 0.5f, UnityEngine.Random.Range(0.5f, 1.5f));
		iTween.PunchScale(this.titleMonster, Vector3.one * 0.5f, UnityEngine.Random.Range(0.5f, 1.5f));
		if (DailyReward.instance != null)
		{
			DailyReward.instance.gameObject.SetActive(false);
		}
		BackgroundService.instance.SetBackground(0, 0.5f, 2f);
		this.RefreshFB();
		this.sectionPowers.SetActive(false);
		this.loadingEffectUser.SetActive(false);
		this.loadingEffectFacebook.SetActive(false);
		// Reloads before RefreshMonster so the count and index checks see current data.
		Data.user.ForceReloadMonsters();
		this.RefreshMonster();
		this.RefreshGems(false);
		Player.currentPlayer = null;
		this.newSuccess.SetActive(AchievementService.instance.HasSuccessReady());
	}

	public void OnClickShowLeaderboard()
	{
		GooglePlayInterface.ShowLeaderboardScreen();
	}

	public override void Exit()
	{
		this.panelLeaderboard.GetComponent<LeaderboardUI>().OnClickOpenClose(false);
		PlayerPrefs.SetInt("SMI", this.selectedMonsterIndex);
	}

	public void OnClick_Close()
	{
		Application.Quit();
	}

	public void OnClick_Credits()
	{
		StateMachine.SetState(typeof(StateCredits));
	}

	public void OnClick_Settings()
	{
		StateMachine.SetState(typeof(StateSettings));
	}

	public void OnClick_Success()
	{
		StateMachine.SetState(typeof(StateSuccess));
	}

	public void OnClick_Play()
	{
		// A monster with no object and download progress at -1 or below is treated as invalid, so
		// removal is offered instead of opening it.
		if (this.monster.gameObject == null && this.monster.downloadProgress <= -1f)
		{
			DYM_Dialog.Send("Remove Monster?", DYM_Dialog.TYPE.YES_NO, this.RemoveMonster);
		}
		else
		{
			StateMachine.SetState(typeof(StateDetailMonster), this.monster);
		}
	}

	private void RemoveMonster()
	{
		if (this.monster != null)
		{
			Data.user.RemoveMonster(this.monster);
		}
		this.RefreshMonster();
	}

	public void OnClickMail_OK()
	{
		this.dialogLoginMail.SetActive(false);
		DialogUI dialog = DYM_Dialog.Send("Authenticate with Google Account.", DYM_Dialog.TYPE.WAIT);
		FirebaseAuthInterface.instance.SignInWithGoogleAccount(this.inputFieldMail.text, this.inputFieldPassword.text, dialog);
	}

	public void OnClick_FB()
	{
		// Checks run in order: Google Play authentication first, then Facebook initialisation,
		// then Facebook login state.
		if (!GooglePlayInterface.Authenticated())
		{
			// Example: if the last attempt was at t=10, a click at 13 shows the message and a
			// click at 16 tries again.
			if (Time.time - this.previousSignIn > 5f)
			{
				this.previousSignIn = Time.time;
				DialogUI dialog = DYM_Dialog.Send("Try to sign in with Google Play. Please wait...", DYM_Dialog.TYPE.WAIT);
				GooglePlayInterface.instance.SignInWithPlayGames(dialog);
			}
			else
			{
				DYM_Dialog.Send("Google Play is not initialized yet. Please try again in a moment.", DYM_Dialog.TYPE.MESSAGE);
			}
		}
		else if (!FacebookInterface.instance.IsInitialized)
		{
			DYM_Dialog.Send("Facebook is not initialized yet. Please try again in a moment.", DYM_Dialog.TYPE.MESSAGE);
		}
		else if (!FacebookInterface.instance.LoggedIn)
		{
			DYM_Dialog.Send("Do you want to login with Facebook?", DYM_Dialog.TYPE.YES_NO, this.OnClick_YesLoginFB);
		}
		else
		{
			DYM_Dialog.Send("Do you want to logout from Facebook?", DYM_Dialog.TYPE.YES_NO, this.LogoutFB);
		}
	}

	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
		if (InputInterface.ClicDown() && this.fightAnimator != null)
		{
			this.fightAnimator.PlayRandomAttack();
		}
		if (LeaderboardService.instance != null && LeaderboardService.RefreshRequiert())
		{
			this.RefreshFB();
		}
		// While the monster's object is missing, progress at -1 or below shows INVALID and lower
		// values show a percentage. Reaching 1 lets RefreshMonster generate it.
		if (this.monster != null && this.monster.gameObject == null)
		{
			if (this.monster.downloadProgress < 1f)
			{
				if (this.monster.downloadProgress <= -1f)
				{
					this.textMonsterName.text = "INVALID " + this.monster.id;
				}
				else
				{
					this.textMonsterName.text = this.monster.downloadProgress.ToString("0%");
					this.loadingEffectUser.SetActive(true);
				}
			}
			else
			{
				this.RefreshMonster();
			}
		}
	}

	public void RefreshFB()
	{
		// Clears the old cells before building new ones.
		foreach (Transform oldCell in this.scoresRectParent)
		{
			UnityEngine.Object.Destroy(oldCell.gameObject);
		}
		this.facebookButtonDeco.SetActive(!FacebookInterface.instance.IsInitialized);
		this.facebookButton.SetActive(!FacebookInterface.instance.LoggedIn);
		if (LeaderboardService.instance.userScores == null || LeaderboardService.instance.userScores.scores.Count == 0)
		{
			Debug.Log("RefreshFB() => No Scores :'(");
			LeaderboardUI.instance.ActivateScroll(false);
		}
		else
		{
			if (LeaderboardService.instance.userScores != null)
			{
				foreach (JSON_Score score in LeaderboardService.instance.userScores.scores)
				{
					// Raises the local user's entry to their local maxZone, so the list shows at
					// least that value.
					if (score.idFB == Data.user.idFB && score.maxZone < Data.user.maxZone)
					{
						score.maxZone = Data.user.maxZone;
					}
					// Only entries with a profile picture get a cell.
					if (score.profilePic != null)
					{
						ScoreCell scoreCell = UnityEngine.Object.Instantiate<ScoreCell>(this.scoreCellPrefab, this.scoresRectParent);
						scoreCell.Set(score);
					}
				}
				// Scrolling is enabled above four scores, counting entries that got no cell.
				LeaderboardUI.instance.ActivateScroll(LeaderboardService.instance.userScores.scores.Count > 4);
			}
		}
	}

	private void OnClick_YesLoginFB()
	{
		if (!FacebookInterface.instance.LoggedIn)
		{
			this.facebookButton.SetActive(false);
			this.loadingEffectFacebook.SetActive(true);
			FacebookInterface.instance.LoginFB();
		}
	}

	public void OnClick_NextMonster()
	{
		// Allows moving one past the last monster onto the add slot.
		if (this.selectedMonsterIndex < Data.user.GetNumberOfMonsters())
		{
			this.originDirectionRight = false;
			this.selectedMonsterIndex++;
			this.RefreshMonster();
		}
	}

	private void RefreshGems(bool show)
	{
		if (show)
		{
			this.gems.SetActive(true);
			this.text_gems.text = Data.user.gems.ToString();
		}
		else
		{
			this.gems.SetActive(false);
		}
	}

	public void OnClick_AddMonster()
	{
		StateMachine.SetState(typeof(StateSelectCreationMethod));
	}

	public void OnClick_PreviousMonster()
	{
		if (this.selectedMonsterIndex > 0)
		{
			this.originDirectionRight = true;
			this.selectedMonsterIndex--;
			this.RefreshMonster();
		}
	}

	private void LogoutFB()
	{
		FacebookInterface.instance.LogoutFB();
		this.RefreshFB();
	}

	public void RefreshMonster()
	{
		foreach (Transform child in this.monsterStartPos)
		{
			GameObject oldMonster = child.gameObject;
			// Old monsters slide 4.5 units toward the chosen side and are destroyed when the 0.5 s
			// move ends.
			iTween.MoveTo(oldMonster, oldMonster.transform.position + (this.originDirectionRight ? Vector3.right : Vector3.left) * 4.5f, 0.5f);
			UnityEngine.Object.Destroy(oldMonster, 0.5f);
		}
		// Resets the index when monsters were removed since it was saved.
		if (this.selectedMonsterIndex > Data.user.GetNumberOfMonsters())
		{
			this.selectedMonsterIndex = 0;
		}
		if (this.selectedMonsterIndex == 0)
		{
			this.leftArrow.color = new Color(1f, 1f, 1f, 0.3f);
		}
		else
		{
			this.leftArrow.color = Color.white;
		}
		if (this.selectedMonsterIndex >= Data.user.GetNumberOfMonsters())
		{
			this.monster = null;
			this.buttonAddMonster.SetActive(true);
			this.buttonPlay.color = new Color(1f, 1f, 1f, 0.3f);
			this.buttonPlay.GetComponent<Button>().interactable = false;
			this.rightArrow.color = new Color(1f, 1f, 1f, 0.3f);
			this.textMonsterName.gameObject.SetActive(false);
			this.fightAnimator = null;
		}
		else
		{
			this.monster = Data.user.GetMonster(this.selectedMonsterIndex);
			this.buttonAddMonster.SetActive(false);
			this.rightArrow.color = Color.white;
			this.buttonPlay.GetComponent<Button>().interactable = true;
			this.textMonsterName.gameObject.SetActive(true);
			// A monster without a body that is not downloading starts its download and stops here.
			// Update later calls RefreshMonster again when progress reaches 1.
			if (this.monster.body == null && this.monster.downloadProgress <= 0f)
			{
				this.monster.Download(true);
				return;
			}
			this.textMonsterName.text = this.monster.name + "\nZone " + this.monster.maxZone;
			this.buttonPlay.color = Color.white;
			GameObject monsterObject = this.monster.Generate();
			if (monsterObject != null)
			{
				monsterObject.transform.SetParent(this.monsterStartPos, false);
				monsterObject.transform.localPosition = Vector3.zero;
				this.fightAnimator = monsterObject.GetComponent<FightAnimator>();
				if (this.monster.body.IsSkinned())
				{
					// Skinned monsters slide in from 5 units away, others from 50.
					iTween.MoveFrom(monsterObject, monsterObject.transform.position + (this.originDirectionRight ? Vector3.left : Vector3.right) * 5f, 0.5f);
				}
				else
				{
					iTween.MoveFrom(monsterObject, monsterObject.transform.position + (this.originDirectionRight ? Vector3.left : Vector3.right) * 50f, 0.5f);
				}
				this.loadingEffectUser.SetActive(false);
			}
		}
	}
}
