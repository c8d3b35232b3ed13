/*
 * Active once the current timestamp is more than 86400 past the last free-coins claim.
 */
using UnityEngine;

public class FreeCoinsNotificationHandler : NotificationHandler
{
    public override bool IsNotificationActive()
    {
        return Utils.getSystemTimestamp() > GameData.Instance.ShopFreeCoinsClaimTimestamp + 86400L;
    }
}
