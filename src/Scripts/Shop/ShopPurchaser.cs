/*
 * Connects one shop button to a store product through ShopManager. Awake maps the serialized
 * package to a store id with the platform prefix. OnEnable marks the purchaser ready and
 * subscribes to ShopManager's completion and failure events, and BuyProduct checks connectivity
 * before asking ShopManager to start the purchase. Every enabled purchaser receives those events,
 * so IsPurchaserReady doubles as an in-flight flag: BuyProductID clears it, and only a purchaser
 * with it cleared handles a result and then sets it back. While a purchase or restore runs,
 * SetBackgroundFade shows a shared fade and blocks the Android back button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ShopPurchaser : MonoBehaviour
{
    [Serializable]
    public class OnPurchaseCompletedEvent : UnityEvent<Product> { }

    [Serializable]
    public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

    private enum ProductList
    {
        NONE,
        SMALL_HC,
        MEDIUM_HC,
        LARGE_HC,
        HUGE_HC,
        COLLOSAL_HC,
        WELCOME_OFFER,
    }

    [HideInInspector]
    public UnityEvent OnPurchaseStarted;

    [Tooltip("Event fired after a successful purchase of this product")]
    public OnPurchaseCompletedEvent OnPurchaseComplete;

    [HideInInspector]
    [Tooltip("Event fired after a failed purchase of this product")]
    public OnPurchaseFailedEvent OnPurchaseFailed;

    [Tooltip("[Optional] Displays the localized price from the app store")]
    [SerializeField]
    private Text priceText;

    [SerializeField]
    private ProductList package;

    [SerializeField]
    private ProductType typeOfProduct;

    private Dictionary<ProductList, string> dictOfProducts;

    private bool isPurchaserReady;
    private string productID;

    private float timestampBuying;

    public ProductType TypeOfProduct { get { return typeOfProduct; } set { typeOfProduct = value; } }
    public bool IsPurchaserReady { get { return isPurchaserReady; } set { isPurchaserReady = value; } }
    public string ProductID { get { return productID; } private set { productID = value; } }


    void Awake()
    {
        GenerateListOfProducts();
    }

    void OnEnable()
    {
        IsPurchaserReady = true;
        Initialize();
    }

    private void OnDisable()
    {
        ShopManager.Instance.PurchaseCompleted -= CompletePurchase;
        ShopManager.Instance.PurchaseFaild -= FailPurchase;
    }
    void Initialize()
    {
        ShopManager.Instance.PurchaseCompleted += CompletePurchase;
        ShopManager.Instance.PurchaseFaild += FailPurchase;


        UpdateText();
    }

    /// <summary>
    /// Turning the fade off also restores the back button by clearing its action, so each call with
    /// true needs a matching call with false.
    /// </summary>
    void SetBackgroundFade(bool fadeEnabled)
    {
        FadeManager.Instance.Fade.SetActive(fadeEnabled);

        if (fadeEnabled)
            GameData.Instance.disableAndroidBackButton();
        else
            GameData.Instance.setAndroidBackButtonAction(null);
    }

    public void GenerateListOfProducts()
    {
        // The null check makes this run once, so ProductID is fixed from package on the first
        // call.
        if (dictOfProducts == null)
        {
            string productIdPrefix = ShopManager.GetProductIdPrefix();
            dictOfProducts = new Dictionary<ProductList, string>();
            dictOfProducts.Add(ProductList.NONE, "none");
            dictOfProducts.Add(ProductList.SMALL_HC, productIdPrefix + "small_hc");
            dictOfProducts.Add(ProductList.MEDIUM_HC, productIdPrefix + "medium_hc");
            dictOfProducts.Add(ProductList.LARGE_HC, productIdPrefix + "large_hc");
            dictOfProducts.Add(ProductList.HUGE_HC, productIdPrefix + "huge_hc");
            dictOfProducts.Add(ProductList.COLLOSAL_HC, productIdPrefix + "collosal_hc");

            dictOfProducts.Add(ProductList.WELCOME_OFFER, productIdPrefix + "welcome_offer");

            // An enum field can hold a serialized value outside ProductList. Such a value falls
            // back to NONE and the id none.
            if (!dictOfProducts.ContainsKey(package))
                package = ProductList.NONE;

            ProductID = dictOfProducts[package];
        }
    }

    public void ResetPurchaser()
    {
        package = ProductList.NONE;
        // Marks the purchaser idle so a new purchase can start.
        IsPurchaserReady = true;
    }

    public void BuyProduct()
    {
        OnPurchaseStarted.Invoke();
        GameData.Instance.disableAndroidBackButton();
        // Without a connection the purchase is abandoned with a popup and never reaches the store.
        if (InternetConnectionManager.Instance.isConnected())
        {
            ContinueByuing();
        }
        else
        {
            BreakBuying();
        }
    }

    public void ContinueByuing()
    {
        // IsPurchase marks purchase mode; InternalStartRestore clears it and sets IsRestore
        // instead.
        if (!ShopManager.Instance.IsPurchase)
        {
            ShopManager.Instance.IsPurchase = true;
        }

        BuyProductID(ProductID);
    }

    public void BreakBuying()
    {
        SetBackgroundFade(false);
        ShopManager.Instance.ShowNoInternetPopup();
        ShopManager.Instance.IsPurchase = false;
    }

    public void BuyProductID(string productId)
    {
        // A second tap while a purchase is in flight finds IsPurchaserReady false and only shows
        // the not-initialized popup.
        if (ShopManager.Instance.IsInitialized() && IsPurchaserReady)
        {
            // Cleared before the store call, so this purchaser is the one that claims the result
            // in CompletePurchase or FailPurchase.
            IsPurchaserReady = false;
            Product product = ShopManager.Instance.GetProduct(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... ***
            if (product != null && product.availableToPurchase)
            {
                ShopManager.Instance.InitiatePurchaseOnShopManager(product);
            }
            // Otherwise ...
            else
            {
                // ... report the unavailability of the product.
                SetBackgroundFade(false);
                ShopManager.Instance.ShowPopupShopIsNotInitialized();
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Unity IAP is not initialized.
            SetBackgroundFade(false);
            ShopManager.Instance.ShowPopupShopIsNotInitialized();
        }
    }
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!ShopManager.Instance.IsInitialized())
        {
            return;
        }

        if (!IsPurchaserReady)
        {
            return;
        }
    }


    private void CompletePurchase(Product product)
    {
        if (!IsPurchaserReady)
        {
            // Only listeners assigned in the inspector count as persistent. With none, the
            // purchase is treated as the offer that ShopManager reports as the potential purchase.
            if (OnPurchaseComplete != null && OnPurchaseComplete.GetPersistentEventCount() > 0)
            {
                OnPurchaseComplete.Invoke(product);
            }
            else
            {
                UnknownOfferPurchaseCompleted(product);
            }

            SetBackgroundFade(false);
            IsPurchaserReady = true;
        }
    }

    private void UnknownOfferPurchaseCompleted(Product product)
    {
        // The offer's items are consumed first, and then its Name selects any extra bookkeeping.
        ShopOffer offer = ShopManager.Instance.GetPotencialPurchaseOffer().Offer;
        if (ShopManager.Instance.GetPotencialPurchaseOffer() != null)
        {
            ShopManager.Instance.ConsumeItems(product, ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems,
                string.Empty);
        }
        
        switch (offer.Name)
        {
            // Deeplink and gems offers need nothing beyond consuming the items.
            case "DEEPLINK_OFFER":
            {
                break;
            }
            // Custom offers record the purchase time, mark the offer id as seen and advance the
            // displayed custom offer index.
            case "CUSTOM_OFFER":
            {
                GameData.Instance.CustomOfferTimestamp = Utils.getSystemTimestamp();
                GameData.Instance.AddSeenSpecialOfferId(offer.TransactionIdSuffix);
                GameData.Instance.DisplayedCustomOfferIndex++;
                break;
            }
            // Special offers record the time, mark the id as seen and drop the offer from the
            // displayed list.
            case "SPECIAL_OFFER":
            {
                      
                GameData.Instance.SpecialOfferTimestamp = Utils.getSystemTimestamp();
                GameData.Instance.AddSeenSpecialOfferId(offer.TransactionIdSuffix);
                ShopOffersManager.Instance.RemovePurhcasedDisplayedOffer();
                break;

            }
            case "GEMS_OFFER":
            {
                break;
            }
        }
    }

    private void FailPurchase(Product product, PurchaseFailureReason failReason)
    {
        if (!IsPurchaserReady)
        {
            // The fade is cleared here only when no failure handler is present.
            if (OnPurchaseFailed != null)
            {
                OnPurchaseFailed.Invoke(product, failReason);
            }
            else
            {
                SetBackgroundFade(false);
            }
            IsPurchaserReady = true;
        }
    }

    /// <summary>
    /// Switches ShopManager from purchase to restore mode, marks this purchaser busy and shows the
    /// fade. InternalRestoreFinished clears the fade, the busy flag and IsRestore.
    /// </summary>
    void InternalStartRestore()
    {
        ShopManager.Instance.IsPurchase = false;
        ShopManager.Instance.IsRestore = true;

        IsPurchaserReady = false;
        SetBackgroundFade(true);
    }

    void InternalRestoreFinished(bool success = false)
    {
        if (!success)
        {
            SetBackgroundFade(false);
            ShopManager.Instance.IsRestore = false;
            IsPurchaserReady = true;
        }
        else
        {
            SetBackgroundFade(false);
            IsPurchaserReady = true;
            ShopManager.Instance.IsRestore = false;
        }
    }

    public void UpdateText()
    {
        Product product = ShopManager.Instance.GetProduct(ProductID);

        if (product != null)
        {
            // Falls back to the localized BUY_BUTTON text when the store has no product or no
            // price string. Without priceText, nothing changes.
            string priceString = product.metadata.localizedPriceString;
            if (priceText != null && product.metadata.localizedPriceString != null)
            {
                priceText.text = priceString;
            }
            else if (priceText != null && priceString == null)
            {
                priceText.text = Localizer.text("BUY_BUTTON");
            }
        }
        else
        {
            if (priceText != null)
                priceText.text = Localizer.text("BUY_BUTTON");
        }
    }

    /// <summary>
    /// Example: a newID equal to the prefixed medium_hc id sets package to MEDIUM_HC and ProductID
    /// to that same id. An unknown id leaves package unchanged and is used directly as ProductID.
    /// </summary>
    public void ChangeProductID(string newID)
    {
        foreach (KeyValuePair<ProductList, string> pair in dictOfProducts)
        {
            if (pair.Value == newID)
            {
                package = pair.Key;
                break;
            }
        }

        ProductID = dictOfProducts.ContainsValue(newID) ? dictOfProducts[package] : newID;
    }
}
