/*
 * Parses a calendar's header fields from Swrve, looks up each of its day rewards under
 * DailyRewardsCalendarConfig, and turns the DD-MM start date and the day count into UTC timestamps
 * in seconds. A short field list, a bad count, no usable reward, a bad date or a bad chest count
 * gives null; only the trailing days-shown-before field is optional.
 */
using System;
using System.Collections.Generic;

// A reward calendar: one reward a day for a limited time, and a chest for the days collected.
[Serializable]
public class DailyRewardCalendar
{
    public string calendarName;
    public string lockitName;
    public string tabLockitName;
    public long showTime;
    public long startTime;
    public long endTime;
    public string popupDeeplink;

    public List<DailyReward> dailyRewardsList;
    public DailyRewardChest chestReward;

    // format: calendarName / lockitName / tabLockitName / count / start date (DD-MM) / days / chestRewardName / chest collect times / popupDeeplink [/ days shown before the start]
    // the rewards: DailyRewardsCalendarConfig, calendarName_0 ... calendarName_(count - 1)
    public static DailyRewardCalendar Deserialize(string[] swrveData, Dictionary<string, DailyRewardType> inRewardsTypes)
    {
        if (swrveData.Length < 9)
        {
            return null;
        }

        DailyRewardCalendar retVal = new DailyRewardCalendar();
        // i walks the fields in order, so each read below must keep the sequence of the format.
        int i = 0;
        retVal.calendarName = swrveData[i++];
        retVal.lockitName = swrveData[i++];
        retVal.tabLockitName = swrveData[i++];

        int rewardsCount;
        if (!int.TryParse(swrveData[i++], out rewardsCount) || rewardsCount <= 0)
        {
            return null;
        }

        retVal.dailyRewardsList = new List<DailyReward>();
        for (int j = 0; j < rewardsCount; j++)
        {
            string[] rewardSwrveData = SWRVE.GetResourceAttributeArray("DailyRewardsCalendarConfig", retVal.calendarName + "_" + j, new string[0]);
            // Days are numbered by the rewards kept so far, so if entry _1 of three is invalid,
            // the kept rewards are days 0 and 1; an absent entry reads as an empty array and is
            // skipped.
            DailyReward reward = DailyReward.Deserialize(rewardSwrveData, retVal.dailyRewardsList.Count, inRewardsTypes);
            if (reward != null)
            {
                retVal.dailyRewardsList.Add(reward);
            }
        }

        if (retVal.dailyRewardsList.Count == 0)
        {
            return null;
        }

        string[] dayMonth = swrveData[i++].Split('-');
        int day, month, days;
        if (dayMonth.Length != 2 || !int.TryParse(dayMonth[0], out day) || !int.TryParse(dayMonth[1], out month)
            || !int.TryParse(swrveData[i++], out days) || days <= 0)
        {
            return null;
        }

        DateTime nowDate = Utils.getDateTimeFromTimestamp(Utils.getPlayerTimestamp());
        // Built in the player clock's current year; a day and month that make no valid date in
        // that year throw from the DateTime constructor.
        DateTime start = new DateTime(nowDate.Year, month, day, 0, 0, 0, 0, DateTimeKind.Utc);
        // if in december and data starts in jan, next year
        if (start.AddDays(days).Year != start.Year && nowDate.Month < 6)
        {
            // For example, start 20-12 with 20 days, read in January: the window ends in the next
            // year and the month is below 6, so the start moves back to last December.
            start = start.AddYears(-1);
        }
        retVal.startTime = (long)start.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        retVal.endTime = retVal.startTime + days * 24 * 60 * 60;

        string chestName = swrveData[i++];
        int collectTimes;
        if (!int.TryParse(swrveData[i++], out collectTimes))
        {
            return null;
        }
        retVal.chestReward = new DailyRewardChest(chestName, collectTimes);

        retVal.popupDeeplink = swrveData[i++];

        int daysShownBefore = 0;
        if (swrveData.Length > i)
        {
            // TryParse leaves 0 on failure, so an unreadable value shows the calendar from its
            // start time.
            int.TryParse(swrveData[i++], out daysShownBefore);
        }
        retVal.showTime = retVal.startTime - daysShownBefore * 24 * 60 * 60;

        return retVal;
    }
}
