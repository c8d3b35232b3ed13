/*
 * Defines a purchasable shop item as a ScriptableObject asset and grants its contents to the
 * player. Awake replaces some serialized amounts and the price with remote values looked up by the
 * asset's object name. AssignItemToUserAccount passes each non-empty reward to GameData, opens the
 * chest panel through ShopManager, and turns skill card strings into token grants. The remaining
 * getters pick the single number or text the shop UI shows, checking coins, then gems, then
 * crystals, and falling back to the localized description.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "NewShopItem", menuName = "Config/ShopItem")]
public class ShopItem : ScriptableObject
{
    public string Name = "Item";
    public int ValueInCents;
    public UnityEngine.Sprite ShopTileSprite;
    [Space(12)]
    public int GemsAmount;
    public int CoinsAmount;
    public int CrystalsAmount;
    public bool SendCurrencyGivenEvent;
    public int RobotTier;
    public int ArmourTier;
    public TokenCurrencyChest Chest;
    public List<WeaponIds> WeaponIds;
    public int GemsCost;
    public List<string> SkillCards;
    public List<string> Tokens;
    public string DescriptionText;
    public Sprite CurrencyIcon;
    [Range(1, 6)]
    public int UpgradeToLevel;
    public bool IsNonConsumable;

    /// <summary>
    /// Keys use the Unity object name, not the Name field: an asset named "Pack1" reads
    /// "GemsAmountPack1" from "ShopItems" and "Pack1" from "ItemsValues". Each field's serialized
    /// value is passed in as the last argument.
    /// </summary>
    protected virtual void Awake()
    {
        GemsAmount = SWRVE.GetPlatformSpecificResourceAttribute<int>("ShopItems", "GemsAmount" + name, GemsAmount);
        CoinsAmount = SWRVE.GetPlatformSpecificResourceAttribute<int>("ShopItems", "CoinsAmount" + name, CoinsAmount);
        GemsCost = SWRVE.GetPlatformSpecificResourceAttribute<int>("ShopItems", "GemsCost" + name, GemsCost);
        ValueInCents = SWRVE.GetPlatformSpecificResourceAttribute<int>("ItemsValues", name, ValueInCents);
    }

    /// <summary>
    /// Not stored in the asset, so it starts as "Purchase"; callers can change it before granting,
    /// and it is passed to the currency grants as their source.
    /// </summary>
    [System.NonSerialized]
    public string PurchaseSource = "Purchase";

    public void AssignItemToUserAccount()
    {
        // Each reward is applied only when its field is set, so one item can grant several kinds
        // at once.
        if (GemsAmount != 0)
        {
            GameData.Instance.addGems(GemsAmount, PurchaseSource, SendCurrencyGivenEvent);
        }

        if (CoinsAmount != 0)
        {
            GameData.Instance.addCoins(CoinsAmount, PurchaseSource, SendCurrencyGivenEvent);
        }

        if (RobotTier != 0)
        {
            GameData.Instance.setRobotTier(RobotTier);
        }

        if (ArmourTier != 0)
        {
            GameData.Instance.setPlayerArmourTier(ArmourTier);
        }

        // Chest only triggers the panel; the chests queued come from every item in ShopManager's
        // pending purchase offer, not only this one.
        if (Chest != null)
        {
            List<TokenCurrencyChest> chestToOpen = 
                ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems.FindAll((ShopItem x) => { return x.Chest != null; })
                .Select((ShopItem x) => { return x.Chest; })
                .ToList();

            if (chestToOpen.Count > 0)
            {
                // The panel is looked up from the scene's MenuStateManager on first use and then
                // kept on ShopManager.
                if (ShopManager.Instance.ChestOpeningPanel == null)
                {
                    ShopManager.Instance.ChestOpeningPanel = FindObjectOfType<MenuStateManager>().ShopPanelHandler.chestOpeningPanel;
                }

                ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>();
                ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = chestToOpen;
                ShopManager.Instance.ChestOpeningPanel.SendPurchaseAnalytics = false;
                ShopManager.Instance.ChestOpeningPanel.gameObject.SetActive(true);
            }
        }

        // Only the first weapon ID is used, and it grants that weapon's first upgrade skill.
        if (WeaponIds != null && WeaponIds.Count > 0)
        {
            WeaponSpecs weaponConfig = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(WeaponIds[0]);
            GameData.Instance.AddBoughtSkillId(weaponConfig.WeaponUpgradeSkills[0].Id);
        }

        if (SkillCards != null && SkillCards.Count > 0)
        {
            for (int i = 0; i < SkillCards.Count; i++)
            {
                givePlayerSkillCard(SkillCards[i]);
            }
        }
        if (Tokens != null && Tokens.Count > 0)
        {
            for (int i = 0; i < Tokens.Count; i++)
            {
                // Each token string is upper-cased and grants exactly one token.
                GameData.Instance.addTokens(Tokens[i].ToUpper(), 1);
            }
        }
    }

    /// <summary>
    /// Expects "ID COUNT" separated by a space, such as "WEAPON_CARDS 3"; with fewer than two parts
    /// it logs and grants nothing, and int.Parse throws when COUNT is not a number.
    /// </summary>
    private void givePlayerSkillCard(string skillCardString)
    {
        string[] skillCardInfo = skillCardString.Split(' ');
        if (skillCardInfo.Length < 2)
        {
            Debug.LogError("Error parsing skill cards data in ShopItem");
            return;
        }

        string skillId = skillCardInfo[0];
        int skillMultipleCount = int.Parse(skillCardInfo[1]);

        PioneerSkills allSkills = GameData.Instance.getSkills();

        List<Skill> skillsToEdit = new List<Skill>();

        // The four keywords select all skills or one category; any other ID must equal some
        // skill's Id, or First throws InvalidOperationException.
        if (skillId.Equals("ALL_CARDS"))
        {
            skillsToEdit = allSkills.SkillsDictionary.Values.ToList();
        }
        else if (skillId.Equals("WEAPON_CARDS"))
        {
            skillsToEdit = allSkills.SkillsDictionary.Values
                                    .Where(x => x.Category == allSkills.WeaponSkill)
                                    .ToList();
        }
        else if (skillId.Equals("GEAR_CARDS"))
        {
            skillsToEdit = allSkills.SkillsDictionary.Values
                                    .Where(x => x.Category == allSkills.ActiveSkill)
                                    .ToList();
        }
        else if (skillId.Equals("SKILL_CARDS"))
        {
            skillsToEdit = allSkills.SkillsDictionary.Values
                                    .Where(x => x.Category == allSkills.PassiveSkill)
                                    .ToList();
        }
        else
        {
            Skill skill = allSkills.SkillsDictionary.Values.First(x => x.Id.Equals(skillId));
            skillsToEdit = new List<Skill>() { skill };
        }

        for (int i = 0; i < skillsToEdit.Count; i ++)
        {
            int amountOfMissingTokens = skillsToEdit[i].GetAmountOfMissingTokens();

            // Grants are capped at what the skill still lacks: COUNT 3 with 1 missing token adds
            // 1, and a skill missing none gets 0.
            int amountOfCardsToSet = Mathf.Min(skillMultipleCount, amountOfMissingTokens);
            
            GameData.Instance.addTokens(skillsToEdit[i].Id, amountOfCardsToSet);
        }
    }

    public string GetLocalizedDescription()
    {
        if (CoinsAmount > 0)
        {
            return CoinsAmount.ToString();
        }
        if (GemsAmount > 0)
        {
            return GemsAmount.ToString();
        }
        if (CrystalsAmount > 0)
        {
            return CrystalsAmount.ToString();
        }

        return Localizer.LocalizeBracketsText(DescriptionText);
    }

    /// <summary>
    /// The tests use &gt;1, so a currency item of amount 1 falls through to the description. With
    /// no currency, inAmount 2 gives "2x " plus the description and inAmount 1 gives just the
    /// description.
    /// </summary>
    public string GetLocalizedDescriptionFixedAmount(int inAmount)
    {
        if (CoinsAmount > 1)
        {
            return inAmount.ToString();
        }
        if (GemsAmount > 1)
        {
            return inAmount.ToString();
        }
        if (CrystalsAmount > 1)
        {
            return inAmount.ToString();
        }
        if (inAmount > 1)
        {
            return inAmount + "x " + Localizer.LocalizeBracketsText(DescriptionText);
        }

        return Localizer.LocalizeBracketsText(DescriptionText);
    }

    /// <summary>
    /// The localized Name is a format string that takes the tier as its first argument; ArmourTier
    /// wins when both tiers are set.
    /// </summary>
    public string GetLocalizedName()
    {
        if (ArmourTier > 0)
        {
            return string.Format(Localizer.text(Name), ArmourTier);
        }

        if (RobotTier > 0)
        {
            return string.Format(Localizer.text(Name), RobotTier);
        }

        return Localizer.text(Name);
    }

    /// <summary>
    /// Same priority as GetLocalizedDescription; items with no positive currency count as 1.
    /// </summary>
    public int GetAmount()
    {
        if(CoinsAmount > 0)
        {
            return CoinsAmount;
        }
        if (GemsAmount > 0)
        {
            return GemsAmount;
        }
        if (CrystalsAmount > 0)
        {
            return CrystalsAmount;
        }

        return 1;
    }
}
