/*
 * Controls the daily login popup's three tabs. It picks which tab to open from the pending
 * notifications, configures the calendar tab for either a reward calendar or a task calendar, and
 * closes itself when the shop is shown or back is pressed. TabHelper groups the panel and tab
 * objects that are switched together for one tab.
 */
using System;
using UnityEngine;

[Serializable]
public class TabHelper
{
	public GameObject[] onTab;
	public GameObject[] offTab;
	public GameObject Panel;
	public GameObject[] tabs;

	/// <summary>
	/// Shows or hides the panel and the onTab objects together, putting the offTab objects in the
	/// opposite state.
	/// </summary>
	public void SetActive(bool inActiveState)
	{
		Panel.SetActive(inActiveState);
		
		for(int j = 0; j < onTab.Length; j++)
			onTab[j].SetActive(inActiveState);
		
		for(int j = 0; j < offTab.Length; j++)
			offTab[j].SetActive(!inActiveState);
	}

	
	/// <summary>
	/// Toggles the tab buttons themselves, which controls whether the tab can be reached at all.
	/// </summary>
	public void SetEnableTab(bool inActiveState)
	{
		for(int j = 0; j < tabs.Length; j++)
			tabs[j].SetActive(inActiveState);
	}
}

public class DailyLoginPopup : MonoBehaviour
{
	public int currentSelectedTab = 0;
	public TabHelper[] tabs;
	public ShopPanelHandler shop;
	public GameObject calendarRewardsOB, calendarTasksOB;
	public UnityEngine.UI.Text[] CustomPanelName;
	public DailyLoginNotifications[] customPanelNotifications;

	/// <summary>
	/// If the shop is already open, the popup closes at once without registering any handlers.
	/// </summary>
	private void OnEnable()
	{
		if(shop.gameObject.activeSelf)
		{
			StoreShown();
			return;	
		}

		GameData.Instance.setAndroidBackButtonAction(CloseClicked);
		shop.StoreShown += StoreShown;

		// Tab 1 is the default, and a pending daily chest or reward picks tab 0. Calendar items
		// pick tab 2 only when nothing has already moved the choice to 0.
		int tabToShow = 1;

		if(DailyLoginNotifications.HaveToOpenDailyChest() || DailyLoginNotifications.HaveActiveDailyReward())
		{
			tabToShow = 0;	
		}

		DailyRewardCalendar calendarRewMonth = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
		DailyTaskCalendar calendarTaskMonth = GameData.Instance.dailyTasksDatabase.GetCurrentCalendar();

		// A reward calendar takes precedence when both calendars are current.
		if(calendarRewMonth != null || calendarTaskMonth != null)
		{
			// is it task or reward month chest?
			string tabName = Localizer.text("DAILY_EVENT_REWARDS");
			bool rewardMonth = false;
			bool haveEvents = true;
			if(calendarRewMonth != null)
			{
				rewardMonth = true;
				if(calendarRewMonth.tabLockitName != string.Empty)
					tabName = Localizer.text(calendarRewMonth.tabLockitName);
				
				if(tabToShow == 1)
				{
					if(DailyLoginNotifications.HaveActiveCalendarDailyReward() || DailyLoginNotifications.HaveToOpenCalendarDailyChest())
					{
						tabToShow = 2;
					}
				}
			}
			else
			{
				
				rewardMonth = false;
				// A calendar task chest count of -1 clears haveEvents, which disables the calendar
				// tab.
				if(GameData.Instance.GetDailyTaskChestCount(true) == -1)
				{
					haveEvents = false;
				}
				else
				{	
					tabName = Localizer.text("DAILY_EVENT_TASKS");
					if(calendarTaskMonth.tabLockitName != string.Empty)
						tabName = Localizer.text(calendarTaskMonth.tabLockitName);

					int notificationsCount = 0;
					DailyLoginNotifications.HaveCalendarTaskToCollect(ref notificationsCount);
						
					if(tabToShow == 1)
					{
						if(DailyLoginNotifications.HaveToOpenCalendarChest() || notificationsCount > 0)
						{
							tabToShow = 2;
						}
					}
				}
			}
			
			for(int i=0; i < CustomPanelName.Length; i++)
			{
				CustomPanelName[i].text = tabName;
			}

			// Switches the calendar notification badges to count only the active calendar type and
			// recounts them immediately.
			for(int i=0; i < customPanelNotifications.Length; i++)
			{
				customPanelNotifications[i].checkCalendarDailyRewardsNotifications = rewardMonth;
				customPanelNotifications[i].checkCalendarDailyTasksNotifications = !rewardMonth;
				customPanelNotifications[i].RefreshNotifications();
			}

			calendarRewardsOB.SetActive(rewardMonth);
			calendarTasksOB.SetActive(!rewardMonth);

			tabs[2].SetEnableTab(haveEvents);
		}
		else
		{
			tabs[2].SetEnableTab(false);
		}

		TabPress(tabToShow);
	}

	private void OnDisable()
	{
		if(GameData.Instance)
		{
			GameData.Instance.setAndroidBackButtonAction(null);
		}

		if(shop)
		{
			shop.StoreShown -= StoreShown;
		}
	}

	void StoreShown()
	{
		gameObject.SetActive(false);
	}

	public void CloseClicked()
	{
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Asking for tab 2 when no calendar is current reruns OnEnable, whose selection then yields 0
	/// or 1, so an ended calendar falls back to another tab.
	/// </summary>
	public void TabPress(int tabIndex)
	{

		// calendars id ended select first tab




		if(tabIndex == 2)
		{
			var calendarRewMonth = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
			var calendarTaskMonth = GameData.Instance.dailyTasksDatabase.GetCurrentCalendar();
			if(calendarRewMonth == null && calendarTaskMonth == null)
			{
				OnEnable();
				return;
			}
		}

		// Hides the previous tab before showing the new one; tabIndex must be a valid index into
		// tabs.
		tabs[currentSelectedTab].SetActive(false);
		currentSelectedTab = tabIndex;
		tabs[currentSelectedTab].SetActive(true);
	}
}
