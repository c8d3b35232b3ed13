/*
 * Builds the shop's offers. It holds a bundle offer made by ShopCardsBundleOfferGenerator, a
 * "galactic" custom offer read from SWRVE resources, a welcome or random special offer, and
 * achievement offers. GameData is the shared persisted state. It stores the current special offer,
 * the saved cards bundle, seen offer ids, timestamps and the custom-offer index. Generate methods
 * reload the stored offer while it exists, and otherwise make and save a new one.
 * DiscardOldShopOffers checks elapsed time against each offer's period. It then marks expired
 * offers as seen and clears them, so the next Generate call picks another.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Single persistent instance that lives across scene loads. Instance stays null until the first
/// Awake runs, and the generator-backed methods need that Awake to have run.
/// </summary>
public class ShopOffersManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake, and cleared only when that same object is destroyed.
    /// </summary>
    private static ShopOffersManager instance;

    [Header("Shop items")]
    [Space(4)]
    public List<ShopItem> CoinsItems;
    public List<ShopItem> GemsItems;
    public List<ShopItem> ChestsItems;

    /// <summary>
    /// Configured offers. Awake fills each entry's TransactionIdSuffix from its ProductSuffix enum
    /// name, and GenerateSpecialOffer looks up the welcome offer here.
    /// </summary>
    [Header("Shop offers")]
    [Space(4)]
    public ShopOffer[] ShopOffersList;

    public static ShopOffersManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Created only by the surviving instance in Awake, so bundle calls on a destroyed duplicate
    /// would find it null.
    /// </summary>
    private ShopCardsBundleOfferGenerator shopCardsBundleOfferGenerator;

    /// <summary>
    /// The first instance claims the singleton; any later copy destroys its own GameObject, so only
    /// one set of handlers and generator exists.
    /// </summary>
    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = this;

            DontDestroyOnLoad(gameObject);

            foreach (var shopOffer in ShopOffersList)
            {
                // Transaction suffixes are the enum member names, which is what
                // LoadLastSpecialOffer later parses back with Enum.Parse.
                shopOffer.TransactionIdSuffix = shopOffer.ProductSuffix.ToString();
            }

            shopCardsBundleOfferGenerator = new ShopCardsBundleOfferGenerator();

            // Lets the bundle generator refresh its inputs on every active-scene change.
            SceneManager.activeSceneChanged += (arg0, scene) =>
            {
                shopCardsBundleOfferGenerator.UpdateVariables();
            };
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public ShopOffer GenerateCardsBundleOffer()
    {
        return shopCardsBundleOfferGenerator.GenerateCardsBundleOffer();
    }

    /// <summary>
    /// Order of precedence: a saved cards bundle with at least three cards, then a newly generated
    /// bundle (which is saved), then the SWRVE-configured custom offer. Only the last path builds a
    /// fresh object on each call.
    /// </summary>
    public ShopOffer GenerateCustomOffer()
    {
        var seenOfferIds = GameData.Instance.GetSeenSpecialOfferIds();
        var processedTransactions = GameData.Instance.GetVerifiedPurchasesIds();
        var restoredTransactions = GameData.Instance.GetRestoredPurchasesIds();
        processedTransactions.AddRange(restoredTransactions);

        if (!string.IsNullOrEmpty(GameData.Instance.SavedCardsBundleOfferIdSuffix))
        {
            if (GameData.Instance.SavedCardsBundleOfferCards != null && GameData.Instance.SavedCardsBundleOfferCards.Count >= 3)
            {
                return LoadCardsBundleOffer();
            }
        }

        // A null result means no bundle could be made, and the method falls through to the
        // configured offer.
        var cardsBundleOffer = GenerateCardsBundleOffer();
        if (cardsBundleOffer != null)
        {
            SaveCardsBundleOffer(cardsBundleOffer);
            return cardsBundleOffer;
        }

        var generatedOffer = new ShopOffer();

        var availableOffers = SWRVE.GetResourceAttributeArray("CustomShopOffers", "DisplayedOffers", new[] {"01"});

        // Rotates through the configured ids. For example, with three ids and
        // DisplayedCustomOfferIndex 4, the index is 4 % 3 = 1, the second id. With the default
        // {"01"}, the config name becomes "CustomShopOffer01".
        var offerId = availableOffers[GameData.Instance.DisplayedCustomOfferIndex % availableOffers.Length];

        var equippedCardsConfigName = "Config/ShopItems/";
        var offerConfigName = "CustomShopOffer" + offerId;

        generatedOffer.TransactionIdSuffix = SWRVE.GetResourceAttribute(offerConfigName, "OfferId", "spe_off_s");
        // Each name is appended to "Config/ShopItems/" and loaded with Resources.Load. The "as"
        // cast yields null when the asset is missing or is not a ShopItem.
        generatedOffer.ShopItems = new List<ShopItem>
        {
            (Resources.Load(equippedCardsConfigName + SWRVE.GetResourceAttribute<string>(offerConfigName, "Item1", "CoinsL")) as ShopItem),
            (Resources.Load(equippedCardsConfigName + SWRVE.GetResourceAttribute<string>(offerConfigName, "Item2", "CoinsL")) as ShopItem),
            (Resources.Load(equippedCardsConfigName + SWRVE.GetResourceAttribute<string>(offerConfigName, "Item3", "CoinsL")) as ShopItem)
        };
        generatedOffer.DiscountPercentage = SWRVE.GetResourceAttribute(offerConfigName, "DiscountPercentage", 50);
        generatedOffer.Name = "GALACTIC_OFFER";
        generatedOffer.Rendered3DPrefabName = "3dAchievementOffer";

        return generatedOffer;
    }

    /// <summary>
    /// Returns the welcome offer until it has been either seen or purchased/restored. Next comes
    /// the stored special offer, and last a new random offer that is persisted immediately.
    /// </summary>
    public ShopOffer GenerateSpecialOffer()
    {
        var seenOfferIds = GameData.Instance.GetSeenSpecialOfferIds();
        var processedTransactions = GameData.Instance.GetVerifiedPurchasesIds();
        var restoredTransactions = GameData.Instance.GetRestoredPurchasesIds();
        processedTransactions.AddRange(restoredTransactions);
        if (!seenOfferIds.Contains(suffix.welcome_offer.ToString()))
        {
            if (!processedTransactions.Contains(suffix.welcome_offer.ToString()))
            {
                return ShopOffersList.First(x => x.ProductSuffix == suffix.welcome_offer);
            }
        }

        {
            // An empty suffix, set by RemovePurhcasedDisplayedOffer, stops the reload, so a new
            // random offer is drawn.
            if (GameData.Instance.SpecialOfferIdSuffix != null &&
                GameData.Instance.SpecialOfferIdSuffix != string.Empty &&
                GameData.Instance.SpecialOfferItems != null)
            {
                return LoadLastSpecialOffer();
            }
        }

        // Converts the average dollar cost to whole cents by truncation, for example 2.5 becomes
        // 250.
        var averagePlayerPurchaseCostCents = (int)(ShopManager.Instance.GetAverageDollarPurchaseCost() * 100);
        
        var offer = getRandomSpecialOffer(averagePlayerPurchaseCostCents);
        if (offer == null)
        {
            return null;
        }

        // Only item asset names are stored; LoadLastSpecialOffer rebuilds the items from these
        // names.
        var specialOfferItems = new List<string>();
        foreach (var shopItem in offer.ShopItems)
        {
            specialOfferItems.Add(shopItem.name);
        }

        offer.Name = "SPECIAL_OFFER";

        GameData.Instance.SpecialOfferIdSuffix = offer.TransactionIdSuffix;
        GameData.Instance.SpecialOfferItems = specialOfferItems;
        GameData.Instance.SpecialOfferName = offer.Name;

        GameData.Instance.savePlayerData();

        return offer;
    }

    /// <summary>
    /// Reads every field from the SWRVE resource named by achievementOfferId, and falls back to
    /// defaults where attributes are absent.
    /// </summary>
    public ShopOffer GenerateAchievementOffer(string achievementOfferId)
    {
        var generatedOffer = new ShopOffer();

        var equippedCardsConfigName = "Config/ShopItems/";

        generatedOffer.TransactionIdSuffix = SWRVE.GetResourceAttribute(achievementOfferId, "OfferId", "spe_off_s");
        generatedOffer.ShopItems = new List<ShopItem>
        {
            (Resources.Load(equippedCardsConfigName + SWRVE.GetResourceAttribute<string>(achievementOfferId, "Item1", "CoinsL")) as ShopItem),
            (Resources.Load(equippedCardsConfigName + SWRVE.GetResourceAttribute<string>(achievementOfferId, "Item2", "CoinsL")) as ShopItem),
            (Resources.Load(equippedCardsConfigName + SWRVE.GetResourceAttribute<string>(achievementOfferId, "Item3", "CoinsL")) as ShopItem)
        };
        generatedOffer.Rendered3DPrefabName = SWRVE.GetResourceAttribute(achievementOfferId, "Prefab3dName", string.Empty);

        generatedOffer.DiscountPercentage = SWRVE.GetResourceAttribute(achievementOfferId, "DiscountPercentage", 50);

        // The title is the localized LockitId text. When that text contains "{0}", it is filled
        // with LockitParam, and the parameter is localized first if LocalizeParam is true.
        var lockItId = SWRVE.GetResourceAttribute(achievementOfferId, "LockitId", "SPECIAL_OFFER");
        var lockItParameter = SWRVE.GetResourceAttribute(achievementOfferId, "LockitParam", string.Empty);
        var shouldLocalizeParameter = SWRVE.GetResourceAttribute(achievementOfferId, "LocalizeParam", false);
        if (shouldLocalizeParameter)
        {
            lockItParameter = Localizer.text(lockItParameter);
        }

        var offerName = Localizer.text(lockItId);
        if (offerName.Contains("{0}"))
        {
            offerName = string.Format(offerName, lockItParameter);
        }
        generatedOffer.Name = offerName;

        generatedOffer.AchievementOfferId = achievementOfferId;

        return generatedOffer;
    }

    /// <summary>
    /// Rebuilds the offer stored by GenerateSpecialOffer. DiscountPercentage and
    /// Rendered3DPrefabName keep whatever a new ShopOffer starts with.
    /// </summary>
    public ShopOffer LoadLastSpecialOffer()
    {
        var generatedOffer = new ShopOffer();

        var equippedCardsConfigName = "Config/ShopItems/";

        generatedOffer.TransactionIdSuffix = GameData.Instance.SpecialOfferIdSuffix;
        // Enum.Parse throws when the stored suffix is not a suffix member name.
        generatedOffer.ProductSuffix = (suffix)Enum.Parse(typeof(suffix), generatedOffer.TransactionIdSuffix);
        var offerItems = GameData.Instance.SpecialOfferItems;
        // Requires at least three stored item names; fewer throws an index exception.
        generatedOffer.ShopItems = new List<ShopItem>
        {
            (Resources.Load(equippedCardsConfigName + offerItems[0]) as ShopItem),
            (Resources.Load(equippedCardsConfigName + offerItems[1]) as ShopItem),
            (Resources.Load(equippedCardsConfigName + offerItems[2]) as ShopItem)
        };

        generatedOffer.Name = GameData.Instance.SpecialOfferName;

        return generatedOffer;
    }

    /// <summary>
    /// Emptying the suffix makes the next GenerateSpecialOffer pick a new offer. This method does
    /// not call savePlayerData itself.
    /// </summary>
    public void RemovePurhcasedDisplayedOffer()
    {
        GameData.Instance.SpecialOfferName = string.Empty;
        GameData.Instance.SpecialOfferIdSuffix = string.Empty;
        GameData.Instance.SpecialOfferItems = new List<string>();
    }

    /// <summary>
    /// An empty suffix makes GenerateCustomOffer skip the saved bundle and generate a new one. The
    /// change is saved right away.
    /// </summary>
    public void ClearShopCardsOffer()
    {
        GameData.Instance.SavedCardsBundleOfferIdSuffix = string.Empty;
        GameData.Instance.savePlayerData();
    }

    public void SaveCardsBundleOffer(ShopOffer offerToSave)
    {
        shopCardsBundleOfferGenerator.SaveCardsBundleOffer(offerToSave);
    }

    public ShopOffer LoadCardsBundleOffer()
    {
        return shopCardsBundleOfferGenerator.LoadSavedCardsBundleOffer();
    }

    /// <summary>
    /// Gathers the offers of every group whose id is in the allowed list, picks one uniformly, and
    /// records the index chosen. Returns null when no offers qualify.
    /// </summary>
    private ShopOffer getRandomSpecialOffer(int averagePurchaseCostCents)
    {
        List<ShopSpecialOfferGroup> allGroups = getSpecialOfferGroups();
        List<string> possibleOffersGroups = getPossibleOfferGroupsIds(averagePurchaseCostCents);
        List<ShopOffer> possibleSpecialOffers = new List<ShopOffer>();

        for (int i = 0; i < possibleOffersGroups.Count; i++)
        {
            // First throws if an allowed id has no matching group.
            ShopSpecialOfferGroup groupToAdd = allGroups.First(x => x.TransactionIdSuffix == possibleOffersGroups[i]);
            possibleSpecialOffers.AddRange(groupToAdd.AvailableSpecialOffers);
        }
        if (possibleSpecialOffers.Count == 0)
        {
            return null;
        }

        ShopOffer randomOffer;

        var currentTimeStamp = (int)Utils.getSystemTimestamp();
        // Reseeds Unity's global Random with the current timestamp, which also changes the
        // sequence for any other code using UnityEngine.Random.
        Random.InitState(currentTimeStamp);
        var randomOfferIndex = Random.Range(0, possibleSpecialOffers.Count);

        randomOffer = possibleSpecialOffers[randomOfferIndex];

        // The chosen ShopOffer object itself is changed, not a copy.
        randomOffer.Rendered3DPrefabName = "3dAchievementOffer";

        GameData.Instance.SaveDisplayedSpecialOffer(averagePurchaseCostCents, randomOfferIndex);

        return randomOffer;
    }

    /// <summary>
    /// Picks the entry with the highest threshold not above the given cents by scanning from the
    /// end. It keeps entry 0 when none qualifies.
    /// </summary>
    private List<string> getPossibleOfferGroupsIds(int averagePurchaseCostCents)
    {
        var groupThresholdsAndAllGroups = new[]
        {
            new {averagePurchase = 0, possibleOffers = new List<string>()}
        };

        var availableGroup = groupThresholdsAndAllGroups[0];
        for (int i = groupThresholdsAndAllGroups.Length - 1; i >= 0; i--)
        {
            var group = groupThresholdsAndAllGroups[i];
            if (group.averagePurchase <= averagePurchaseCostCents)
            {
                availableGroup = groupThresholdsAndAllGroups[i];
                break;
            }
        }

        return availableGroup.possibleOffers;
    }

    /// <summary>
    /// Each offer goes into one group, found by scanning groups from last to first. With ascending
    /// thresholds 0, 500 and 1000, an offer worth 700 cents lands in the 500 group. That group's
    /// suffix becomes the offer's transaction id.
    /// </summary>
    private List<ShopSpecialOfferGroup> getSpecialOfferGroups()
    {
        var resultGroups = new List<ShopSpecialOfferGroup>();
        var specialOffers = getAllPossibleSpecialOffers();

        for (int i = 0; i < specialOffers.Count; i++)
        {
            var specialOfferItemsValue = specialOffers[i].ShopItems.Sum(x => x.ValueInCents);
            for (int j = resultGroups.Count - 1; j >= 0; j--)
            {
                if (resultGroups[j].ThresholdValue <= specialOfferItemsValue)
                {
                    resultGroups[j].AvailableSpecialOffers.Add(specialOffers[i]);
                    specialOffers[i].TransactionIdSuffix = resultGroups[j].TransactionIdSuffix;
                    specialOffers[i].Name = "SPECIAL_OFFER";

                    //For analytics purposes
                    for (int shopItemIndex = 0; shopItemIndex < specialOffers[i].ShopItems.Count; shopItemIndex++)
                    {
                        // These ShopItems are the same objects held in the item pools, so the
                        // flags stay set wherever those items are used.
                        specialOffers[i].ShopItems[shopItemIndex].PurchaseSource = "SpecialOffer";
                        specialOffers[i].ShopItems[shopItemIndex].SendCurrencyGivenEvent = true;
                    }

                    break;
                }
            }
        }

        return resultGroups;
    }

    /// <summary>
    /// Count is the product of the three pool sizes, for example 3 × 3 × 2 = 18. It is empty if any
    /// pool is empty.
    /// </summary>
    private List<ShopOffer> getAllPossibleSpecialOffers()
    {
        var allPossibleOffers = new List<ShopOffer>();

        for (int i = 0; i < CoinsItems.Count; i++)
        {
            for (int j = 0; j < GemsItems.Count; j++)
            {
                for (int k = 0; k < ChestsItems.Count; k++)
                {
                    ShopOffer offer = new ShopOffer();
                    offer.ShopItems.Add(CoinsItems[i]);
                    offer.ShopItems.Add(GemsItems[j]);
                    offer.ShopItems.Add(ChestsItems[k]);
                    allPossibleOffers.Add(offer);
                }
            }
        }

        return allPossibleOffers;
    }

    /// <summary>
    /// Compares the localized store price with the items' full value converted into local currency.
    /// For example, 1000 cents is 10 dollars; at a rate of 0.5 that is 20 local, and a price of 15
    /// gives 1 − 0.75 = 0.25, shown as "25%".
    /// </summary>
    public string GetOfferPercentageDiscount(ShopOffer shopOffer)
    {
        var defaultOfferPriceInCents = shopOffer.ShopItems.Sum(x => x.ValueInCents);
        var defaultOfferPriceInDollars = defaultOfferPriceInCents / 100f;
        var defaultOfferPriceInTargetCurrency = defaultOfferPriceInDollars / ShopManager.Instance.GetLocalCurrencyToDollarConversionRate();

        var localizedPrice = ShopManager.Instance.GetProductLocalizedPrice(shopOffer.TransactionIdSuffix);

        var discount = 1 - localizedPrice / defaultOfferPriceInTargetCurrency;
        discount *= 100;
        discount = Mathf.Floor(discount);

        return discount + "%";
    }

    /// <summary>
    /// True as soon as any item is non-consumable.
    /// </summary>
    public bool IsOfferNonConsumable(ShopOffer shopOffer)
    {
        return shopOffer.ShopItems.Find(x => x.IsNonConsumable) != null;
    }

    public void DiscardOldShopOffers()
    {
        discardOldCustomOffer();
        discardOldSpecialOffer();
    }

    /// <summary>
    /// Generating the special offer here can itself draw and save a new offer when none is stored.
    /// </summary>
    private void discardOldSpecialOffer()
    {
        // A zero timestamp means never started, so the countdown starts now.
        if (GameData.Instance.SpecialOfferTimestamp == 0)
        {
            GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp();
        }

        var displayedOffer = ShopOffersManager.Instance.GenerateSpecialOffer();
        if (displayedOffer != null)
        {
            var elapsedTimeSinceLastOffer = Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp;
            int maxTimeForCurrentOffer = 60 * 60 * 24; //One day
            var remainingTimeInSeconds = maxTimeForCurrentOffer - elapsedTimeSinceLastOffer;
            if (remainingTimeInSeconds <= 0)
            {
                // Moves the start to the most recent whole-day boundary instead of to now. For
                // example, an elapsed 90000 s leaves 3600 s past the boundary, so the new window
                // has 82800 s left.
                var elapsedTimeSinceLastDailyCountdown = (Utils.getSystemTimestamp() - GameData.Instance.SpecialOfferTimestamp) % maxTimeForCurrentOffer;
                GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp() - elapsedTimeSinceLastDailyCountdown;

                // Marking the suffix as seen and clearing the stored offer makes the next
                // GenerateSpecialOffer draw a new one. Once the welcome offer is marked seen, it
                // is not returned again.
                GameData.Instance.AddSeenSpecialOfferId(displayedOffer.TransactionIdSuffix);
                ShopOffersManager.Instance.RemovePurhcasedDisplayedOffer();
            }
        }
    }

    /// <summary>
    /// Same windowing as the special offer, but the period comes from SWRVE ("OfferTimeSeconds",
    /// default 86400).
    /// </summary>
    private void discardOldCustomOffer()
    {
        if (GameData.Instance.CustomOfferTimestamp == 0)
        {
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
        }

        // Called before the expiry check, so it may save a new bundle even when the window has not
        // ended.
        var galacticOffer = Instance.GenerateCustomOffer();

        var elapsedTimeSinceLastOffer = Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp;
        int timeToAddForCurrentOffer = SWRVE.GetResourceAttribute("CustomShopOffers", "OfferTimeSeconds", 86400);
        var remainingTimeInSeconds = timeToAddForCurrentOffer - elapsedTimeSinceLastOffer;
        if (remainingTimeInSeconds <= 0)
        {
            var elapsedTimeSinceLastDailyCountdown = (Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp) % timeToAddForCurrentOffer;
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp() - elapsedTimeSinceLastDailyCountdown;

            GameData.Instance.AddSeenSpecialOfferId(galacticOffer.TransactionIdSuffix);

            // Moves the rotation to the next configured custom offer id.
            GameData.Instance.DisplayedCustomOfferIndex++;

            // Clears the saved bundle so the next window does not reload it.
            instance.ClearShopCardsOffer();
        }
    }

    /// <summary>
    /// The identity check keeps a destroyed duplicate from clearing the live instance.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
