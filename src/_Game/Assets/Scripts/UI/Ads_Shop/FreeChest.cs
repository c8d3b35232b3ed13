/*
 * Drives one free-chest slot in the shop. Once per second it reads the slot's FreeChestData and
 * shows either a countdown or a ready prompt, using the ready or grayed material held by
 * FreeChestsHandler. A click on a ready chest opens it directly or, for ad slots, only after a
 * rewarded video succeeds. Opening marks the saved chest entry as opened and lets the handler's
 * Refresh replace it. It also sends analytics and trophy progress and passes ChestConfig to the
 * opening panel. FreeChestData must be assigned before the appearance coroutine first runs, since
 * every update dereferences it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreeChest : MonoBehaviour
{
	public FreeChestsHandler FreeChestsHandler;
	public SkinnedMeshRenderer MeshRenderer;
	public Text TopText;
	public Text BottomText;

	/// <summary>
	/// Inspector value is only a fallback; OnEnable overwrites it from a remote attribute.
	/// </summary>
	public bool WatchAd;
	public Image WatchAdIcon;

	/// <summary>
	/// Indexes this slot's entry in GameData's free chest list; the remote ad key uses it 1-based.
	/// </summary>
	public int SlotIndex;
	[HideInInspector] public FreeChestData FreeChestData;
	public TokenCurrencyChest ChestConfig;

	public ChestOpeningPanelHandler ChestOpeningPanel;

	private string _availableS;
	private string _readyS;
	private string _tapToOpenS;
	private string _watchAdS;

	/// <summary>
	/// Set from outside; while true the chest stays grayed even when its cooldown is over.
	/// </summary>
	[HideInInspector] public bool IsOpening;

	private void Awake()
	{
		// Cached once here so the per-second update reuses the localized strings instead of
		// looking them up each tick.
		_availableS = Localizer.text("AVAILABLE_IN");
		_readyS = Localizer.text("READY_!");
		_tapToOpenS = Localizer.text("TAP_TO_OPEN");
		_watchAdS = Localizer.text("SHOP_WATCH_AD");
	}

	void OnEnable()
	{
		// Slot 0 reads key "WatchAd1", slot 1 reads "WatchAd2", with the current WatchAd value as
		// the default.
		WatchAd=SWRVE.GetResourceAttribute<bool>("FreeChests","WatchAd"+(SlotIndex+1),WatchAd);
		// Until the tutorial is done, the first slot never requires an ad.
		if(!GameData.Instance.isTutorialCompleted())
		{
			if(SlotIndex==0)
				WatchAd=false;
		}
		WatchAdIcon.gameObject.SetActive(WatchAd);
		// Unity stops this coroutine when the object is deactivated, so each enable starts a fresh
		// one.
		StartCoroutine(updateApperanceCoroutine());
	}

	private IEnumerator updateApperanceCoroutine()
	{
		while(true)
		{
			updateApperance();
			yield return CoroutineUtils.General.WaitFor1000Ms;
		}
	}

	private void updateApperance()
	{
		// Any positive remaining time means the chest is still on cooldown.
		long remainingTime = FreeChestData.GetRemainingTime();
		bool isChestOnCooldown = remainingTime > 0;

		TopText.text = isChestOnCooldown ? _availableS : _readyS;
		string bottomTextVariableValue = WatchAd ? _watchAdS : _tapToOpenS;
		// The countdown uses openTimestamp minus the current time, e.g. 3725 seconds left shows as
		// 01:02:05.
		BottomText.text = isChestOnCooldown ? FormatCountDown(FreeChestData.openTimestamp - Utils.getSystemTimestamp()) : bottomTextVariableValue;

		MeshRenderer.material = !isChestOnCooldown && !IsOpening ? FreeChestsHandler.readyChestMaterial : FreeChestsHandler.grayedChestMaterial;

		// A ready ad slot hides both texts while no rewarded video is available, so it shows no
		// prompt until one loads.
		if(WatchAd && !isChestOnCooldown)
		{
			// Check if there is ad available
			// True: Show texts
			// False: Hide texts
			
			TopText.gameObject.SetActive(AdvertisementManager.Instance.HasRewardedVideo());
			BottomText.gameObject.SetActive(AdvertisementManager.Instance.HasRewardedVideo());
		}
		else
		{
			TopText.gameObject.SetActive(true);
			BottomText.gameObject.SetActive(true);
		}
	}

	public void OnClick()
	{
		// Same cooldown test as the display, so clicks during the countdown do nothing.
		long remainingTime = FreeChestData.GetRemainingTime();
		bool isChestOnCooldown = remainingTime > 0;

		if(!isChestOnCooldown)
		{
			if(WatchAd)
			{
				// With no video available the click is ignored.
				if(AdvertisementManager.Instance.HasRewardedVideo())
				{
					// The callback always reports the attempt with success 1 or 0, but opens the
					// chest only when result is true.
					AdvertisementManager.Instance.ShowRewardedVideo((bool result) => {
						// SWRVE
						SWRVE.EventBuilder parameters = new SWRVE.EventBuilder();
						parameters.AddParam("placement", "reward");
						parameters.AddParam("type", "shopFreeChests");
						parameters.AddParam("success", result ? 1 : 0);
						SWRVE.SendEvent("ads.watch", parameters);

						if(result)
							openChest();
					});
				}
			}
			else
				openChest();
		}
	}

	private void openChest()
	{
		// Flagging the saved entry makes Refresh swap in a new chest, save, and reschedule
		// notifications.
		GameData.Instance.GetFreeChests()[SlotIndex].isOpened = true;
		FreeChestsHandler.Refresh();

		SWRVE.EventBuilder param = new SWRVE.EventBuilder();
		param.AddParam("index", SlotIndex);
		SWRVE.SendEvent("shop.openedFreeChest", param);

		TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().CollectSomethingTrophies, 1, new Dictionary<string, string> {{ "ITEM", "FREE_CHEST" }}, false);

		// The panel gets a one-element list holding this slot's chest config, then is activated to
		// play the opening.
		ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest> { ChestConfig };
		ChestOpeningPanel.gameObject.SetActive(true);
	}

	/// <summary>
	/// Uses total hours, so times over a day keep counting hours, e.g. 93600 seconds shows as
	/// 26:00:00.
	/// </summary>
	private static string FormatCountDown(double time)
	{
		TimeSpan t = TimeSpan.FromSeconds(time);

		return string.Format("{0:D2}:{1:D2}:{2:D2}",
			(int) t.TotalHours,
			t.Minutes,
			t.Seconds);
	}
}
