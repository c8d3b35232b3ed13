/*
 * Sets a currency label's icon and amount text: the ID "HC" selects HCSprite, and any other ID
 * selects SCSprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyDisplay : MonoBehaviour {
    public Sprite HCSprite;
    public Sprite SCSprite;
    public Text AmountText;
    public Image Icon;

    public void SetDisplayedCurrency(string currencyID, int currencyAmount) {
        if(currencyID.Equals("HC")) {
            Icon.sprite = HCSprite;
        } else {
            Icon.sprite = SCSprite;
        }
        AmountText.text = currencyAmount.ToString();
    }
}
