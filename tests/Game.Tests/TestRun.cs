using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
	static class TestRun
	{
		/// <summary>Each test run keeps its saved data (PlayerPrefs, profiles) in a fresh temporary folder.</summary>
		[ModuleInitializer]
		internal static void UseTemporaryDataFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
		}
	}
}
