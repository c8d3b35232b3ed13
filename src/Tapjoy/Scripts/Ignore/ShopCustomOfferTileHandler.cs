/*
 * Runs the rotating custom offer tile in the shop. Start reads the offer duration and shows a
 * generated offer; ChangeDisplayedOffer points the ShopPurchaser at the offer's product and fills
 * either the 3D welcome layout or a cards or items layout. Update counts down from
 * GameData.CustomOfferTimestamp and moves to the next offer when time runs out, as a completed
 * purchase also does. The price label is filled by a coroutine that polls ShopManager until a real
 * price is available.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopCustomOfferTileHandler : MonoBehaviour
{

    public ShopSpecialOfferItemHandler[] ItemHandlers;    
    public Text HeaderText;
    public Text TimeLeftText;
    public Text TotalValueText;
    public Text BuyNowForText;
    [SerializeField] ShopPurchaser activePurchaser;
    public ChestOpeningPanelHandler ChestOpeningPanel;


    public GameObject CustomOfferUIObject;
    public GameObject WelcomeOfferUIObject;
    public GameObject ItemsOfferUIObject;
    public GameObject CardsOfferUIObject;
    public List<Transform> CardsParents;
    public GameObject CardPrefab;
    public Text CardsOfferCoinsAmount;
    public RenderedToTextureObjectHandler RenderedToTextureObjectHandler;
    public Shop3DOfferUIHandler Shop3DOfferUIHandler;
    public GameObject LoadingIndicator;

    /// <summary>
    /// Default length of one offer in seconds; Start may replace it with a remote value.
    /// </summary>
    public long CustomOfferDuration = 86400; // One day.

    private ShopOffer displayedOffer = null;
    private bool isInitialized;

    private List<SkillCardHandler> skillCards;


    protected virtual void Start()
    {
        // initialize needs ShopManager to be ready, so otherwise it waits on the event and
        // unsubscribes itself when it runs.
        if (ShopManager.Instance.IsInitialized())
        {
            initialize();
        }
        else
        {
            ShopManager.Instance.InitializationCompleted += initialize;
        }

        activePurchaser.OnPurchaseStarted.AddListener(() => activateFade());

        activePurchaser.OnPurchaseComplete.AddListener(product =>
        {
            deactivateFade();
        });

        activePurchaser.OnPurchaseFailed.AddListener((product, reason) =>
        {
            deactivateFade();
        });

        CustomOfferDuration = SWRVE.GetResourceAttribute<long>("CustomShopOffers", "OfferTimeSeconds", CustomOfferDuration);

        ChangeDisplayedOffer();
    }

    private void activateFade()
    {
        FadeManager.Instance.Fade.SetActive(true);
    }

    private void deactivateFade()
    {
        FadeManager.Instance.Fade.SetActive(false);
    }

    private void initialize()
    {
        // A zero timestamp means no rotation has started yet, so the countdown begins now.
        if (GameData.Instance.CustomOfferTimestamp == 0)
        {
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
        }

        isInitialized = true;

        if (GameData.Instance.ShouldMakeNewOfferForRestore())
        {
            GameData.Instance.TurnOffNewOfferForRestore();
        }

        // Removing a handler that was never added has no effect, so this runs on both paths.
        ShopManager.Instance.InitializationCompleted -= initialize;
    }

    /// <summary>
    /// Polls up to six times, 500 ms of real time apart, about three seconds in all. "0", an empty
    /// string or the plain buy label count as no price yet and leave the generic buy text, which
    /// stays after six misses. OnEnable runs before Start, so the first call finds displayedOffer
    /// null and ends at once.
    /// </summary>
    private IEnumerator UpdateSpecialOfferCost()
    {
        if (displayedOffer == null)
        {
            yield break;
        }
        string offerCost = string.Empty;

        for (int i = 0; i < 6; i++)
        {
            // Try to get the price.
            offerCost = ShopManager.Instance.GetLocalizedPriceString(displayedOffer.TransactionIdSuffix, activePurchaser);
            if (offerCost == "0" || offerCost == string.Empty || offerCost == Localizer.text("BUY_BUTTON"))
            {
                BuyNowForText.text = string.Format(Localizer.text("BUY_BUTTON"));

                // Wait a moment and check again.
                yield return CoroutineUtils.Realtime.WaitFor500Ms;
            }
            else
            {
                // Set string.
                BuyNowForText.text = string.Format(Localizer.text("BUY_NOW_FOR"), offerCost);
                yield break;
            }
        }
    }

    public void ChangeDisplayedOffer()
    {
        ShowLoadingIndicator();

        ShopOffer newOffer = ShopOffersManager.Instance.GenerateCustomOffer();

        displayedOffer = newOffer;

        // Update Texts and Button Direction.
        TotalValueText.text = string.Format(Localizer.text("OFFER_VALUE_OFF"), newOffer.DiscountPercentage + "%");

        StartCoroutine(UpdateSpecialOfferCost());

        // The product list is rebuilt before the product ID is switched to the prefix plus the
        // offer's suffix.
        activePurchaser.GenerateListOfProducts();
        activePurchaser.ChangeProductID(ShopManager.GetProductIdPrefix() + displayedOffer.TransactionIdSuffix);

        bool nonConsumable = ShopOffersManager.Instance.IsOfferNonConsumable(displayedOffer);
        activePurchaser.TypeOfProduct = nonConsumable ? ProductType.NonConsumable : ProductType.Consumable;

        // Update item Handlers.
        HeaderText.text = Localizer.text(displayedOffer.Name);

        bool has3DOffer = !string.IsNullOrEmpty(displayedOffer.Rendered3DPrefabName);

        WelcomeOfferUIObject.SetActive(has3DOffer);
        CustomOfferUIObject.SetActive(!has3DOffer);

        // Assumes at least three shop items; the cards layout is used only when each of the first
        // three has skill cards.
        bool showCardsOffer = true;
        for (int i = 0; i < 3; i++)
        {
            if (displayedOffer.ShopItems[i].SkillCards.Count == 0)
            {
                showCardsOffer = false;
            }
        }

        if (!has3DOffer)
        {
            if (LoadingIndicator != null)
            {
                LoadingIndicator.SetActive(false);
            }

            CardsOfferUIObject.SetActive(showCardsOffer);
            ItemsOfferUIObject.SetActive(!showCardsOffer);
            

            if (showCardsOffer)
            {
                // Card views are created once, one per parent, and reused by later offers.
                if (skillCards == null)
                {
                    skillCards = new List<SkillCardHandler>();

                    for (int i = 0; i < CardsParents.Count; i++)
                    {
                        GameObject gObject = Instantiate(CardPrefab, CardsParents[i]);
                        skillCards.Add(gObject.GetComponent<SkillCardHandler>());
                    }
                }


                for (int i = 0; i < CardsParents.Count; i++)
                {
                    // Card i shows the first "ID COUNT" string of item i; unlike ShopItem, the ID
                    // must be an exact key of SkillsDictionary, and a malformed string logs and
                    // stops filling the remaining cards.
                    string[] skillCardInfo = displayedOffer.ShopItems[i].SkillCards[0].Split(' ');
                    if (skillCardInfo.Length < 2)
                    {
                        Debug.LogError("Error parsing skill cards data in ShopItem");
                        return;
                    }

                    string skillId = skillCardInfo[0];
                    int skillMultipleCount = int.Parse(skillCardInfo[1]);

                    PioneerSkills skillDB = GameData.Instance.getSkills();

                    skillCards[i].SetMultipleAmount(skillMultipleCount);
                    skillCards[i].setSkill(skillDB.SkillsDictionary[skillId]);
                }

                // The coin bonus shown comes from the last item of the offer.
                CardsOfferCoinsAmount.text = "+" + displayedOffer.ShopItems.Last().CoinsAmount;
            }
            else
            {
                for (int i = 0; i < displayedOffer.ShopItems.Count; i++)
                {
                    ItemHandlers[i].SetShopItem(displayedOffer.ShopItems[i]);
                }
            }

        }

        if (has3DOffer)
        {
            // wait for rendering to be completed or update info while it's loading.
            if (LoadingIndicator != null)
            {
                // The completion handler, and with it passing the offer to the loaded prefab, is
                // hooked up only when a LoadingIndicator is assigned; the handler unsubscribes
                // itself after one call.
                RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted += OnLoading3DObjectCompleted;
            }

            RenderedToTextureObjectHandler.ShowOfferObject(displayedOffer.Rendered3DPrefabName);

            Shop3DOfferUIHandler.SetDisplayedOffer(displayedOffer);
        }
    }

    private void ShowLoadingIndicator()
    {
        if (LoadingIndicator != null)
        {
            LoadingIndicator.SetActive(true);
        }
    }

    private void OnLoading3DObjectCompleted(GameObject loadedObject)
    {
        Shop3dOfferPrefabsInitializer shop3dOfferPrefabsInitializer = loadedObject.GetComponent<Shop3dOfferPrefabsInitializer>();
        if (shop3dOfferPrefabsInitializer != null)
        {
            shop3dOfferPrefabsInitializer.SetOffer(displayedOffer);
        }

        if (LoadingIndicator != null)
        {
            RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted -= OnLoading3DObjectCompleted;

            LoadingIndicator.SetActive(false);
        }
    }

    public void CustomOfferPurchaseCompleted()
    {
        // Items are granted only when the stored purchase's product ID equals the pending offer's
        // Id; otherwise a connection check runs with InformAboutAccountIssue and BreakBuying as
        // its callbacks.
        if (ShopManager.Instance.GetPurchaseArgs() != null && ShopManager.Instance.GetPurchaseArgs().purchasedProduct.definition.id == ShopManager.Instance.GetPotencialPurchaseOffer().Id)
        {
            // also give items and open chests here
            ShopManager.Instance.ConsumeItems(ShopManager.Instance.GetPurchaseArgs().purchasedProduct, ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems, string.Empty);

            // reset timer.
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
            GameData.Instance.AddSeenSpecialOfferId(displayedOffer.TransactionIdSuffix);
            GameData.Instance.DisplayedCustomOfferIndex++;

            ChangeDisplayedOffer();
        }
        else
        {
            StartCoroutine(InternetConnectionManager.Instance.checkConnection(InformAboutAccountIssue, activePurchaser.BreakBuying));
        }

        GameData.Instance.setAndroidBackButtonAction(null);
    }

    private void InformAboutAccountIssue()
    {
        ShopManager.Instance.ShowPopupShopIsNotInitialized();
    }

    /// <summary>
    /// Each time the tile is shown, a pending restore flag forces a new offer; otherwise only the
    /// price label is refreshed.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (GameData.Instance.ShouldMakeNewOfferForRestore())
        {
            ChangeDisplayedOffer();
            GameData.Instance.TurnOffNewOfferForRestore();
        }
        else
        {
            StartCoroutine(UpdateSpecialOfferCost());
        }
    }

    /// <summary>
    /// Registers the displayed offer as ShopManager's pending purchase under "CUSTOM_OFFER";
    /// CustomOfferPurchaseCompleted later checks the stored purchase against it.
    /// </summary>
    public void ButtonBuyClicked()
    {
        ShopManager.Instance.IsPurchase = true;
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, activePurchaser.ProductID, displayedOffer);
        ShopManager.Instance.SavePotencialPurchaseOffer("CUSTOM_OFFER", displayedOffer.ShopItems);
    }

    public void Update()
    {
        long time = getOfferSecondsRemaining();
        if (time > 0)
        {
            TimeLeftText.text = string.Format(Localizer.text("ENDS_IN"), Utils.timeInSecondsToHMS(time, false));
        }
        else
        {
            // Keeps the rotation on its original schedule instead of restarting now: with duration
            // 86400, timestamp 1000 and now 200000, elapsed 199000 gives delta 26200, the new
            // timestamp is 173800 and 60200 seconds remain.
            long delta = (Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp) % CustomOfferDuration;
            GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp() - delta;
            GameData.Instance.AddSeenSpecialOfferId(displayedOffer.TransactionIdSuffix);
            GameData.Instance.DisplayedCustomOfferIndex++;
            GameData.Instance.savePlayerData();

            ShopOffersManager.Instance.ClearShopCardsOffer();

            ChangeDisplayedOffer();
        }
    }

    /// <summary>
    /// Turns negative once the offer has expired; Update treats zero or less as expired.
    /// </summary>
    private long getOfferSecondsRemaining()
    {
        long timeInRotation = Utils.getSystemTimestamp() - GameData.Instance.CustomOfferTimestamp;

        var time = CustomOfferDuration - timeInRotation;

        return time;
    }
}
