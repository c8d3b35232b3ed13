/*
 * Fills the detail panel for a chosen rank: title, icon, status text, and a points bar whose
 * content depends on how the rank compares with the player's level.
 */
using UnityEngine;
using UnityEngine.UI;


public class RankFlagPreviewHandler : MonoBehaviour {
	public Text rankPointsAmountText;
	public Image rankPointsFillBar;
	public Text currentRankTitle;
	public Image currentRankIcon;
	public Text futherDescription;
	public Text rankStatus;
	public GameObject rankBar;

	public void SetRankPreview(GameData.PlayerRankConfig rank, int rankLevel) {
		this.futherDescription.gameObject.SetActive(rankLevel > GameData.Instance.getPlayerRankLevel() + 1);

		// currentRank is the next level being worked toward. For a player at level 3 it is 4, so
		// rank 4 shows progress such as 150/300 with 0.5 fill, ranks up to 3 show a full bar with
		// VALUE_MAX, and ranks 5 and above hide the bar and show the further description.
		int currentRank = GameData.Instance.getPlayerRankLevel() + 1;

		if(rankLevel == currentRank) {
			float maxPoints = GameData.Instance.getRankPointsToLevel(rankLevel);
			float playerPoints = GameData.Instance.getPlayerRankPoints();

			rankPointsFillBar.fillAmount = playerPoints / maxPoints;
			rankPointsAmountText.text = string.Format("{0}/{1}", playerPoints, maxPoints);
		} else if(rankLevel < currentRank) {
			rankPointsFillBar.fillAmount = 1.0f;
			this.rankPointsAmountText.text = Localizer.text("VALUE_MAX");
		}
		this.rankBar.gameObject.SetActive(rankLevel <= currentRank);
		this.setRankStatus(rankLevel);

		this.currentRankIcon.sprite = Resources.Load(rank.rankIconPath, typeof(Sprite)) as Sprite;
		this.currentRankTitle.text = Localizer.text(rank.rankName);
	}

	private void setRankStatus(int rankLevel) {
		// This compares with the player's own level, not the next one, so rank 4 for a level-3
		// player reads FURTHER_RANK.
		if(rankLevel > GameData.Instance.getPlayerRankLevel()) {
			this.rankStatus.text = Localizer.text("FURTHER_RANK");
		} else if(rankLevel == GameData.Instance.getPlayerRankLevel()) {
			this.rankStatus.text = Localizer.text("CURRENT_RANK");
		} else if(rankLevel < GameData.Instance.getPlayerRankLevel()) {
			this.rankStatus.text = Localizer.text("PREVIOUS_RANK");
		}
	}
}
