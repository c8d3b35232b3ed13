/*
 * Thin wrappers over the Fabric Crashlytics API. Values are sent as strings, and Log joins its
 * arguments with spaces, turning nulls into empty strings.
 */
using System.Linq;
using Fabric.Crashlytics;

public static class CrashlyticsHelper {
	public static void SetKeyValue<T>(string key, T value)
	{
		// A null value sets no key at all.
		if (value == null)
		{
			return;
		}

		Crashlytics.SetKeyValue(key, value.ToString());
	}

	public static void Log(params object[] messageParams)
	{
		var message = string.Join(" ",
			messageParams
				.Select(x => (x ?? string.Empty).ToString())
				.ToArray());
		Crashlytics.Log(message);
	}

	public static void SetUserIdentifier(string id)
	{
		Crashlytics.SetUserIdentifier(id);
	}

	public static void SetUserName(string name)
	{
		Crashlytics.SetUserName(name);
	}
}
