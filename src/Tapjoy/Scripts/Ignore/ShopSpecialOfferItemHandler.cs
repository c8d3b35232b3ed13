using UnityEngine;
using UnityEngine.UI;

// One item of a shop offer's tile: its picture, name and description.
public class ShopSpecialOfferItemHandler : MonoBehaviour
{
    public Image ItemImage;
    public Text NameText;
    public Text DescriptionText;

    public void SetShopItem(ShopItem shopItem)
    {
        ItemImage.sprite = shopItem.ShopTileSprite;
        NameText.text = shopItem.GetLocalizedName();
        DescriptionText.text = shopItem.GetLocalizedDescription().Replace("\\N", "\n");
    }
}
