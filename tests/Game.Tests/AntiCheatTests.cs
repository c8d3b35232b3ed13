/*
 * Tests that HackAlert's time-hack report turns on GameData's cheater flag and hands the Swrve
 * component's SDK a "cheater.action" event whose type is "timeChanger".
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// The anti-cheat detectors' alert: a detected hack marks the player as a cheater and reports its kind.
	public class AntiCheatTests
	{
		public AntiCheatTests() { FrameLoop.Reset(); }

		[Fact]
		public void DetectedHackMarksThePlayerAndReportsItsKind()
		{
			var swrve = new GameObject("Swrve").AddComponent<SwrveComponent>();
			// GameData is given new trophy and skill assets, and one frame runs before the flag is
			// first read.
			GameData gameData = Add<GameData>("GameData",
				"_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(),
				"_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>());
			FrameLoop.Step();
			Assert.False((bool)gameData.GetInfoAboutIsCheatingPlayer());

			new GameObject("AntiCheat").AddComponent<HackAlert>().TimeHackDetected();

			Assert.True((bool)gameData.GetInfoAboutIsCheatingPlayer());
			// The event is looked up among both queued and sent events, so the test passes whether
			// or not it was already sent; Last takes the latest report.
			var report = swrve.SDK.QueuedEvents.Concat(swrve.SDK.SentEvents).Last(e => e.Name == "cheater.action");
			Assert.Equal("timeChanger", report.Payload["type"]);
		}
	}
}
