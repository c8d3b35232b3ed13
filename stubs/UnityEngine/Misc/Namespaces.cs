// Stand-in for Unity's small namespaces: Profiling, Assertions, SocialPlatforms, Analytics, Serialization and AOT.
using System;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static uint GetTotalAllocatedMemory() { return (uint)GC.GetTotalMemory(false); }
		public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
	}
}

namespace UnityEngine.Assertions
{
	// The files only import the namespace.
	public static class Assert { }
}

namespace UnityEngine.SocialPlatforms
{
	public enum TimeScope { Today, Week, AllTime }
}

namespace UnityEngine.Analytics
{
	// Unity Analytics' data privacy button: a click opens the data privacy page.
	public class DataPrivacyButton : UI.Button
	{
		public DataPrivacyButton() { onClick.AddListener(() => Application.OpenURL("https://unity3d.com/legal/privacy-policy")); }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}
}
