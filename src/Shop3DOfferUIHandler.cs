/*
 * Fills a shop offer's UI with a localized header and one description line per item, up to the
 * number of DescriptionTexts slots. With CanMergSameItems set, items that share a name become one
 * line showing their summed amount, placed at the name's first occurrence. A line whose item has a
 * currency icon shows it in its first child, shifts left and turns on the size fitter. A line
 * without one gets a fixed width of 750. A separate perm-disable flag is stored for other code to
 * read.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Shop3DOfferUIHandler : MonoBehaviour
{
    public bool CanMergSameItems = false;//temporely set to false, to make all items swow up
    public Text HeaderText;
    public Text[] DescriptionTexts;

    bool offerPermDisableStatus;

    public void SetDisplayedOffer(ShopOffer displayedOffer)
    {
        HeaderText.text = Localizer.text(displayedOffer.Name);

        Dictionary<string, int> mergedOffers = new Dictionary<string, int>();

        // Index of the first item seen for each name, in order of appearance.
        List<int> mergedOffersIndexes = new List<int>();
        if (CanMergSameItems)
        {
            for (int i = 0; i < displayedOffer.ShopItems.Count; i++)
            {
                if (mergedOffers.ContainsKey(displayedOffer.ShopItems[i].Name))
                {
                    // Example: Gold 100, Gems 5, Gold 50 merge into Gold 150 at index 0 and Gems 5
                    // at index 1, giving two lines.
                    mergedOffers[displayedOffer.ShopItems[i].Name] += displayedOffer.ShopItems[i].GetAmount();
                }
                else
                {
                    mergedOffers.Add(displayedOffer.ShopItems[i].Name, displayedOffer.ShopItems[i].GetAmount());
                    mergedOffersIndexes.Add(i);
                }
            }
        }

        for (int i = 0; i < DescriptionTexts.Length; i++)
        {
            // Slots beyond the item count are hidden. Items beyond the slot count are not shown.
            bool displayOffer = i < displayedOffer.ShopItems.Count;
            if (CanMergSameItems)
            {
                displayOffer = i < mergedOffersIndexes.Count;
            }
            DescriptionTexts[i].gameObject.SetActive(displayOffer);
            if (displayOffer)
            {
                ShopItem offer = displayedOffer.ShopItems[i];
                if (CanMergSameItems)
                {
                    offer = displayedOffer.ShopItems[mergedOffersIndexes[i]];
                    // Turns each literal backslash-N in the localized text into a real line break.
                    DescriptionTexts[i].text = offer.GetLocalizedDescriptionFixedAmount(mergedOffers[offer.Name]).Replace("\\N", "\n");
                }
                else
                {
                    DescriptionTexts[i].text = displayedOffer.ShopItems[i].GetLocalizedDescription().Replace("\\N", "\n");
                }

                bool displayIcon = offer.CurrencyIcon != null;
                // Each description text's first child must hold the Image used for the currency
                // icon.
                DescriptionTexts[i].transform.GetChild(0).gameObject.SetActive(displayIcon);
                DescriptionTexts[i].transform.localPosition = new Vector3((displayIcon ? -10 : 0), DescriptionTexts[i].transform.localPosition.y, DescriptionTexts[i].transform.localPosition.z);
                DescriptionTexts[i].GetComponent<ContentSizeFitter>().enabled = (displayIcon);
                if (displayIcon)
                {
                    DescriptionTexts[i].transform.GetChild(0).GetComponent<Image>().sprite = offer.CurrencyIcon;
                }
                else
                {
                    RectTransform rt = DescriptionTexts[i].GetComponent<RectTransform>();
                    rt.sizeDelta = new Vector2(750, rt.sizeDelta.y);
                }
            }
        }
    }

    public void SetOfferPermDisableStatus(bool permDisableStatus)
    {
        offerPermDisableStatus = permDisableStatus;
    }

    public bool GetOfferPermDisableStatus()
    {
        return offerPermDisableStatus;
    }
}
