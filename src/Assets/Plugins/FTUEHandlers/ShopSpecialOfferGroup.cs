/*
 * Special offers that share one transaction suffix and minimum item value.
 */
using System.Collections.Generic;

public class ShopSpecialOfferGroup
{
    public string TransactionIdSuffix;
    public int ThresholdValue;
    public List<ShopOffer> AvailableSpecialOffers = new List<ShopOffer>();
}
