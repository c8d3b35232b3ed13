/*
 * Drives one skill-card slot in the card shop. Awake creates the card with a bobbing motion and
 * reads rarity frequencies and the unlock threshold from remote config, keyed by this object's
 * name. Refresh locks the slot until enough cards are bought, and otherwise caps the offered
 * tokens at what the skill still needs and prices them proportionally. While the slot is enabled,
 * Refresh runs again on each TokensAdded event. BuyCardClicked spends coins, grants tokens,
 * advances counters and trophies, plays effects and saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopCardHandler : MonoBehaviour
{
    [Header("Cards Frequency")]
    public float CommonCardFrequency;
    public float RareCardFrequency;
    public float EpicCardFrequency;
    public float GalacticCardFrequency;

    [Header(" ")]
    public GameObject BuyCardButton;

    public Text PriceText;
    public GameObject SkillCardPrefab;
    public int CardIndex;

    public GameObject LockedCardContainer;
    public Text AmountOfCardsToUlockText;

    private SkillCardHandler cardHandler;
    public event Action<int> CardSelectedEvent;
    private Dictionary<RarityIds, float> raritiesFrequencies;
    private int shopAmount;
    private int cardsCost;
    private Skill skill;
    private int amountOfTokens;
    private GameObject skillCard;
    private int amountOfCardsToUnlock;

    protected virtual void Awake()
    {
        skillCard = (GameObject)Instantiate(SkillCardPrefab, transform, false);
        skillCard.transform.SetAsFirstSibling();
        SineMovement mover = skillCard.AddComponent<SineMovement>();
        // Each index adds 0.5 s of offset, so index 2 starts 1.0 s later and the cards do not bob
        // in sync.
        mover.TimeOffset = 0.5f * CardIndex;
        mover.SinePeroid = 2.0f;
        mover.MaxPositionOffset = new Vector3(0.0f, 3.0f, 0.0f);
        cardHandler = skillCard.GetComponent<SkillCardHandler>();
        // Inspector values act as defaults, and the keys look like name + "_CommonFrequency".
        CommonCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_CommonFrequency", CommonCardFrequency);
        RareCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_RareFrequency", RareCardFrequency);
        EpicCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_EpicFrequency", EpicCardFrequency);
        GalacticCardFrequency = SWRVE.GetResourceAttribute("ShopCards", name + "_GalacticFrequency", GalacticCardFrequency);
        // With no configured value this stays 0, and IsSlotLocked is false for any non-negative
        // bought count.
        amountOfCardsToUnlock = SWRVE.GetResourceAttribute("ShopCards", name + "_SlotLockedCardsAmount", amountOfCardsToUnlock);
        raritiesFrequencies = new Dictionary<RarityIds, float>()
        {
            { RarityIds.COMMON, CommonCardFrequency },
            { RarityIds.RARE, RareCardFrequency },
            { RarityIds.EPIC, EpicCardFrequency },
            { RarityIds.GALACTIC,  GalacticCardFrequency},
        };
    }

    public Dictionary<RarityIds, float> GetRaritiesFrequencies()
    {
        return raritiesFrequencies;
    }

    public void SetSkill(Skill targetSkill)
    {
        skill = targetSkill;
        cardHandler.setSkill(targetSkill);
    }

    public void SetCardCost(int cardCost)
    {
        cardsCost = cardCost;
        PriceText.text = cardCost.ToString();
    }

    public void SetCardAmount(int amount)
    {
        shopAmount = amount;
    }

    /// <summary>
    /// Turns a rarity into the label used in the purchase analytics event name.
    /// </summary>
    private static string GetRarityString(RarityIds priceIds)
    {
		switch (priceIds) {
		case RarityIds.COMMON:
			return "Common";
		case RarityIds.RARE:
			return "Rare";
		case RarityIds.EPIC:
			return "Epic";
		case RarityIds.GALACTIC:
			return "Galactic";
		default:
			return "OtherRarity";
		} 
    }

    public void BuyCardClicked()
    {
        int cost = GetPrice();
        if (GameData.Instance.getCoins() >= cost)
        {
            GameData.Instance.spendCoins(cost);
            // Bought cards raise the count that IsSlotLocked compares against, so buying here can
            // unlock other slots.
            GameData.Instance.AddBoughtCardsCount(amountOfTokens);
            GameData.Instance.addTokens(skill.Id, amountOfTokens);
            TrophiesManager.AddListTrophyProgress(
                GameData.Instance.getTrophies().CollectSomethingTrophies, 
                amountOfTokens,
                new Dictionary<string, string>() { { "ITEM", "CARDS" } },
                false
            );
            GameData.Instance.SendSkillStatusEvent();
            SWRVE.SendPurchase("Shop_Card_" + GetRarityString(skill.UpgradePrices), "SC", cost, 1);

            iTween.Stop(cardHandler.gameObject);
            // Stopping first cancels a running tween so scales don't compound. The card then pops
            // from 0.85 back to 1 over 0.4 s.
            cardHandler.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f); 
            iTween.ScaleTo(cardHandler.gameObject, iTween.Hash("scale", new Vector3(1.0f, 1.0f, 1.0f), "time", 0.4f, "islocal", true, "easetype", iTween.EaseType.easeOutBack, "delay", 0.02f));

			GameObject obj = (GameObject)Instantiate(Resources.Load("Effects/Particles/VFX_UI_Fireworks2") as GameObject,gameObject.transform);
			obj.transform.localPosition = new Vector3(0.0f, 0.0f, -50.0f);
			ParticleSystem ps = obj.GetComponent<ParticleSystem> ();
			ps.Stop ();
			ps.useAutoRandomSeed = false;
			// A fresh random seed makes each firework burst look different.
			ps.randomSeed = (uint) UnityEngine.Random.Range (0, Int32.MaxValue);
			ps.Play ();
            GameData.Instance.savePlayerData();
        }
        else
        {
            // Reports the shortfall: with 80 coins and a cost of 100, it passes 20.
            GameData.Instance.notEnoughCoinsForPurchase(cost - GameData.Instance.getCoins());
        }    
    }

    public void Refresh()
    {
        bool slotIsLocked = IsSlotLocked();

        skillCard.SetActive(!slotIsLocked);
        LockedCardContainer.SetActive(slotIsLocked);
        BuyCardButton.SetActive(!slotIsLocked);

        // An unlocked slot with no skill hides itself entirely.
        if (!slotIsLocked && skill == null)
        {
            gameObject.SetActive(false);
        }

        if (slotIsLocked)
        {
            AmountOfCardsToUlockText.text = GameData.Instance.GetBoughtCardsCount() + "/" + amountOfCardsToUnlock;
        }
        else if (skill != null)
        {
            int amountOfTokensNeededToMax = skill.GetAmountOfTokensNeededToMax();
            int aggregatedAmountOfTokens = skill.GetAggregatedAmountOfTokens();
            // The offer is capped at the tokens still missing. With shopAmount 10, 50 needed and
            // 45 held, 5 are offered.
            amountOfTokens = Mathf.Min(shopAmount, amountOfTokensNeededToMax - aggregatedAmountOfTokens);
            cardHandler.SetMultipleAmount(amountOfTokens);
            PriceText.text = GetPrice().ToString();
            cardHandler.Refresh();
            BuyCardButton.SetActive(!skill.AreAllTokensFound());
        }
    }

    // The price of the cards offered: the card's share of the shop's price for its amount
    private int GetPrice()
    {
        // With cost 100 for 7 cards and 3 offered, 100/7*3 is about 42.86, which rounds up to 43.
        return (int)Mathf.Ceil((float)cardsCost / shopAmount * amountOfTokens);
    }

    public bool IsSlotLocked()
    {
        return amountOfCardsToUnlock > GameData.Instance.GetBoughtCardsCount();
    }

    protected virtual void OnEnable()
    {
        // Refresh waits until a skill is assigned. The subscription then keeps later token changes
        // in sync until OnDisable removes it.
        if (skill)
        {
            Refresh();
        }
        GameData.Instance.TokensAdded += Refresh;
    }

    protected virtual void OnDisable()
    {
        // Unity's bool check skips the unsubscribe when the GameData instance is already gone.
        if (GameData.Instance)
        {
            GameData.Instance.TokensAdded -= Refresh;
        }
    }

    public void AnimateReroll()
    {
        iTween.Stop(gameObject);
        // Resetting rotation first means the added 360 degrees always ends facing forward.
        gameObject.transform.rotation = Quaternion.identity;
        iTween.RotateAdd(gameObject, iTween.Hash("y", 360f , "time", 0.7f, "islocal", true, "delay", 0.02f));
    }

    public void CardSelected()
    {
        // Locked slots do not raise the selection event.
        if (!IsSlotLocked() && CardSelectedEvent != null)
        {
            CardSelectedEvent(CardIndex);
        }
    }
}
