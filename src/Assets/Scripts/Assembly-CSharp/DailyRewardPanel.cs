using System.Collections.Generic;
using UnityEngine;

// The daily login rewards (or the current reward calendar's): a tile a day, and today's reward collected through its reward type.
public class DailyRewardPanel : MonoBehaviour
{
    public bool isCalendar;
    public DailyRewardContent rewardPanel;

    private int selectedDay;

    private void OnEnable()
    {
        List<DailyReward> rewards = GetRewards();
        DailyRewardTile[] tiles = GetComponentsInChildren<DailyRewardTile>(true);
        for (int i = 0; rewards != null && i < tiles.Length && i < rewards.Count; i++)
        {
            tiles[i].SetReward(rewards[i], isCalendar);
        }
        SelectDay(isCalendar ? DailyRewards.GetCurrentCalendarDate() : GameData.Instance.GetLastDailyReward() + 1);
    }

    // focuses the tile of the given day (the tiles are the panel's children, in day order)
    public void SelectDay(int day)
    {
        selectedDay = day;
        DailyRewardTile[] tiles = GetComponentsInChildren<DailyRewardTile>(true);
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i].Selected(i == day);
        }
    }

    // the collect button: the selected day's reward, when it is today's and not collected yet
    public void CollectButtonPress()
    {
        List<DailyReward> rewards = GetRewards();
        if (rewards == null || selectedDay < 0 || selectedDay >= rewards.Count || rewards[selectedDay].GetDailyRewardStatus(isCalendar) != DailyRewardState.ACTIVE)
        {
            return;
        }

        DailyReward reward = rewards[selectedDay];
        // as the tile shows it: the second reward once the rewards went round, or for a skill already unlocked or full
        bool second = isCalendar ? reward.GetRewardAmount(false) == 0 && reward.GetRewardType(false).IsSkillUnlocked(reward.GetReward(false))
            : GameData.Instance.GetLastDailyRewardEndedTimes() > 0;
        second = second || !reward.GetRewardType(false).CanGetTokens(reward.GetReward(false));
        DailyRewardType type = reward.GetRewardType(second);
        type.OnCollected += delegate
        {
            if (isCalendar)
            {
                GameData.Instance.CollectCalendarDailyReward(reward.day);
            }
            else
            {
                GameData.Instance.CollectDailyReward();
            }
            SelectDay(selectedDay);
        };
        type.Collect(reward.GetReward(second), reward.GetRewardAmount(second), 1, rewardPanel);
    }

    private List<DailyReward> GetRewards()
    {
        if (!isCalendar)
        {
            return GameData.Instance.dailyRewardsDatabase.dailyRewardsList;
        }
        DailyRewardCalendar calendar = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
        return calendar != null ? calendar.dailyRewardsList : null;
    }
}
