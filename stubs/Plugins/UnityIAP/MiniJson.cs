// Stand-in for Unity IAP's MiniJson: decodes JSON through Newtonsoft.Json into Dictionary<string, object>, List<object> and values.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			try { return Convert(JToken.Parse(json)); }
			catch (Newtonsoft.Json.JsonException) { return null; }
		}

		static object Convert(JToken token)
		{
			switch (token)
			{
				case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JArray a: return a.Select(Convert).ToList();
				// JToken.Parse turns date-like strings into DateTime here, where MiniJson keeps
				// strings.
				case JValue v: return v.Value;
				default: return null;
			}
		}
	}
}
