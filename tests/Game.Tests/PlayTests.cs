using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Game.Tests
{
	public class PlayTests
	{
		/// <summary>Each start loads its own copy of the game and the engine, as Unity reloads the scripts (and their static state) when the game starts again.</summary>
		class Start : AssemblyLoadContext
		{
			static readonly string[] own = { "Play", "Game", "UnityEngine", "Plugins" };
			public Start() : base(true) { }
			protected override Assembly Load(AssemblyName name)
			{
				return Array.IndexOf(own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
			}
		}

		/// <summary>Runs the start (example/Play) for the frames; its log is what it printed.</summary>
		static (int level, int coins, int gems, string scene) Run(int frames, out string log)
		{
			var start = new Start();
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				MethodInfo run = start.LoadFromAssemblyName(new AssemblyName("Play")).GetType("Play.Scenes").GetMethod("Run");
				return ((int, int, int, string))run.Invoke(null, new object[] { frames });
			}
			finally
			{
				Console.SetOut(console);
				log = output.ToString();
				start.Unload();
			}
		}

		/// <summary>The one exception that a run logs: GameData's signature check finds no Java VM, catches it and logs it, as on a device without one.</summary>
		static readonly string[] SignatureCheck = { "Exception: UnityEngine.AndroidJavaException: No Java VM: cannot create com.unity3d.player.UnityPlayer" };

		static string[] Exceptions(string log)
		{
			return log.Split(Environment.NewLine).Where(line => line.StartsWith("Exception:")).ToArray();
		}

		[Fact]
		public void NewPlayerStartsTheFirstMissionAndComesBackToTheMenu()
		{
			string folder = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(folder, "play"));
			try
			{
				var first = Run(300, out string log);
				Assert.Equal(SignatureCheck, Exceptions(log));
				Assert.Equal("Game", first.scene);

				var second = Run(300, out log);
				Assert.Equal(SignatureCheck, Exceptions(log));
				Assert.Equal("MainMenu", second.scene);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
			}
		}
	}
}
