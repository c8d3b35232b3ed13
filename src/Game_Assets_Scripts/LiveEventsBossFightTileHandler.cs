/*
 * Specializes the live event tile for boss fights. It swaps in the boss fight backgrounds, titles
 * the tile by event level and skips chest setup. It greys out the play button while requirements
 * are unmet, and draws rewards as a progress bar whose progress is saved event progress over
 * reward count.
 */
using UnityEngine.UI;

public class LiveEventsBossFightTileHandler : LiveEventsTileHandler
{
    protected override void SetUpTileComponents(bool DoNotCheckLiveEventsCompletionStatus = false)
    {
        // Assigned before the base setup so it is already in place when that runs.
        LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.BossFightsBackgroundsHandler;
        base.SetUpTileComponents();
        // For example, eventLevel 0 reads BOSSFIGHT_TITLE_LEVEL_1.
        TypeTitleText.text = Localizer.text("BOSSFIGHT_TITLE_LEVEL_" + (_liveEvent.eventLevel + 1));
    }

    protected override void SetupChest()
    {
    }
    
    protected override void SetUpUnlockRequirements()
    {
        base.SetUpUnlockRequirements();
    }

    protected override void UpdatePlayButtonActivityAndTexts(bool isActive)
    {
        if (!RequirementsWasMet)
        {
            // With an entry fee the second text is shown, otherwise the first; either way the
            // button stays disabled.
            if (_liveEvent.entranceFeeCost > 0)
            {
                PlayButtonTexts[0].gameObject.SetActive(false);
                PlayButtonTexts[1].gameObject.SetActive(true);
            }
            else
            {
                PlayButtonTexts[0].gameObject.SetActive(true);
                PlayButtonTexts[1].gameObject.SetActive(false);
            }

            PlayButtonBackgroundColorImage.color = DisabledButtonBackgroundColor;
            PlayButtonTopColorImage.color = DisabledButtonForegroundColor;
            PlayButtonHandler.interactable = false;
            DisablealbeButtonHandler.SetState(false);
        }
        else
        {
            base.UpdatePlayButtonActivityAndTexts(isActive);
        }
    }
    
    public virtual float GetProgress()
    {
        // For example, progress 2 with 4 rewards gives 0.5.
        return (float)GameData.Instance.getLiveEventProgress(_liveEvent.eventLevel) / (float)_liveEvent.rewards.Count;
    }
    
    protected override void ShowRewards()
    {
        RewardProgressBarHandler.gameObject.SetActive(true);
        RewardProgressBarHandler.clearRewards();
        
        int index = 0; 
        foreach (LiveEventReward reward in _liveEvent.rewards)
        {
            // Rank points are passed as -1 here and shown instead in RewardRankPoints, which needs
            // an entry per reward.
            RewardProgressBarHandler.addReward(reward.rewardType, reward.amount, reward.chestName == string.Empty ? null : RewardChest, -1);
            RewardRankPoints[index].text = "+"+_liveEvent.rankPointsRewards[index];
            index++;
        }

        RewardProgressBarHandler.setProgress(GetProgress());
    }
}
