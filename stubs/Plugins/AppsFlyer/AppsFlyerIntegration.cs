// Stand-in for the AppsFlyer attribution integration (VGAppsFlyer): tracked events are kept in memory.
using System.Collections.Generic;

namespace VGAppsFlyer
{
	public static class AppsFlyerIntegration
	{
		public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

		public static void TrackEvent(string eventName, Dictionary<string, string> eventValues)
		{
			Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues ?? new Dictionary<string, string>()));
		}

		public static void TrackPurchaseWithValidationAndroid(string signature, string receipt, decimal price, string currency)
		{
			TrackEvent("af_purchase", new Dictionary<string, string> { { "af_revenue", price.ToString(System.Globalization.CultureInfo.InvariantCulture) }, { "af_currency", currency } });
		}
	}
}
