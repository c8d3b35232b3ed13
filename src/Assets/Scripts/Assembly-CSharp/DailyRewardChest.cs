using System;

// The chest that is earned after collecting a number of daily rewards or calendar days or task points.
[Serializable]
public class DailyRewardChest
{
    public string rewardID;
    public int collectTimes;

    public DailyRewardChest(string rewardID, int collectTimes)
    {
        this.rewardID = rewardID;
        this.collectTimes = collectTimes;
    }

    // format: chest name / collect times
    public static DailyRewardChest Deserialize(string[] swrveData)
    {
        int collectTimes;
        if (swrveData.Length < 2 || swrveData[0] == string.Empty || !int.TryParse(swrveData[1], out collectTimes) || collectTimes <= 0)
        {
            return null;
        }

        return new DailyRewardChest(swrveData[0], collectTimes);
    }

    // The daily rewards chest fills with rewards collected on days in a row: a missed day empties it, unless it is full to be opened
    public static void ValidateChestSeries()
    {
        long lastTimestamp = GameData.Instance.GetLastDailyRewardTimestap();
        if (lastTimestamp <= 0 || GameData.Instance.GetDailyRewardChestCount(false) <= 0 || DailyLoginNotifications.HaveToOpenDailyChest())
        {
            return;
        }

        TimeSpan sinceLastReward = DailyReward.GetPlayerDate(Utils.getPlayerTimestamp()) - DailyReward.GetPlayerDate(lastTimestamp);
        if (sinceLastReward.TotalDays > 1)
        {
            GameData.Instance.ResetDailyChest();
        }
    }
}
