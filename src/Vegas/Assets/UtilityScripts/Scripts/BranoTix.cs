/*
 * Builds a support-page URL carrying the app, account and device ids, the analytics user id,
 * device model, OS, store and game version, then opens it with Application.OpenURL. Initialize
 * replaces the built-in base address; without it the default is used. Values are read from
 * SocialSDK.Instance and SwrveComponent.Instance, so both must exist when OpenSupportSite runs.
 */
using UnityEngine;
using Swim.Social;
using UnityEngine.Purchasing;

namespace DrasaTix.BranoTix
{
    public class BranoTix : MonoBehaviour
    {
        private string SupportAddress = "http://m.support.example/support.php";
        
        public void Initialize(string url)
        {
            SupportAddress = url;
        }

        private static string GetAppId() { return SocialSDK.Instance.AppID.ToString(); }

        private static string GetGameVersion() { return Application.version; }

        private static string GetAccountID() { return SocialSDK.Instance.AccountID.ToString(); }

        private static string GetDeviceID() { return SocialSDK.Instance.DeviceID.ToString(); }

        private static string GetDeviceModel() { return SystemInfo.deviceModel.Trim(); }

        private static string GetSwrveID() { return SwrveComponent.Instance.SDK.UserId; }

        private static string GetOsName() { return "android"; }

        private static string GetOsVersion() { return SystemInfo.operatingSystem; }

        private string GetStoreID()
        {
            // The store id defaults to Unknown; only Google Play maps to Google.
            int result = (int)Swim.Social.EAppStore.Unknown;

            var module = StandardPurchasingModule.Instance();
            if (module.appStore == AppStore.GooglePlay)
            {
                result = (int)Swim.Social.EAppStore.Google;
            }

            return result.ToString();
        }

        public void OpenSupportSite()
        {
            // Only the device model and OS version are URL-escaped; the other values are inserted
            // unescaped.
            string url = string.Format("{0}?appid={1}&aid={2}&did={3}&sid={4}&dm={5}&osn={6}&osv={7}&storeid={8}&gv={9}",
                SupportAddress,
                GetAppId(),
                GetAccountID(),
                GetDeviceID(),
                GetSwrveID(),
                WWW.EscapeURL(GetDeviceModel()),
                GetOsName(),
                WWW.EscapeURL(GetOsVersion()),
                GetStoreID(),
                GetGameVersion());

            Application.OpenURL(url);
        }
    }
}
