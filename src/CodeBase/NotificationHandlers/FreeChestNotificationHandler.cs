/*
 * Flags a free chest as ready: the chest at FreeChestDataIndex in the game data list counts as
 * active once its remaining time is zero or less.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeChestNotificationHandler : NotificationHandler
{
    public int FreeChestDataIndex;

    public override bool IsNotificationActive()
    {
        List<FreeChestData> freeChests = GameData.Instance.GetFreeChests();

        // A missing list, or one too short for the index, yields false instead of an out-of-range
        // access.
        if (freeChests != null && freeChests.Count > FreeChestDataIndex)
        {
            return freeChests[FreeChestDataIndex].GetRemainingTime() <= 0;
        }
        return false;
    }
}
