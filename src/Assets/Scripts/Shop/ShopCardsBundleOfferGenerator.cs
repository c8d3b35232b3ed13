/*
 * Builds skill-card bundle offers for the shop, prices them and stores the one chosen.
 * GenerateCardsBundleOffer gets a candidate from chooseOffer, which builds up to three kinds of
 * bundle (all passives, the equipped gear, or weapon plus gear plus passive) and drops any whose
 * Name matches the last displayed offer. It then appends each card's token count to its SkillCards
 * entry, turns token counts and per-rarity values into a value in cents, maps that value to a size
 * suffix, and adds an item carrying the coin amount for that suffix. UpdateVariables loads the
 * remotely configured tables that all of this reads, so it runs in the constructor before any
 * offer is made. SaveCardsBundleOffer and LoadSavedCardsBundleOffer carry an offer through
 * GameData between sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class ShopCardsBundleOfferGenerator
{
    /// <summary>
    /// Skills in the active-skill category. These are looked up by id to match the equipped gear.
    /// </summary>
    List<Skill> equipment;
    /// <summary>
    /// Skills in the weapon category. These are searched for the equipped weapon.
    /// </summary>
    List<Skill> weapons;
    /// <summary>
    /// Skills in the passive category. These are the pool for the passive and mixed bundles.
    /// </summary>
    List<Skill> passiveSkills;
    /// <summary>
    /// For each rarity, the tokens one card gives, indexed by the skill's current level. The last
    /// entry covers every level beyond the list.
    /// </summary>
    Dictionary<RarityIds, List<int>> cardRaritiesAmounts;
    /// <summary>
    /// Value thresholds in cents. They are index-aligned with the suffix list in getOfferSuffix and
    /// must stay ascending for its reverse scan to find the highest tier reached.
    /// </summary>
    List<int> offerValueThresholdsCents;
    /// <summary>
    /// The value in cents of one token of each rarity. getOfferValue multiplies these by token
    /// counts.
    /// </summary>
    Dictionary<RarityIds, int> cardRaritiesValuesCents;
    /// <summary>
    /// Coins added to a bundle, keyed by the suffix that getOfferSuffix returns.
    /// </summary>
    Dictionary<string, int> offersCoinsAmounts;

    public ShopCardsBundleOfferGenerator()
    {
        // Skills whose Category matches none of the three categories are left out of every list.
        var skills = GameData.Instance.getSkills();
        equipment = skills.SkillsDictionary.Values.Where(x => x.Category == skills.ActiveSkill).ToList();
        weapons = skills.SkillsDictionary.Values.Where(x => x.Category == skills.WeaponSkill).ToList();
        passiveSkills = skills.SkillsDictionary.Values.Where(x => x.Category == skills.PassiveSkill).ToList();

        // This must run before the console command or any offer generation, since both read the
        // tables it fills.
        UpdateVariables();

        ConsoleCommandManager.RegisterConsoleCommand("cardsOff", generateTestCardsOffers, "generates [X] test cards offers");
    }

    public void UpdateVariables()
    {
        cardRaritiesAmounts = new Dictionary<RarityIds, List<int>>()
        {
            { RarityIds.COMMON, getCardsRaritiesAmounts("CommonCardsAmounts") },
            { RarityIds.RARE, getCardsRaritiesAmounts("RareCardsAmounts") },
            { RarityIds.EPIC, getCardsRaritiesAmounts("EpicCardsAmounts") },
            { RarityIds.GALACTIC, getCardsRaritiesAmounts("GalacticCardsAmounts") }
        };

        // The leading 0 makes the smallest tier catch every non-negative value below the M
        // threshold.
        offerValueThresholdsCents = new List<int>()
        {
            0, SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferM_Threshold", 100),
            SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferL_Threshold", 200),
            SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferXL_Threshold", 400),
            SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferXXL_Threshold", 800),
            SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferXXXL_Threshold", 1400)

        };

        cardRaritiesValuesCents = new Dictionary<RarityIds, int>()
        {
            { RarityIds.COMMON, SWRVE.GetPlatformSpecificResourceAttribute("ItemsValues", "CommonCard", 1) },
            { RarityIds.RARE, SWRVE.GetPlatformSpecificResourceAttribute("ItemsValues", "RareCard", 3) },
            { RarityIds.EPIC, SWRVE.GetPlatformSpecificResourceAttribute("ItemsValues", "EpicCard", 10) },
            { RarityIds.GALACTIC, SWRVE.GetPlatformSpecificResourceAttribute("ItemsValues", "GalacticCard", 50) },
        };

        // The keys must match the strings in getOfferSuffix. An unmatched suffix falls back to
        // 1000 coins where these are read.
        offersCoinsAmounts = new Dictionary<string, int>()
        {
            { "spe_off_s", SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferS_CoinsAmount", 1000) },
            { "spe_off_m", SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferM_CoinsAmount", 2000) },
            { "spe_off_l", SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferL_CoinsAmount", 3000) },
            { "spe_off_xl", SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferXL_CoinsAmount", 4000) },
            { "spe_off_xxl", SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferXXL_CoinsAmount", 5000) },
            { "spe_off_xxxl", SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", "OfferXXXL_CoinsAmount", 6000) }
        };
    }

    /// <summary>
    /// Reads a comma-separated list from remote config, using 5 to 50 in steps of 5 when the value
    /// is not set.
    /// </summary>
    List<int> getCardsRaritiesAmounts(string parameterName)
    {
        string cardsAmountsString = SWRVE.GetPlatformSpecificResourceAttribute("ShopCardsBundles", parameterName, "5,10,15,20,25,30,35,40,45,50");
        int[] cardsAmountsIntArray = { 5, 10, 15, 20, 25, 30, 35, 40, 45, 50 };
        // An empty or non-numeric entry, such as "5,,10", makes int.Parse throw FormatException.
        cardsAmountsIntArray = Array.ConvertAll(cardsAmountsString.Split(','), int.Parse);
        return cardsAmountsIntArray.ToList();
    }

    /// <summary>
    /// Returns null when chooseOffer finds no usable bundle. Otherwise the skill items are
    /// completed and a coin item is appended.
    /// </summary>
    public ShopOffer GenerateCardsBundleOffer()
    {
        var result = chooseOffer();
        StringBuilder resultBuilder = new StringBuilder();
        if (result == null)
        {
            return null;
        }
        // This lookup uses SkillCards[0] as a bare skill id, so it has to happen before the loop
        // below appends token counts to those strings.
        var skillsFromOffer = getSkillsFromOffer(result);
        var offerValue = getOfferValue(skillsFromOffer);
        // Example with the defaults: a common card at level 0 gives 5 tokens at 1 cent, a rare at
        // level 2 gives 15 at 3 cents, and an epic at level 0 gives 5 at 10 cents. The total is
        // 100, which meets the M threshold, so the suffix is "spe_off_m".
        var offerSuffix = getOfferSuffix(offerValue);
        result.TransactionIdSuffix = offerSuffix;
        for (int i = 0; i < result.ShopItems.Count; i++)
        {
            // This turns the entry into "id count", for example "X 15". LoadSavedCardsBundleOffer
            // later splits on the space to get the id back.
            result.ShopItems[i].SkillCards[0] += $" {getAmountOfSkillTokens(skillsFromOffer[i])}";
            result.ShopItems[i].Name = skillsFromOffer[i].Id;
        }
        var hcShopItem = ScriptableObject.CreateInstance<ShopItem>();
        // The coin item is keyed by the suffix, so its amount follows the offer's value tier.
        hcShopItem.CoinsAmount = offersCoinsAmounts.ContainsKey(result.TransactionIdSuffix) ? offersCoinsAmounts[result.TransactionIdSuffix] : 1000;
        result.ShopItems.Add(hcShopItem);

        resultBuilder.AppendLine("---===CARDS OFFER===---");
        resultBuilder.AppendLine(result.ShopItems[0].SkillCards[0]);
        resultBuilder.AppendLine(result.ShopItems[1].SkillCards[0]);
        resultBuilder.AppendLine(result.ShopItems[2].SkillCards[0]);
        resultBuilder.AppendLine("offer value: " + offerValue);
        resultBuilder.AppendLine("id: " + result.TransactionIdSuffix);
        resultBuilder.AppendLine("---=================---");

        return result;
    }

    /// <summary>
    /// Rebuilds an offer from the three saved card strings. The coin item is recalculated from the
    /// current config instead of being saved.
    /// </summary>
    public ShopOffer LoadSavedCardsBundleOffer()
    {
        var result = new ShopOffer();
        result.TransactionIdSuffix = GameData.Instance.SavedCardsBundleOfferIdSuffix;
        result.Name = GameData.Instance.SavedCardsBundleOfferName;
        result.ShopItems = new List<ShopItem>();
        result.ShopItems.Add(ScriptableObject.CreateInstance<ShopItem>());
        result.ShopItems.Add(ScriptableObject.CreateInstance<ShopItem>());
        result.ShopItems.Add(ScriptableObject.CreateInstance<ShopItem>());
        result.ShopItems[0].SkillCards = new List<string>() { GameData.Instance.SavedCardsBundleOfferCards[0] };
        result.ShopItems[1].SkillCards = new List<string>() { GameData.Instance.SavedCardsBundleOfferCards[1] };
        result.ShopItems[2].SkillCards = new List<string>() { GameData.Instance.SavedCardsBundleOfferCards[2] };
        // The item name is the part before the first space, which is the skill id.
        result.ShopItems[0].Name = GameData.Instance.SavedCardsBundleOfferCards[0].Split(' ')[0];
        result.ShopItems[1].Name = GameData.Instance.SavedCardsBundleOfferCards[1].Split(' ')[0];
        result.ShopItems[2].Name = GameData.Instance.SavedCardsBundleOfferCards[2].Split(' ')[0];

        var hcShopItem = ScriptableObject.CreateInstance<ShopItem>();
        hcShopItem.CoinsAmount = offersCoinsAmounts.ContainsKey(result.TransactionIdSuffix) ? offersCoinsAmounts[result.TransactionIdSuffix] : 1000;
        result.ShopItems.Add(hcShopItem);

        return result;
    }

    /// <summary>
    /// Saves the first three card strings and the name. It also marks the name as last displayed,
    /// so the next chooseOffer skips any bundle with that Name.
    /// </summary>
    public void SaveCardsBundleOffer(ShopOffer offerToSave)
    {
        GameData.Instance.SavedCardsBundleOfferIdSuffix = offerToSave.TransactionIdSuffix;
        GameData.Instance.SavedCardsBundleOfferName = offerToSave.Name;
        GameData.Instance.SavedCardsBundleOfferCards = new List<string>() {
            offerToSave.ShopItems[0].SkillCards[0],
            offerToSave.ShopItems[1].SkillCards[0],
            offerToSave.ShopItems[2].SkillCards[0]
        };
        GameData.Instance.LastDisplayedCardsBundleOffer = offerToSave.Name;

        GameData.Instance.savePlayerData();
    }

    /// <summary>
    /// The result is index-aligned with ShopItems. The dictionary indexer throws
    /// KeyNotFoundException if an entry already has a token count appended.
    /// </summary>
    List<Skill> getSkillsFromOffer(ShopOffer shopOffer)
    {
        List<Skill> result = new List<Skill>();
        var skills = GameData.Instance.getSkills();

        for(int i = 0; i < shopOffer.ShopItems.Count; i++)
        {
            result.Add(skills.SkillsDictionary[shopOffer.ShopItems[i].SkillCards[0]]);
        }

        return result;
    }

    /// <summary>
    /// A console helper. int.TryParse leaves N at 0 on failure, so unparsable input and "0" both
    /// run once, and a negative count runs nothing.
    /// </summary>
    void generateTestCardsOffers(string args)
    {
        int N = 1;
        int.TryParse(args, out N);
        if (N == 0)
        {
            N = 1;
        }

        StringBuilder sb = new StringBuilder();
        foreach (var kvp in cardRaritiesAmounts)
        {
            sb.AppendLine($"Cards amounts {kvp.Key} {kvp.Value}");
        }
        foreach (var kvp in cardRaritiesValuesCents)
        {
            sb.AppendLine($"Cards values {kvp.Key} {kvp.Value}");
        }
        foreach (var threshold in offerValueThresholdsCents)
        {
            sb.AppendLine("Offer thresholds " + threshold);
        }

        // Each generated offer is thrown away unsaved, so LastDisplayedCardsBundleOffer is not
        // changed.
        for (int i = 0; i < N; i++)
        {
            GenerateCardsBundleOffer();
        }
    }
    
    /// <summary>
    /// Scans from the highest threshold down and returns the suffix of the first one the value
    /// reaches. With the defaults, 450 cents stops at 400 and gives "spe_off_xl".
    /// </summary>
    string getOfferSuffix(int offerValueCents)
    {
        var suffixes = new List<string>() { "spe_off_s", "spe_off_m", "spe_off_l", "spe_off_xl", "spe_off_xxl", "spe_off_xxxl" };
        for(int i = offerValueThresholdsCents.Count-1; i >= 0; i--)
        {
            if(offerValueThresholdsCents[i] <= offerValueCents)
            {
                return suffixes[i];
            }
        }
        // This is reached only when the value is below every threshold, for example a negative
        // value or a configured lowest threshold above zero.
        return suffixes[0];
    }

    /// <summary>
    /// Adds up tokens times per-token cents for each card, using the skill's UpgradePrices as its
    /// rarity key.
    /// </summary>
    int getOfferValue(List<Skill> offerSkills)
    {
        int result = 0;
        for(int i = 0; i < offerSkills.Count; i++)
        {
            var rarity = offerSkills[i].UpgradePrices;
            result += getAmountOfSkillTokens(offerSkills[i]) * cardRaritiesValuesCents[rarity];
        }
        return result;
    }

    /// <summary>
    /// Returns null when no weapon-category skill has the active weapon's id.
    /// </summary>
    Skill getEquippedWeaponSkill()
    {
        return weapons.Find(x => x.Id.Equals(GameData.Instance.getActiveWeapon().id.ToString()));
    }

    /// <summary>
    /// Gives one entry per active skill slot. An entry is null when no active-skill-category skill
    /// has that id.
    /// </summary>
    List<Skill> getEquippedGearSkills()
    {
        var equipped = GameData.Instance.getActiveSkills();
        List<Skill> result = new List<Skill>();
        for (int i = 0; i < equipped.Length; i++)
        {
            var skillId = equipped[i].ToString();
            result.Add(equipment.Find(x => x.Id.Equals(skillId)));
        }
        return result;
    }

    bool isSkillAvailable(Skill skill)
    {
        // A skill also needs at least as many missing tokens as one card would give, so a card
        // never gives more tokens than the skill still lacks.
        return !skill.IsLocked() && !skill.AreAllTokensFound() && !skill.IsMaxLevel() && skill.GetAmountOfMissingTokens() >= getAmountOfSkillTokens(skill);
    }

    int getAmountOfSkillTokens(Skill skill)
    {
        // Example with the default list: level 3 gives 20 tokens, and level 12 is past the end, so
        // it gives the last value, 50.
        var rarityAmounts = cardRaritiesAmounts[skill.UpgradePrices];
        var skillLevel = GameData.Instance.getSkillLevel(skill.Id);
        return skillLevel < rarityAmounts.Count ? rarityAmounts[skillLevel] : rarityAmounts.Last();
    }

    ShopOffer chooseOffer()
    {
        // All three candidates are built on every call, which also draws random numbers, before
        // any of them is filtered out.
        var passivesOffer = choosePassivesOffer();
        var equipmentOffer = chooseEquipmentOffer();
        var mixedOffer = chooseMixedOffer();

        List<ShopOffer> randomOffersList = new List<ShopOffer>();
        if(passivesOffer != null && !wasOfferShownLastTime(passivesOffer))
        {
            randomOffersList.Add(passivesOffer);
        }
        if(equipmentOffer != null && !wasOfferShownLastTime(equipmentOffer))
        {
            randomOffersList.Add(equipmentOffer);
        }
        if(mixedOffer != null && !wasOfferShownLastTime(mixedOffer))
        {
            randomOffersList.Add(mixedOffer);
        }

        if(randomOffersList.Count == 0)
        {
            return null;
        }

        // The int overload excludes the upper bound, so this picks uniformly among the remaining
        // candidates.
        int randomIndex = UnityEngine.Random.Range(0, randomOffersList.Count);
        return randomOffersList[randomIndex];
    }

    bool wasOfferShownLastTime(ShopOffer offer)
    {
        var lastDisplayed = GameData.Instance.LastDisplayedCardsBundleOffer;
        var currentOffer = offer.Name;
        return currentOffer.Equals(lastDisplayed);
    }

    ShopItem skillToShopItem(Skill skill)
    {
        ShopItem cardShopItem = ScriptableObject.CreateInstance<ShopItem>();
        cardShopItem.SkillCards = new List<string>() { skill.Id };
        return cardShopItem;
    }

    /// <summary>
    /// Needs at least three available passives. The highest-level one comes first, then two
    /// different ones are drawn at random from the rest. Ties in level keep passiveSkills order,
    /// because OrderByDescending is stable.
    /// </summary>
    ShopOffer choosePassivesOffer()
    {
        ShopOffer result = null;
        var skillsCopy = new List<Skill>(passiveSkills);
        skillsCopy.RemoveAll(x => !isSkillAvailable(x));
        if (skillsCopy.Count >= 3)
        {
            result = new ShopOffer();
            Skill mostLeveledSkill = skillsCopy.OrderByDescending(x => GameData.Instance.getSkillLevel(x.Id)).First();
            skillsCopy.Remove(mostLeveledSkill);
            result.ShopItems.Add(skillToShopItem(mostLeveledSkill));

            for (int i = 0; i < 2; i++)
            {
                int randomIndex = UnityEngine.Random.Range(0, skillsCopy.Count);
                result.ShopItems.Add(skillToShopItem(skillsCopy[randomIndex]));
                skillsCopy.RemoveAt(randomIndex);
            }
            result.Name = "CARDS_BUNDLE_PASSIVE";
        }

        return result;
    }
    /// <summary>
    /// All or nothing: if any equipped gear skill is unavailable, no equipment bundle is offered.
    /// The bundle has one card for each active skill slot.
    /// </summary>
    ShopOffer chooseEquipmentOffer()
    {
        List<Skill> equippedSkills = getEquippedGearSkills();
        for(int i = 0; i < equippedSkills.Count; i++)
        {
            if(!isSkillAvailable(equippedSkills[i]))
            {
                return null;
            }
        }
        ShopOffer result = new ShopOffer();
        for (int i = 0; i < equippedSkills.Count; i++)
        {
            result.ShopItems.Add(skillToShopItem(equippedSkills[i]));
        }
        result.Name = "CARDS_BUNDLE_EQUIPMENT";

        return result;
    }

    /// <summary>
    /// Needs an available equipped weapon, at least one available equipped gear skill and at least
    /// one available passive. One gear skill and one passive are each picked at random.
    /// </summary>
    ShopOffer chooseMixedOffer()
    {
        var eqippedWeapon = getEquippedWeaponSkill();
        if (eqippedWeapon == null || !isSkillAvailable(eqippedWeapon))
        {
            return null;
        }
        List<Skill> equippedGear = getEquippedGearSkills();
        // Removes items from the end backwards, so the indexes still to be visited do not shift.
        for(int i = equippedGear.Count-1; i >= 0; i--)
        {
            if(!isSkillAvailable(equippedGear[i]))
            {
                equippedGear.RemoveAt(i);
            }
        }

        if(equippedGear.Count == 0)
        {
            return null;
        }

        int randomIndex = UnityEngine.Random.Range(0, equippedGear.Count);
        var gearSkill = equippedGear[randomIndex];

        var passiveSkillsCopy = new List<Skill>(passiveSkills);
        passiveSkillsCopy.RemoveAll(x => !isSkillAvailable(x));
        if(passiveSkillsCopy.Count == 0)
        {
            return null;
        }

        var randomPassiveIndex = UnityEngine.Random.Range(0, passiveSkillsCopy.Count);
        var passiveSkill = passiveSkillsCopy[randomPassiveIndex];

        ShopOffer result = new ShopOffer
        {
            ShopItems = {
                skillToShopItem(eqippedWeapon),
                skillToShopItem(gearSkill),
                skillToShopItem(passiveSkill)
            },
            Name = "CARDS_BUNDLE_MIX"
        };

        return result;
    }
}
