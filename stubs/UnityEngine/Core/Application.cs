// Stand-in for Unity's Application: the persistent data folder (UNITY_PERSISTENT_DATA_PATH overrides it).
using System;
using System.IO;

namespace UnityEngine
{
	public static partial class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "MechShooter");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}
}
