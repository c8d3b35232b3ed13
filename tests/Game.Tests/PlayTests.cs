using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Play;
using Swim.Social;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The start (example/Play) as a user meets it.</summary>
	public class PlayTests
	{
		/// <summary>Each start loads its own copy of the game, the engine and these tests, as Unity reloads the scripts (and their static state) when the game starts again.</summary>
		class Start : AssemblyLoadContext
		{
			/// <summary>
			/// Only these assemblies load anew in each start. Any other name gets null from Load
			/// and falls back to the default context, so the test framework's types stay shared.
			/// </summary>
			static readonly string[] own = { "Play", "Game", "UnityEngine", "Plugins", "Game.Tests" };
			/// <summary>
			/// The context is collectible, so Unload in Fresh can release each start's copy.
			/// </summary>
			public Start() : base(true) { }
			protected override Assembly Load(AssemblyName name)
			{
				return Array.IndexOf(own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
			}
		}

		/// <summary>Runs the test's body (a lambda that captures nothing) in a start of its own, its saved data in the folder (a new one by default); its log is what it printed.</summary>
		internal static string Fresh(Action body, string folder = null)
		{
			// The root is restored in finally, so the next Fresh and Folder see the tests' root
			// again.
			string tests = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder ?? Folder());
			var start = new Start();
			TextWriter console = Console.Out;
			var output = new StringWriter();
			// Everything printed goes to this writer, which is the log that Exceptions reads.
			Console.SetOut(output);
			try
			{
				// The body is found by name in this start's copy of the test assembly and run on a
				// new instance there. A capturing lambda would therefore run with a fresh, empty
				// closure.
				Type type = start.LoadFromAssemblyName(typeof(PlayTests).Assembly.GetName()).GetType(body.Method.DeclaringType.FullName);
				MethodInfo method = type.GetMethod(body.Method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type, true), null);
			}
			catch (TargetInvocationException e)
			{
				// This rethrows the inner exception with its own stack, so the failing assert is
				// reported rather than the reflection wrapper.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			finally
			{
				Console.SetOut(console);
				// Unload also runs when the body fails.
				start.Unload();
				Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", tests);
			}
			return output.ToString();
		}

		internal static string Folder()
		{
			// The folder is named by a new GUID under the current root, so two starts share saved
			// data only when the same folder is passed to both.
			string folder = Path.Combine(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>Steps frames until it is done.</summary>
		internal static void Until(Func<bool> done, int frames = 600)
		{
			for (int i = 0; i < frames && !done(); i++) FrameLoop.Step();
			// The check is repeated after the loop, so a condition never met within the frames
			// fails the test.
			Assert.True(done());
		}

		/// <summary>The game started with the tutorial skipped (the console's `skiptut`), in the menu once its scene has started.</summary>
		internal static MenuStateManager Menu()
		{
			Scenes.Type("skiptut");
			Scenes.Start();
			Until(() => SceneManager.GetActiveScene().name == "MainMenu" && Deeplink.Instance != null);
			FrameLoop.Run(60);
			return UnityEngine.Object.FindObjectOfType<MenuStateManager>();
		}

		/// <summary>Taps the named button that the menu shows (under the named object, if one is given), as a finger does: only an enabled, interactable button answers.</summary>
		internal static void Press(string name, string under = null)
		{
			// First throws when no active button matches, which fails the test at the tap.
			Resources.FindObjectsOfTypeAll<Button>().First(b => b.name == name && b.gameObject.activeInHierarchy && (under == null || b.transform.parent.name == under)).OnPointerClick(null);
			FrameLoop.Run(10);
		}

		/// <summary>The reward panel shown: its chest tapped open, then continued once its reward shows.</summary>
		internal static void OpenTheReward()
		{
			Until(() => GameObject.Find("RewardTapToOpenButton") != null, 300);
			Press("RewardTapToOpenButton");
			Until(() => GameObject.Find("RewardContinueButton") != null, 400);
			Press("RewardContinueButton");
		}

		/// <summary>The one exception that a run logs: GameData's signature check finds no Java VM, catches it and logs it, as on a device without one.</summary>
		internal static readonly string[] SignatureCheck = { "Exception: UnityEngine.AndroidJavaException: No Java VM: cannot create com.unity3d.player.UnityPlayer" };

		internal static string[] Exceptions(string log)
		{
			// The log splits on the platform's newline, and only lines beginning with "Exception:"
			// count.
			return log.Split(Environment.NewLine).Where(line => line.StartsWith("Exception:")).ToArray();
		}

		[Fact]
		public void ANewPlayersFirstStartLandsInTheFirstMissionAndOneWithSkiptutTypedInTheMenuLoggingNoOtherExceptionThanTheSignatureCheck()
		{
			// The whole list must equal SignatureCheck, so any further exception fails the test.
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() => Assert.Equal("Game", Scenes.Run(600).scene))));
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() =>
			{
				Menu();
				FrameLoop.Run(600);
				Assert.True(GameData.Instance.isTutorialCompleted());
				Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			})));
		}

		[Fact]
		public void TheNavigationBarsButtonShowsItsPanelAlone()
		{
			Fresh(() =>
			{
				MenuStateManager menu = Menu();
				menu.ShopButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				FrameLoop.Run(30);
				MenuPanelsManager panels = menu.GetComponent<MenuPanelsManager>();
				Assert.Same(menu.ShopPanelHandler.GetComponent<MenuPanel>(), panels.currentActivePanel);
				Assert.Equal(new[] { "ShopPanel" }, panels.MenuPanels.Where(p => p.gameObject.activeSelf).Select(p => p.name));
			});
		}

		[Fact]
		public void AGiftOnTheServerReachesTheProfileWhileTheMenuRuns()
		{
			Fresh(() =>
			{
				Scenes.Type("skiptut");
				Scenes.Start();
				Until(() => SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn);
				SwimServer.SendMessage(SocialSDK.Instance.AccountID, "gift", "{\"op\":\"add-gold\",\"prms\":{\"v\":500}}");
				int coins = GameData.Instance.getCoins();
				Until(() => GameData.Instance.getCoins() == coins + 500);
				Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			});
		}

		[Fact]
		public void APushWithADeeplinkRunsIt()
		{
			Fresh(() =>
			{
				Menu();
				int gems = GameData.Instance.getGems();
				SwrveComponent.Instance.OpenedFromPush(new Dictionary<string, object> { { "_sd", "addgems 7" } });
				Assert.Equal(gems + 7, GameData.Instance.getGems());
			});
		}
	}
}
