using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "DailyTask", menuName = "Config/DailyTask")]
public class DailyTasks : ScriptableObject
{
    public bool[] tasksList;
    public List<DailyTask> dailyTasksList;
    public List<DailyRewardChest> chestRewardsList;

    private Dictionary<string, DailyTask> dailyTasksDictionary;

    private List<string> smallTasks;
    private int smallTasksMaxOrder = -1;
    private List<string> bigTasks;
    private int bigTasksMaxOrder = -1;

    private List<string> smallTasksDrawable;
    private List<string> bigTasksDrawable;

    public bool allowRewardedVideo = true;
    public int rerollAllCost = 15;
    public int rerollSmallCost = 5;
    public int rerollBigCost = 10;

    public int pointsSmall = 1;
    public int pointsBig = 3;

    //calendar specific
    public List<DailyTaskCalendar> calendarTasksList;
    public int calendarRerollAllCost = 15;
    public int calendarPointsSmall = 1;
    public int calendarPointsBig = 3;
    public int calendarRerollSmallCost = 5;
    public int calendarRerollBigCost = 10;

    public bool calendarAllowRewardedVideo = true;

    public DailyTasks() : base()
    {
        dailyTasksList = new List<DailyTask>();
        dailyTasksDictionary = new Dictionary<string, DailyTask>();
        smallTasks = new List<string>();
        bigTasks = new List<string>();
        smallTasksDrawable = new List<string>();
        bigTasksDrawable = new List<string>();
        calendarTasksList = new List<DailyTaskCalendar>();
    }

    public Dictionary<string, DailyTask> GetDailyTaskDict()
    {
        if (dailyTasksDictionary.Count == 0)
        {
            dailyTasksList.Sort((a, b) => { return a.order.CompareTo(b.order); });

            smallTasks = new List<string>();
            bigTasks = new List<string>();
            smallTasksDrawable = new List<string>();
            bigTasksDrawable = new List<string>();
            int smallIndex = 0;
            int bigIndex = 0;
            for (int i = 0; i < dailyTasksList.Count; i++)
            {
                if (dailyTasksDictionary.ContainsKey(dailyTasksList[i].id))
                {
#if UNITY_EDITOR
                    Debug.LogWarning("DAILY TASK ID DUPLICATE: " + dailyTasksList[i].id);
#endif
                    dailyTasksList.RemoveAt(i);
                    i--;
                    continue;
                }

                dailyTasksDictionary.Add(dailyTasksList[i].id, dailyTasksList[i]);

                if (dailyTasksList[i].bIsBig)
                {
                    if (dailyTasksList[i].order >= 0)
                    {
                        bigTasks.Insert(bigIndex, dailyTasksList[i].id);
                        bigTasksMaxOrder = bigIndex;
                        bigIndex++;
                    }
                    else
                    {
                        bigTasks.Add(dailyTasksList[i].id);
                    }

                    if (dailyTasksList[i].bCanBeDrawn)
                    {
                        bigTasksDrawable.Add(dailyTasksList[i].id);
                    }
                }
                else
                {
                    if (dailyTasksList[i].order >= 0)
                    {
                        smallTasks.Insert(smallIndex, dailyTasksList[i].id);
                        smallTasksMaxOrder = smallIndex;
                        smallIndex++;
                    }
                    else
                    {
                        smallTasks.Add(dailyTasksList[i].id);
                    }

                    if (dailyTasksList[i].bCanBeDrawn)
                    {
                        smallTasksDrawable.Add(dailyTasksList[i].id);
                    }
                }
            }
        }
        return dailyTasksDictionary;
    }

    public void UpdateVariables()
    {
        allowRewardedVideo = SWRVE.GetResourceAttribute<bool>("DailyTasks", "AllowRewardedVideo", true);

        // Daily tasks
        int tasksCount = SWRVE.GetResourceAttribute<int>("DailyTasks", "Count", 0);
        if (tasksCount > 0)
        {
            dailyTasksList = new List<DailyTask>();
            for (int i = 0; i < tasksCount; i++)
            {
                string[] swrveData = SWRVE.GetResourceAttributeArray("DailyTasks", "DailyTask_" + i, new string[] { });
                DailyTask task = DailyTask.Deserialize(swrveData, "DailyTask_" + i, false, GameData.Instance.dailyRewardsDatabase.GetDailyRewardTypeDict());
                if (task != null)
                {
                    dailyTasksList.Add(task);
                }
            }
        }

        // Big Tasks
        int bigTasksCount = SWRVE.GetResourceAttribute<int>("DailyTasks", "BigCount", 0);
        if (bigTasksCount > 0)
        {
            for (int i = 0; i < bigTasksCount; i++)
            {
                string[] swrveData = SWRVE.GetResourceAttributeArray("DailyTasks", "DailyBigTask_" + i, new string[] { });
                DailyTask task = DailyTask.Deserialize(swrveData, "DailyBigTask_" + i, true, GameData.Instance.dailyRewardsDatabase.GetDailyRewardTypeDict());
                if (task != null)
                {
                    dailyTasksList.Add(task);
                }
            }
        }
        if (bigTasksCount > 0 || tasksCount > 0)
        {
            dailyTasksDictionary = new Dictionary<string, DailyTask>();
            GetDailyTaskDict();
        }

        // ChestRewards
        int chestCount = SWRVE.GetResourceAttribute<int>("DailyTasks", "ChestCount", 0);
        if (chestCount > 0)
        {
            chestRewardsList = new List<DailyRewardChest>();
            for (int i = 0; i < chestCount; i++)
            {
                string[] swrveData = SWRVE.GetResourceAttributeArray("DailyTasks", "ChestTask_" + i, new string[] { });
                DailyRewardChest chestReward = DailyRewardChest.Deserialize(swrveData);
                if (chestReward != null)
                {
                    chestRewardsList.Add(chestReward);
                }
            }
        }

        string[] data = SWRVE.GetResourceAttributeArray("DailyTasks", "RerollCost", new string[] { });
        if (data.Length == 3)
        {
            int.TryParse(data[0], out rerollSmallCost);
            int.TryParse(data[1], out rerollBigCost);
            int.TryParse(data[2], out rerollAllCost);
        }

        data = SWRVE.GetResourceAttributeArray("DailyTasks", "Points", new string[] { });
        if (data.Length == 2)
        {
            int.TryParse(data[0], out pointsSmall);
            int.TryParse(data[1], out pointsBig);
        }

        data = SWRVE.GetResourceAttributeArray("DailyTasksCalendar", "RerollCost", new string[] { });
        if (data.Length == 3)
        {
            int.TryParse(data[0], out calendarRerollSmallCost);
            int.TryParse(data[1], out calendarRerollBigCost);
            int.TryParse(data[2], out calendarRerollAllCost);
        }
        data = SWRVE.GetResourceAttributeArray("DailyTasksCalendar", "Points", new string[] { });
        if (data.Length == 2)
        {
            int.TryParse(data[0], out calendarPointsSmall);
            int.TryParse(data[1], out calendarPointsBig);
        }

        // calendar tasks
        tasksCount = SWRVE.GetResourceAttribute<int>("DailyTasksCalendar", "Count", 0);
        if (tasksCount > 0)
        {
            calendarTasksList = new List<DailyTaskCalendar>();
            for (int i = 0; i < tasksCount; i++)
            {
                string[] swrveData = SWRVE.GetResourceAttributeArray("DailyTasksCalendar", "TaskCalendar_" + i, new string[] { });
                DailyTaskCalendar calendarTask = DailyTaskCalendar.Deserialize(swrveData, GameData.Instance.dailyRewardsDatabase.GetDailyRewardTypeDict(), calendarPointsSmall, calendarPointsBig);
                if (calendarTask != null)
                {
                    calendarTasksList.Add(calendarTask);
                }
            }
        }
        calendarAllowRewardedVideo = SWRVE.GetResourceAttribute<bool>("DailyTasksCalendar", "AllowRewardedVideo", calendarAllowRewardedVideo);

        GameData.Instance.CheckCalendarDailyTasks(); // play filer logic right after reading swerve
    }

    public void SetTrophyData(string taskID, bool isCalendar = false)
    {
        GetDailyTaskDict();

        if (taskID == string.Empty)
        {
            return;
        }

        Trophy trophy = null;
        int targetValue = 1;
        if (isCalendar)
        {
            DailyTaskCalendar calendar = GetCurrentCalendar();
            if (calendar == null || !calendar.GetTaskDict().ContainsKey(taskID))
            {
                return;
            }

            trophy = calendar.GetTaskDict()[taskID].GetTrophy();
            targetValue = calendar.GetTaskDict()[taskID].conditionValue;
        }
        else
        {
            if (!dailyTasksDictionary.ContainsKey(taskID))
            {
                return;
            }
            trophy = dailyTasksDictionary[taskID].GetTrophy();
            targetValue = dailyTasksDictionary[taskID].conditionValue;
        }

        if (trophy == null)
        {
            return;
        }
        trophy.TargetValueProgress = targetValue;
    }

    public DailyTask DrawTask(int inSlot, bool isBig)
    {
        if (dailyTasksDictionary.Count == 0)
        {
            GetDailyTaskDict();
        }

        // build current trophy list
        List<string> trophies = new List<string>();
        for (int i = 0; i < tasksList.Length; i++)
        {
            string taskID = GameData.Instance.GetDailyTaskID(i);
            if (taskID != string.Empty && dailyTasksDictionary.ContainsKey(taskID))
            {
                trophies.Add(dailyTasksDictionary[taskID].trophyID);
            }
        }

        DailyTask task = null;
        int taskIndex = GameData.Instance.GetTaskOrder(isBig);
        int taskMaxIndex = isBig ? bigTasksMaxOrder : smallTasksMaxOrder;
        // trying to get next or current task from list
        if (taskIndex <= (isBig ? bigTasksMaxOrder : smallTasksMaxOrder))
        {
            if (isBig && bigTasks.Count > taskIndex)
            {
                task = dailyTasksDictionary[bigTasks[taskIndex]];
            }
            else if (!isBig && smallTasks.Count > taskIndex)
            {
                task = dailyTasksDictionary[smallTasks[taskIndex]];
            }
            if (task != null && trophies.Contains(task.trophyID))
            {
                // if task was drawn before, skip to next one
#if UNITY_EDITOR
                Debug.Log("skip task since it repeats: " + task.id);
#endif
                task = null;
            }
            else
            {
                GameData.Instance.SetTaskOrder(isBig, ++taskIndex);
            }
        }

        // if no such task, drawing random
        if (task == null)
        {
            // randomly select task
            // make sure the same isn't repeated
            task = DrawRandomTask(isBig, trophies);
        }

        GameData.Instance.SetDailyTask(inSlot, task.id);
        SetTrophyData(task.id, false);
        GameData.Instance.ResetTrophyProgress(task.trophyID);

        if (GameData.Instance.DailyTaskChanged != null)
        {
            GameData.Instance.DailyTaskChanged();
        }
        return task;
    }
    public DailyTask DrawRandomTask(bool isBig, List<string> trophies)
    {
        List<string> tasksList = isBig ? bigTasksDrawable : smallTasksDrawable;
        int randomTaskIndex = UnityEngine.Random.Range(0, tasksList.Count - 1);

        for (int i = 0; i < tasksList.Count; i++)
        {
            if (tasksList.Count <= randomTaskIndex)
            {
                randomTaskIndex = 0;
            }

            if (dailyTasksDictionary.ContainsKey(tasksList[randomTaskIndex]) && !trophies.Contains(dailyTasksDictionary[tasksList[randomTaskIndex]].trophyID) && ValidateSkill(dailyTasksDictionary[tasksList[randomTaskIndex]].GetTrophy()))
            {
                return dailyTasksDictionary[tasksList[randomTaskIndex]];
            }

            randomTaskIndex++;
        }

        if (tasksList.Count <= randomTaskIndex)
        {
            randomTaskIndex = 0;
        }

        // no non drawn tasks - just draw one
        return dailyTasksDictionary[tasksList[randomTaskIndex]];
    }

    private bool ValidateSkill(Trophy trophy)
    {
        if (trophy == null)
        {
            return false;
        }

        if (trophy.Conditions.Count == 1)
        {
            PioneerSkills skills = GameData.Instance.getSkills();
            string conditionValue = trophy.Conditions[0].ConditionValue;
            string conditionName = trophy.Conditions[0].ConditionName;

            if (skills.SkillsDictionary.ContainsKey(conditionValue) && skills.SkillsDictionary[conditionValue].IsLocked())
            {
                if (conditionName == "SOURCE" || conditionName == "ID")
                {
                    return false;
                }
            }
        }
        return true;
    }

    public DailyTaskCalendar GetCurrentCalendar()
    {
        if (GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar() != null)
        {
            return null;
        }

        long now = Utils.getPlayerTimestamp();
        for (int i = 0; i < calendarTasksList.Count; i++)
        {
            if (calendarTasksList[i].startTime <= now && calendarTasksList[i].endTime >= now)
            {
                GameData.Instance.SetLastCollectedCalendar(calendarTasksList[i].calendarName);
                return calendarTasksList[i];
            }
        }
        return null;
    }

    public DailyTask DrawCalendarTask(int inSlot)
    {
        DailyTaskCalendar calendar = GetCurrentCalendar();
        if (calendar == null || !calendar.CanDrawTask(inSlot))
        {
            return null;
        }

        return calendar.DrawTask(inSlot);
    }

    public bool CanDrawCalendarTask(int inSlot)
    {
        DailyTaskCalendar calendar = GetCurrentCalendar();
        if (calendar == null)
        {
            return false;
        }
        return calendar.CanDrawTask(inSlot);
    }
}
