/*
 * Counts pending daily-login notifications and shows the total on a text label, a set of hint
 * objects and an optional rotation component. The sources are daily rewards, the daily reward
 * chest, daily tasks, the task chest and their calendar variants. The four check flags choose
 * which sources are counted and which GameData events (plus trophy completion for daily tasks)
 * trigger a recount: OnEnable subscribes and recounts, and OnDisable unsubscribes. DailyLoginPopup
 * also calls the static checks directly to pick a tab. When enabled, the component can register
 * developer console commands that edit reward, task, chest and calendar state in GameData for
 * testing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class DailyLoginNotifications : MonoBehaviour
{
	public GameObject[] notificationHint;
	public Text notificationCount;
	public CFX2_AutoRotate autoRorateComponent;
	/// <summary>
	/// Read only in OnEnable, so the console commands are registered each time the component is
	/// enabled with this set.
	/// </summary>
	public bool registerConsoleCommands = false;
	/// <summary>
	/// Each check flag gates both the counting in RefreshNotifications and the event subscriptions
	/// in OnEnable/OnDisable; DailyLoginPopup rewrites the two calendar flags at runtime.
	/// </summary>
	public bool checkDailyRewardsNotifications = false;
	public bool checkDailyTasksNotifications = false;
	public bool checkCalendarDailyRewardsNotifications = false;
	public bool checkCalendarDailyTasksNotifications = false;

	/// <summary>
	/// Subscribes only to the events of sources whose flag is set, then recounts at once so the
	/// badge is correct before any event fires.
	/// </summary>
	private void OnEnable()
	{
		if(checkDailyRewardsNotifications)
		{
			GameData.Instance.DailyRewarCollected += RefreshNotifications;
			GameData.Instance.DailyRewarChestCollected += RefreshNotifications;
			GameData.Instance.DailyRewarChestReset += RefreshNotifications;
		}
		
		if(checkDailyTasksNotifications)
		{
			GameData.Instance.DailyTaskChanged += RefreshNotifications;
			GameData.Instance.DailyTaskChestCollected += RefreshNotifications;
			GameData.Instance.DailyTaskCollected += RefreshNotifications;
			// Trophy completion can make a daily task claimable without any GameData task event,
			// so it also triggers a recount.
			TrophiesManager.TrophyCompleted += onTrophyCompleted;
		}

		if(checkCalendarDailyRewardsNotifications)
		{
			GameData.Instance.DailyCalendarRewarCollected += RefreshNotifications;
			GameData.Instance.DailyCalendarRewarChestCollected += RefreshNotifications;
		}

		if(checkCalendarDailyTasksNotifications)
		{
			GameData.Instance.CalendarDailyTaskChanged += RefreshNotifications;
			GameData.Instance.CalendarDailyTaskChestCollected += RefreshNotifications;
			GameData.Instance.CalendarDailyTaskCollected += RefreshNotifications;
		}

		if(registerConsoleCommands)
			RegisterConsoleCommands();
		
		RefreshNotifications();
	}

	/// <summary>
	/// Unsubscribes using the flag values current at disable time; the GameData.Instance check
	/// skips this when the singleton has already been destroyed, for example during scene teardown.
	/// </summary>
	private void OnDisable()
	{
		if(GameData.Instance)
		{
			if(checkDailyRewardsNotifications)
			{
				GameData.Instance.DailyRewarCollected -= RefreshNotifications;
				GameData.Instance.DailyRewarChestCollected -= RefreshNotifications;
				GameData.Instance.DailyRewarChestReset -= RefreshNotifications;
			}
			
			if(checkDailyTasksNotifications)
			{
				GameData.Instance.DailyTaskChanged -= RefreshNotifications;
				GameData.Instance.DailyTaskChestCollected -= RefreshNotifications;
				GameData.Instance.DailyTaskCollected -= RefreshNotifications;
				TrophiesManager.TrophyCompleted -= onTrophyCompleted;
			}

			if(checkCalendarDailyRewardsNotifications)
			{
				GameData.Instance.DailyCalendarRewarCollected -= RefreshNotifications;
				GameData.Instance.DailyCalendarRewarChestCollected -= RefreshNotifications;
			}

			if(checkCalendarDailyTasksNotifications)
			{
				GameData.Instance.CalendarDailyTaskChanged -= RefreshNotifications;
				GameData.Instance.CalendarDailyTaskChestCollected -= RefreshNotifications;
				GameData.Instance.CalendarDailyTaskCollected -= RefreshNotifications;
			}
		}
	}

	/// <summary>
	/// Adapter so the Trophy-typed event can reuse the parameterless recount.
	/// </summary>
	void onTrophyCompleted(Trophy trophy)
	{
		RefreshNotifications();
	}

	/// <summary>
	/// Rebuilds the count from zero on every call rather than adjusting it, so repeated or
	/// duplicate events give the same result. Example: an active daily reward, a daily chest not
	/// yet full, two claimable daily tasks and a ready task chest give 1 + 0 + 2 + 1 = 4.
	/// </summary>
	public void RefreshNotifications()
	{
		// count notifications
		int notificationsCount = 0;
		
		if(checkDailyRewardsNotifications)
		{
			if(HaveActiveDailyReward())
				notificationsCount++;
			
			if(HaveToOpenDailyChest())
				notificationsCount++;
		}
		
		if(checkDailyTasksNotifications)
		{
			// Adds one per claimable task rather than one for the whole group.
			HaveDailyTaskToCollect(ref notificationsCount);

			if(HaveToOpenTaskChest())
				notificationsCount++;
			
		}

		if(checkCalendarDailyRewardsNotifications)
		{
			if(HaveToOpenCalendarDailyChest())
				notificationsCount++;

			 if(HaveActiveCalendarDailyReward())
				notificationsCount++;
		}

		if(checkCalendarDailyTasksNotifications)
		{
			HaveCalendarTaskToCollect(ref notificationsCount);

			if(HaveToOpenCalendarChest())
				notificationsCount++;

		}

		// show notifications
		notificationCount.text = notificationsCount.ToString();
		// Hints and the rotation effect are on for any non-zero count and off at zero, while the
		// label shows the number even when it is 0.
		for(int i=0; i < notificationHint.Length; i++)
		{
			notificationHint[i].SetActive(notificationsCount == 0 ? false : true);
		}
		
		// The rotation component is optional, and Unity's null check skips it when it is
		// unassigned.
		if(autoRorateComponent)
			autoRorateComponent.enabled = notificationsCount == 0 ? false : true;
	}

	/// <summary>
	/// Walks every daily task slot, fetching each task with the slot's tasksList value. It counts
	/// each task whose trophy exists and is ready to claim; a task with no trophy is skipped.
	/// </summary>
	private void HaveDailyTaskToCollect(ref int notificationsCount)
	{
		for(int i=0; i < GameData.Instance.dailyTasksDatabase.tasksList.Length; i++)
		{
			DailyTask dailyTask = GameData.Instance.GetDailyTask(i, GameData.Instance.dailyTasksDatabase.tasksList[i]);
			Trophy completedTrophy = dailyTask.GetTrophy();
			if(completedTrophy && completedTrophy.IsReadyToClaim())
			{
				notificationsCount++;
			}
		}
	}
	
	/// <summary>
	/// The chest threshold comes from the chestRewardsList entry indexed by how many task chests
	/// were already collected. The index is clamped to the last entry, so the series repeats its
	/// final threshold. Example: with 3 entries and 5 collections the index is Min(2, 5) = 2, so
	/// the current chest count must reach entry 2's collectTimes.
	/// </summary>
	public static bool HaveToOpenTaskChest()
	{
		if(GameData.Instance.GetDailyTaskChestCount() >= GameData.Instance.dailyTasksDatabase.chestRewardsList[Mathf.Min(GameData.Instance.dailyTasksDatabase.chestRewardsList.Count-1, GameData.Instance.GetDailyTaskChestCollectedTimes())].collectTimes)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// True when the reward after the last collected one reports ACTIVE; GetLastDailyReward() + 1
	/// is that next index.
	/// </summary>
	public static bool HaveActiveDailyReward()
	{
		if(GameData.Instance.dailyRewardsDatabase.dailyRewardsList[GameData.Instance.GetLastDailyReward() + 1].GetDailyRewardStatus() == DailyRewardState.ACTIVE)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same clamped-threshold rule as HaveToOpenTaskChest, applied to the daily reward chest count
	/// and the daily reward chest series.
	/// </summary>
	public static bool HaveToOpenDailyChest()
	{
		if(GameData.Instance.GetDailyRewardChestCount() >= GameData.Instance.dailyRewardsDatabase.chestRewardsList[Mathf.Min(GameData.Instance.dailyRewardsDatabase.chestRewardsList.Count-1, GameData.Instance.GetDailyRewardChestCollectedTimes())].collectTimes)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false when no reward calendar is current. Otherwise it compares the calendar's
	/// single chest threshold with the calendar chest count, which the true argument selects.
	/// </summary>
	public static bool HaveToOpenCalendarDailyChest()
	{
		var currentCalendar = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
		if(currentCalendar == null) 
			return false;


		if(currentCalendar.chestReward.collectTimes <= GameData.Instance.GetDailyRewardChestCount(true))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A date of -1 means there is no current calendar day; otherwise the day is pending if its
	/// string key is not yet marked collected.
	/// </summary>
	public static bool HaveActiveCalendarDailyReward()
	{
		int date = DailyRewards.GetCurrentCalendarDate();
		if(date != -1 && !GameData.Instance.IsCalendarCollected(date.ToString()))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only runs while a task calendar is current and checks calendar task slots 0 and 1; each
	/// ready-to-claim trophy adds one to the caller's count.
	/// </summary>
	public static void HaveCalendarTaskToCollect(ref int notificationsCount)
	{
		DailyTaskCalendar currentCalendar = GameData.Instance.dailyTasksDatabase.GetCurrentCalendar();
		if(currentCalendar == null)
			return;


		for(int i=0; i < 2; i++)
		{
			DailyTask dailyTask = GameData.Instance.GetCalendarTask(i);
			Trophy completedTrophy = dailyTask.GetTrophy();
			if(completedTrophy && completedTrophy.IsReadyToClaim())
			{
				notificationsCount++;
			}
		}
	}

	/// <summary>
	/// True once the calendar task chest count reaches the current task calendar's chest threshold,
	/// and false when no calendar is current.
	/// </summary>
	public static bool HaveToOpenCalendarChest()
	{
		var currentCalendar = GameData.Instance.dailyTasksDatabase.GetCurrentCalendar();
		if(currentCalendar == null) 
			return false;


		if(GameData.Instance.GetDailyTaskChestCount(true) >= currentCalendar.chestReward.collectTimes)
		{
			return true;
		}

		return false;
	}


	// Debug
	private void RegisterConsoleCommands()
	{
		ConsoleCommandManager.RegisterConsoleCommand("dailyday", DebugSetDay, "Daily reward set currentday [day]");
		ConsoleCommandManager.RegisterConsoleCommand("dailydayback", DebugSetDayBack, "Set last Daily reward collected 0 = today, 1 = yesterday, 2 = 2 days ago");
		ConsoleCommandManager.RegisterConsoleCommand("dailytimes", DebugSetCollected, "how much player collected all rewards");
		ConsoleCommandManager.RegisterConsoleCommand("dailychest", DebugSetChest, "daily chest progress");
		ConsoleCommandManager.RegisterConsoleCommand("dailychesttimes", DebugSetChestCollected, "how much time chest was collected");

		ConsoleCommandManager.RegisterConsoleCommand("taskend", DebugEndTask, "end task for slot x (from 0)");
		ConsoleCommandManager.RegisterConsoleCommand("taskmissed", DebugTaskMissed, "Set task Star Date from now x - slot, y - day back (1 = yesterday, 2 = 2 days ago)");
		ConsoleCommandManager.RegisterConsoleCommand("taskchest", DebugSetTaskChest, "Set daily chest progress");
		ConsoleCommandManager.RegisterConsoleCommand("taskchesttimes", DebugSetTaskChestCollected, "how much time chest was collected");
		ConsoleCommandManager.RegisterConsoleCommand("taskid", DebugSetTask,"Set task on slot");
		ConsoleCommandManager.RegisterConsoleCommand("taskidb", DebugSetTaskBig,"Set big task on slot");
		
		ConsoleCommandManager.RegisterConsoleCommand("calendarreset", DebugResetCalendar,"Reset Calendar");
		ConsoleCommandManager.RegisterConsoleCommand("calendarprogress", DebugSetCalendar,"Set Calendar progress");

		ConsoleCommandManager.RegisterConsoleCommand("ctaskend", DebugCalendarEndTask, "calendar end task for slot x (from 0)");
		ConsoleCommandManager.RegisterConsoleCommand("ctaskid", DebugCalendarSetTask,"Set calendar task on slot");
		ConsoleCommandManager.RegisterConsoleCommand("ctaskchest", DebugSetCalendarTaskChest, "Set Calendar task chest progress");
		ConsoleCommandManager.RegisterConsoleCommand("ctaskendall", DebugCalendarEndTaskAll, "add all stas to done list besides of current");
	}

	/// <summary>
	/// Marks every task in the current task calendar as collected except the two now in slots 0 and
	/// 1. It then sets the calendar task status to the list's total count.
	/// </summary>
	private void DebugCalendarEndTaskAll()
	{
		List<string> taskIDs = new List<string>();
		for(int i=0; i < 2; i++)
		{
			var task = GameData.Instance.GetCalendarTask(i);
			taskIDs.Add(task.id);
		}

		DailyTaskCalendar currentCalendar = GameData.Instance.dailyTasksDatabase.GetCurrentCalendar();
		if(currentCalendar == null) 
		{
			Debug.LogError("NO ACTIVE TASK CALENDAR");
			return;
		}

		for(int i=0; i < currentCalendar.dailyTasksList.Count; i++)
		{
			if(!taskIDs.Contains(currentCalendar.dailyTasksList[i].id))
			{
				GameData.Instance.CollectCalendar(currentCalendar.dailyTasksList[i].id);
			}
		}

		GameData.Instance.SetCalendarTaskStatus(currentCalendar.dailyTasksList.Count);
	}

	/// <summary>
	/// The true flag targets the calendar task chest rather than the daily one.
	/// </summary>
	private void DebugSetCalendarTaskChest(string countString)
	{
		int count = ConsoleManager.getIntFromArgs(countString);
		if(count < 0)
			return;

		GameData.Instance.SetDebugTaskChest(count, true);
	}

	/// <summary>
	/// Expects two space-separated integers, the slot and then the task number. The task ID is
	/// built as calendarName + "_" + number and must exist in the calendar's task dictionary, while
	/// the slot bound is checked against the daily tasksList length.
	/// </summary>
	private void DebugCalendarSetTask(string slotString)
	{
		string[] args = slotString.Split(' ');
		int slot = ConsoleManager.getIntFromArgs(args[0]);
		if(slot < 0)
			return;
		int id = ConsoleManager.getIntFromArgs(args[1]);
		if(id < 0)
			return;
		
		if(GameData.Instance.dailyTasksDatabase.tasksList.Length <= slot)
		{
			Debug.LogError("WRONG TASK SLOT");
			return;
		}
		
		DailyTaskCalendar currentCalendar = GameData.Instance.dailyTasksDatabase.GetCurrentCalendar();
		if(currentCalendar == null) 
		{
			Debug.LogError("NO ACTIVE TASK CALENDAR");
			return;
		}

		var newId = currentCalendar.calendarName + "_" + id;
		if(!currentCalendar.GetTaskDict().ContainsKey(newId))
		{
			Debug.LogError("WRONG TASK ID");
			return;
		}

		// Assigns the task, sets its trophy data, then resets that trophy's progress so the new
		// task starts from zero.
		GameData.Instance.SetDailyTask(slot, newId, true);
		GameData.Instance.dailyTasksDatabase.SetTrophyData(newId, true);
		GameData.Instance.ResetTrophyProgress(currentCalendar.GetTaskDict()[newId].trophyID);
	}

	/// <summary>
	/// Completes the calendar task in the given slot by setting its trophy progress to the target
	/// value, which makes it claimable.
	/// </summary>
	private void DebugCalendarEndTask(string slotString)
	{
		int slot = ConsoleManager.getIntFromArgs(slotString);
		if(slot < 0)
			return;

		DailyTask dailyTask = GameData.Instance.GetCalendarTask(slot);
		Trophy trophy = dailyTask.GetTrophy();
		TrophiesManager.SetTrophyProgress(trophy, trophy.TargetValueProgress);
	}

	/// <summary>
	/// Clears the last collected calendar. If a reward calendar is current, it records that
	/// calendar and collects days 0 to N-2 for input N; for example, "5" gives days = 4 and
	/// collects "0", "1", "2" and "3". With no current calendar the value stays cleared.
	/// </summary>
	private void DebugSetCalendar(string args)
	{
		GameData.Instance.SetLastCollectedCalendar(string.Empty);
		var currentCalendar = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
		if(currentCalendar == null) 
			return;

		GameData.Instance.SetLastCollectedCalendar(currentCalendar.calendarName);

		int days = ConsoleManager.getIntFromArgs(args) - 1;

		for(int i=0; i < days; i++)
		{
			GameData.Instance.CollectCalendar(i.ToString());
		}
	}

	private void DebugResetCalendar()
	{
		GameData.Instance.SetLastCollectedCalendar(string.Empty);
	}

	private void DebugSetTask(string slotString)
	{
		SetTask(slotString, false);
	}

	private void DebugSetTaskBig(string slotString)
	{
		SetTask(slotString, true);
	}

	/// <summary>
	/// Expects "slot id". A numeric id maps to "DailyTask_&lt;id&gt;" or "DailyBigTask_&lt;id&gt;".
	/// A non-numeric argument parses to zero or less without being literally "0", so it is looked
	/// up as a trophy ID in dailyTasksList and replaced by that task's ID, or by an empty string if
	/// none matches.
	/// </summary>
	private void SetTask(string args, bool isBig)
	{
		string[] argsSplit = args.Split(' ');
		int slot = ConsoleManager.getIntFromArgs(argsSplit[0]);
		if(slot < 0)
			return;
		int id = ConsoleManager.getIntFromArgs(argsSplit[1]);
		
		string idString = (isBig ? "DailyBigTask_" : "DailyTask_") + id;
		if(id <= 0 && argsSplit[1] != "0")
		{
			idString = string.Empty;
			for(int i=0; i < GameData.Instance.dailyTasksDatabase.dailyTasksList.Count; i++)
			{
				if(GameData.Instance.dailyTasksDatabase.dailyTasksList[i].trophyID == argsSplit[1])
				{
					idString = GameData.Instance.dailyTasksDatabase.dailyTasksList[i].id;
					break;
				}
			}
		}
		
		if(GameData.Instance.dailyTasksDatabase.tasksList.Length <= slot)
		{
			Debug.LogError("WRONG TASK SLOT");
			return;
		}

		// A true tasksList entry for the slot forces the "DailyBigTask_" prefix with the parsed
		// number.
		if(GameData.Instance.dailyTasksDatabase.tasksList[slot])
		{
			idString = "DailyBigTask_" + id;
		}
		
		// Unknown IDs, including the empty string from a failed trophy lookup, are rejected here
		// before any state changes.
		bool found = GameData.Instance.dailyTasksDatabase.GetDailyTaskDict().ContainsKey(idString);
		
		if(!found)
		{
			Debug.LogError("WRONG TASK ID");
			return;
		}
		
		GameData.Instance.SetDailyTask(slot, idString, false);
		GameData.Instance.dailyTasksDatabase.SetTrophyData(idString, false);
		GameData.Instance.ResetTrophyProgress(GameData.Instance.dailyTasksDatabase.GetDailyTaskDict()[idString].trophyID);
	}

	/// <summary>
	/// Sets the slot's trophy progress to its target value so the daily task becomes claimable.
	/// </summary>
	private void DebugEndTask(string slotString)
	{
		int slot = ConsoleManager.getIntFromArgs(slotString);
		if(slot < 0)
			return;
		
		DailyTask dailyTask = GameData.Instance.GetDailyTask(slot, GameData.Instance.dailyTasksDatabase.tasksList[slot]);
		Trophy trophy = dailyTask.GetTrophy();
		TrophiesManager.SetTrophyProgress(trophy, trophy.TargetValueProgress);
	}

	/// <summary>
	/// Expects "slot daysBack" and moves the slot's task start date daysBack whole days before the
	/// player's current time, in Unix seconds. Example: "0 2" sets slot 0's start to now minus
	/// 172800 seconds.
	/// </summary>
	private void DebugTaskMissed(string slotString)
	{
		string[] args = slotString.Split(' ');
		int slot = ConsoleManager.getIntFromArgs(args[0]);
		if(slot < 0)
			return;
		int daysBack = ConsoleManager.getIntFromArgs(args[1]);
		if(daysBack < 0)
			return;

		DateTime dt = Utils.getDateTimeFromTimestamp(Utils.getPlayerTimestamp());
		// The Unix time comes from the converted DateTime minus the Unix epoch; the days are then
		// subtracted as 86400-second steps.
		GameData.Instance.SetDebugTaskStartDate(slot, (long)(dt.Subtract (new System.DateTime (1970, 1, 1, 0, 0, 0))).TotalSeconds - daysBack*24*3600);
	}

	private void DebugSetTaskChest(string countString)
	{
		int count = ConsoleManager.getIntFromArgs(countString);
		if(count < 0)
			return;

		GameData.Instance.SetDebugTaskChest(count, false);
	}

	private void DebugSetTaskChestCollected(string countString)
	{
		int count = ConsoleManager.getIntFromArgs(countString);
		if(count < 0)
			return;
		GameData.Instance.DebugSetTaskChestCollectedTimes(count);
	}

	/// <summary>
	/// Input N is stored as day N-1 with a last-collected time exactly one day (86400 s) before
	/// now. Input 0 gives -1, and anything lower is rejected; for example, "3" stores day 2.
	/// </summary>
	private void DebugSetDay(string dayString)
	{
		int day = ConsoleManager.getIntFromArgs(dayString) - 1;
		if(day < -1)
			return;
		
		DateTime dt = Utils.getDateTimeFromTimestamp(Utils.getPlayerTimestamp());
		GameData.Instance.SetDebugDailyReward(day, (long)(dt.Subtract (new System.DateTime (1970, 1, 1, 0, 0, 0))).TotalSeconds - 86400);
	}

	/// <summary>
	/// Sets the last-collected time to N days before now (N * 86400 seconds), passing -2 as the day
	/// argument; 0 means now.
	/// </summary>
	private void DebugSetDayBack(string dayString)
	{
		int day = ConsoleManager.getIntFromArgs(dayString);
		if(day < 0)
			return;
		
		DateTime dt = Utils.getDateTimeFromTimestamp(Utils.getPlayerTimestamp());
		GameData.Instance.SetDebugDailyReward(-2, (long)(dt.Subtract (new System.DateTime (1970, 1, 1, 0, 0, 0))).TotalSeconds - day*86400);
	}

	/// <summary>
	/// Passes the count as the third argument to SetDebugDailyReward, with -2 and -1 for the day
	/// and time.
	/// </summary>
	private void DebugSetCollected(string timesString)
	{
		int times = ConsoleManager.getIntFromArgs(timesString);
		if(times < 0)
			return;

		GameData.Instance.SetDebugDailyReward(-2, -1, times);
	}

	private void DebugSetChest(string progressString)
	{
		int progress = ConsoleManager.getIntFromArgs(progressString);
		if(progress < 0)
			return;
		
		GameData.Instance.SetDebugDailyChest(progress);
	}

	/// <summary>
	/// Input N is stored as N-1, so input 0 becomes -1 and is rejected, which makes 1 the smallest
	/// accepted input; -1 is passed as the progress argument.
	/// </summary>
	private void DebugSetChestCollected(string timesString)
	{
		int times = ConsoleManager.getIntFromArgs(timesString) - 1;
		if(times < 0)
			return;
		
		GameData.Instance.SetDebugDailyChest(-1, times);
	}
}
