/*
 * Fills one leaderboard reward slot from a tournament reward, using sprites from the given
 * LocalLeaderboardHandler. Currency rewards show the amount and rank points with a tiered icon.
 * Chest rewards show only rank points and the chest's own icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrophyGroup : MonoBehaviour {
    private LocalLeaderboardHandler leaderBoard;

    [Header("Reward objects")]
    public Text firstRewardValue;
    public Text secondRewardValue;
    public Image rewardIcon;

    public void SetPlayersAndReward(TournamentReward reward, LocalLeaderboardHandler leaderBoard) {
        this.leaderBoard = leaderBoard;

        createReward(reward);
    }

    private void createReward(TournamentReward rewardInfo) {
        // Reward types other than these three leave the slot as it was.
        switch (rewardInfo.reward.rewardType) {
            case RewardType.REWARD_COINS:
                // Picks the last tier whose startValue is below the amount. With tiers at 0, 100
                // and 1000, an amount of 500 uses the 100 tier, and exactly 100 uses the 0 tier.
                rewardIcon.sprite = leaderBoard.coin.FindLast(x => rewardInfo.reward.amount > x.startValue).icon;
                firstRewardValue.text = $"{rewardInfo.reward.amount}";
                // The currency icon sits on an Image found on the text's object or its children.
                firstRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.coinIcon;
                secondRewardValue.text = $"{rewardInfo.rankPoints}";
                secondRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.rpIcon;
                secondRewardValue.transform.parent.gameObject.SetActive(true);
                break;
            case RewardType.REWARD_GEMS:
                rewardIcon.sprite = leaderBoard.hc.FindLast(x => rewardInfo.reward.amount > x.startValue).icon;
                firstRewardValue.text = $"{rewardInfo.reward.amount}";
                firstRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.hcIcon;
                secondRewardValue.text = $"{rewardInfo.rankPoints}";
                secondRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.rpIcon;
                secondRewardValue.transform.parent.gameObject.SetActive(true);

                break;
            case RewardType.REWARD_CHEST:
                firstRewardValue.text = $"{rewardInfo.rankPoints}";
                firstRewardValue.GetComponentInChildren<Image>().sprite = leaderBoard.rpIcon;
                secondRewardValue.transform.parent.gameObject.SetActive(false);

                TokenCurrencyChest chest = ChestsConfig.Instance.GetChest(rewardInfo.reward.rewardName);
                rewardIcon.sprite = chest.ChestIcon;
                break;
        }
    }
}
