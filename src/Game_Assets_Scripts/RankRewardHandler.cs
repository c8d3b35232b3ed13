/*
 * Presents one rank reward. On enable it picks the reward for the player's next rank, or the
 * current rank at max. Each reward type turns on one 3D group in Groups3D (currencies, skills or
 * chests), hides the others and sets a name label. It can open the chest detail panel for a chest
 * reward, and hides the 3D groups on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankRewardHandler : MonoBehaviour {
    public Groups3DObjects Groups3D;

    public ChestDetailsPanelHandler ChestDetailHandler;
    public Text nextRankReward;
    public Text nextLevelText;

    public RawImage image;

    public RenderTexture renderTexture;

    public GameObject rewardGlow;

    private void OnEnable() {
        int actualRankLevel = GameData.Instance.getPlayerRankLevel();
        int nextLevel = actualRankLevel + 1;

        // For example, rank 3 with max 10 shows rank 4's reward; at rank 10 it shows rank 10's
        // reward as received.
        if (actualRankLevel >= GameData.Instance.getPlayerMaxRankLevel()) {
            nextLevel = actualRankLevel;
            nextLevelText.text = Localizer.text("HORDE_REWARD_RECEIVED");   
        } else {
            nextLevelText.text = Localizer.text("NEXT_RANK_REWARD");
        }

        CustomReward reward = GameData.Instance.getPlayerRankReward(nextLevel, true);

        SelectRankReward(reward);
    }

    private void OnDisable() {
        // Skipped when Groups3D is unassigned or destroyed, since Unity objects test false then.
        if (Groups3D) {
            Groups3D.Currencies.gameObject.SetActive(false);
            Groups3D.Skills.gameObject.SetActive(false);
            Groups3D.HordeChests.HideAllChests();
            Groups3D.Chests.gameObject.SetActive(false);
        }
    }

    public void SelectRankReward(CustomReward reward) {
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
            // No 3D group is changed for an empty reward; only the name is blanked, and the image
            // and glow are hidden below.
            case RewardType.REWARD_NONE:
                setRewardName(string.Empty);
                break;
        }

        image.gameObject.SetActive(reward.rewardType != RewardType.REWARD_NONE);
        rewardGlow.SetActive(reward.rewardType != RewardType.REWARD_NONE);
    }

    private void showChestReward(CustomReward reward) {
        Groups3D.Currencies.gameObject.SetActive(false);
        Groups3D.Skills.gameObject.SetActive(false);
        Groups3D.Chests.Show(reward.rewardName);
        Groups3D.Chests.gameObject.SetActive(true);

        setRewardName(Localizer.text(ChestsConfig.Instance.GetChest(reward.rewardName).ChestName));
    }

    private void showGemsReward(CustomReward reward) {
        Groups3D.Chests.gameObject.SetActive(false);
        Groups3D.Skills.gameObject.SetActive(false);
        Groups3D.Currencies.ShowCurrencyModel(GameCurrency.GEMS);
        Groups3D.Currencies.gameObject.SetActive(true);

        setRewardName(string.Format("{0}: {1}", Localizer.text("GEMS"), reward.amount));
    }

    private void showCoinsReward(CustomReward reward) {
        Groups3D.Chests.gameObject.SetActive(false);
        Groups3D.Skills.gameObject.SetActive(false);
        Groups3D.Currencies.ShowCurrencyModel(GameCurrency.COINS);
        Groups3D.Currencies.gameObject.SetActive(true);

        setRewardName(string.Format("{0}: {1}", Localizer.text("COINS"), reward.amount));
    }

    private void showSkillReward(CustomReward reward) {
        Groups3D.Chests.gameObject.SetActive(false);
        Groups3D.Currencies.gameObject.SetActive(false);
        Groups3D.Skills.gameObject.SetActive(true);
        // Resolves the string id to an equipment id, then to its specs, whose Skill gives the name
        // and the 3D preview.
        EquipmentSpecs skill = ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(ListConfig<EquipmentSpecs, EquipmentIds>.getIdByStringId(reward.rewardName));
        setRewardName(skill.Skill.GetName());
        Groups3D.Skills.Skills3DPreview.SetSkill(skill.Skill, true);
    }

    private void setRewardName(string rewardName) {
        nextRankReward.text = rewardName;
    }

    public void ShowDetailedInformationsAboutChest(CustomReward reward) {
        // Only chest rewards with a known config open the panel; anything else does nothing.
        if (reward.rewardType.Equals(RewardType.REWARD_CHEST)) {
            TokenCurrencyChest chest = ChestsConfig.Instance.GetChest(reward.rewardName);

            if (chest != null) {
                ChestDetailHandler.ChestConfig = chest;
                ChestDetailHandler.IsBuyButtonVisible = false;
                ChestDetailHandler.gameObject.SetActive(true);
                Groups3D.Shop.SetActive(true);
                // All horde chests are hidden first so that only the one matching the config's
                // name is shown.
                Groups3D.HordeChests.HideAllChests();
                Groups3D.HordeChests.SetChestByName(chest.name, true);
            }
        }
    }
}
