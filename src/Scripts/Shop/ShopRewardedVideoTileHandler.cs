/*
 * Runs a shop tile that grants free coins, or free gems when IsFreeGems is set, once per interval.
 * Between claims it also allows one rewarded video. A coroutine started on enable re-checks the
 * state every half second, and ClaimButtonClicked repeats the same checks. The timestamp and count
 * properties pick the coin or gem fields of GameData by IsFreeGems, so the coin variant shares its
 * claim time and count with ShopOfferwallTileHandler. Coin amounts come from the level-indexed
 * RewardsScalling table read from SWRVE on enable; gem amounts come from ShopItem.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopRewardedVideoTileHandler : MonoBehaviour
{
	/// <summary>
	/// Seconds between free claims; 86400 is 24 hours.
	/// </summary>
	public static readonly long FreeCurrencyInterval = 86400L;

	public GameObject VideoImage;
	public Text WatchAdText;
	public GameObject TileFade;
	public Text NextFreeCurrencyTimerText;
	public Text CurrencyAmountText;
	public ShopItem ShopItem;
	public bool IsFreeGems;

	public List<FreeCoinsRewardScalling> RewardsScalling;

    /// <summary>
    /// Memo for getScallingIndex, starting at level 0 and index 0.
    /// </summary>
    int cachedPlayerLevel = 0;
    int cachedRewardScallingIndex = 0;

    protected virtual void Start()
	{
		if (IsFreeGems)
			CurrencyAmountText.text = currencyAmount.ToString();
	}

	void OnEnable()
	{
		if (!IsFreeGems)
		{
		    updateVariables();
            CurrencyAmountText.text = RewardsScalling[getScallingIndex()].CoinsAmount.ToString();
        }
        else
        {
            CurrencyAmountText.text = currencyAmount.ToString();
        }
        // Stopped again in OnDisable, so each enable runs a single polling loop.
        StartCoroutine(coroutineUpdate());
	}

	void OnDisable()
	{
		StopAllCoroutines();
	}
    
    /// <summary>
    /// Counts the entries of an ascending RewardsScalling whose PioneerLevel the player has reached
    /// and returns the last one's index. The result is cached only when a higher entry stops the
    /// scan.
    /// </summary>
    int getScallingIndex()
    {
        var playerLevel = GameData.Instance.getPlayerLevel();
        
        if (playerLevel == cachedPlayerLevel)
            return cachedRewardScallingIndex;
        
        int index = 0;
        
        for (int i = 0; i < RewardsScalling.Count; i++)
        {
            if (RewardsScalling[i].PioneerLevel <= playerLevel)
            {
                index++;
            }
            else
            {
                cachedPlayerLevel = playerLevel;
                cachedRewardScallingIndex = index - 1;
                break;
            }
        }
        
        return index - 1;
    }
    
    void updateVariables()
    {
        int[] tempList1 = SWRVE.GetResourceAttributeArray<int> ("FreeCoins", "PioneerLevel", RewardsScalling.Select(x => x.PioneerLevel).ToArray());
        int[] tempList2 = SWRVE.GetResourceAttributeArray<int> ("FreeCoins", "CoinsAmount", RewardsScalling.Select(x => x.CoinsAmount).ToArray());
        
        var length = tempList1.Length;
        
        // Replaced only when both remote arrays are non-empty and equal in length, so levels and
        // amounts stay paired.
        if (length > 0 && tempList2.Length == length)
        {
            RewardsScalling = new List<FreeCoinsRewardScalling>();
            for (int i = 0; i < length; i++)
            {
                RewardsScalling.Add(new FreeCoinsRewardScalling());
                RewardsScalling[i].PioneerLevel = tempList1[i];
                RewardsScalling[i].CoinsAmount = tempList2[i];
            }
        }
    }

	IEnumerator coroutineUpdate()
	{
		while (true)
		{
			// Example: a free claim at T sets only the claim timestamp, so the two timestamps
			// differ and one video is offered until T + 86400. Watching it sets both timestamps to
			// the same value. That blocks further videos and restarts the countdown from the watch
			// time.
			if (Utils.getSystemTimestamp() > freeCurrencyClaimTimestamp + FreeCurrencyInterval)
			{
				//Claim free resources
				setStateClaimForFree();
			}
			else if (freeCurrencyClaimTimestamp != rewardedVideoWatchTimestamp && AdvertisementManager.Instance.HasRewardedVideo())
			{
				//Claim video ad
				setStateWatchAd();
			}
			else
			{
				setStateBlocked();
				// Remaining seconds until the next free claim, counted from the latest claim or
				// video reward.
				long secondsRemaining = FreeCurrencyInterval - (Utils.getSystemTimestamp() - freeCurrencyClaimTimestamp);
				NextFreeCurrencyTimerText.text = Utils.timeInSecondsToHMS(secondsRemaining, false);
			}

			// Polls twice a second instead of every frame.
			yield return CoroutineUtils.Realtime.WaitFor500Ms;
		}
	}

	public virtual void ClaimButtonClicked()
	{
		// An active TileFade means the blocked state, so taps do nothing while the countdown runs.
		if (!TileFade.gameObject.activeSelf)
		{
			if (Utils.getSystemTimestamp() > freeCurrencyClaimTimestamp + FreeCurrencyInterval)
			{
				//Claim free resources
				if (IsFreeGems)
				{
					GameData.Instance.addGems(currencyAmount, "FreeGems", true);

					SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
					eb.AddParam("amount", currencyAmount);
					SWRVE.SendEvent("shop.clickFreeGems", eb);

					// trophies collect item
					var items = GameData.Instance.getTrophies().CollectSomethingTrophies;
					// Claims also add trophy progress by the granted amount, tagged with the item
					// kind.
					TrophiesManager.AddListTrophyProgress(items, currencyAmount, new System.Collections.Generic.Dictionary<string, string> { { "ITEM", "FREE_GEMS" } }, true);
				}
				else
				{
                    var amount = RewardsScalling[getScallingIndex()].CoinsAmount;
					GameData.Instance.addCoins(amount, "FreeCoins", true);

					SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
					eb.AddParam("amount", amount);
					SWRVE.SendEvent("shop.clickFreeCoins", eb);

					// trophies collect item
					var items = GameData.Instance.getTrophies().CollectSomethingTrophies;
					TrophiesManager.AddListTrophyProgress(items, amount, new System.Collections.Generic.Dictionary<string, string> { { "ITEM", "FREE_COINS" } }, true);
				}
				// Only the claim timestamp changes here. That leaves it different from the video
				// timestamp and unlocks one video for this interval.
				freeCurrencyClaimTimestamp = Utils.getSystemTimestamp();
                
                claimFreeRewardCount++;
				GameData.Instance.savePlayerData();
			}
			else if (freeCurrencyClaimTimestamp != rewardedVideoWatchTimestamp && AdvertisementManager.Instance.HasRewardedVideo())
			{
			    // Attribution events are sent when the ad is requested, before its result is
			    // known.
			    var eb = new Dictionary<string, string>();
			    eb.Add("where", IsFreeGems ? "shopfreegems" : "shopfreecoins");
                VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_reward", eb);
                VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_show", eb);
                
				//Claim video ad
				AdvertisementManager.Instance.ShowRewardedVideo((bool result) =>
				{
					SWRVE.EventBuilder eb_ = new SWRVE.EventBuilder();
					eb_.AddParam("placement", "reward");
                    eb_.AddParam("type", (IsFreeGems ? "shopfreegems" : "shopfreecoins"));
					eb_.AddParam("success", result ? 1 : 0);
					SWRVE.SendEvent("ads.watch", eb_);

					// Currency is granted only when the callback reports true; the analytics event
					// above is sent either way.
					if (result)
					{
						if (IsFreeGems)
						{
							GameData.Instance.addGems(currencyAmount, "FreeGems", true);
							// trophies collect item
							var items = GameData.Instance.getTrophies().CollectSomethingTrophies;
							TrophiesManager.AddListTrophyProgress(items, currencyAmount, new System.Collections.Generic.Dictionary<string, string> { { "ITEM", "FREE_GEMS" } }, true);
						}
						else
						{
							GameData.Instance.addCoins(currencyAmount, "FreeCoins", true);
							// trophies collect item
							var items = GameData.Instance.getTrophies().CollectSomethingTrophies;
							TrophiesManager.AddListTrophyProgress(items, currencyAmount, new System.Collections.Generic.Dictionary<string, string> { { "ITEM", "FREE_COINS" } }, true);
						}

						long timestamp = Utils.getSystemTimestamp();
						freeCurrencyClaimTimestamp = timestamp;
						// Setting both to the same moment marks this interval's video as used.
						rewardedVideoWatchTimestamp = timestamp;

						GameData.Instance.savePlayerData();
					}
				});
			}
		}
	}

	/// <summary>
	/// Gem tiles use the fixed ShopItem amount; coin tiles look up the level-scaled amount.
	/// </summary>
	protected int currencyAmount
	{
		get
		{
		    if (IsFreeGems)
                return ShopItem.GemsAmount;
            else
            {
                return RewardsScalling[getScallingIndex()].CoinsAmount;
            }
        }
	}

	protected long freeCurrencyClaimTimestamp
	{
		get
		{
			if (IsFreeGems)
				return GameData.Instance.ShopFreeGemsClaimTimestamp;
			else
				return GameData.Instance.ShopFreeCoinsClaimTimestamp;
		}
		set
		{
			if (IsFreeGems)
				GameData.Instance.ShopFreeGemsClaimTimestamp = value;
			else
				GameData.Instance.ShopFreeCoinsClaimTimestamp = value;
		}
	}

	protected long rewardedVideoWatchTimestamp
	{
		get
		{
			if (IsFreeGems)
				return GameData.Instance.ShopRewardedVideoGemsTimestamp;
			else
				return GameData.Instance.ShopRewardedVideoCoinsTimestamp;
		}
		set
		{
			if (IsFreeGems)
				GameData.Instance.ShopRewardedVideoGemsTimestamp = value;
			else
				GameData.Instance.ShopRewardedVideoCoinsTimestamp = value;
		}
	}

	protected int claimFreeRewardCount
	{
		get
		{
			if (IsFreeGems)
				return GameData.Instance.ShopFreeGemsClaimedCount;
			else
				return GameData.Instance.ShopFreeCoinsClaimedCount;
		}
		set
		{
			if (IsFreeGems)
				GameData.Instance.ShopFreeGemsClaimedCount = value;
			else
				GameData.Instance.ShopFreeCoinsClaimedCount = value;
		}
	}

	void setStateWatchAd()
	{
		TileFade.SetActive(false);
		WatchAdText.gameObject.SetActive(true);
		WatchAdText.text = Localizer.text("SHOP_WATCH_AD");
		VideoImage.SetActive(true);
	}

	void setStateClaimForFree()
	{
		TileFade.SetActive(false);
		WatchAdText.gameObject.SetActive(true);
		WatchAdText.text = Localizer.text("SHOP_CLAIM");
		VideoImage.SetActive(false);
	}

	void setStateBlocked()
	{
		// The blocked state hides the action text and shows the fade, which ClaimButtonClicked
		// reads to ignore taps.
		TileFade.SetActive(true);
		WatchAdText.gameObject.SetActive(false);
		VideoImage.SetActive(false);
	}
}
