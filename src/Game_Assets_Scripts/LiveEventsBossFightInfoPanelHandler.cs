/*
 * Fills the boss fight info panel's reward bar with one entry per event reward and its rank
 * points. It then sets the tile's progress and checkmarks each reward already gained.
 */
using UnityEngine.UI;
using UnityEngine;

public class LiveEventsBossFightInfoPanelHandler : LiveEventsInfoPanelHandler
{
    [Header("Horde Info Panel Specifics")]
    public RewardProgressBar RewardProgressBarHandler;

    protected LiveEventsBossFightTileHandler LiveEventsHordeTileHandlerReference;

    protected override void SetUpInfo()
    {
        base.SetUpInfo();
        // base.SetUpInfo runs first; this cast throws if the tile reference is not a boss fight
        // tile.
        LiveEventsHordeTileHandlerReference = (LiveEventsBossFightTileHandler)LiveEventsTileHandlerReference;

        RewardProgressBarHandler.clearRewards();
        
        int index = 0;
        foreach(LiveEventReward reward in _liveEvent.rewards)
        {
            // Only chest rewards, whose chestName is not empty, get RewardChest; rankPointsRewards
            // is read at the same index.
            RewardProgressBarHandler.addReward(reward.rewardType, reward.amount, reward.chestName == string.Empty ? null : RewardChest, _liveEvent.rankPointsRewards[index]);
            index++;
        }

        float currentProgress = LiveEventsHordeTileHandlerReference.GetProgress();

        RewardProgressBarHandler.setProgress(currentProgress);

        for (int i = 0; i < RewardProgressBarHandler.getNumberOfGainedRewards(); i++)
            RewardProgressBarHandler.checkmarkReward(i);
    }
}
