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
			usage.ActionUsed();
			Assert.False(usage.IsConditionMet(self));
			usage.Init(self);
			Assert.True(usage.IsConditionMet(self));
		}
	}
}
