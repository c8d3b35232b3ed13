/*
 * Shows one fixed coins-for-gems exchange from its ShopItem and carries it out. ExchangeCurrency
 * spends GemsCost gems, adds CoinsAmount coins, saves, reports the purchase and completes the
 * exchange trophy. When the balance is too low, it reports the shortfall instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCoinsForGemsTileHandler : MonoBehaviour
{
    public ShopItem ShopItem;

    public Text CoinsText;
    public Text GemsText;

    protected virtual void Start()
    {
        this.CoinsText.text = this.ShopItem.CoinsAmount.ToString();
        this.GemsText.text = this.ShopItem.GemsCost.ToString();
    }

    public void ExchangeCurrency()
    {
        if (GameData.Instance.getGems() >= this.ShopItem.GemsCost)
        {
            GameData.Instance.spendGems(this.ShopItem.GemsCost);
            GameData.Instance.addCoins(this.ShopItem.CoinsAmount, "Exchange", true);
            GameData.Instance.savePlayerData();
            SWRVE.SendPurchase(this.ShopItem.Name, "HC", this.ShopItem.GemsCost, 1);
            TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().ExchangeGemsForCoins);
        }
        else
        {
            // Passes the missing amount. For example, a cost of 50 with 30 gems passes 20.
            GameData.Instance.notEnoughGemsForPurchase(this.ShopItem.GemsCost - GameData.Instance.getGems());
        }
    }
}
