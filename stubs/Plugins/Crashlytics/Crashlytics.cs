// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): keys, logs and the user are kept in memory; Crash() throws.
using System;
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();
		public static readonly List<string> Logs = new List<string>();
		public static string UserIdentifier, UserName;

		public static void SetKeyValue(string key, string value) { Keys[key] = value; }
		public static void Log(string message) { Logs.Add(message); }
		public static void SetUserIdentifier(string id) { UserIdentifier = id; }
		public static void SetUserName(string name) { UserName = name; }
		public static void Crash() { throw new InvalidOperationException("Crashlytics test crash"); }
	}
}
