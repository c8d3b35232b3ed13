using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class DailyTaskCalendar
{
    public string calendarName;
    public string lockitName;
    public string tabLockitName;
    public long startTime;
    public long endTime;
    public string popupDeeplink;

    public List<DailyTask> dailyTasksList = null;
    private Dictionary<string, DailyTask> taskDict;
    public DailyRewardChest chestReward = null;

    // format calendar:calendarName / lockitName / tabLockitName / count / task1... taskCount / start date(DD-MM (format day of month-month) / rewardTimeSpan / chestRewardName
    public static DailyTaskCalendar Deserialize(string[] swrveData, Dictionary<string, DailyRewardType> inRewardsTypes, int smallPoinst, int bigPoints)
    {
        if (swrveData.Length < 8)
        {
#if UNITY_EDITOR
            Debug.LogWarning("smth wrong with data");
#endif
            return null;
        }

        // count number of tasks
        DailyTaskCalendar retVal = new DailyTaskCalendar();
        int i = 0;
        retVal.calendarName = swrveData[i++];
        retVal.lockitName = swrveData[i++];
        retVal.tabLockitName = swrveData[i++];

        int tasksCount = int.Parse(swrveData[i++]);
        if (tasksCount == 0)
        {
            return null;
        }

        // Deserialize tasks
        retVal.dailyTasksList = new List<DailyTask>();
        retVal.taskDict = new Dictionary<string, DailyTask>();
        int maxGemsAmmount = 0;
        for (int j = 0; j < tasksCount; j++)
        {
            string[] taskSwrveData = SWRVE.GetResourceAttributeArray("DailyTasksCalendarConfig", retVal.calendarName + "_" + j, new string[] { });
            DailyTask task = DailyTask.Deserialize(taskSwrveData, retVal.calendarName + "_" + j, false, inRewardsTypes);
            if (task != null)
            {
                retVal.dailyTasksList.Add(task);
                retVal.taskDict.Add(task.id, task);
                if (!task.bIsBig)
                {
                    maxGemsAmmount += smallPoinst;
                }
                else
                {
                    maxGemsAmmount += bigPoints;
                }
            }
        }

        if (retVal.dailyTasksList.Count == 0)
        {
            return null;
        }

        // sorting tasks by order
        retVal.dailyTasksList.Sort((a, b) => { return a.order.CompareTo(b.order); });

        // take start time string
        DateTime nowDate = Utils.getDateTimeFromTimestamp(Utils.getPlayerTimestamp());
        string[] dayMonth = swrveData[i++].Split('-');
        if (dayMonth.Length != 2)
        {
            return null;
        }
        int day = int.Parse(dayMonth[0]);
        int month = int.Parse(dayMonth[1]);

        // get timespan in send - monday
        int timeSpanInSec = int.Parse(swrveData[i++]);
        if (timeSpanInSec == 0)
        {
            return null;
        }

        // create start-end PlayerTimestamps

        DateTime start = new DateTime(nowDate.Year, month, day, 0, 0, 0, 0, DateTimeKind.Utc);
        // if in december and data starts in jan, next year
        if (start.AddSeconds(timeSpanInSec * 24 * 60 * 60).Year != start.Year && nowDate.Month < 6)
        {
            start = start.AddYears(-1);
        }
        retVal.startTime = (long)start.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        retVal.endTime = retVal.startTime + timeSpanInSec * 24 * 60 * 60;

        // Chest
        retVal.chestReward = new DailyRewardChest(swrveData[i++], maxGemsAmmount);

        retVal.popupDeeplink = swrveData[i++];
        return retVal;
    }

    public bool CanDrawTask(int index)
    {
        int calendarCurrentSlot = GameData.Instance.GetCalendarTaskStatus(); // to know if it still needs drawing

        if (dailyTasksList.Count > calendarCurrentSlot)
        {
            return true;
        }
        
        List<string> trophies = new List<string>(GameData.Instance.GetCalendarTasksDone());
        List<PlayerData.DailyTasksPlayerData> calendarTasks = GameData.Instance.GetCalendarTasks();
        for (int i = 0; i < calendarTasks.Count; i++)
        {
            if (!trophies.Contains(calendarTasks[i].id))
            {
                trophies.Add(calendarTasks[i].id);
            }
        }
        for (int i = 0; i < dailyTasksList.Count; i++)
        {
            if (!trophies.Contains(dailyTasksList[i].id))
            {
                return true;
            }
        }

        return false;
    }

    public DailyTask DrawTask(int index)
    {
        GameData gameData = GameData.Instance;

        List<PlayerData.DailyTasksPlayerData> calendarTasks = gameData.GetCalendarTasks();

        int calendarCurrentSlot = gameData.GetCalendarTaskStatus(); // to know if it still needs drawing

        DailyTask outTask = null;

        if (dailyTasksList.Count > calendarCurrentSlot)
        {
            for (int i = 0; i < calendarTasks.Count; i++)
            {
                if (index != i && calendarTasks[i].id != string.Empty && GetTaskDict()[calendarTasks[i].id].trophyID == dailyTasksList[calendarCurrentSlot].trophyID)
                {
                    // if task was drawn before, skip to next one
#if UNITY_EDITOR
                    Debug.Log("skip task since it repeats: " + calendarTasks[i].id);
#endif
                    gameData.SetCalendarTaskStatus(++calendarCurrentSlot);
                    return DrawTask(index);
                }
            }

            outTask = dailyTasksList[calendarCurrentSlot];
            calendarCurrentSlot++;
            gameData.SetCalendarTaskStatus(calendarCurrentSlot);
        }
        else
        {
            List<string> possibleTasks = new List<string>();
            List<string> trophies = new List<string>(gameData.GetCalendarTasksDone());
            for (int i = 0; i < calendarTasks.Count; i++)
            {
                if (!trophies.Contains(calendarTasks[i].id))
                {
                    trophies.Add(calendarTasks[i].id);
                }
            }
            for (int i = 0; i < dailyTasksList.Count; i++)
            {
                if (!trophies.Contains(dailyTasksList[i].id))
                {
                    possibleTasks.Add(dailyTasksList[i].id);
                }
            }

            if (possibleTasks.Count == 0)
            {
                return null;
            }

            outTask = GetTaskDict()[possibleTasks[UnityEngine.Random.Range(0, possibleTasks.Count)]];
        }
        if (outTask == null)
        {
            return null;
        }

        gameData.SetDailyTask(index, outTask.id, true);
        gameData.dailyTasksDatabase.SetTrophyData(outTask.id, true);
        gameData.ResetTrophyProgress(outTask.trophyID);

        if (gameData.CalendarDailyTaskChanged != null)
        {
            gameData.CalendarDailyTaskChanged.Invoke();
        }
        return outTask;
    }

    public Dictionary<string, DailyTask> GetTaskDict()
    { 
        if (taskDict == null)
        {
            taskDict = new Dictionary<string, DailyTask>();
            for (int i = 0; i < dailyTasksList.Count; i++)
            {
                taskDict.Add(dailyTasksList[i].id, dailyTasksList[i]);
            }
        }
        return taskDict;
    }
}
