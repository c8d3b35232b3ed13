using System.Collections.Generic;
using UnityEngine;
using SwrveUnity;

public class CustomPushNotificationListener : ISwrvePushNotificationListener
{

    /*
     * This function is called when the player device receives a notification while the app is in the background.
     */
    public void OnNotificationReceived(Dictionary<string, object> notificationJson)
    {
        // The "_sd" entry carries the deeplink to run.
        if (notificationJson.ContainsKey("_sd"))
        {
            // A non-string value yields null, which is passed on as is.
            string deeplink = notificationJson["_sd"] as string;
            ProcessDeeplink(deeplink);
        }
    }

    /*
     * This function is called when the player device receives a notification while the app is in the foreground ant they click on it (depending on your native implementation).
     */
    public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
    {
        if (notificationJson.ContainsKey("_sd"))
        {
            string deeplink = notificationJson["_sd"] as string;
            ProcessDeeplink(deeplink);
        }
    }

    private static void ProcessDeeplink(string deeplink)
    {
        // Without a live Deeplink instance the link is dropped.
        if (Deeplink.Instance != null)
        {
            // Executes the deeplink
            Deeplink.Instance.execute(deeplink, false);
            return;
        }
    }
}
