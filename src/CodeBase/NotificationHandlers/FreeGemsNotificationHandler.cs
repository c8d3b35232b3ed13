/*
 * Active once the current timestamp is past the last free-gems claim by more than the shop's
 * free-currency interval.
 */
using UnityEngine;

public class FreeGemsNotificationHandler : NotificationHandler
{
    public override bool IsNotificationActive()
    {
        return Utils.getSystemTimestamp() > GameData.Instance.ShopFreeGemsClaimTimestamp + ShopRewardedVideoTileHandler.FreeCurrencyInterval;
    }
}
