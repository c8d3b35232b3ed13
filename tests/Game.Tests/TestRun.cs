using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
	static class TestRun
	{
		/// <summary>Each test run keeps its saved data (PlayerPrefs, profiles) in a fresh temporary folder; a start of its own (PlayTests.Fresh) keeps the one it is given.</summary>
		[ModuleInitializer]
		internal static void UseTemporaryDataFolder()
		{
			// Other load contexts keep the folder already set for them.
			if (System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(TestRun).Assembly) != System.Runtime.Loader.AssemblyLoadContext.Default) return;
			// A new GUID per run means no two runs share saved data.
			string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
		}
	}
}
