// Stand-in for the rest of Unity's Application: a Linux player on the local network; OpenURL records the last URL; Quit quits through the frame loop.
using System;

namespace UnityEngine
{
	public static partial class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get; set; } = "1.0.0";
		// The game's services are the local stand-ins; the host may switch this to NotReachable.
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
		// No genuineness check on this platform, as in Unity's players that lack one.
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return true; } }
		public static string lastOpenedURL { get; private set; }
		public static bool isQuitting { get; private set; }
		// What the host or a test set goes back to the defaults on FrameLoop.Reset.
		static readonly bool resets = HostState.OnReset(() =>
		{
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			systemLanguage = SystemLanguage.English;
			lastOpenedURL = null;
			isQuitting = false;
		});

		public static void OpenURL(string url) { lastOpenedURL = url; }
		// As Unity quits: OnApplicationQuit and the PlayerPrefs written (once); the host stops its loop on isQuitting.
		public static void Quit() { if (isQuitting) return; isQuitting = true; FrameLoop.Quit(); }

		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
		// No advertising identifier on this platform: false, and the callback is not called.
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
		SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Linux stand-in"; } }
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 0; } }
		// Megabytes of memory; the host may set it to run the low-memory paths.
		static readonly int memory = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static int systemMemorySize { get; set; } = memory;
		static readonly bool resets = HostState.OnReset(() => systemMemorySize = memory);
	}

	internal static class HostState
	{
		internal static bool OnReset(Action reset) { FrameLoop.Resetting += reset; return true; }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}
}
