/*
 * Represents one daily task: a trophy condition with a target value, a display order, a duration
 * and a typed reward. Deserialize checks a remote string array field by field against the loaded
 * trophies and the given reward-type dictionary, and returns null if any required field fails.
 * GetTrophy resolves the trophy again later and returns null if it is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200003E RID: 62
[Serializable]
public class DailyTask
{
    // Token: 0x06000325 RID: 805 RVA: 0x00020E10 File Offset: 0x0001F010
    public Trophy GetTrophy()
    {
        if (GameData.Instance.getTrophies().TrophiesDictionary.ContainsKey(trophyID))
        {
            return GameData.Instance.getTrophies().TrophiesDictionary[trophyID];
        }

        return null;
    }

    // Token: 0x06000326 RID: 806 RVA: 0x00020E44 File Offset: 0x0001F044
    public static DailyTask Deserialize(string[] swrveData, string inID, bool isBig, Dictionary<string, DailyRewardType> inRewardsTypes)
    {
        // Eight fields are required: trophy, condition, order, drawable, days, reward type, reward
        // and amount. An optional ninth field overrides bIsBig.
        if (swrveData.Length < 8 || swrveData[0] == string.Empty)
        {
            return null;
        }

        DailyTask dailyTask = new DailyTask();
        dailyTask.id = inID;
        dailyTask.bIsBig = isBig;
        dailyTask.trophyID = swrveData[0];
        if (!GameData.Instance.getTrophies().TrophiesDictionary.ContainsKey(swrveData[0]))
        {
            return null;
        }

        if (!int.TryParse(swrveData[1], out dailyTask.conditionValue))
        {
            return null;
        }

        // An empty or non-numeric order becomes -1 and does not reject the task.
        if (swrveData[2] == string.Empty || !int.TryParse(swrveData[2], out dailyTask.order))
        {
            dailyTask.order = -1;
        }

        if (!bool.TryParse(swrveData[3], out dailyTask.bCanBeDrawn))
        {
            dailyTask.bCanBeDrawn = true;
        }

        if (!int.TryParse(swrveData[4], out dailyTask.time))
        {
            return null;
        }

        // Days are stored as seconds, so "3" becomes 259200.
        dailyTask.time = dailyTask.time * 86400;
        if (inRewardsTypes.ContainsKey(swrveData[5]))
        {
            dailyTask.rewardType = inRewardsTypes[swrveData[5]];
        }
        else
        {
            return null;
        }

        dailyTask.reward = swrveData[6];
        if (!dailyTask.rewardType.CheckIsValidReward(dailyTask.reward))
        {
            return null;
        }

        if (!int.TryParse(swrveData[7], out dailyTask.amount))
        {
            return null;
        }

        if (swrveData.Length >= 9)
        {
            // Only the exact text "TRUE" sets the flag. Any other value, including "true", clears
            // it, unlike the case-insensitive bool.TryParse used for field 3.
            dailyTask.bIsBig = swrveData[8] == "TRUE";
        }

        return dailyTask;
    }

    // Token: 0x0400051E RID: 1310
    public string id;

    // Token: 0x0400051F RID: 1311
    public string trophyID;

    // Token: 0x04000520 RID: 1312
    public int conditionValue;

    // Token: 0x04000521 RID: 1313
    public int order;

    // Token: 0x04000522 RID: 1314
    public bool bIsBig;

    // Token: 0x04000523 RID: 1315
    public bool bCanBeDrawn;

    // Token: 0x04000524 RID: 1316
    public int time;

    // Token: 0x04000525 RID: 1317
    public string reward;

    // Token: 0x04000526 RID: 1318
    public DailyRewardType rewardType;

    // Token: 0x04000527 RID: 1319
    public int amount;
}
