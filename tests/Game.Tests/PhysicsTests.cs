/*
 * Builds a level with a grounded player, puts a hostile with 50 health beside a ground point, and
 * throws a grenade there. A PhysicsLauncher flies the grenade, and a SelfExploder set to explode
 * on collision deals the blast. The test checks that the grenade is still aloft after 30 frames,
 * and that after 120 more it is gone, close to the point, with the damage dealt.
 */
using UnityEngine;
using Game.Tests;
using Xunit;

// A grenade's flight: thrown in an arc by its launcher, it falls onto the terrain and explodes there on the enemies around.
public class PhysicsTests
{
	[Fact]
	public void AThrownGrenadeLandsOnTheGroundAndExplodesOnTheEnemyThere()
	{
		GameObject player = EnemyJobsTests.Level();
		CombatJobsTests.Ground(player);
		Vector3 target = player.transform.position + new Vector3(6, 0, 8);
		var enemy = new GameObject("Zombie");
		// This is 1.5 units from the landing point, inside the 2-unit damage radius, so the blast
		// must reach it.
		enemy.transform.position = target + new Vector3(1.5f, 0, 0);
		HealthHandler health = Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		var grenade = new GameObject("Grenade");
		grenade.transform.position = player.transform.position + Vector3.up;
		grenade.AddComponent<BoxCollider>().size = 0.3f * Vector3.one;
		var launcher = Inspector.Set(grenade.AddComponent<PhysicsLauncher>(), "maxDistance", 20f, "minArcHeight", 1f, "maxArcHeight", 5f);
		Inspector.Set(grenade.AddComponent<SelfExploder>(), "explodeOnCollision", true, "lifeTime", -1f, "damageBase", 20f, "dmgRadius", 2f,
			"targetTypes", new[] { HealthType.TYPE_HOSTILE }, "explodeEffect", PoolIds.POOLED_UNNASSIGNED);
		FrameLoop.Step();

		launcher.setTarget(target);
		// After thirty frames the grenade is still active and higher than the player, which shows
		// an arc rather than a flat throw.
		FrameLoop.Run(30);
		Assert.True(grenade.activeSelf);
		Assert.True(grenade.transform.position.y > player.transform.position.y);
		FrameLoop.Run(120);
		Assert.False(grenade.activeSelf);
		Assert.InRange(Vector3.Distance(grenade.transform.position, target), 0f, 0.5f);
		// 50 health less the 20 base damage: the expected 30 means full damage at 1.5 units, with
		// no falloff over the radius.
		Assert.Equal(30f, health.getHealth());
	}
}
