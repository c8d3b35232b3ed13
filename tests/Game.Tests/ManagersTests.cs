/*
 * Tests the game's manager components on a hand-stepped frame loop: removal of a second fade
 * manager, a fade that hides itself while the game is paused, next-frame running of queued work,
 * and console removal outside debug builds.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class ManagersTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts on a freshly reset loop.
		/// </summary>
		public ManagersTests() { FrameLoop.Reset(); }

		[Fact]
		public void FadeManagerKeepsTheFirstInstanceAcrossScenes()
		{
			var first = Add<FadeManager>("fade");
			FrameLoop.Step();
			var second = Add<FadeManager>("fade2");
			FrameLoop.Step();
			// Unity's overloaded == reports a destroyed object as null, which Assert.Null would
			// not detect.
			Assert.True(second == null);
			SceneManager.LoadScene("MainMenu");
			FrameLoop.Step();
			Assert.Same(first, FadeManager.Instance);
			Assert.True(first != null);
		}

		[Fact]
		public void AdFadeShowsAndHidesByItselfWhileTheGameIsPaused()
		{
			var fade = new GameObject("fadeImage");
			fade.SetActive(false);
			var manager = Add<AdFadeManager>("adFade", "Fade", fade, "SecondsToAutoDisable", 1f);
			FrameLoop.Step();
			Time.timeScale = 0f;
			AdFadeManager.Instance.Show();
			Assert.True(fade.activeSelf);
			// Time scale is zero, yet the 61 frames still hide the fade, so its one-second timer
			// is not held back by the paused clock.
			FrameLoop.Run(61);
			Assert.False(fade.activeSelf);
		}

		[Fact]
		public void MainThreadExecManagerRunsQueuedActionsOnTheNextFrame()
		{
			Add<MainThreadExecManager>("exec");
			FrameLoop.Step();
			int ran = 0;
			Task.Run(() => MainThreadExecManager.Instance.Exec(() => ran++)).Wait();
			Assert.Equal(0, ran);
			FrameLoop.Step();
			Assert.Equal(1, ran);
		}

		[Fact]
		public void ReleaseBuildDropsTheDebugConsole()
		{
			var console = new GameObject("LunarConsole");
			Debug.isDebugBuild = false;
			Add<LunarConsoleInit>("consoleInit", "lunarConsole", console);
			FrameLoop.Step();
			Assert.True(console == null);
		}
	}
}
