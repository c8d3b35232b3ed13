/*
 * Drives a popup that presents one shop offer and lets the player buy it. SetDisplayedOffer is
 * expected to run before the price coroutine, because that coroutine and the buy and purchase
 * handlers all read the stored offer. SetDisplayedOffer points the purchaser at the offer's store
 * product, starts loading the 3D preview and records the offer as seen. Once ShopManager is
 * initialized, and again on every enable, a coroutine polls for the localized price to label the
 * buy button. Purchaser events toggle the global fade, and PurchaseCompleted grants the items,
 * marks the offer seen and clears the saved special offer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopOfferPopupHandler : MonoBehaviour
{
    [SerializeField]
    public GameObject MainObject;
    [SerializeField]
    public Text BuyNowForText;
    public ShopPurchaser ActivePurchaser;
    public RenderedToTextureObjectHandler RenderedToTextureObjectHandler;
    public Shop3DOfferUIHandler Shop3DOfferUIHandler;
    public GameObject LoadingIndicator;

    private ShopOffer displayedOffer;

    /// <summary>
    /// If the shop is already initialized, initialize runs at once; otherwise it is deferred to
    /// InitializationCompleted, and initialize unsubscribes itself so it fires only once.
    /// </summary>
    protected virtual void Start()
    {
        if (ShopManager.Instance.IsInitialized())
        {
            initialize();
        }
        else
        {
            ShopManager.Instance.InitializationCompleted += initialize;
        }

        ActivePurchaser.OnPurchaseStarted.AddListener(activateFade);
        // The fade is cleared on both success and failure, so the screen never stays dimmed after
        // a purchase attempt ends.
        ActivePurchaser.OnPurchaseComplete.AddListener(_ => deactivateFade());
        ActivePurchaser.OnPurchaseFailed.AddListener((product, reason) => deactivateFade());
    }

    private void activateFade()
    {
        if (FadeManager.Instance)
        {
            FadeManager.Instance.Fade.SetActive(true);
        }
    }

    private void deactivateFade()
    {
        if (FadeManager.Instance)
        {
            FadeManager.Instance.Fade.SetActive(false);
        }
    }

    private void initialize()
    {
        // Unity cannot start a coroutine on an inactive object, so the price update is skipped
        // here and left to OnEnable.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateSpecialOfferCost());
        }

        ShopManager.Instance.InitializationCompleted -= initialize;
    }

    private void ShowLoadingIndicator()
    {
        if (LoadingIndicator != null)
        {
            LoadingIndicator.SetActive(true);
        }
    }

    /// <summary>
    /// Gives the loaded prefab the current offer. It unsubscribes only when a loading indicator
    /// exists, which matches the condition under which SetDisplayedOffer subscribed.
    /// </summary>
    private void OnLoading3DObjectCompleted(GameObject loadedObject)
    {
        var initializer = loadedObject.GetComponent<Shop3dOfferPrefabsInitializer>();
        if (initializer != null)
        {
            initializer.SetOffer(displayedOffer);
        }

        if (LoadingIndicator != null)
        {
            RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted -= OnLoading3DObjectCompleted;
            LoadingIndicator.SetActive(false);
        }
    }

    public void SetDisplayedOffer(ShopOffer shopOffer)
    {
        ShowLoadingIndicator();

        displayedOffer = shopOffer;
        // The product list is regenerated before the ID changes; the full product ID is the
        // shop-wide prefix followed by the offer's suffix.
        ActivePurchaser.GenerateListOfProducts();
        ActivePurchaser.ChangeProductID(ShopManager.GetProductIdPrefix() + displayedOffer.TransactionIdSuffix);
        var isNonConsumable = ShopOffersManager.Instance.IsOfferNonConsumable(displayedOffer);
        // A single non-consumable item makes the whole offer non-consumable for the store.
        ActivePurchaser.TypeOfProduct = isNonConsumable ? ProductType.NonConsumable : ProductType.Consumable;

        if (LoadingIndicator != null)
        {
            // The completion callback is only needed to hide the indicator, so it is registered
            // only when there is one.
            RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted += OnLoading3DObjectCompleted;
        }
        RenderedToTextureObjectHandler.ShowOfferObject(displayedOffer.Rendered3DPrefabName);
        Shop3DOfferUIHandler.SetDisplayedOffer(displayedOffer);

        // The offer counts as seen as soon as it is shown, and player data is saved right away.
        GameData.Instance.AddSeenOfferPopup(displayedOffer.TransactionIdSuffix);
        GameData.Instance.savePlayerData();
    }

    public void SetHeaderText(string headerText)
    {
        Shop3DOfferUIHandler.HeaderText.text = headerText;
    }

    protected virtual void OnEnable()
    {
        iTween.ScaleFrom(this.gameObject, iTween.Hash("easeType", iTween.EaseType.spring, "scale",  new Vector3(2.5f, 2.5f, 2.5f), "time", 0.25f, "islocal", true, "movetopath", false));
        StartCoroutine(UpdateSpecialOfferCost());

        AndroidBackButtonManager.Instance.SetAndroidBackButton(ClosePopup);
    }

    /// <summary>
    /// Polls the price up to 6 times, 500 ms of real time apart (about 3 s in all). A result of
    /// "0", empty, or the plain buy label means the price is not ready yet. If no real price
    /// arrives, the button keeps the plain buy label.
    /// </summary>
    private System.Collections.IEnumerator UpdateSpecialOfferCost()
    {
        string productIdSuffix = displayedOffer.TransactionIdSuffix;
        string offerCost = string.Empty;
        for (int i = 0; i < 6; i++)
        {
            offerCost = ShopManager.Instance.GetLocalizedPriceString(productIdSuffix, ActivePurchaser);
            if (offerCost == "0" || offerCost == string.Empty || offerCost == Localizer.text("BUY_BUTTON"))
            {
                BuyNowForText.text = string.Format(Localizer.text("BUY_BUTTON"));
                yield return CoroutineUtils.Realtime.WaitFor500Ms;
            }
            else
            {
                BuyNowForText.text = string.Format(Localizer.text("BUY_NOW_FOR"), offerCost);
                break;
            }
        }
      
    }

    public void ButtonBuyClicked()
    {
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, ActivePurchaser.ProductID, displayedOffer);
        // A blank name is replaced with CUSTOM_OFFER before the items are saved under that name.
        if (string.IsNullOrEmpty(displayedOffer.Name))
        {
            displayedOffer.Name = "CUSTOM_OFFER";
        }

        ShopManager.Instance.SavePotencialPurchaseOffer(displayedOffer.Name, displayedOffer.ShopItems);
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, ActivePurchaser.ProductID, displayedOffer);
    }

    public void ClosePopup()
    {
        AndroidBackButtonManager.Instance.SetAndroidBackButton(null);

        // The back-button handler is cleared in all cases, but the popup and fade are closed only
        // while IsPurchaserReady is true.
        if (ActivePurchaser.IsPurchaserReady)
        {
            FadeManager.Instance.Fade.SetActive(false);
            MainObject.SetActive(false);
        }
    }

    public void PurchaseCompleted()
    {
        string offerId = displayedOffer.TransactionIdSuffix;

        // Missing purchase args mean there is no purchase to grant, so the connection check
        // decides between the account-issue popup and BreakBuying.
        if (ShopManager.Instance.GetPurchaseArgs() != null)
        {
            // Items are granted from the potential purchase offer stored by ButtonBuyClicked, not
            // from displayedOffer.
            ShopManager.Instance.ConsumeItems(ShopManager.Instance.GetPurchaseArgs().purchasedProduct,
                ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems);

            // Resetting the timestamp restarts the special-offer countdown used by
            // discardOldSpecialOffer. Marking both IDs as seen and clearing the saved offer makes
            // the next GenerateSpecialOffer pick a different one.
            GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp();
            if (!string.IsNullOrEmpty(displayedOffer.AchievementOfferId))
            {
                GameData.Instance.AddSeenSpecialOfferId(displayedOffer.AchievementOfferId);
            }
            GameData.Instance.AddSeenSpecialOfferId(offerId);

            ShopOffersManager.Instance.RemovePurhcasedDisplayedOffer();

            MainObject.SetActive(false);
        }
        else
        {
            StartCoroutine(InternetConnectionManager.Instance.checkConnection(InformAboutAccountIssue, ActivePurchaser.BreakBuying));
        }

        GameData.Instance.setAndroidBackButtonAction(null);
    }

    private void InformAboutAccountIssue()
    {
        ShopManager.Instance.ShowPopupShopIsNotInitialized();
    }
}
