using System;
using UnityEngine;
using UnityEngine.UI;

// The chest's details: its name, how many cards it gives and its price, with a buy button where the chest is for sale.
public class ChestDetailsPanelHandler : MonoBehaviour
{
    public Text ChestNameText;
    public Text CardsAmountText;
    public Text GemCostText;
    public GameObject BuyButton;
    public RawImage ChestImage;
    public Texture DefaultRenderTexture;
    public ChestOpeningPanelHandler ChestOpeningPanel;

    [HideInInspector] public TokenCurrencyChest ChestConfig;
    [HideInInspector] public bool IsBuyButtonVisible = true;
    [HideInInspector] public Texture overrideRenderTexture;

    public event Action OnClose;

    void OnEnable()
    {
        ChestNameText.text = Localizer.text(ChestConfig.ChestName);
        CardsAmountText.text = "x" + ChestConfig.TotalTokenAmount;
        GemCostText.text = ChestConfig.GemsCost.ToString();
        BuyButton.SetActive(IsBuyButtonVisible);
        ChestImage.texture = overrideRenderTexture != null ? overrideRenderTexture : DefaultRenderTexture;
    }

    public void BuyButtonClicked()
    {
        int gems = GameData.Instance.getGems();
        if (gems < ChestConfig.GemsCost)
        {
            GameData.Instance.notEnoughGemsForPurchase(ChestConfig.GemsCost - gems);
            return;
        }

        GameData.Instance.spendGems(ChestConfig.GemsCost);
        TokenCurrencyChest chest = ChestConfig;
        ClosePanel();
        ChestOpeningPanel.ChestsConfigs = new System.Collections.Generic.List<TokenCurrencyChest> { chest };
        ChestOpeningPanel.SendPurchaseAnalytics = true;
        ChestOpeningPanel.gameObject.SetActive(true);
    }

    public void ClosePanel()
    {
        gameObject.SetActive(false);
        IsBuyButtonVisible = true;
        overrideRenderTexture = null;

        Action onClose = OnClose;
        OnClose = null;
        if (onClose != null)
        {
            onClose();
        }
    }
}
