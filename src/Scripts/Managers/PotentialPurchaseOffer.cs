// The offer that the purchase in progress is for: the product id and the offer's items.
public class PotentialPurchaseOffer
{
  public string Id;
  public ShopOffer Offer;
}
