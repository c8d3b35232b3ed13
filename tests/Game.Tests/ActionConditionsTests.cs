/*
 * Tests three action conditions. A cooldown blocks for its seconds after a use, a use count runs
 * out and is restored by Init, and a boss's line of sight and reading of the player's health share
 * are checked. xUnit builds a new instance for each test, so the constructor resets FrameLoop
 * before every test, and time then passes only through FrameLoop.Step and Run.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ActionConditionsTests
	{
		public ActionConditionsTests() { FrameLoop.Reset(); }

		[Fact]
		public void CooldownConditionWaitsItsSecondsAfterEachUse()
		{
			var cooldown = ScriptableObject.CreateInstance<CooldownCondition>();
			cooldown.CooldownSeconds = 1f;
			var self = new GameObject("summoner");
			cooldown.Init(self);
			FrameLoop.Step();
			Assert.True(cooldown.IsConditionMet(self));
			cooldown.ActionUsed();
			// Thirty frames after the use, the one-second cooldown still blocks; thirty-one more,
			// sixty-one in all, are enough to clear it.
			FrameLoop.Run(30);
			Assert.False(cooldown.IsConditionMet(self));
			FrameLoop.Run(31);
			Assert.True(cooldown.IsConditionMet(self));
		}

		[Fact]
		public void UsageCountConditionAllowsItsNumberOfUsesUntilInit()
		{
			var usage = ScriptableObject.CreateInstance<UsageCountCondition>();
			usage.numberOfUses = 2;
			var self = new GameObject("summoner");
			usage.Init(self);
			usage.ActionUsed();
			Assert.True(usage.IsConditionMet(self));
			// This second use reaches numberOfUses of 2, so the condition fails until the next
			// Init brings the count back.
			usage.ActionUsed();
			Assert.False(usage.IsConditionMet(self));
			usage.Init(self);
			Assert.True(usage.IsConditionMet(self));
		}

		[Fact]
		public void ABossSeesThePlayerUntilSomethingStandsBetweenAndJudgesThePlayersHealthByItsShare()
		{
			GameObject player = CombatJobsTests.Level().player;
			var boss = new GameObject("boss");
			boss.transform.position = player.transform.position + new Vector3(10, 0, 0);
			var sight = ScriptableObject.CreateInstance<InLineOfSightCondition>();
			Assert.True(sight.IsConditionMet(boss));
			var wall = new GameObject("wall");
			wall.AddComponent<BoxCollider>().size = new Vector3(1, 10, 10);
			// The box stands at x + 5, halfway along the 10-unit line from the boss to the player.
			// It is 10 tall and 10 deep, so it cuts the line of sight.
			wall.transform.position = player.transform.position + new Vector3(5, 0, 0);
			Assert.False(sight.IsConditionMet(boss));

			var low = ScriptableObject.CreateInstance<PlayerHealthPercentageCondition>();
			low.ComparisonOperator = EComparisonOperator.Less;
			low.Init(boss);
			Assert.False(low.IsConditionMet(boss));
			HealthHandler health = player.GetComponent<HealthHandler>();
			// At full health the Less comparison did not hold; dropping the health to 40% of
			// maxHealth makes it hold.
			health.setHealth(health.maxHealth * 0.4f);
			Assert.True(low.IsConditionMet(boss));
		}
	}
}
