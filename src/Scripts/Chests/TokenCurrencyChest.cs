using System;
using System.Collections.Generic;
using UnityEngine;

// A chest: the skill card tokens, coins and refunds that opening it gives, and what it costs.
[CreateAssetMenu(fileName = "NewTokenCurrencyChest", menuName = "Config/TokenCurrencyChest")]
public class TokenCurrencyChest : ScriptableObject {

    [Serializable]
    public class RewardScalling {
        public int PioneerLevel;
        public int TotalTokenAmount;
        public int CoinsAmount;
    }

    public string ChestName;
    [Tooltip("Name of the chest's 3D model")]
    public string name3D;
    public Sprite ChestIcon;

    [Header("Token frequencies per rarity")]
    public float CommonTokenFrequency;
    public float RareTokenFrequency;
    public float EpicTokenFrequency;
    public float GalacticTokenFrequency;

    public int DisplayedCardsAmount;
    [Tooltip("Tokens and coins given, by the lowest player level they apply from")]
    public List<RewardScalling> RewardsScalling = new List<RewardScalling>();
    public int GemsCost;
    public int CoinsCost;
    public List<SkillCategory> BannedCategories = new List<SkillCategory>();
    public bool isNotShowingChest;
    public SoundIds ChestShowSound;
    public SoundIds ChestOpenSound;

    public int TotalTokenAmount {
        get { return getCurrentScalling().TotalTokenAmount; }
    }

    public int CoinsAmount {
        get { return getCurrentScalling().CoinsAmount; }
    }

    private RewardScalling getCurrentScalling() {
        int playerLevel = GameData.Instance.getPlayerLevel();
        RewardScalling current = RewardsScalling[0];
        for(int i = 1; i < RewardsScalling.Count && RewardsScalling[i].PioneerLevel <= playerLevel; ++i) {
            current = RewardsScalling[i];
        }
        return current;
    }
}
