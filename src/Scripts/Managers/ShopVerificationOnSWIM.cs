#region Using
using System.Collections;
using System.Collections.Generic;

using UnityEngine.Purchasing;
using Swim.Social;
#endregion

// Asks the SWIM server to verify a purchase's receipt before the purchase is given to the player.
public class ShopVerificationOnSWIM
{
  public IEnumerator PurchaseVerification(PurchaseEventArgs args, bool isRestore, string productIdSuffix, float productPrice, List<ShopItem> items)
  {
    bool verified = false;
    if(SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn)
    {
      IAPVerificationAsk ask = SocialSDK.Instance.IAPVerification(args, args.purchasedProduct.transactionID);
      yield return ask;
      verified = ask.Result_Succeded;
    }

    if(verified || !SWIMManager.Instance.UseSwimIAPVerificationResults)
    {
      ShopManager.Instance.ProcessPurchaseInternal(args, isRestore);
      GameData.Instance.AddVerifiedPurchase(productIdSuffix, productPrice);
    }
    else
    {
      ShopManager.Instance.OnPurchaseFailed(args.purchasedProduct, PurchaseFailureReason.Unknown);
    }
  }
}
