/*
 * Joins the asset's serialized settings with the player's profile: the level, the tokens and the
 * bought ids come from GameData.Instance, the token costs come from the RaritySpecs chosen by
 * UpgradePrices, and the upgrade values come from the upgrades list, keyed by type. Levels are
 * counted from 0, so the last level is Levels - 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A weapon, gear or passive skill card. Its level, tokens and lock state are kept in the player's profile (GameData).
[CreateAssetMenu(fileName = "NewSkill", menuName = "Config/Skill")]
public class Skill : ScriptableObject {

    public string Id;
    public Sprite Icon;
    public SkillCategory Category;
    [Tooltip("Number of levels of the card, the first one included")]
    public int Levels = 1;
    [Tooltip("Rarity of the card: its upgrade prices and required tokens")]
    public RarityIds UpgradePrices;
    public int LevelRequirement;
    public bool IsUnlockedByLevel;
    public bool IsUnlockedByTrophies;
    public string UnlockConditionStringId;
    public int BuyCost;
    [Tooltip("HC for gems, SC for coins")]
    public string BuyCurrency = "SC";
    [SerializeField]
    private List<SkillUpgrade> upgrades = new List<SkillUpgrade>();

    /// <summary>
    /// Built on first use from upgrades and cleared by OnValidate, so edits made in the editor are
    /// picked up on the next access.
    /// </summary>
    private Dictionary<SkillUpgradeType, SkillUpgrade> skillUpgrades;

    public Dictionary<SkillUpgradeType, SkillUpgrade> SkillUpgrades
    {
        get
        {
            if (skillUpgrades == null)
            {
                skillUpgrades = new Dictionary<SkillUpgradeType, SkillUpgrade>();
                for (int i = 0; i < upgrades.Count; i++)
                {
                    // A type listed twice keeps its later entry.
                    skillUpgrades[upgrades[i].UpgradeType] = upgrades[i];
                }
            }
            return skillUpgrades;
        }
    }

    protected virtual void OnValidate()
    {
        skillUpgrades = null;
    }

    public string GetName()
    {
        return Localizer.text(Id);
    }

    public string GetDescription()
    {
        // The description's localization key is the Id with "_DESC" added.
        return Localizer.text(Id + "_DESC");
    }

    public string GetRarity()
    {
        return getRaritySpecs().getRarityString();
    }

    public bool IsLocked()
    {
        return !GameData.Instance.GetBoughtSkillsIds().Contains(Id);
    }

    public bool IsBoughtBefourUnlock()
    {
        return GameData.Instance.GetBoughtBefourUnlockSkillsIds().Contains(Id);
    }

    public bool IsMaxLevel()
    {
        // With Levels of 3, level 2 is the maximum.
        return GameData.Instance.getSkillLevel(Id) >= Levels - 1;
    }

    public bool CanSkillBeUpgraded()
    {
        int level = GameData.Instance.getSkillLevel(Id);
        // Only the tokens that the upgrade from the current level needs are checked, not the total
        // needed to reach the maximum.
        return !IsLocked() && !IsMaxLevel() && GameData.Instance.getTokenCount(Id) >= getRaritySpecs().getRequiredTokensAtLevel(level);
    }

    // Tokens that the upgrades from the current level to the last one consume
    public int GetAmountOfTokensNeededToMax()
    {
        RaritySpecs rarity = getRaritySpecs();
        int tokens = 0;
        // With Levels of 4 at level 1, the requirements of levels 1 and 2 are added; at the
        // maximum the loop doesn't run and the result is 0.
        for (int level = GameData.Instance.getSkillLevel(Id); level < Levels - 1; level++)
        {
            tokens += rarity.getRequiredTokensAtLevel(level);
        }
        return tokens;
    }

    // Tokens that the player holds for this card
    public int GetAggregatedAmountOfTokens()
    {
        return GameData.Instance.getTokenCount(Id);
    }

    public int GetAmountOfMissingTokens()
    {
        // Held at 0 so that a surplus of tokens never gives a negative count.
        return Mathf.Max(0, GetAmountOfTokensNeededToMax() - GetAggregatedAmountOfTokens());
    }

    public bool AreAllTokensFound()
    {
        // Also true at the maximum level, where no more tokens are needed.
        return GetAmountOfMissingTokens() == 0;
    }

    public bool HasUpgradeType(SkillUpgradeType upgradeType)
    {
        return SkillUpgrades.ContainsKey(upgradeType);
    }

    public List<SkillUpgrade> GetSkillUpgrades()
    {
        // A new list on every call, so changing it leaves the cached upgrades untouched.
        return SkillUpgrades.Values.ToList();
    }

    public float GetSkillValue(SkillUpgradeType upgradeType)
    {
        return GetSkillValue(upgradeType, GameData.Instance.getSkillLevel(Id));
    }

    public float GetSkillValue(SkillUpgradeType upgradeType, int level)
    {
        // A type the card lacks throws from the dictionary; HasUpgradeType tells beforehand
        // whether the type is there.
        return SkillUpgrades[upgradeType].GetValue(level);
    }

    private RaritySpecs getRaritySpecs()
    {
        return ListConfig<RaritySpecs, RarityIds>.getSpecs(UpgradePrices);
    }
}
