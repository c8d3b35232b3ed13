/*
 * Writes the linked shop item's coin amount into this object's Text at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopOfferCurrencyAmount : MonoBehaviour
{
  public ShopItem ShopItem;

  public virtual void Start()
  {
    GetComponent<Text>().text = ShopItem.CoinsAmount.ToString();
  }
}
