/*
 * Checks that a rarity's arrays take the values from the Swrve resources file only where an entry
 * parses as a list of numbers. An entry that can't be read, or one that is missing, leaves the
 * inspector array as it was.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class RemoteConfigTests
	{
		[Fact]
		public void RarityConfigTakesTheArraysSwrveHoldsAndKeepsItsOwnForTheOthers()
		{
			FrameLoop.Reset();
			string resources = Path.Combine(Application.persistentDataPath, "swrve_resources.json");
			// "5, x" can't be read as numbers, and CardsRequiredForLevel isn't given at all, so
			// both should keep their inspector values.
			File.WriteAllText(resources, "{ \"CardsRarity_COMMON\": { \"UpgradePrices\": \"[10, 20, 40]\", \"XpGainPercentage\": \"5, x\" } }");
			try
			{
				Add<SwrveComponent>("Swrve");
				var common = new RaritySpecs { id = RarityIds.COMMON, UpgradePrices = new[] { 1 }, CardsRequiredForLevel = new[] { 2, 4 }, XpGainPercentage = new[] { 3 } };
				Add<RarityConfig>("Rarities", "specs", new[] { common });
				FrameLoop.Step();

				Assert.Equal(new[] { 10, 20, 40 }, common.UpgradePrices);
				Assert.Equal(new[] { 2, 4 }, common.CardsRequiredForLevel);
				Assert.Equal(new[] { 3 }, common.XpGainPercentage);
			}
			finally
			{
				File.Delete(resources);
			}
		}
	}
}
