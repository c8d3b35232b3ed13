/*
 * Parses one reward day from Swrve's string fields and answers which reward to give and what state
 * it is in for the player. Deserialize returns null for any unusable first reward, while a bad
 * second reward just falls back to the first. GetDailyRewardStatus reads collection progress from
 * GameData, either per calendar day or along the daily login series.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// One day of the daily login rewards or of a reward calendar, with the reward given instead when the first can't be.
[Serializable]
public class DailyReward
{
    public int day;
    public DailyRewardType rewardType;
    public string reward;
    public int amount;
    public DailyRewardType secondRewardType;
    public string secondReward;
    public int secondAmount;

    // format: rewardType / reward / amount [/ second rewardType / second reward / second amount]
    public static DailyReward Deserialize(string[] swrveData, int inDay, Dictionary<string, DailyRewardType> inRewardsTypes)
    {
        // Fewer than three fields or an unknown type name rejects the day, and DailyRewardCalendar
        // skips any day that comes back null.
        if (swrveData.Length < 3 || !inRewardsTypes.ContainsKey(swrveData[0]))
        {
            return null;
        }

        DailyReward dailyReward = new DailyReward();
        dailyReward.day = inDay;
        dailyReward.rewardType = inRewardsTypes[swrveData[0]];
        dailyReward.reward = swrveData[1];
        if (!dailyReward.rewardType.CheckIsValidReward(dailyReward.reward) || !int.TryParse(swrveData[2], out dailyReward.amount))
        {
            return null;
        }

        // The second reward starts as a copy of the first, so GetReward(true) returns the first
        // reward when no valid second one is given: fields [type, id, 100] give 100 either way.
        dailyReward.secondRewardType = dailyReward.rewardType;
        dailyReward.secondReward = dailyReward.reward;
        dailyReward.secondAmount = dailyReward.amount;
        if (swrveData.Length >= 6 && inRewardsTypes.ContainsKey(swrveData[3]))
        {
            DailyRewardType secondType = inRewardsTypes[swrveData[3]];
            int secondAmount;
            if (secondType.CheckIsValidReward(swrveData[4]) && int.TryParse(swrveData[5], out secondAmount))
            {
                dailyReward.secondRewardType = secondType;
                dailyReward.secondReward = swrveData[4];
                dailyReward.secondAmount = secondAmount;
            }
        }

        return dailyReward;
    }

    public DailyRewardType GetRewardType(bool second)
    {
        return second ? secondRewardType : rewardType;
    }

    public string GetReward(bool second)
    {
        return second ? secondReward : reward;
    }

    public int GetRewardAmount(bool second)
    {
        return second ? secondAmount : amount;
    }

    /// <summary>
    /// Only the first reward's type sets the color.
    /// </summary>
    public Color GetRewardColor()
    {
        return rewardType.GetColor();
    }

    public DailyRewardState GetDailyRewardStatus(bool isCalendar = false)
    {
        if (isCalendar)
        {
            if (GameData.Instance.IsCalendarCollected(day.ToString()))
            {
                return DailyRewardState.COLLECTED;
            }

            // Calendar days are compared as numbers, so an earlier day is MISSED, the current day
            // ACTIVE and a later day TO_COLLECT.
            int calendarDay = DailyRewards.GetCurrentCalendarDate();
            if (calendarDay == day)
            {
                return DailyRewardState.ACTIVE;
            }
            return calendarDay > day ? DailyRewardState.MISSED : DailyRewardState.TO_COLLECT;
        }

        // For the login series, with last collected day 3, days up to 3 are COLLECTED, day 5 and
        // later are TO_COLLECT, and day 4 is decided below.
        int lastCollected = GameData.Instance.GetLastDailyReward();
        if (day <= lastCollected)
        {
            return DailyRewardState.COLLECTED;
        }
        if (day > lastCollected + 1)
        {
            return DailyRewardState.TO_COLLECT;
        }

        long lastTimestamp = GameData.Instance.GetLastDailyRewardTimestap();
        // Day 4 stays TO_COLLECT when day 3 was taken earlier on the same player date, which
        // allows one reward per date; with no stored timestamp it is ACTIVE.
        bool collectedToday = lastTimestamp > 0 && GetPlayerDate(lastTimestamp) == GetPlayerDate(Utils.getPlayerTimestamp());
        return collectedToday ? DailyRewardState.TO_COLLECT : DailyRewardState.ACTIVE;
    }

    // The calendar day of a timestamp of the player's clock (the device's, shifted by the profile's offset)
    internal static DateTime GetPlayerDate(long playerTimestamp)
    {
        return Utils.getDateTimeFromTimestamp(playerTimestamp).Date;
    }
}
