/*
 * Drives the campaign chest panel. It shows stars collected against the next chest's requirement,
 * that chest's coin and card amounts and a claim notice, and it hands a claimable chest to the
 * opening panel. Stars from the last mission are left out of the count until the star animation
 * ends; the animation's callback then clears them and refreshes the panel. Claiming advances the
 * persisted claimed-chest count, which indexes both the reward and the requirement.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ChapterChestRewardUIHandler : MonoBehaviour
{
    public Text StarsAmountText;
    public GameObject ChestContentsHint;
    public WaitAndDestroy ChestWaitAndDestroy;
    public ChestOpeningPanelHandler ChestOpeningPanelHandler;
    public GameObject ClaimNotification;
    public Text CoinsAmountText;
    public Text CardsAmountText;
    public Text StarsMissingText;
    public List<GameObject> ChestsPreviews;
    public ChapterChestStarsAnimation ChapterChestStarsAnimation;
    public SoundIds ChestStarsGainedSound = SoundIds.SOUND_NONE;

    void OnEnable()
    {
        UpdateReward();

        // Stars from the last mission are animated in; until the callback zeroes
        // LastMissionStarsObtained, getPlayerStarsCount leaves them out, so the count visibly
        // rises afterwards.
        if (GameData.Instance.LastMissionStarsObtained > 0)
        {

            ChapterChestStarsAnimation.gameObject.SetActive(true);
            ChapterChestStarsAnimation.StarsAddingAnimEnded += () =>
            {
                if (ChestStarsGainedSound != SoundIds.SOUND_NONE && GameData.Instance.isTutorialCompleted())
                {
                    AudioManager.Instance.playSound(ChestStarsGainedSound);
                }

                GameData.Instance.LastMissionStarsObtained = 0;
                UpdateReward();
            };
        }
    }

    public void UpdateReward()
    {
        bool canBeClaimed = canChestBeClaimed();
        StarsRewardChest nextChest = getChestToClaim();
        var claimedChestsAmount = GameData.Instance.GetClaimedCampaignChestsAmount();
        // Only the first scaling entry feeds the coin and card texts.
        var rewardScalling = nextChest.ChestReward.RewardsScalling[0];

        StarsAmountText.text = getPlayerStarsCount() + "/" + getAmountOfStarsRequired(claimedChestsAmount);
        CoinsAmountText.text = rewardScalling.CoinsAmount.ToString();
        CardsAmountText.text = rewardScalling.TotalTokenAmount.ToString();
        StarsMissingText.text = Localizer.text("YOU_NEED") + (getAmountOfStarsRequired(claimedChestsAmount) - getPlayerStarsCount());
        ClaimNotification.SetActive(canBeClaimed);
        StarsAmountText.gameObject.SetActive(!canBeClaimed);

        for (int i = 0; i < ChestsPreviews.Count; i++)
        {
            // A preview is shown only when its GameObject name equals the chest asset name.
            ChestsPreviews[i].SetActive(nextChest.ChestReward.name.Equals(ChestsPreviews[i].name));
        }
    }

    private StarsRewardChest getChestToClaim()
    {

        var galaxyCampaign = GameData.Instance.getCampaign();
        int rewardedChestIndex = getRewardedChestIndex();
        var chest = galaxyCampaign.ChestRewards[rewardedChestIndex];

        return chest;
    }

    /// <summary>
    /// Returns the configured requirement for the index, or extrapolates linearly past the list
    /// using the gap between its last two entries, so that branch needs at least two chests.
    /// Example: requirements 10, 25, 45 give index 3 → 1 × 20 + 45 = 65 and index 4 → 85.
    /// </summary>
    private int getAmountOfStarsRequired(int chestIndex)
    {

        var galaxyCampaign = GameData.Instance.getCampaign();
        if (chestIndex < galaxyCampaign.ChestRewards.Count)
        {
            return galaxyCampaign.ChestRewards[chestIndex].StarsAmount;
        }
        else
        {
            var pointsForNextChest = chestIndex - galaxyCampaign.ChestRewards.Count + 1;
            var lastChestRequirement = galaxyCampaign.ChestRewards[galaxyCampaign.ChestRewards.Count - 1].StarsAmount;
            var penultimateChestRequirement = galaxyCampaign.ChestRewards[galaxyCampaign.ChestRewards.Count - 2].StarsAmount;
            var requirementsDifference = lastChestRequirement - penultimateChestRequirement;
            return (pointsForNextChest * requirementsDifference) + lastChestRequirement;
        }
    }

    private int getRewardedChestIndex()
    {

        var galaxyCampaign = GameData.Instance.getCampaign();

        int rewardedChestIndex = GameData.Instance.GetClaimedCampaignChestsAmount();
        // Clamped so that once the configured list runs out, the last chest is offered again while
        // its requirement keeps growing.
        rewardedChestIndex = Mathf.Min(rewardedChestIndex, galaxyCampaign.ChestRewards.Count - 1);
        return rewardedChestIndex;
    }

    private bool canChestBeClaimed()
    {
        int starsCount = getPlayerStarsCount();
        int claimedChestsCount = GameData.Instance.GetClaimedCampaignChestsAmount();

        bool canBeClaimed = getAmountOfStarsRequired(claimedChestsCount) <= starsCount;
        return canBeClaimed;
    }

    private int getPlayerStarsCount()
    {
        return GameData.Instance.getStarsCount() - GameData.Instance.LastMissionStarsObtained;
    }

    protected virtual void OnDisable()
    {
        ChestContentsHint.SetActive(false);
    }

    public void ClaimButtonClicked()
    {
        if (canChestBeClaimed())
        {
            var chest = getChestToClaim();
            ChestOpeningPanelHandler.ChestsConfigs = new List<TokenCurrencyChest>() { chest.ChestReward };
            ChestOpeningPanelHandler.gameObject.SetActive(true);
            // The claimed count advances as soon as the panel opens; the continue action later
            // refreshes the display to the next chest.
            GameData.Instance.SetClaimedCampaignChestsAmount(GameData.Instance.GetClaimedCampaignChestsAmount() + 1);
            ChestOpeningPanelHandler.ContinueButtonAction = () =>
            {
                UpdateReward();
            };
        }
        else
        {
            // Without enough stars, shows the contents hint and restarts its timed removal
            // instead.
            ChestContentsHint.SetActive(true);
            ChestWaitAndDestroy.Restart();
        }
    }

    public void ChestContentsHintClicked()
    {
        ChestContentsHint.SetActive(false);
    }

}
