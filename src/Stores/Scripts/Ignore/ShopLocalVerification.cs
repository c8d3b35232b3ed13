/*
 * Validates a store purchase receipt locally and reports verified purchases to analytics.
 * VerifyPurchase decodes the receipt JSON to get the payload's receipt text and signature, builds
 * a reward summary from the purchased items, and runs CrossPlatformValidator over the raw receipt.
 * For each validated receipt whose product and transaction IDs match the purchase, it sends the
 * IAP event, updates the player's spend properties and tracks the purchase with AppsFlyer.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System.Linq;

public static class ShopLocalVerification
{
    /// <summary>
    /// The purchase counter is raised before it is read, so TotalIAPS includes this purchase; the
    /// new total is the stored spend plus this product's dollar price, e.g. 10.50 + 4.99 = 15.49,
    /// saved only after the attributes are sent.
    /// </summary>
    private static void SendUserProperties(string productId)
    {
        long now = Utils.getSystemTimestamp();

        GameData.Instance.increaseTotalNumberOfPurchasedIAPS();
        float totalSpent = GameData.Instance.getTotalUSDSpent() + ShopManager.Instance.GetProductDollarPrice(productId);

        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("TotalUSDSpent", totalSpent);
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("DateLastIAP", Utils.getDateTimeFromTimestamp(now).ToString());
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("LastPurchasedIAP", productId);
        SWRVE.userPropertiesBuilder.SetUserPropertiesToSendIfChanged("TotalIAPS", GameData.Instance.getTotalNumberOfPurchasedIAPS());
        SWRVE.SendUserAttributes(true);

        GameData.Instance.setLastIAPTimestamp(now);
        GameData.Instance.setTotalUSDSpent(totalSpent);
        GameData.Instance.savePlayerData();
    }
    public static bool VerifyPurchase(PurchaseEventArgs args, List<ShopItem> items)
    {
        string productId = args.purchasedProduct.definition.id;
        string store, receipt, payload, transactionID;
        string purchasedReceipt = string.Empty;
        string purchasedSignature = string.Empty;
        transactionID = args.purchasedProduct.transactionID;
        receipt = args.purchasedProduct.receipt;
        // The receipt must hold "Store" and "Payload", and the payload must hold "json" and
        // "signature"; this decoding sits outside the try, so a missing key or wrong type
        // propagates to the caller.
        Dictionary<string, object> receiptDeserialized = (Dictionary<string, object>)MiniJson.JsonDecode(receipt);
        store = (string)receiptDeserialized["Store"];
        payload = (string)receiptDeserialized["Payload"];

        IapRewards iapReward = createRewardInformations(items);

        Dictionary<string, object> payloadDeserialized = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
        purchasedReceipt = (string)payloadDeserialized["json"];
        purchasedSignature = (string)payloadDeserialized["signature"];

        bool matched = false;

        try
        {
            CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), "com.fennoren.modernpioneer");
            IPurchaseReceipt[] result = validator.Validate(args.purchasedProduct.receipt);
            foreach (IPurchaseReceipt receiptValue in result)
            {
                AppleInAppPurchaseReceipt apple = receiptValue as AppleInAppPurchaseReceipt;
                if (apple != null)
                {
                }

                GooglePlayReceipt google = receiptValue as GooglePlayReceipt;
                if (google != null)
                {
                }

                UnityChannelReceipt unity = receiptValue as UnityChannelReceipt;
                if (unity != null)
                {
                }

                // A receipt counts only when both its product ID and transaction ID equal the
                // purchase's; every matching receipt sends its own set of events.
                if (productId == receiptValue.productID && transactionID == receiptValue.transactionID)
                {
                    matched = true;
                    SWRVE.SendIAPEvent(SWRVE.VerificationType.Google, productId, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, purchasedReceipt, purchasedSignature, transactionID, iapReward);

                    SendUserProperties(productId);
                    VGAppsFlyer.AppsFlyerIntegration.TrackPurchaseWithValidationAndroid(purchasedSignature, purchasedReceipt, args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);
                }
                else
                {

                }
            }
        }
        catch (IAPSecurityException)
        {
            // Only IAPSecurityException is mapped to false; with no matching receipt the method
            // also returns false.
            return false;
        }
        return matched;
    }

    /// <summary>
    /// items must not be null, since the sums run first. Items are counted by Name, so two items
    /// named "Chest" become one entry with count 2; coins are reported as "SC" and gems as "HC",
    /// each only when positive.
    /// </summary>
    private static IapRewards createRewardInformations(List<ShopItem> items)
    {
        IapRewards reward = new IapRewards();
        Dictionary<string, int> shopItems = new Dictionary<string, int>();
        int gemsAmount = items.Sum(x => x.GemsAmount);
        int coinsAmount =  items.Sum(x => x.CoinsAmount);

        if (items != null)
        {
            shopItems = items.GroupBy(g => g.Name)
                             .ToDictionary(x => x.Key, x => x.Count());
        }
        foreach (var item in shopItems)
        {
            reward.AddShopItem(item.Key, item.Value);
        }
        if (coinsAmount > 0)
        {
            reward.AddCurrency("SC", coinsAmount);
        }
        if (gemsAmount > 0)
        {
            reward.AddCurrency("HC", gemsAmount);
        }

        return reward;
    }
}
