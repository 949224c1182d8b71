using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Notification shown by AchievementService when an achievement reaches a new step; it closes
/// itself after a few seconds or on a tap.
/// </summary>
public class DialogAchievement : MonoBehaviour
{
	private const float DELAY_CLOSE = 3f;

	public RawImage imageIcon;

	public Text textTitle;

	public Text textDescription;

	public void Set(Achievement achievement)
	{
		this.imageIcon.texture = achievement.icon;
		this.textTitle.text = Local.Get(achievement.type.ToString());
		this.textDescription.text = Local.Get("ACHIEVEMENT_STEP", achievement.GetStep(achievement.step).ToString());
		iTween.PunchScale(base.gameObject, Vector3.one * 0.5f, 0.5f);
		UnityEngine.Object.Destroy(base.gameObject, DELAY_CLOSE);
	}

	public void OnClick_Close()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
