/*
 * Fills one leaderboard row from a score entry. Each optional field is skipped when it is not
 * assigned, and clicking the row toggles the leaderboard panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreCell : MonoBehaviour {
    private Image backgroundImage;
	public RawImage imageProfilePic;
	public Text textName;
	public Text textScore;
	public Text textRank;

	private void Awake()
	{
        backgroundImage = GetComponent<Image>();
	}

	public void Set(JSON_Score userScore) {
		if (userScore == null) {
			Debug.LogError("Set null User Score");
			return;
		}

		if (textName) {
            // In debug mode, the first seven characters of the id are added after the name.
            if (Game.debug)
				textName.text = userScore.name + " " + userScore.idFB.Substring(0, 7);
            else
                textName.text = userScore.name;
		}

        if (textScore) {
			textScore.text = userScore.maxZone.ToString();
		}

		if (imageProfilePic) {
			imageProfilePic.texture = userScore.profilePic;
		}

		if (textRank) {
			int rank = LeaderboardService.instance.GetRank(userScore);
			// -1 (no scores) and 0 (not in the list) mean the rank is unknown.
			textRank.text = (rank <= 0 ? "?" : rank.ToString());
			// Ranks 1 to 3 turn yellow; other ranks keep the Text's current color.
			switch (rank) {
			case 1:
				textRank.color = Color.yellow;
				break;
			case 2:
				textRank.color = Color.yellow;
				break;
			case 3:
				textRank.color = Color.yellow;
				break;
			}
		}

        if (backgroundImage && LeaderboardService.instance.IsPlayer(userScore))
        {
            // The player's own row turns grey with its alpha lowered by 0.3, which gives (0.5,
            // 0.5, 0.5, 0.7).
            backgroundImage.color = Color.grey - new Color(0.0f, 0.0f, 0.0f, 0.3f);
        }
	}

	public void OnClick() {
		LeaderboardUI.instance.OnClickOpenClose();
	}
}
