/*
 * Horde version of the info panel. After the base title and token setup, it fills the reward
 * progress bar with each reward and its matching rank points. It then sets the progress from the
 * horde tile and checkmarks every reward already gained.
 */
using UnityEngine;

public class LiveEventsHordeInfoPanelHandler : LiveEventsInfoPanelHandler
{
    [Header("Horde Info Panel Specifics")]
    public RewardProgressBar RewardProgressBarHandler;

    protected LiveEventsHordeTileHandler LiveEventsHordeTileHandlerReference;

    protected override void SetUpInfo()
    {
        base.SetUpInfo();

        // The cast throws if the panel was given a tile that is not a LiveEventsHordeTileHandler.
        LiveEventsHordeTileHandlerReference = (LiveEventsHordeTileHandler)LiveEventsTileHandlerReference; // Make clear that it will be always the case

        RewardProgressBarHandler.clearRewards();
        int i = 0;
        foreach (LiveEventReward reward in _liveEvent.rewards)
        {
            // Rank points are read by reward position, so rankPointsRewards needs an entry for
            // every reward.
            RewardProgressBarHandler.addReward(reward.rewardType, reward.amount, (reward.chestName == string.Empty) ? null : RewardChest, _liveEvent.rankPointsRewards[i]);

            ++i;
        }

        float progress = LiveEventsHordeTileHandlerReference.GetProgress();
        RewardProgressBarHandler.setProgress(progress);
        for (int j = 0; j < RewardProgressBarHandler.getNumberOfGainedRewards(); ++j)
        {
            RewardProgressBarHandler.checkmarkReward(j);
        }
    }
}
