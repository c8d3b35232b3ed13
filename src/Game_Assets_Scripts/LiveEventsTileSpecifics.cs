/*
 * Serializable data for a live event and its rewards. setEntranceFeeFromString fills the fee cost
 * and currency from text such as an amount followed by a currency word. It waives the fee on the
 * first entry when firstEntryForFree is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LiveEventReward
{
    /// <summary>
    /// is REWARD_GEMS for hard currency, REWARD_COINS for soft currency and REWARD_CHEST for chest
    /// </summary>
    public RewardType rewardType;
    public string chestName;
    public int amount;

    public LiveEventReward(int amount, GameCurrency currency)
    {
        // Any currency other than GEMS becomes a coins reward.
        rewardType = currency == GameCurrency.GEMS ? RewardType.REWARD_GEMS : RewardType.REWARD_COINS;
        this.amount = amount;
        // An empty chestName marks a non-chest reward; the info panel tests it to choose the chest
        // visual.
        chestName = string.Empty;
    }

    public LiveEventReward(string chestName)
    {
        rewardType = RewardType.REWARD_CHEST;
        this.chestName = chestName;
        amount = 1;
    }
}

[Serializable]
public class LiveEvent
{
    public string resourceName;
    public string eventType;
    public int eventLevel;
    public long startTimestamp;
    public long endTimestamp;
    public int tournamentId;
    public int globalLeaderboardId;
    public int[] leagueIds;
    public int requiredPlayerLevel;
    public GameCurrency entranceFeeCurrency;
    public int entranceFeeCost;
    public bool firstEntryForFree;
    /// <summary>
    /// Read at the same index as rewards, so it needs at least as many entries.
    /// </summary>
    public List<int> rankPointsRewards = new List<int>();

    public float difficultyDamageMultiplier;
    public float difficultyHealthMultiplier;
    public float xpMultiplierForEnemies;

    public string requiredWeaponName;
    public WeaponIds requiredWeaponId;
    public int requiredWeaponLevel;

    public string mapConfig;
    public List<LiveEventReward> rewards = new List<LiveEventReward>();

    public LiveEventLevelConfig levelConfig;
    public string hordeSWRVEConfig;

    public void setEntranceFeeFromString(string entranceFeeString)
    {
        if (firstEntryForFree && GameData.Instance.getLiveEventPlayedCount() == 0)
        {
            entranceFeeCost = 0;
        }
        else
        {
            // Parses the first space-separated token, so "50 gems" gives 50. Unparsable text
            // leaves 0, because TryParse sets its out value to 0 on failure.
            Int32.TryParse(entranceFeeString.Split(' ')[0], out entranceFeeCost);
        }

        // The currency is set even when the fee is waived.
        entranceFeeCurrency = entranceFeeString.ToUpper().Contains("GEMS") ? GameCurrency.GEMS : GameCurrency.COINS;
    }
}
