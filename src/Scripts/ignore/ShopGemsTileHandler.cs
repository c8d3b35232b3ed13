/*
 * Shows a gem pack's amount on its tile and starts its purchase through ShopManager. Awake wires
 * the sibling ShopPurchaser's events to a full-screen fade, ButtonBuyClicked registers a one-item
 * offer as the pending purchase, and PurchaseComplete later consumes the item using the purchase
 * arguments ShopManager stored.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ShopGemsTileHandler : MonoBehaviour
{
    public Text CurrencyAmountText;
    public ShopItem ShopItem;

    private ShopOffer displayedOffer = null;

    protected ShopPurchaser purchaser;

    protected virtual void Awake()
    {
        purchaser = GetComponent<ShopPurchaser>();
        CurrencyAmountText.text = ShopItem.GemsAmount.ToString();

        // Without a ShopPurchaser on the same object no fade is wired, though ButtonBuyClicked
        // still reads purchaser.ProductID.
        if (purchaser != null)
        {
            purchaser.OnPurchaseStarted.AddListener(() => activateFade());

            purchaser.OnPurchaseComplete.AddListener(product =>
            {
                deactivateFade();
            });

            purchaser.OnPurchaseFailed.AddListener((product, reason) =>
            {
                deactivateFade();
            });
        }
    }

    private void activateFade()
    {
        if (FadeManager.Instance)
        {
            FadeManager.Instance.Fade.SetActive(true);

            GameData.Instance.disableAndroidBackButton();
        }
    }

    private void deactivateFade()
    {
        if (FadeManager.Instance)
        {
            FadeManager.Instance.Fade.SetActive(false);
        }
    }

    public void ButtonBuyClicked()
    {
        displayedOffer = new ShopOffer();
        displayedOffer.Name = ShopItem.Name;
        // The suffix is the text after the last '.' of the product ID, lower-cased and parsed into
        // the suffix enum: "a.b.pack1" gives "pack1". An ID with no '.' is used whole, and
        // Enum.Parse throws if no member matches.
        displayedOffer.ProductSuffix = (suffix)System.Enum.Parse(typeof(suffix), purchaser.ProductID.Substring(purchaser.ProductID.LastIndexOf('.') + 1).ToLower());
        displayedOffer.TransactionIdSuffix = displayedOffer.ProductSuffix.ToString();
        displayedOffer.ShopItems = new System.Collections.Generic.List<ShopItem>() { ShopItem };

        ShopManager.Instance.IsPurchase = true;
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, purchaser.ProductID, displayedOffer);
        ShopManager.Instance.SavePotencialPurchaseOffer("GEMS_OFFER", displayedOffer.ShopItems);
    }

    public void PurchaseComplete()
    {
        PurchaseEventArgs oldPurchase = ShopManager.Instance.GetPurchaseArgs();
        CompletePurchase(oldPurchase);
        GameData.Instance.setAndroidBackButtonAction(null);
    }
    
    /// <summary>
    /// Virtual so subclasses can change how the single ShopItem is granted.
    /// </summary>
    public virtual void CompletePurchase(PurchaseEventArgs purchaseArgs)
    {
        ShopManager.Instance.ConsumeItem(purchaseArgs.purchasedProduct, ShopItem);
    }
}
