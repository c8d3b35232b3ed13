/*
 * Fills a row of shop card slots with skills, and gives each card a cost and an amount based on
 * its rarity. Awake groups every skill by rarity and builds the cost and amount tables. Start
 * either restores the saved skill ids from GameData.ShopAvailableTokens or rolls a new set. A roll
 * rebuilds the per-rarity pools of eligible skills and seeds Unity's random generator from the
 * stored shop timestamp. Each slot then draws a rarity weighted by its own frequencies and a skill
 * from that pool, and the skill leaves the pool. Update counts down to an automatic reroll, and
 * the reroll button spends gems to trigger the same reroll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopCardsTileHandler : MonoBehaviour
{
    public ShopCardHandler[] ShopCardHandlers;

    [Header("Cards Cost")]
    public int CommonCardCost;
    public int RareCardCost;
    public int EpicCardCost;
    public int GalacticCardCost;
    [Header("Cards Amount")]
    public int CommonCardAmount;
    public int RareCardAmount;
    public int EpicCardAmount;
    public int GalacticCardAmount;
    [Header("")]
    public int RerollCost;
    public Text RerollCostText;
    public Text RerollTimeText;

    /// <summary>
    /// Interval between automatic rerolls, in the same units as Utils.getSystemTimestamp, measured
    /// from GameData.Instance.ShopTokenTimestamp.
    /// </summary>
    private long cardsAutoRerollTime = 900;
    /// <summary>
    /// Every skill grouped by rarity; built once in Awake and never shrunk.
    /// </summary>
    private Dictionary<RarityIds, List<Skill>> allSkillsRarities;
    /// <summary>
    /// Per-roll pools of eligible skills; skills are removed from them as they are picked.
    /// </summary>
    private Dictionary<RarityIds, List<Skill>> availableSkillsRarities;
    private Dictionary<RarityIds, int> raritiesAmounts;
    private Dictionary<RarityIds, int> raritiesCosts;

    protected virtual void Awake()
    {
        allSkillsRarities = new Dictionary<RarityIds, List<Skill>>()
        {
            {RarityIds.COMMON, new List<Skill>() },
            {RarityIds.RARE, new List<Skill>() },
            {RarityIds.EPIC, new List<Skill>() },
            {RarityIds.GALACTIC, new List<Skill>() }
        };

        PioneerSkills skillsDatabase = GameData.Instance.getSkills();
        foreach(var skillKvp in skillsDatabase.SkillsDictionary)
        {
            // The skill's UpgradePrices value is used as its rarity key, so a value outside the
            // four keys above throws KeyNotFoundException.
            allSkillsRarities[skillKvp.Value.UpgradePrices].Add(skillKvp.Value);
        }

        // Each value is read from the "ShopCards" resource through SWRVE, with the inspector field
        // as the default.
        raritiesCosts = new Dictionary<RarityIds, int>()
        {
            { RarityIds.COMMON, SWRVE.GetResourceAttribute<int>("ShopCards", "CommonCost", CommonCardCost) },
            { RarityIds.RARE, SWRVE.GetResourceAttribute<int>("ShopCards", "RareCost", RareCardCost) },
            { RarityIds.EPIC, SWRVE.GetResourceAttribute<int>("ShopCards", "EpicCost", EpicCardCost) },
            { RarityIds.GALACTIC, SWRVE.GetResourceAttribute<int>("ShopCards", "GalacticCost", GalacticCardCost) },
        };

        raritiesAmounts = new Dictionary<RarityIds, int>()
        {
            { RarityIds.COMMON, SWRVE.GetResourceAttribute<int>("ShopCards", "CommonAmount", CommonCardAmount) },
            { RarityIds.RARE, SWRVE.GetResourceAttribute<int>("ShopCards", "RareAmount", RareCardAmount) },
            { RarityIds.EPIC, SWRVE.GetResourceAttribute<int>("ShopCards", "EpicAmount", EpicCardAmount) },
            { RarityIds.GALACTIC, SWRVE.GetResourceAttribute<int>("ShopCards", "GalacticAmount", GalacticCardAmount) },
        };

        // Shows the inspector RerollCost, which is also the amount RerollButtonClicked charges.
        RerollCostText.text = RerollCost.ToString();

        for(int i = 0; i < ShopCardHandlers.Length; i++)
        {
            ShopCardHandlers[i].CardSelectedEvent += moveCardToTop;
        }
    }

    protected virtual void Start()
    {
        // An empty saved list means there is no saved offer, so a fresh roll is made; otherwise
        // slot i restores saved id i.
        if (GameData.Instance.ShopAvailableTokens.Count == 0)
        {
            rerollSkillHandlers();
        }
        else
        {
            for (int i = 0; i < ShopCardHandlers.Length; i++)
            {
                // Locked slots are shown whatever the saved list holds. For example, with three
                // slots, two saved ids and no locks, the third slot is hidden.
                if (ShopCardHandlers[i].IsSlotLocked())
                {
                    ShopCardHandlers[i].gameObject.SetActive(true);
                    ShopCardHandlers[i].Refresh();
                }
                else if (GameData.Instance.ShopAvailableTokens.Count <= i)
                {
                    ShopCardHandlers[i].gameObject.SetActive(false);
                }
                else
                {
                    var skillsDatabase = GameData.Instance.getSkills();
                    var skillId = GameData.Instance.ShopAvailableTokens[i];

                    // A saved id missing from the skill database hides the slot instead of
                    // throwing.
                    if (!skillsDatabase.SkillsDictionary.ContainsKey(skillId))
                    {
                        ShopCardHandlers[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        Skill skill = skillsDatabase.SkillsDictionary[skillId];
                        ShopCardHandlers[i].gameObject.SetActive(skill != null);
                        if (skill != null)
                        {
                            ShopCardHandlers[i].SetCardAmount(raritiesAmounts[skill.UpgradePrices]);
                            ShopCardHandlers[i].SetCardCost(raritiesCosts[skill.UpgradePrices]);
                            ShopCardHandlers[i].SetSkill(skill);
                            ShopCardHandlers[i].Refresh();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilt before every roll so progress made since the last roll is reflected; a skill is
    /// eligible only if it is not locked, does not have all its tokens found and is not at max
    /// level.
    /// </summary>
    void updateAvailableSkills()
    {
        availableSkillsRarities = new Dictionary<RarityIds, List<Skill>>();
        availableSkillsRarities.Add(RarityIds.COMMON, getAvailableSkills(RarityIds.COMMON));
        availableSkillsRarities.Add(RarityIds.RARE, getAvailableSkills(RarityIds.RARE));
        availableSkillsRarities.Add(RarityIds.EPIC, getAvailableSkills(RarityIds.EPIC));
        availableSkillsRarities.Add(RarityIds.GALACTIC, getAvailableSkills(RarityIds.GALACTIC));
    }

    void rerollSkillHandlers()
    {
        updateAvailableSkills();

        // Current skills are excluded only when the pools hold more skills than there are unlocked
        // slots. With 10 eligible skills and 3 free slots, the old cards cannot come back; with 3
        // eligible and 3 free slots, they stay in the pools and may be offered again.
        if (availableSkillsRarities.Sum(x => x.Value.Count) > ShopCardHandlers.Count(x => !x.IsSlotLocked()))
        {
            for (int i = 0; i < GameData.Instance.ShopAvailableTokens.Count; i++)
            {
                var skillsDatabase = GameData.Instance.getSkills();
                var skillId = GameData.Instance.ShopAvailableTokens[i];

                if (!skillsDatabase.SkillsDictionary.ContainsKey(skillId))
                {
                    continue;
                }
                Skill skill = skillsDatabase.SkillsDictionary[skillId];
                if (skill != null)
                {
                    removeSkillFromAvailableList(skill);
                }
            }
        }

        // Cleared before the slots repopulate it in rerollShopCardHandler.
        GameData.Instance.ShopAvailableTokens = new List<string>();

        // Seeding from the timestamp, truncated to int, makes a given timestamp and the same pools
        // yield the same picks.
        UnityEngine.Random.InitState((int)GameData.Instance.ShopTokenTimestamp);
        // Slots are processed in array order, locked ones included; each pick consumes random
        // values and shrinks the pools for the slots after it.
        for (int i = 0; i < ShopCardHandlers.Length; i++)
        {
            rerollShopCardHandler(ShopCardHandlers[i]);
        }
    }

    public void OnEnable()
    {
        moveCardToTop(0);
    }

    public void RerollButtonClicked()
    {
        if (GameData.Instance.getGems() >= RerollCost)
        {
            GameData.Instance.spendGems(RerollCost);
            // Saves the gem spend before the delayed reroll changes the cards.
            GameData.Instance.savePlayerData();

            //Add a delay after every reroll to give a chance to Periodic Server Synchronization 
            //start before rolling, to avoid being saved with new cards and not our old 3
            float rerollDelay = 0.1f;
            StartCoroutine(delayedReroll(rerollDelay));

            // The animation starts at once on unlocked slots, while the new content arrives after
            // the delay.
            animateRerollSkillHandlers();
            SWRVE.SendPurchase("Shop_Reroll", "HC", RerollCost, 1);
        }
        else
        {
            // Passes the shortfall, for example 5 when the cost is 20 and the player has 15 gems.
            GameData.Instance.notEnoughGemsForPurchase(RerollCost - GameData.Instance.getGems());
        }
    }

    IEnumerator delayedReroll(float delay)
    {
        yield return new WaitForSeconds(delay);
        rerollCards();
    }

    protected virtual void Update()
    {
        // Remaining = interval - elapsed, checked every frame. With an interval of 900 and 1000
        // elapsed, this gives -100, so the cards reroll and the label shows the full 900 again.
        long timeDiff = (cardsAutoRerollTime - (Utils.getSystemTimestamp() - GameData.Instance.ShopTokenTimestamp));
        if (timeDiff <= 0)
        {
            rerollCards();
            timeDiff = cardsAutoRerollTime;
        }
        RerollTimeText.text = string.Format(Localizer.text("SHOP_NEXT_CARDS_IN"), Utils.timeInSecondsToHMS(timeDiff, false));
    }

    void rerollCards()
    {
        // The timestamp is set first so the roll seeds from the new value and the countdown in
        // Update restarts.
        GameData.Instance.ShopTokenTimestamp = Utils.getSystemTimestamp();
        rerollSkillHandlers();
        GameData.Instance.savePlayerData();
    }

    void animateRerollSkillHandlers()
    {
        for (int i = 0; i < ShopCardHandlers.Length; i++)
        {
            if (!ShopCardHandlers[i].IsSlotLocked())
            {
                ShopCardHandlers[i].AnimateReroll();
            }
        }
    }

    void rerollShopCardHandler(ShopCardHandler shopCardHandler)
    {
        Skill skill = selectHandlerSkill(shopCardHandler);

        // Unlocked slots that got no skill, because every pool is empty, are hidden.
        shopCardHandler.gameObject.SetActive(skill != null || shopCardHandler.IsSlotLocked());

        if (skill != null)
        {
            shopCardHandler.SetCardCost(raritiesCosts[skill.UpgradePrices]);
            shopCardHandler.SetCardAmount(raritiesAmounts[skill.UpgradePrices]);
            shopCardHandler.SetSkill(skill);
            // Removing the picked skill keeps it from appearing in a second slot during the same
            // roll.
            removeSkillFromAvailableList(skill);
            // Recorded so Start can restore this offer later.
            GameData.Instance.ShopAvailableTokens.Add(skill.Id);
        }

        if (shopCardHandler.gameObject.activeSelf)
        {
            shopCardHandler.Refresh();
        }
    }

        void removeSkillFromAvailableList(Skill skill)
        {
            // The loop stops at the first match because each skill sits in the list for exactly
            // one rarity.
            foreach (var kvp in availableSkillsRarities)
            {
                if (kvp.Value.Contains(skill))
                {
                    kvp.Value.Remove(skill);
                    break;
                }
            }
        }

        Skill selectHandlerSkill(ShopCardHandler shopCardHandler)
        {
            List<Skill> availableSkillsInRarity = selectSkillsRarity(shopCardHandler);
            // An empty list means no rarity has skills left, so the slot gets null.
            if (availableSkillsInRarity.Count > 0)
            {
                // The integer overload of Random.Range excludes its upper bound, so the index is
                // always within the list.
                int randomSkillIndex = UnityEngine.Random.Range(0, availableSkillsInRarity.Count);
                Skill skillToRoll = availableSkillsInRarity[randomSkillIndex];
                return skillToRoll;
            }

            return null;
        }

        List<Skill> selectSkillsRarity(ShopCardHandler shopCardHandler)
        {
            List<RarityIds> availableRarities = new List<RarityIds>();
            List<float> availableProbabilities = new List<float>();
            // Rarities with empty pools are left out, so the draw weighs only the rarities that
            // still have skills. If only COMMON and RARE have skills, only their two frequencies
            // from this slot are passed.
            foreach (var kvp in availableSkillsRarities)
            {
                if (kvp.Value.Count > 0)
                {
                    availableRarities.Add(kvp.Key);
                    availableProbabilities.Add(shopCardHandler.GetRaritiesFrequencies()[kvp.Key]);
                }
            }

            if (availableProbabilities.Count > 0)
            {
                var rolledIndex = Utils.PickRandomIndex(availableProbabilities);
                // availableRarities runs parallel to the weights, mapping the rolled index back to
                // a rarity. The pool returned is the shared list itself, so removals made later in
                // the roll affect it.
                return availableSkillsRarities[availableRarities[rolledIndex]];
            }

            return new List<Skill>();
        }

    List<Skill> getAvailableSkills(RarityIds rarity)
    {
        List<Skill> skillsInRarity = allSkillsRarities[rarity];
        List<Skill> availableSkillsInRarity = new List<Skill>();

        for (int i = 0; i < skillsInRarity.Count; i++)
        {
            if (!skillsInRarity[i].IsLocked() && !skillsInRarity[i].AreAllTokensFound() && !skillsInRarity[i].IsMaxLevel())
            {
                availableSkillsInRarity.Add(skillsInRarity[i]);
            }
        }

        return availableSkillsInRarity;
    }

    void moveCardToTop(int index)
    {
    }
}
