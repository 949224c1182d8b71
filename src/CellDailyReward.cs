using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One day of DailyReward's strip: the day number and its reward, shown, claimable, hidden (a day
/// to come), without a card (past the current block of 100 days) or as the 100th day.
/// </summary>
public class CellDailyReward : MonoBehaviour
{
	public Text textDay;

	public Text textReward;

	public Image imageReward;

	// Indexed by REWARD_TYPE; a missing sprite leaves the image empty.
	public Sprite[] spritesReward;

	public GameObject gameObjectCard;

	public GameObject gameObjectHidden;

	public GameObject buttonClaim;

	public GameObject gameObjectC100;

	public void Set(int day, REWARD_TYPE rewardType, int amount, CELL_SHOW show)
	{
		this.textDay.text = Local.Get("DAY", day.ToString());
		this.textReward.text = amount + " " + Local.Get(rewardType.ToString());
		if (this.spritesReward != null && (int)rewardType < this.spritesReward.Length)
		{
			this.imageReward.sprite = this.spritesReward[(int)rewardType];
		}
		this.gameObjectCard.SetActive(show == CELL_SHOW.SHOW || show == CELL_SHOW.CLAIM || show == CELL_SHOW.C100);
		this.textReward.gameObject.SetActive(show == CELL_SHOW.SHOW || show == CELL_SHOW.CLAIM);
		this.gameObjectHidden.SetActive(show == CELL_SHOW.HIDE);
		this.buttonClaim.SetActive(show == CELL_SHOW.CLAIM);
		this.gameObjectC100.SetActive(show == CELL_SHOW.C100);
	}

	public void OnClick_Claim()
	{
		DailyReward.instance.Claim();
	}
}
