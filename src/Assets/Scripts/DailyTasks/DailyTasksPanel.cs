/*
 * Runs the daily-tasks screen in one of two modes, picked by isCalendar: regular daily tasks or
 * the tasks of the active calendar. Awake builds one DailyTaskTile per slot and fills the texts.
 * OnEnable subscribes to that mode's collected event, which OnDisable removes, and schedules a
 * timer toward the next midnight. Collection events and the reroll-all action lead back to Refresh
 * or to GameData's reroll methods. RefreshRerollAllButton dims and disables the reroll button when
 * rerolling would have nothing to act on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyTasksPanel : MonoBehaviour
{
    public bool isCalendar = false;
    public DailyTasks dailyTasksDatabase;
    public List<DailyTaskTile> tasks;
    public GameObject taskPrefab;
    public Transform tasksPanel;
    public Transform calendarTasksPanel;
    public GameObject calendarImage;
    public Text calendarName;
    public Text calendarTimer;
    public DailyTaskChestTile chestPanel;
    public Text bottomText;

    public Button rerollButtonButton;
    public GameObject rerollButton;
    public Text rerollText;
    public CanvasGroup rerollButtonGroup;

    public DailyRewardContent rewardPanel;
    public GameObject Ship3D;

    private void Awake()
    {
        // The localized string receives the small-task and big-task point values as its two format
        // arguments.
        bottomText.text = string.Format(Localizer.text("DAILY_TASKS_BOTTOM_TEXT"), dailyTasksDatabase.pointsSmall, GameData.Instance.dailyTasksDatabase.pointsBig);
        if (isCalendar)
        {
            rerollText.text = dailyTasksDatabase.calendarRerollAllCost.ToString();
        }
        else
        {
            rerollText.text = dailyTasksDatabase.rerollAllCost.ToString();
        }
        GenerateRewards();
    }

    private void OnDisable()
    {
        // Unity's bool conversion is false when the instance is null or destroyed, so
        // unsubscribing is skipped during teardown instead of touching a dead object.
        if (GameData.Instance)
        {
            if (isCalendar)
            {
                GameData.Instance.CalendarDailyTaskCollected -= DailyTaskCollected;
            }
            else
            {
                GameData.Instance.DailyTaskCollected -= DailyTaskCollected;
            }
        }
        if (isCalendar && Ship3D != null) // stop sun rotation
        {
            Ship3D.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (isCalendar)
        {
            SWRVE.SendEvent("menu.enterCalendarDailyTasks");
        }
        else
        {
            SWRVE.SendEvent("menu.enterDailyTask");
        }
        // This must be the same event that OnDisable removes for this mode; otherwise GameData
        // would keep calling DailyTaskCollected after the panel is hidden.
        if (isCalendar)
        {
            GameData.Instance.CalendarDailyTaskCollected += DailyTaskCollected;
        }
        else
        {
            GameData.Instance.DailyTaskCollected += DailyTaskCollected;
        }

        if (isCalendar) // enable sun rotation
        {
            Ship3D.SetActive(true);
        }

        CalculateRefreshDate();

        if (refreshTime < Utils.getPlayerTimestamp())
        {
            Refresh();
        }
        else
        {
            StartCoroutine(RefreshDateAfterDelay(refreshTime - Utils.getPlayerTimestamp()));
        }

        RefreshRerollAllButton();
    }

    /// <summary>
    /// Waits one second past the delay so the recomputed date falls on the following day; this
    /// coroutine only recomputes refreshTime and does not refresh the tiles.
    /// </summary>
    IEnumerator RefreshDateAfterDelay(float delayTime)
    {
        yield return new WaitForSeconds(delayTime + 1);
        CalculateRefreshDate();
    }

    long refreshTime = 0;
    /// <summary>
    /// Seconds since 1970 of the midnight after the current player time. For example, at 10:00 the
    /// result is 14 hours ahead, so the caller waits 50400 + 1 seconds.
    /// </summary>
    private void CalculateRefreshDate()
    {
        DateTime timeDate = Utils.getDateTimeFromTimestamp(Utils.getPlayerTimestamp());
        timeDate = timeDate.AddDays(1);
        timeDate = new DateTime(timeDate.Year, timeDate.Month, timeDate.Day, 0, 0, 0, 0, DateTimeKind.Utc);
        refreshTime = (long)timeDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
    }

    private void Refresh()
    {
        for (int i = 0; i < tasks.Count; i++)
        {
            tasks[i].Refresh();
        }
        chestPanel.RefreshStatus();
        CalculateRefreshDate();
        // Each Refresh schedules a fresh wait toward the new midnight.
        StartCoroutine(RefreshDateAfterDelay(refreshTime - Utils.getPlayerTimestamp()));
        RefreshRerollAllButton();
    }
    private void RefreshRerollAllButton()
    {
        if (isCalendar)
        {
            bool canDraw = false;
            // Calendar mode always has the two slots, 0 and 1, that GenerateRewards creates, and
            // one drawable slot is enough to enable the button.
            for (int i = 0; i < 2; i++)
            {
                if (GameData.Instance.dailyTasksDatabase.CanDrawCalendarTask(i))
                {
                    canDraw = true;
                }
            }

            if (!canDraw)
            {
                rerollButtonGroup.alpha = 0.4f;
                rerollButtonButton.enabled = false;
            }
            else
            {
                rerollButtonGroup.alpha = 1;
                rerollButtonButton.enabled = true;
            }
        }
        else
        {
            // This stays true unless some slot holds a task whose trophy is not yet ready to
            // claim. With three slots, two claimable and one in progress, the button is enabled.
            bool needsDraw = true;
            for (int i = 0; i < dailyTasksDatabase.tasksList.Length; i++)
            {
                DailyTask task = GameData.Instance.GetDailyTask(i, dailyTasksDatabase.tasksList[i]);
                if (task != null && task.GetTrophy() != null && !task.GetTrophy().IsReadyToClaim())
                {
                    needsDraw = false;
                }
            }

            if (needsDraw)
            {
                rerollButtonGroup.alpha = 0.4f;
                rerollButtonButton.enabled = false;
            }
            else
            {
                rerollButtonGroup.alpha = 1;
                rerollButtonButton.enabled = true;
            }
        }
    }

    private void DailyTaskCollected()
    {
        Refresh();
    }
    public void RerollAll()
    {
        if (!isCalendar)
        {
            RerollAllTasks();
        }
        else
        {
            RerollAllCalendarTasks();
        }
    }
    private void RerollAllTasks()
    {
        if (dailyTasksDatabase.rerollAllCost <= GameData.Instance.getGems())
        {
            SWRVE.SendEvent("dailyLogin.dailyTaskResetAll");
            GameData.Instance.spendGems(dailyTasksDatabase.rerollAllCost);
            GameData.Instance.RerollTasks();
            if (GameData.Instance.DailyTaskChanged != null)
            {
                GameData.Instance.DailyTaskChanged();
            }
        }
        else
        {
            // Passes the shortfall: a cost of 15 with 9 gems reports 6.
            GameData.Instance.notEnoughGemsForPurchase(dailyTasksDatabase.rerollAllCost - GameData.Instance.getGems());
        }
    }
    private void RerollAllCalendarTasks()
    {
        if (dailyTasksDatabase.calendarRerollAllCost <= GameData.Instance.getGems())
        {
            SWRVE.SendEvent("dailyLogin.calendarDailyTaskResetAll");
            GameData.Instance.spendGems(dailyTasksDatabase.calendarRerollAllCost);
            GameData.Instance.RerollCalendarTasks();
            if (GameData.Instance.CalendarDailyTaskChanged != null)
            {
                GameData.Instance.CalendarDailyTaskChanged();
            }
        }
        else
        {
            GameData.Instance.notEnoughGemsForPurchase(dailyTasksDatabase.calendarRerollAllCost - GameData.Instance.getGems());
        }
        // Unlike the regular path, the button state is re-evaluated here because the calendar may
        // have run out of drawable tasks after the reroll.
        RefreshRerollAllButton();
    }

    private void GenerateRewards()
    {
        if (isCalendar)
        {
            // The sizes of the two calendar slots are read from the first two entries of
            // tasksList, so that array needs at least two elements.
            for (int i = 0; i < 2; i++)
            {
                CreateReward(dailyTasksDatabase.tasksList[i], i);
            }

            // This needs an active calendar, because lockitName is read without a null check.
            // GetCurrentCalendar also records the found calendar's name as the last collected one.
            DailyTaskCalendar calendar = dailyTasksDatabase.GetCurrentCalendar();
            calendarName.text = Localizer.text(calendar.lockitName);
            calendarTimer.text = string.Format(Localizer.text("CALENDAR_FINISH_TASKS"), DailyRewards.GetCalendarDate(calendar.endTime));
            calendarImage.SetActive(true);
            tasksPanel.gameObject.SetActive(false);
        }
        else
        {
            for (int i = 0; i < dailyTasksDatabase.tasksList.Length; i++)
            {
                CreateReward(dailyTasksDatabase.tasksList[i], i);
            }
            calendarImage.SetActive(false);
            tasksPanel.gameObject.SetActive(true);
        }
    }
    private void CreateReward(bool isBigTask, int slot)
    {
        // Calendar tiles go under calendarTasksPanel, because tasksPanel is hidden in calendar
        // mode.
        GameObject newObject = Instantiate(taskPrefab, isCalendar ? calendarTasksPanel : tasksPanel);
        DailyTaskTile tile = newObject.GetComponent<DailyTaskTile>();
        tile.SetIsCalendar(isCalendar);
        tile.SetTaskSize(isBigTask);
        tile.slot = slot;
        tile.rewardPanel = rewardPanel;
        // Mode, size and slot are set before Refresh so the tile draws the right task on its first
        // refresh.
        tile.Refresh();
        // Adding the tile here is what lets later Refresh calls reach it.
        tasks.Add(tile);
    }
}
