using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

// The shop's special offer tile: the offer that ShopOffersManager picks for the player, its items, discount and price.
public class ShopSpecialOfferTileHandler : MonoBehaviour
{
    public ShopSpecialOfferItemHandler[] ItemHandlers;
    public Text HeaderText;
    public Text DiscountText;
    public Text BuyNowForText;
    public ShopPurchaser activePurchaser;

    private ShopOffer displayedOffer;

    protected virtual void OnEnable()
    {
        ChangeDisplayedOffer();
    }

    public void ChangeDisplayedOffer()
    {
        displayedOffer = ShopOffersManager.Instance.GenerateSpecialOffer();
        gameObject.SetActive(displayedOffer != null);
        if (displayedOffer == null)
        {
            return;
        }

        HeaderText.text = Localizer.text(displayedOffer.Name);
        DiscountText.text = string.Format(Localizer.text("OFFER_VALUE_OFF"), displayedOffer.DiscountPercentage + "%");
        for (int i = 0; i < ItemHandlers.Length && i < displayedOffer.ShopItems.Count; i++)
        {
            ItemHandlers[i].SetShopItem(displayedOffer.ShopItems[i]);
        }

        activePurchaser.GenerateListOfProducts();
        activePurchaser.ChangeProductID(ShopManager.GetProductIdPrefix() + displayedOffer.TransactionIdSuffix);
        activePurchaser.TypeOfProduct = ShopOffersManager.Instance.IsOfferNonConsumable(displayedOffer) ? ProductType.NonConsumable : ProductType.Consumable;
        BuyNowForText.text = string.Format(Localizer.text("BUY_NOW_FOR"), ShopManager.Instance.GetLocalizedPriceString(displayedOffer.TransactionIdSuffix, activePurchaser));
    }

    public void ButtonBuyClicked()
    {
        ShopManager.Instance.IsPurchase = true;
        ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, activePurchaser.ProductID, displayedOffer);
        ShopManager.Instance.SavePotencialPurchaseOffer("SPECIAL_OFFER", displayedOffer.ShopItems);
    }
}
