/*
 * Keeps two free chests in saved game data and binds them to the two FreeChest slots.
 * InitFreeChests parses the remote spawn-time list, makes sure two saved entries exist and calls
 * Refresh. Refresh swaps each chest flagged as opened for a new one whose wait grows with the
 * lifetime count of chests created. After any swap it saves and schedules the next ready
 * notification. CreateNewChest depends on _spawnTimes, which only InitFreeChests fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FreeChestsHandler : MonoBehaviour
{
	public MenuNavigationBar menuNavigationBar;
	/// <summary>
	/// Expected to hold two slots, matching saved list indices 0 and 1.
	/// </summary>
	public FreeChest[] FreeChests;

	public Material readyChestMaterial;
	public Material grayedChestMaterial;

	/// <summary>
	/// Minutes of wait per chest, indexed by how many chests have ever been created.
	/// </summary>
	private List<int> _spawnTimes;

	void Awake()
	{
		// Copied before tinting so the material asset assigned in the inspector keeps its color.
		grayedChestMaterial = new Material(grayedChestMaterial);
		grayedChestMaterial.color = new Color(0.15f, 0.83f, 1f);
	}

	public void InitFreeChests()
	{
		// The default gives minutes 5, 15, 30, 60 and 240; a non-numeric entry makes int.Parse
		// throw.
		string[] result = SWRVE.GetResourceAttribute<string>("FreeChests", "SpawnTimes", "5,15,30,60,240").Split(',');
		// The leading 0 makes the very first chest ready at once: the default list becomes
		// [0,5,15,30,60,240].
		_spawnTimes = new List<int>() { 0 };
		_spawnTimes.AddRange(Array.ConvertAll(result, int.Parse));

		List<FreeChestData> freeChests = GameData.Instance.GetFreeChests();
		// With fewer than two saved entries the list is rebuilt, and both new chests count toward
		// the lifetime total.
		if(freeChests.Count < 2)
		{
			freeChests.Clear();
			for(int i = 0; i < 2; i++)
				freeChests.Add(CreateNewChest());
			GameData.Instance.savePlayerData();
		}

		// Refresh schedules notifications itself when it swapped a chest, so they are scheduled
		// here only otherwise.
		if(!Refresh())
			ScheduleNotifications();

		// Assigned after Refresh, because Refresh only rebinds the entries it replaced.
		FreeChests[0].FreeChestData = freeChests[0];
		FreeChests[1].FreeChestData = freeChests[1];
	}

	void OnEnable()
	{
		// Replaces chests that were opened while this object was disabled.
		Refresh();

		//if is invalid then attempt to force initialize state.
		if(!ShopManager.Instance.IsInitialized())
		{
			ShopManager.Instance.ForceShopInitialize();
		}
	}

	void OnDisable()
	{
		// Guards against GameData already being destroyed, e.g. during shutdown.
		if(GameData.Instance)
		{
			Refresh();
		}
	}

	private void ScheduleNotifications()
	{
		// Zero or less means no chest is pending, so nothing is scheduled.
		int closestFreeChestInSeconds = GameData.Instance.GetClosestFreeChestInSeconds();
		if (closestFreeChestInSeconds <= 0)
			return;

		// The navigation bar refresh runs one second after the chest becomes ready.
		menuNavigationBar.ScheduleUpdateNotifications(closestFreeChestInSeconds + 1);
		PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_CHEST, TimeSpan.FromSeconds(closestFreeChestInSeconds), "Space Pioneer", Localizer.text("MESSAGE_24"));
	}

	/// <summary>
	/// Returns true only if at least one of the two chests was replaced, and saves only in that
	/// case.
	/// </summary>
	public bool Refresh()
	{
		List<FreeChestData> freeChests = GameData.Instance.GetFreeChests();

		bool refreshed = false;
		for(int i = 0; i < 2; i++)
		{
			if(!freeChests[i].isOpened)
				continue;

			// The saved list entry and the slot's data are set to the same new object.
			FreeChests[i].FreeChestData = freeChests[i] = CreateNewChest();
			refreshed = true;
		}

		if(!refreshed)
			return false;

		GameData.Instance.savePlayerData();
		ScheduleNotifications();
		return true;
	}

	private FreeChestData CreateNewChest()
	{
		// The interval uses the count read before incrementing, e.g. a total of 2 picks 15
		// minutes, so the chest opens 900 seconds from now.
		var newChest = new FreeChestData(Utils.getSystemTimestamp()+GetTimeInterval(GameData.Instance.GetTotalFreeChests()));
		GameData.Instance.IncreaseTotalFreeChests();
		return newChest;
	}

	private int GetTimeInterval(int counter)
	{
		// Counts past the list reuse the last entry, e.g. count 9 with the default list gives 240
		// minutes, 14400 seconds.
		if(counter >= _spawnTimes.Count)
			counter = _spawnTimes.Count - 1;
		return _spawnTimes[counter] * 60;
	}
}
