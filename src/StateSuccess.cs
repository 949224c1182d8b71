using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Achievements, opened from the menu: one line per achievement of AchievementService, in its list
/// order. A reached step whose reward is not taken yet is claimed for its gems.
/// </summary>
public class StateSuccess : StateProcess
{
	public RectTransform content;

	public Text prefabTextAchievement;

	public Text textGems;

	public override void Init()
	{
		BackgroundService.instance.SetBackground(0, 0.5f, 2f);
		this.Refresh();
	}

	public override void Exit()
	{
	}

	private void Refresh()
	{
		foreach (Transform child in this.content)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		foreach (Achievement.TYPE type in Enum.GetValues(typeof(Achievement.TYPE)))
		{
			Achievement achievement = AchievementService.instance.GetAchievement(type);
			Text text = UnityEngine.Object.Instantiate<Text>(this.prefabTextAchievement, this.content);
			string line = Local.Get(type.ToString()) + " : " + achievement.value;
			if (achievement.step < achievement.steps.Length - 1)
			{
				line += " / " + achievement.GetStep(achievement.step + 1);
			}
			if (StateSuccess.IsClaimable(achievement))
			{
				line += " " + Local.Get("CLAIM", achievement.rewards[achievement.rewardedStep + 1].ToString());
			}
			text.text = line;
		}
		this.textGems.text = Data.user.gems.ToString();
	}

	// The same rule as AchievementService.HasSuccessReady, which lights the menu's marker.
	private static bool IsClaimable(Achievement achievement)
	{
		return achievement.rewardedStep < achievement.steps.Length - 1 && achievement.value >= achievement.GetStep(achievement.rewardedStep + 1);
	}

	/// <summary>
	/// Takes the reward of the next reached step of the achievement at this index of the list.
	/// </summary>
	public void OnClick_Claim(int index)
	{
		Achievement achievement = AchievementService.instance.GetAchievement((Achievement.TYPE)index);
		if (!StateSuccess.IsClaimable(achievement))
		{
			return;
		}
		achievement.rewardedStep++;
		Data.user.Earn(achievement.rewards[achievement.rewardedStep]);
		achievement.Save();
		PlayerPrefs.Save();
		this.Refresh();
	}

	public void OnClick_GooglePlay()
	{
		GooglePlayInterface.ShowAchievementsScreen();
	}

	public void OnClick_Back()
	{
		StateMachine.SetState(typeof(StateMenu));
	}

	public void Update()
	{
		if (Input.GetButtonDown("Cancel"))
		{
			this.OnClick_Back();
		}
	}
}
