/*
 * Controls the shop panel. When enabled, it reports the store visit, notifies StoreShown listeners
 * and hides the interstitial info for paying users. While the panel is open it listens for
 * verified purchases, so a purchase made here hides that info too. OpenShop closes an open chest
 * details panel before scrolling to a tile.
 */
using UnityEngine;

public class ShopPanelHandler : MonoBehaviour
{
    public delegate void StoreEvents();

    public ScrollToObjectHandler scrollHandler;

    public RectTransform coinsTile;
    public RectTransform hcTile;

    public ChestDetailsPanelHandler chestDetailsPanel;
    public ChestOpeningPanelHandler chestOpeningPanel;
    
    
    public GameObject interstitialDisablingInfo;
    


    public StoreEvents StoreShown;

    void OnEnable()
    {
        ShouldHideInterstitialClosingInfo();

        ShopManager.Instance.VerifiedPurchase += ShouldHideInterstitialClosingInfo;
        SendEventEnterStore();
        if (StoreShown != null)
        {
            StoreShown();
        }
    }

    /// <summary>
    /// Pairs with the OnEnable subscription so a disabled panel stops reacting to purchases.
    /// </summary>
    void OnDisable()
    {
        ShopManager.Instance.VerifiedPurchase -= ShouldHideInterstitialClosingInfo;
    }

    void SendEventEnterStore()
    {
        SWRVE.SendEvent("menu.store", null);
        SWRVE.SendUserAttributes(false);
    }

    public void OpenShop(RectTransform rectToScroll)
    {
        CloseChestDetailsIfOpened();
        scrollHandler.ScrollHorizontally(rectToScroll);
    }

    /// <summary>
    /// COINS scrolls to coinsTile and GEMS to hcTile; any other currency does nothing.
    /// </summary>
    public void OpenShop(GameCurrency currencyToScroll)
    {
        switch (currencyToScroll)
        {
            case GameCurrency.COINS:
                {
                    CloseChestDetailsIfOpened();
                    scrollHandler.ScrollHorizontally(coinsTile);
                    break;
                }

            case GameCurrency.GEMS:
                {
                    CloseChestDetailsIfOpened();
                    scrollHandler.ScrollHorizontally(hcTile);
                    break;
                }
        }
    }

    private void CloseChestDetailsIfOpened()
    {
        if (chestDetailsPanel.gameObject.activeInHierarchy)
        {
            chestDetailsPanel.ClosePanel();
        }
    }

    /// <summary>
    /// Only hides; nothing here shows the info object again.
    /// </summary>
    void ShouldHideInterstitialClosingInfo()
    {
        if (GameData.Instance.IsPayingUser())
        {
            interstitialDisablingInfo.SetActive(false);
        }
    }
}
