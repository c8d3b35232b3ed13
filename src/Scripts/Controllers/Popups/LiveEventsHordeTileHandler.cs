/*
 * Horde version of a live-event tile. It uses the horde backgrounds, titles the tile by one-based
 * event level and shows no chest. While requirements are unmet it disables the play button, and
 * its reward bar shows progress as stored horde progress divided by the reward count.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsHordeTileHandler : LiveEventsTileHandler
{
    protected override void SetUpTileComponents(bool DoNotCheckLiveEventsCompletionStatus = false)
    {
        LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.HordeBackgroundsHandler; // Only Horde LiveEvents are allowed here...
        base.SetUpTileComponents(false); // Needed for checkmark icon

        TypeTitleText.text = Localizer.text("HORDE_TITLE_LEVEL_" + (_liveEvent.eventLevel + 1));
    }

    protected override void SetupChest() // Overridden, don't run this for the Horde levels
    {
    }

    protected override void SetUpUnlockRequirements()
    {
        base.SetUpUnlockRequirements();
    }

    /// <summary>
    /// When requirements are not met, a paid event shows the second text and a free one the first,
    /// and the button is greyed out and made non-interactive. When they are met, the base class
    /// decides.
    /// </summary>
    protected override void UpdatePlayButtonActivityAndTexts(bool isActive)
    {
        if (!RequirementsWasMet)
        {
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
        { // Requirements were met
            base.UpdatePlayButtonActivityAndTexts(isActive);
        }

    }

    /// <summary>
    /// For example, progress 2 with 4 rewards gives 0.5. With no rewards, the float division gives
    /// infinity or NaN instead of throwing.
    /// </summary>
    public virtual float GetProgress()
    {
        return (float)GameData.Instance.getLiveEventProgress(_liveEvent.eventLevel) / (float)_liveEvent.rewards.Count;
    }

    protected override void ShowRewards()
    {
        RewardProgressBarHandler.gameObject.SetActive(true);
        RewardProgressBarHandler.clearRewards();
        int i = 0;
        foreach (LiveEventReward reward in _liveEvent.rewards)
        {
            RewardProgressBarHandler.addReward(reward.rewardType, reward.amount, (reward.chestName == string.Empty) ? null : RewardChest, -1);
            // RewardRankPoints needs one text slot per reward; each slot shows its reward's rank
            // points with a plus sign, so 25 becomes "+25".
            RewardRankPoints[i].text = "+" + _liveEvent.rankPointsRewards[i];
            ++i;
        }

        RewardProgressBarHandler.setProgress(GetProgress());
    }
}
