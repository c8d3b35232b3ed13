/*
 * Every call goes through the SDK of SwrveComponent.Instance and does nothing, or returns the
 * caller's default, while there is none. Event parameters and user attributes are turned into
 * strings with the invariant culture, so 1.5f is always sent as "1.5". User attributes gather in
 * userPropertiesBuilder and only values that differ from the last ones sent reach the SDK.
 * Resource lookups fall back from the tier and platform names to the plain attribute, then to the
 * default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

// The game's wrapper over the Swrve SDK: analytics events, user attributes and the remote configuration (resources).
public class SWRVE : SWRVEForms
{
    /// <summary>
    /// SendIAPEvent sends the member's name, "Google", as app_store.
    /// </summary>
    public enum VerificationType
    {
        Google
    }

    public class EventBuilder
    {
        /// <summary>
        /// Adding the same name twice keeps only the later value.
        /// </summary>
        public readonly Dictionary<string, string> Payload = new Dictionary<string, string>();

        public EventBuilder AddParam(string name, object value)
        {
            Payload[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            return this;
        }
    }

    public class UserPropertiesBuilder
    {
        /// <summary>
        /// Values handed out by TakeChanged, taken as the last values sent.
        /// </summary>
        private readonly Dictionary<string, string> sent = new Dictionary<string, string>();
        /// <summary>
        /// Values still waiting for the next TakeChanged.
        /// </summary>
        private readonly Dictionary<string, string> toSend = new Dictionary<string, string>();

        public void SetUserPropertiesToSendIfChanged(string name, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            string last;
            // Setting a name back to its last sent value drops the pending change: sent "A", then
            // "B", then "A" again leaves nothing to send.
            if (sent.TryGetValue(name, out last) && last == text)
                toSend.Remove(name);
            else
                toSend[name] = text;
        }

        public Dictionary<string, string> TakeChanged()
        {
            // Copied before Clear so the returned dictionary survives it; the values count as sent
            // from this moment, and SendUserAttributes takes them only once an SDK exists.
            Dictionary<string, string> changed = new Dictionary<string, string>(toSend);
            foreach (KeyValuePair<string, string> property in changed)
                sent[property.Key] = property.Value;
            toSend.Clear();
            return changed;
        }
    }

    // The game is built for Android: its platform specific attributes end with "Android" ("CurrentGameVersionAndroid").
    private const string Platform = "Android";

    public static readonly UserPropertiesBuilder userPropertiesBuilder = new UserPropertiesBuilder();

    /// <summary>
    /// Null while there is no SwrveComponent instance; every sender and reader checks it.
    /// </summary>
    private static SwrveUnity.SwrveSDK SDK
    {
        get { return SwrveComponent.Instance != null ? SwrveComponent.Instance.SDK : null; }
    }

    public static void SendEvent(string name, EventBuilder payload = null)
    {
        // The builder's dictionary is copied, so later AddParam calls on the same builder don't
        // change this event.
        if (SDK != null)
            SDK.NamedEvent(name, payload != null ? new Dictionary<string, string>(payload.Payload) : null);
    }

    public static void SendUserAttributes(bool sendNow = false)
    {
        if (SDK == null)
            return;
        // Nothing changed means no UserUpdate call at all.
        Dictionary<string, string> changed = userPropertiesBuilder.TakeChanged();
        if (changed.Count > 0)
            SDK.UserUpdate(changed);
        // Flushes the queue even when no attribute changed.
        if (sendNow)
            SDK.SendQueuedEvents();
    }

    public static void SetPushNotificationsEnabledState()
    {
        userPropertiesBuilder.SetUserPropertiesToSendIfChanged("PushNotificationsEnabled", GameData.Instance.allowedNotifications);
        SendUserAttributes();
    }

    public static void SendCurrencyGiven(string currency, int amount, string source, int level)
    {
        SendEvent("currency_given", new EventBuilder().AddParam("given_currency", currency).AddParam("given_amount", amount)
            .AddParam("source", source).AddParam("level", level));
    }

    public static void SendPurchase(string item, string currency, int cost, int quantity)
    {
        SendEvent("purchase", new EventBuilder().AddParam("item", item).AddParam("currency", currency).AddParam("cost", cost)
            .AddParam("quantity", quantity));
    }

    public static void SendIAPEvent(VerificationType verification, string productId, float price, string currency, string receipt,
        string signature, string transactionId, IapRewards rewards)
    {
        SendEvent("iap", new EventBuilder().AddParam("app_store", verification).AddParam("product_id", productId)
            .AddParam("local_cost", price).AddParam("local_currency", currency).AddParam("receipt", receipt)
            .AddParam("receipt_signature", signature).AddParam("transaction_id", transactionId));
    }

    public static T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue = default(T))
    {
        return SDK != null ? SDK.GetResourceAttribute(resourceId, attributeName, defaultValue) : defaultValue;
    }

    // An array attribute is a comma separated list, optionally in brackets: "[1, 2, 3]".
    public static T[] GetResourceAttributeArray<T>(string resourceId, string attributeName, T[] defaultValue)
    {
        // A null default tells a missing attribute apart from one that is present.
        string text = GetResourceAttribute<string>(resourceId, attributeName, null);
        if (text == null)
            return defaultValue;
        // "[1, 2, 3]" becomes "1, 2, 3", split into "1", " 2", " 3", each trimmed before
        // conversion.
        string[] items = text.Trim().TrimStart('[').TrimEnd(']').Split(',');
        T[] result = new T[items.Length];
        try
        {
            for (int i = 0; i < items.Length; i++)
                result[i] = (T)Convert.ChangeType(items[i].Trim(), typeof(T), CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            // One item in a wrong format discards the whole array for defaultValue, not a partial
            // result.
            return defaultValue;
        }
        return result;
    }

    public static T GetPlatformSpecificResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
    {
        // The plain lookup runs first and becomes the fallback: for "Speed" it tries
        // "SpeedAndroid", then "Speed", then defaultValue.
        return GetResourceAttribute(resourceId, attributeName + Platform, GetResourceAttribute(resourceId, attributeName, defaultValue));
    }

    public static T GetTierAndPlatformSpecificResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
    {
        // With a quality of 2 the order is "SpeedTier2Android", "SpeedTier2", "SpeedAndroid",
        // "Speed", then defaultValue; every fallback lookup runs even when a more specific one is
        // found.
        string tier = "Tier" + QualityManager.GetSelectedQuality();
        return GetPlatformSpecificResourceAttribute(resourceId, attributeName + tier,
            GetPlatformSpecificResourceAttribute(resourceId, attributeName, defaultValue));
    }
}

// Lets the callers that write SWRVE.SWRVE.X reach the same members.
public class SWRVEForms
{
    public class SWRVE : global::SWRVE { }
}
