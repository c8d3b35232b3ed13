/*
 * Shows one rank on a rank track: its icon, its reward icon, a locked, current or unlocked look,
 * and a fill bar for progress toward it. SetRankInformation binds a rank and its panel. OnEnable
 * rebuilds the same state from GameData because flags are reused, and Select reports the choice to
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;


public class RankFlagHandler : MonoBehaviour {
	public Image flag;
	public Image reward;
	public Image fillBar;
	public GameObject fillParent;
	public Material deactivated;
	public SelectionCircle selectedFlagBg;
	public GameObject currentRankFlagBg;

	/// <summary>
	/// Compared with the player's rank level to choose the flag's look and fill.
	/// </summary>
	public int rankLevel;
	private RankPanelHandler rankPanel;

	void OnEnable() {
		this.setRewardSprite();
		this.refreshRank();
		this.refreshFill();
	}

	/**
	 * Flags are reused.
	 * SetRankInformation and OnEnable functions are used to reload the flag state.
	 */
	public void SetRankInformation(GameData.PlayerRankConfig rank, int rankLevel, RankPanelHandler rankPanel) {
		this.gameObject.name = rank.rankName;
		this.flag.sprite = Resources.Load(rank.rankIconPath, typeof(Sprite)) as Sprite;
		this.rankLevel = rankLevel;
		this.rankPanel = rankPanel;
		this.setRewardSprite();

		// Rank #0 -> Deactive first star.
		if(rankLevel == 0) {
			// Rank zero hides its fill and disables its button.
			this.fillParent.SetActive(false);
			base.GetComponentInChildren<Button>().enabled = false;
		}

		this.refreshRank();
		this.refreshFill();
	}

	private void refreshRank () {
		int playerRankLevel = GameData.Instance.getPlayerRankLevel();

		// Current rank
		if (this.rankLevel == playerRankLevel) {
			this.currentRankFlagBg.SetActive(true);
			this.flag.material = null;
			this.flag.color = Color.white;
		} else if (this.rankLevel > playerRankLevel) { //Rank not unlocked
			this.currentRankFlagBg.SetActive(false);
			// Locked ranks only swap in the deactivated material; the colour is left as it was.
			this.flag.material = this.deactivated;
		} else { //Rank unlocked
			this.currentRankFlagBg.SetActive(false);
			this.flag.material = null;
			this.flag.color = Color.white;
		}
	}

	private void refreshFill() {
		int playerRankLevel = GameData.Instance.getPlayerRankLevel();

		// Level Completed, not showing parcial fill
		if(rankLevel <= playerRankLevel) {
			this.fillBar.fillAmount = 1f;
		} else if(rankLevel == (playerRankLevel + 1)) { //Incomplete level, showing parcial fill
			float maxPoints = (float)GameData.Instance.getRankPointsToLevel(playerRankLevel+1);
			float playerPoints = (float)GameData.Instance.getPlayerRankPoints();
			float percentage = playerPoints / maxPoints;

			this.fillBar.fillAmount =  percentage;
		} else { //Level not unlocked
			this.fillBar.fillAmount = 0f;
		}
	}

	private void setRewardSprite() {
		// The coin and gem cases read sprites from rankPanel, which SetRankInformation sets.
		// REWARD_NONE hides the reward image, whatever sprite it holds.
		CustomReward reward = GameData.Instance.getPlayerRankReward(this.rankLevel, true);
		switch (reward.rewardType) {
		case RewardType.REWARD_SKILL:
			EquipmentSpecs skillReward = ListConfig<EquipmentSpecs, EquipmentIds>
				.getSpecs(ListConfig<EquipmentSpecs, EquipmentIds>.getIdByStringId(reward.rewardName));
			this.reward.sprite = skillReward.Skill.Icon;
			break;
		case RewardType.REWARD_COINS:			
			this.reward.sprite = rankPanel.coin;
			break;
		case RewardType.REWARD_GEMS:			
			this.reward.sprite = rankPanel.hc;
			break;
		case RewardType.REWARD_CHEST:
			//custom event reward chest
			TokenCurrencyChest chest = ChestsConfig.Instance.GetChest(reward.rewardName);
			this.reward.sprite = chest.ChestIcon;
			break;
		}
		this.reward.gameObject.SetActive(reward.rewardType != RewardType.REWARD_NONE);
	}

	public void Select() {
		// The panel is told first, then this flag shows its own highlight; Deselect only clears
		// the highlight.
		rankPanel.SelectRank(this);
		this.selectedFlagBg.Select();
	}

	public void Deselect() {
		this.selectedFlagBg.Deselect();
	}
}
