using System.Collections.Generic;

// What a purchase gives: its shop items by name and its currencies (SC, HC), for the purchase's analytics event.
public class IapRewards
{
    public Dictionary<string, int> ShopItems { get; private set; }
    public Dictionary<string, int> Currencies { get; private set; }

    public IapRewards()
    {
        ShopItems = new Dictionary<string, int>();
        Currencies = new Dictionary<string, int>();
    }

    public void AddShopItem(string itemName, int count)
    {
        int current;
        ShopItems.TryGetValue(itemName, out current);
        ShopItems[itemName] = current + count;
    }

    public void AddCurrency(string currency, int amount)
    {
        int current;
        Currencies.TryGetValue(currency, out current);
        Currencies[currency] = current + amount;
    }
}
