/*
 * Registers a PoolManager with one pool spec for small coins, lets the collectible handler start,
 * and checks what getFromPool hands out and reuses.
 */
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class PoolsTests
	{
		public PoolsTests() { FrameLoop.Reset(); }

		[Fact]
		public void CoinPoolMadeAtStartHandsOutItsInstancesAndReusesAnInactiveOne()
		{
			var coin = new PoolSpecs { id = PoolIds.POOLED_COLLECTIBLE_COIN_SMALL, initialPoolSize = 2, resourcePath = "Collectibles/CoinSmall" };
			Add<PoolManager>("pools", "specs", new[] { coin });
			Add<CollectibleSourcesPoolHandler>("collectibles");
			FrameLoop.Step();

			// Two calls give two distinct active instances, the pool's initial size of 2.
			GameObject first = PoolManager.getFromPool(PoolIds.POOLED_COLLECTIBLE_COIN_SMALL);
			GameObject second = PoolManager.getFromPool(PoolIds.POOLED_COLLECTIBLE_COIN_SMALL);
			Assert.NotSame(first, second);
			Assert.True(first.activeSelf);
			// An id with no spec in the manager gives null.
			Assert.Null(PoolManager.getFromPool(PoolIds.POOLED_COLLECTIBLE_GEM));

			// Deactivating an instance returns it to the pool, so the next request hands back the
			// same object.
			first.SetActive(false);
			Assert.Same(first, PoolManager.getFromPool(PoolIds.POOLED_COLLECTIBLE_COIN_SMALL));
		}
	}
}
