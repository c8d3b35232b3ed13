/*
 * Runs a shop tile that grants a level-scaled coin reward once per interval and, while that reward
 * is cooling down, offers a TapJoy offerwall instead. Update picks one of three visual states
 * every frame from the stored claim timestamp and offerwall availability. ClaimButtonClicked
 * repeats the same checks, so a tap acts on the state that is shown. Coin amounts come from
 * RewardsScalling, which is re-read from SWRVE resources on enable and on each scene change and
 * indexed by player level through getScallingIndex.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopOfferwallTileHandler : MonoBehaviour
{
    //wait time till next free currency claim
    public const long FreeCurrencyInterval = 86400L;

    public GameObject MoreText;
    public GameObject ClaimText;
    public GameObject FreeCoinsTimerFade;
    public Text FreeCoinsTimerText;
    public Text CurrencyAmountText;

    public List<FreeCoinsRewardScalling> RewardsScalling;

    void OnEnable()
    {
        updateVariables();

        CurrencyAmountText.text = RewardsScalling[getScallingIndex()].CoinsAmount.ToString();

        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += updateVariables;
    }

    protected virtual void Update()
    {
        // Example: a claim at 1000 enables the claim state once the timestamp passes 87400. Until
        // then the offerwall is preferred to the countdown whenever it can be shown.
        if (Utils.getSystemTimestamp() > freeCurrencyClaimTimestamp + FreeCurrencyInterval)
        {
            //Claim free resources
            setStateClaimForFree();
        }
        else if (canOfferWallBeShown())
        {
            setStateOfferwall();
        }
        else
        {
            setStateWaitForMore();
        }
    }

    public void ClaimButtonClicked()
    {
        if (Utils.getSystemTimestamp() > freeCurrencyClaimTimestamp + FreeCurrencyInterval)
        {
            //Claim free resources
            var amount = RewardsScalling[getScallingIndex()].CoinsAmount;
            GameData.Instance.addCoins(amount, "FreeCoins", true);
            freeCurrencyClaimTimestamp = Utils.getSystemTimestamp();
            
            claimFreeRewardCount++;
            GameData.Instance.savePlayerData();
            //swrve
            SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
            eb.AddParam("amount", amount);
            SWRVE.SendEvent("shop.clickFreeCoins", eb);
        }
        else if (canOfferWallBeShown())
        {
            SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
            eb.AddParam("placement", "offerwall");
            eb.AddParam("type", "shopmorecoins");
            SWRVE.SendEvent("ads.watch", eb);

            var tapjoy = AdvertisementManager.Instance.GetTapJoyOfferWall(true);
            tapjoy.Show((int coins) =>
            {
                // Offerwall coins are granted in the callback, using the amount it reports;
                // nothing is credited for zero or less.
                if (coins > 0)
                {
                    GameData.Instance.addCoins(coins, "FreeCoins", true);
					GameData.Instance.savePlayerData();
                    var eb_ = new SWRVE.EventBuilder();
                    eb_.AddParam("placement", "offerwall");
                    eb_.AddParam("type", "shopmorecoins");
                    eb_.AddParam("success", 1);
                    SWRVE.SendEvent("ads.watch", eb_);
                }
            }, 
			() =>
			{
				var eb_ = new SWRVE.EventBuilder();
				eb_.AddParam("placement", "offerwall");
				eb_.AddParam("type", "shopmorecoins");
                eb_.AddParam("success", 0);
				SWRVE.SendEvent("ads.watch", eb_);
			});
        }
    }

	bool canOfferWallBeShown()
	{
		if (AdvertisementManager.Instance == null)
			return false;

		var tapjoy = AdvertisementManager.Instance.GetTapJoyOfferWall(true);
        // Content must be available. Paying users are then shown the offerwall only while the
        // remote AdsOfferwall ShowToPayingUser flag, which defaults to true, allows it.
        if (tapjoy != null && tapjoy.IsContentAvailableToShow())
        {
            // first check if payed user and if block free users is on
            if (!GameData.Instance.IsPayingUser() ||
                SWRVE.GetPlatformSpecificResourceAttribute<bool>("AdsOfferwall", "ShowToPayingUser", true))
            {
                return true;
            }
        }
        return false;
    }
	
    /// <summary>
    /// Forwarded to GameData. The coin variant of ShopRewardedVideoTileHandler uses the same field,
    /// so both tiles share one countdown.
    /// </summary>
    long freeCurrencyClaimTimestamp
    {
        get
        {
            return GameData.Instance.ShopFreeCoinsClaimTimestamp;
        }
        set
        {
            GameData.Instance.ShopFreeCoinsClaimTimestamp = value;
        }
    }

    int claimFreeRewardCount
    {
        get
        {
            return GameData.Instance.ShopFreeCoinsClaimedCount;
        }
        set
        {
            GameData.Instance.ShopFreeCoinsClaimedCount = value;
        }
    }

    /// <summary>
    /// Memo for getScallingIndex. Both start at 0, so a player level of 0 returns index 0 without
    /// scanning the table.
    /// </summary>
    int cachedPlayerLevel = 0;
    int cachedRewardScallingIndex = 0;

    void setStateClaimForFree()
    {
        MoreText.SetActive(false);
        ClaimText.SetActive(true);
        CurrencyAmountText.gameObject.SetActive(true);
        FreeCoinsTimerFade.SetActive(false);
    }

    void setStateOfferwall()
    {
        MoreText.SetActive(true);
        ClaimText.SetActive(false);
        CurrencyAmountText.gameObject.SetActive(false);
        FreeCoinsTimerFade.SetActive(false);
    }

    void setStateWaitForMore()
    {
        MoreText.SetActive(false);
        CurrencyAmountText.gameObject.SetActive(true);
        FreeCoinsTimerFade.SetActive(true);
	    // Example: a claim 3600 seconds ago leaves 86400 - 3600 = 82800 seconds, shown as 23
	    // hours.
	    long secondsRemaining = FreeCurrencyInterval - (Utils.getSystemTimestamp() - freeCurrencyClaimTimestamp);
        FreeCoinsTimerText.text = Utils.timeInSecondsToHMS(secondsRemaining, false);
    }

    int getScallingIndex()
    {
        // Assumes RewardsScalling is sorted by ascending PioneerLevel and counts the entries the
        // player has reached. Example: levels 1, 5, 10 with player level 7 count two entries, stop
        // at 10, cache and return 1. If every entry is reached, the loop ends without caching and
        // returns the last index.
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
        
        // The table is replaced only when both arrays are non-empty and equal in length, which
        // keeps levels and amounts paired by index.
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
    
    /// <summary>
    /// Matches the activeSceneChanged signature, so the reward table is re-read on each scene
    /// change.
    /// </summary>
    void updateVariables(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.Scene arg1)
    {
        updateVariables();
    }
}
