/*
 * Shows the progress and claim state of a daily-reward chest, either the repeating daily series or
 * the current calendar's chest, and runs the claim flow through the shop's chest opening panel.
 * RefreshStatus recomputes the display and runs on enable and on each reward-collected event of
 * the matching kind. A claim records the chest as collected only when the opening panel's continue
 * action fires. The tile also opens a chest details view and keeps the 3D chest panel alive while
 * that view is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardChestTile : MonoBehaviour
{
	public bool isCalendar = false;
	public DailyRewards dailyRewardsDatabase;
	public Text ribbonText;
	public Image rewardImage;
	public RawImage chestImage;
	public GameObject claimPanel;
	public GameObject progressPanel;
	public Image progressBar;
	public Text progressText;
	public Text descText;
	public GameObject MainPanel;
	public GameObject DailyChestsMainPanel3D;
	public GameObject[] DailyChests3D;
	public ChestDetailsPanelHandler ChestDetailsPanel;
	public GameObject descriptionObject;
	public GameObject chestCalimedObject;
	
	private TokenCurrencyChest chest;
	private DailyRewardChest reward;
	private bool isShowingChestDetails = false;
	private int chestStatus;
	/// <summary>
	/// Blocks repeated claim presses and is cleared again by RefreshStatus.
	/// </summary>
	private bool isPress;
	/// <summary>
	/// Overwritten by the chest threshold in RefreshStatus before any comparison.
	/// </summary>
	private int maxCount = 5;

	private void OnEnable()
	{
		if(isCalendar)
		{
			GameData.Instance.DailyCalendarRewarCollected += DailyRewarCollected;
		}
		else
		{
			GameData.Instance.DailyRewarCollected += DailyRewarCollected;
		}
				
		RefreshStatus();
		DailyChestsMainPanel3D.SetActive(true);
	}
	
	private void OnDisable()
	{
		if(GameData.Instance)
		{
			if(isCalendar)
			{
				GameData.Instance.DailyCalendarRewarCollected -= DailyRewarCollected;
			}
			else
			{
				GameData.Instance.DailyRewarCollected -= DailyRewarCollected;
			}
		}

		// Leaves the 3D chests active while the details panel is open, since that panel reuses
		// chestImage's texture.
		if(DailyChestsMainPanel3D && !isShowingChestDetails)
		{
			DailyChestsMainPanel3D.SetActive(false);
		}
	}
	
	void DailyRewarCollected()
	{
		// Unity's overloaded null check catches a destroyed tile whose handler is still attached.
		if(this == null)
		{
			Debug.LogWarning("ALEX DailyRewarCollected == null");
			return;	
		}
		RefreshStatus();
	}
	
	public void RefreshStatus()
	{
		isPress = false;

		if(!isCalendar)
		{
			DailyRewardChest.ValidateChestSeries();
			
			// Clamps to the last chest in the series; for example, 3 entries and 7 collections
			// pick index 2.
			int collectedCount = GameData.Instance.GetDailyRewardChestCollectedTimes();
			if(dailyRewardsDatabase.chestRewardsList.Count <= collectedCount)
				collectedCount = dailyRewardsDatabase.chestRewardsList.Count-1;
			reward = dailyRewardsDatabase.chestRewardsList[collectedCount];
		}
		else
		{
			var currentCalendar = dailyRewardsDatabase.GetCurrentCalendar();
			// With no current calendar, the tile keeps its previous display.
			if(currentCalendar == null)
				return;

			reward = currentCalendar.chestReward;
		}

		// chest status
		chestStatus = GameData.Instance.GetDailyRewardChestCount(isCalendar);
		maxCount = reward.collectTimes;
		
		// Capping at the threshold makes any count at or above it equal maxCount, which selects
		// the claim panel; for example, 9 of 7 becomes 7/7.
		if(maxCount < chestStatus)
			chestStatus = maxCount;
		
		// progress
		if(chestStatus >= 0)
		{
			progressText.text = chestStatus + "/" + maxCount + " " + Localizer.text("DAYS");
			progressBar.fillAmount = (float)chestStatus/(float)maxCount;
		}
		
		// chest 3D
		chest = dailyRewardsDatabase.chests.Find(
			delegate (TokenCurrencyChest x)
			{
				return x.name.Equals(reward.rewardID);
			}
		);
		
		if(chest)
		{
			for(int i=0; i < DailyChests3D.Length; i++)
			{
				DailyChests3D[i].SetActive(DailyChests3D[i].name == chest.name3D ? true : false);
			}
			
			ribbonText.text = Localizer.text(chest.ChestName);
		}
		
		descriptionObject.SetActive(true);
		
		// claim or progress panel?
		if(maxCount != chestStatus)
		{
			claimPanel.SetActive(false);
			progressPanel.SetActive(true);
			
			// A claimed chest swaps the description and progress for the claimed marker.
			if(chestStatus == -1)
			{
				progressPanel.SetActive(false);
				descriptionObject.SetActive(false);
				chestCalimedObject.SetActive(true);
			}
		}
		else
		{
			claimPanel.SetActive(true);
			progressPanel.SetActive(false);
		}
		
		if(isCalendar)
			descText.text = Localizer.text("CALENDAR_REWARD_CHEST_DESC");
		else
			descText.text = Localizer.text("CLAIM_REWARDS_DAY_BY_DAY");
	}
	
	public void ClaimButtonPress()
	{
		// Claiming only proceeds when the chest count has reached the threshold.
		if(maxCount != chestStatus)
			return;
		
		CollectChest();
		MainPanel.SetActive(false);
	}
	
	void CollectChest()
	{
		if(isPress)
			return;
		
		isPress = true;
		
		// If the shop manager or its opening panel is missing, nothing opens and isPress stays set
		// until the next refresh.
		if (ShopManager.Instance != null && ShopManager.Instance.ChestOpeningPanel != null) 
		{
			ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>();
			if(chest == null)
			{
				return;
			}

			ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Add(chest);
			if (ShopManager.Instance.ChestOpeningPanel.gameObject != null) 
			{
				ShopManager.Instance.ChestOpeningPanel.gameObject.SetActive(true);
				ShopManager.Instance.ChestOpeningPanel.ContinueButtonAction = () => {				
					ChestCollected();			
				};
			}
		}
	}
	
	/// <summary>
	/// Runs from the opening panel's continue button. It records the collection in GameData for the
	/// matching chest kind and restores the main panel that was hidden while the chest was opening.
	/// </summary>
	void ChestCollected()
	{
		if(isCalendar)
		{
			GameData.Instance.CollectCalendarDailyChest();
		}
		else
		{
			GameData.Instance.CollectDailyChest();
		}
		
		MainPanel.SetActive(true);
	}

	/// <summary>
	/// Shows the details panel with this tile's texture and chest, then sends an analytics event
	/// with the chest name, using different event names for daily and calendar chests.
	/// </summary>
	public void ShowChestDetails()
	{
		isShowingChestDetails = true;
		ChestDetailsPanel.overrideRenderTexture = chestImage.texture;
		ChestDetailsPanel.OnClose += OnChestDetailClose;
		ChestDetailsPanel.ChestConfig = chest;
		ChestDetailsPanel.IsBuyButtonVisible = false;
		ChestDetailsPanel.gameObject.SetActive(true);
		// send to swrve chest preview from modal
		SWRVE.EventBuilder ev = new SWRVE.EventBuilder();
		ev.AddParam("chestName", chest.ChestName);
		if(isCalendar)
		{
			SWRVE.SendEvent("dailyRewardCalendar.clickChestDetails", ev);
		}
		else
		{
			SWRVE.SendEvent("dailyReward.clickChestDetails", ev);
		}
	}

	public void OnChestDetailClose()
	{
		isShowingChestDetails = false;
	}
}
