/*
 * Shows a special chest tile with its localized name and gem cost on enable. The details button
 * hands the chest config to the shared details panel, opens it and logs the chest name to SWRVE.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class ShopSpecialChestTileHandler : MonoBehaviour
{
    public ChestDetailsPanelHandler ChestDetailsPanel;
    
    public TokenCurrencyChest ChestConfig;
    
    public Text HeaderText;
    public Text GemCostText;

    protected virtual void OnEnable()
    {
        HeaderText.text = Localizer.text(ChestConfig.ChestName);
        GemCostText.text = String.Format("{0} ", ChestConfig.GemsCost);
    }

    public void ShowDetailsButtonClicked()
    {
        ChestDetailsPanel.ChestConfig = ChestConfig;
        ChestDetailsPanel.gameObject.SetActive(true);
        
        SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
        eb.AddParam("chestName", ChestConfig.ChestName);
        SWRVE.SendEvent("shop.clickChestDetails", eb);
    }
    
}
