/*
 * Builds the rank screen. Awake creates one flag per configured rank under RanksFlowParent.
 * Selecting a flag deselects the previous one, updates the preview and header, and shows the
 * rank's reward as text here and through RewardHandler's 3D display. Enabling or disabling the
 * panel selects the flag after the player's current rank.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RankPanelHandler : MonoBehaviour {
    /// <summary>
    /// Rank configs in flag order; a flag's index is its rank level.
    /// </summary>
    private GameData.PlayerRankConfig[] ranks;

    public GameObject RanksFlowParent;
    public GameObject RankFlagPrefab;

    public GameObject RewardPanel;
    public GameObject info;
    public Text RewardName;
    public Text RewardDescription;
    public Text RewardHeader;

    public RankFlagPreviewHandler previewHandler;
    public RankRewardHandler RewardHandler;

    public Sprite hc;
    public Sprite coin;

    private List<RankFlagHandler> flags = new List<RankFlagHandler>();
    /// <summary>
    /// The last flag passed to SelectRank; ShowDetailedInformationsAboutChest needs it set.
    /// </summary>
    private RankFlagHandler selectedRank;

    private void Awake() {
        initRanks();
    }

    private void OnDisable() {
        // Selects the next rank clamped to the last flag: with 5 flags, rank 2 selects index 3 and
        // rank 4 stays on 4. Assumes at least one flag exists.
        int level = Mathf.Clamp(GameData.Instance.getPlayerRankLevel() + 1, 0, flags.Count - 1);
        flags[level].Select();
    }

    private void OnEnable() {
        int level = Mathf.Clamp(GameData.Instance.getPlayerRankLevel() + 1, 0, flags.Count - 1);
        flags[level].Select();
    }

    private void initRanks() {
        ranks = GameData.Instance.GetAllRanks();

        for (int i = 0; i < ranks.Length; i++) {
            GameObject newFlag = Instantiate(RankFlagPrefab, RanksFlowParent.transform, false);
            RankFlagHandler handler = newFlag.GetComponent<RankFlagHandler>();
            flags.Add(handler);
            // The index i is passed as the flag's rank level, along with this panel.
            handler.SetRankInformation(ranks[i], i, this);

            if (i == 0) {
                handler.Select();
            }
        }
    }

    public void SelectRank(RankFlagHandler rankFlagHandler) {
        int level = rankFlagHandler.rankLevel;

        if (selectedRank != null)
            selectedRank.Deselect();

        selectedRank = rankFlagHandler;

        CustomReward reward = GameData.Instance.getPlayerRankReward(level, true);

        previewHandler.SetRankPreview(GameData.Instance.GetAllRanks()[level], level);
        // Levels at or below the player's rank are shown as already received.
        RewardHeader.text = level <= GameData.Instance.getPlayerRankLevel() ? Localizer.text("HORDE_REWARD_RECEIVED") : Localizer.text("NEXT_RANK_REWARD");
        // Rank 0 gets no reward panel.
        RewardPanel.SetActive(level > 0);
        selectRankReward(reward);

    }


    private void selectRankReward(CustomReward reward) {
        // Hidden first so only skill rewards, which set it, show a description. Types not listed
        // below leave the previous name in place.
        RewardDescription.gameObject.SetActive(false);

        switch (reward.rewardType) {
            case RewardType.REWARD_SKILL:
                showSkillReward(reward);
                break;
            case RewardType.REWARD_COINS:
                showCoinsReward(reward);
                break;
            case RewardType.REWARD_GEMS:
                showGemsReward(reward);
                break;
            case RewardType.REWARD_CHEST:
                showChestReward(reward);
                break;
        }

        RewardHandler.SelectRankReward(reward);
    }

    private void showChestReward(CustomReward reward) {
        // The info object is shown only for chests, which have detailed information to open.
        info.SetActive(true);
        RewardName.text = Localizer.text(ChestsConfig.Instance.GetChest(reward.rewardName).ChestName);
    }

    private void showGemsReward(CustomReward reward) {
        info.SetActive(false);
        RewardName.text = string.Format("{0}: {1}", Localizer.text("GEMS"), reward.amount);
    }

    private void showCoinsReward(CustomReward reward) {
        info.SetActive(false);
        RewardName.text = string.Format("{0}: {1}", Localizer.text("COINS"), reward.amount);
    }

    private void showSkillReward(CustomReward reward) {
        info.SetActive(false);
        // Resolves the skill's string id to an id, then to its specs.
        EquipmentSpecs skill = ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(ListConfig<EquipmentSpecs, EquipmentIds>.getIdByStringId(reward.rewardName));

        RewardName.text = skill.Skill.GetName();
        RewardDescription.text = skill.Skill.GetDescription();
        RewardDescription.gameObject.SetActive(true);
    }

    public void ShowDetailedInformationsAboutChest() {
        RewardHandler.ShowDetailedInformationsAboutChest(GameData.Instance.getPlayerRankReward(selectedRank.rankLevel, true));
    }
}
