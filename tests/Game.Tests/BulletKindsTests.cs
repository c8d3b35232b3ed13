/*
 * Unity play-mode tests for every bullet kind except the plain straight one, and for the
 * self-exploders. Each test builds a level through EnemyJobsTests, sets up bullets as plain
 * GameObjects made of the component types under test, and fires them with an owner and a damage.
 * Hits are sent directly as OnTriggerEnter or OnCollisionEnter messages, so no test depends on
 * physics contacts. Health is checked against a base of 100 for hostiles and 1000 for the player,
 * and timing is checked by stepping FrameLoop a set number of frames.
 */
using Game.Tests;
using UnityEngine;
using Xunit;

// The bullets other than the straight one: their movements, their hit reactions, fragments, freezing, and the exploders.
public class BulletKindsTests : System.IDisposable
{
	/// <summary>
	/// xUnit disposes each test instance, so the shared MissionJobsTests teardown runs after every
	/// test.
	/// </summary>
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>A bullet of the player's made of the parts its prefab holds, fired from the position with the damage.</summary>
	static BulletHandler Bullet(GameObject owner, Vector3 at, float damage, params System.Type[] parts)
	{
		var go = new GameObject("Bullet", parts);
		go.transform.position = at;
		// Reuses a BulletHandler that the parts already include, so no second one is added.
		BulletHandler bullet = go.GetComponent<BulletHandler>() ?? go.AddComponent<BulletHandler>();
		// Removing on hit is the default here; the piercing test turns it off.
		bullet.removeOnHit = true;
		bullet.init(12, 1, damage, DamageType.TYPE_DEFAULT, owner);
		return bullet;
	}

	/// <summary>Hostiles at the positions with no other parts.</summary>
	internal static HealthHandler[] Enemies(params Vector3[] at) { return Enemies(new System.Type[0], at); }

	/// <summary>Hostiles at the positions with the parts, able to be stunned, started and registered in the level.</summary>
	internal static HealthHandler[] Enemies(System.Type[] parts, params Vector3[] at)
	{
		var enemies = System.Array.ConvertAll(at, p =>
		{
			// 100 health and hostile; the stun status must be listed here for exploders to apply
			// it later.
			var enemy = Inspector.Set(new GameObject("Enemy", parts).AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
			enemy.gameObject.AddComponent<BoxCollider>();
			Inspector.Set(enemy.gameObject.AddComponent<StatusEffectHandler>(), "effects", new[] { new StatusEffect { id = StatusEffectIds.STATUS_STUNNED } });
			enemy.transform.position = p;
			return enemy;
		});
		// One frame lets the new enemies start before they are returned.
		FrameLoop.Step();
		return enemies;
	}

	[Fact]
	public void ASineBulletSwaysAcrossItsLineAndAFlatBulletSinksToItsHeight()
	{
		Vector3 p = EnemyJobsTests.Level().transform.position;
		// A null owner is passed because these bullets hit nothing.
		BulletHandler sine = Bullet(null, p, 10, typeof(BoxCollider), typeof(SineMovementHandler));
		sine.setTarget(p + Vector3.forward * 100);
		BulletHandler flat = Bullet(null, p + new Vector3(5, 3, 0), 10, typeof(BoxCollider), typeof(ConstantYMovementHandler));
		// The flat bullet flies straight along z, keeping its x.
		flat.setTarget(p + new Vector3(5, 3, 100));
		float left = p.x, right = p.x;
		for (int i = 0; i < 60; i++)
		{
			FrameLoop.Step();
			left = Mathf.Min(left, sine.transform.position.x);
			right = Mathf.Max(right, sine.transform.position.x);
		}
		// The sine bullet must sway more than 0.5 across its line while moving over 12 forward
		// within 60 frames.
		Assert.True(right - left > 0.5f);
		Assert.True(sine.transform.position.z - p.z > 12);
		// The flat bullet starts 3 above the player's spot. The test expects a height of 2 after
		// 60 frames and 0.5 after 180, with x unchanged and z about 36 ahead.
		Assert.Equal(2f, flat.transform.position.y, 1);
		FrameLoop.Run(120);
		Assert.Equal(0.5f, flat.transform.position.y, 1);
		Assert.Equal(p.x + 5, flat.transform.position.x, 2);
		Assert.Equal(p.z + 36, flat.transform.position.z, 0);
	}

	[Fact]
	public void ABulletTurnsHomingAfterItsTimeCurvesOntoItsTargetAndDropsTheHomingWhenItEnds()
	{
		GameObject player = EnemyJobsTests.Level();
		Vector3 p = player.transform.position;
		HealthHandler enemy = Enemies(p + new Vector3(6, 0, 6))[0];
		BulletHandler bullet = Bullet(player, p, 30, typeof(BoxCollider), typeof(LinearMovementHandler), typeof(SwitchFromLinearToHomingMovementHandlerAfterTime));
		var turn = bullet.GetComponent<SwitchFromLinearToHomingMovementHandlerAfterTime>();
		// Switches to homing after 0.2 seconds, using the speed, turn rate and angle set below.
		turn.SwitchTime = 0.2f;
		turn.TargetToSwitchTo = enemy.gameObject;
		turn.BulletsSpeedToSet = 8;
		turn.AngularSpeedToSet = 180;
		turn.MaxHomingAngleToSet = 90;
		bullet.setTarget(p + Vector3.forward * 50);
		FrameLoop.Run(12);
		// Within the first 12 frames the bullet still flies straight, with x unchanged.
		Assert.Equal(p.x, bullet.transform.position.x, 3);
		// Steps at most 120 frames, stopping as soon as the bullet is within 0.3 of the enemy.
		for (int i = 0; i < 120 && Vector3.Distance(bullet.transform.position, enemy.transform.position) > 0.3f; i++)
			FrameLoop.Step();
		Assert.True(bullet.GetComponent<HomingMovementHandler>().enabled && !bullet.GetComponent<LinearMovementHandler>().enabled);
		Assert.True(Vector3.Distance(bullet.transform.position, enemy.transform.position) <= 0.3f);

		bullet.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		FrameLoop.Step();
		// 30 damage leaves the enemy at 70.
		Assert.Equal(70f, enemy.getHealth());
		Assert.False(bullet.gameObject.activeSelf);
		// After the hit, the homing and switch components are gone and the linear movement is
		// enabled again.
		Assert.True(bullet.GetComponent<HomingMovementHandler>() == null && bullet.GetComponent<SwitchFromLinearToHomingMovementHandlerAfterTime>() == null);
		Assert.True(bullet.GetComponent<LinearMovementHandler>().enabled);
	}

	/// <summary>A level, hostiles at the distances to the player's right, and a player's bullet of the damage with the hit reaction.</summary>
	static (GameObject player, HealthHandler[] enemies, T reaction) Reaction<T>(float damage, params float[] distances) where T : BulletHitReaction
	{
		GameObject player = EnemyJobsTests.Level();
		Vector3 p = player.transform.position;
		HealthHandler[] enemies = Enemies(System.Array.ConvertAll(distances, d => p + Vector3.right * d));
		return (player, enemies, Bullet(player, p, damage, typeof(BoxCollider), typeof(LinearMovementHandler), typeof(T)).GetComponent<T>());
	}

	[Fact]
	public void ASplittingBulletHitsItsTargetAndSplitsPartOfItsDamageAmongTheEnemiesAroundNeverFriends()
	{
		// Enemies at 1, 2.5 and 9 to the right, with a 40-damage bullet.
		var (player, enemies, split) = Reaction<DamageSplit>(40, 1, 2.5f, 9);
		split.radius = 3;
		split.maxTargets = 3;
		split.damagePercentage = 0.5f;

		// The test expects the struck enemy to drop to 40. The one 1.5 away loses 20, half of the
		// 40. The one 8 away is outside radius 3 and keeps 100, and the player who owns the bullet
		// keeps 1000.
		split.SendMessage("OnTriggerEnter", enemies[0].GetComponent<Collider>());
		Assert.Equal(new[] { 40f, 80f, 100f }, System.Array.ConvertAll(enemies, e => e.getHealth()));
		Assert.Equal(1000f, player.GetComponent<HealthHandler>().getHealth());
		Assert.False(split.gameObject.activeSelf);
	}

	[Fact]
	public void AShotgunHitSharesItsDamageAmongAtMostItsTargetsNearTheOneHit()
	{
		// Enemies at 1, 2 and 2.5 to the right, with a 60-damage bullet.
		var (player, enemies, shotgun) = Reaction<DamegeShotgun>(60, 1, 2, 2.5f);
		shotgun.radius = 3;
		shotgun.maxTargets = 2;

		// The expected result is 10 for the struck enemy and 70 for the next. The third, 1.5 away
		// and inside the radius, keeps 100 because maxTargets is 2.
		shotgun.SendMessage("OnTriggerEnter", enemies[0].GetComponent<Collider>());
		Assert.Equal(new[] { 10f, 70f, 100f }, System.Array.ConvertAll(enemies, e => e.getHealth()));
		Assert.Equal(1000f, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AShellBurstsIntoFragmentsFlyingOutWhenItHitsTheGround()
	{
		Vector3 p = EnemyJobsTests.Level().transform.position;
		Inspector.Add<PoolManager>("Pools", "specs", new[] {
			new PoolSpecs { id = PoolIds.POOLED_BOSS_FRAG_BULLET, initialPoolSize = 2, resourcePath = "BulletKindsFrag" },
			new PoolSpecs { id = PoolIds.POOLED_GROUND_EXPLOSION, initialPoolSize = 1, resourcePath = "BulletKindsExplosion" } });
		GameObject frag = Resources.Load<GameObject>("BulletKindsFrag");
		frag.AddComponent<BoxCollider>();
		frag.AddComponent<LinearMovementHandler>();
		frag.AddComponent<BulletHandler>().type = HealthType.TYPE_HOSTILE;
		BulletHandler shell = Bullet(null, p + Vector3.up * 3, 30, typeof(BoxCollider), typeof(LinearMovementHandler), typeof(FragBulletHandler));
		// Four fragments at speed 10, each of 5 damage, starting 0.5 from the burst point.
		Inspector.Set(shell.GetComponent<FragBulletHandler>(), "NumberOfFrags", 4, "FragsSpeed", 10, "FragId", PoolIds.POOLED_BOSS_FRAG_BULLET, "FragDamage", 5f, "SpawnDistance", 0.5f);
		FrameLoop.Step();

		// Any collider carrying LevelPiece counts as ground for the shell.
		shell.SendMessage("OnTriggerEnter", new GameObject("Ground", typeof(BoxCollider), typeof(LevelPiece)).GetComponent<Collider>());
		FrameLoop.Run(30);
		GameObject[] frags = ListConfig<PoolSpecs, PoolIds>.instance.pool[PoolIds.POOLED_BOSS_FRAG_BULLET];
		Assert.Equal(4, frags.Length);
		// Fragment i is expected to fly out along the i-th direction: forward, right, back, then
		// left.
		Vector3[] ways = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
		for (int i = 0; i < 4; i++)
		{
			// Measured from a point 0.5 above the ground under the player, so the fragments'
			// height does not skew the angle.
			Vector3 way = frags[i].transform.position - new Vector3(p.x, 0.5f, p.z);
			Assert.True(frags[i].activeSelf && Vector3.Angle(way, ways[i]) < 1 && way.magnitude > 5, "fragment " + i);
		}
		// The ground explosion appears where the shell burst, 3 above the player's spot.
		Assert.Equal(p + Vector3.up * 3, ListConfig<PoolSpecs, PoolIds>.instance.pool[PoolIds.POOLED_GROUND_EXPLOSION][0].transform.position);
	}

	/// <summary>An exploder of the damage and radius that hurts hostiles, standing at the position.</summary>
	static T Exploder<T>(Vector3 at, float lifeTime) where T : SelfExploder
	{
		// The exploder damages only hostile targets, never the player.
		var exploder = Inspector.Add<T>(typeof(T).Name, "lifeTime", lifeTime, "damageBase", 40f, "dmgRadius", 3f, "targetTypes", new[] { HealthType.TYPE_HOSTILE });
		exploder.transform.position = at;
		exploder.gameObject.AddComponent<BoxCollider>();
		return exploder;
	}

	[Fact]
	public void ATimedExploderBlowsUpAfterItsLifeHurtingAndStunningTheHostilesInItsRadiusOnly()
	{
		Vector3 p = EnemyJobsTests.Level().transform.position;
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_SCALEABLE_EXPLOSION, initialPoolSize = 1, resourcePath = "BulletKindsBlast" } });
		HealthHandler[] enemies = Enemies(p + Vector3.right * 2, p + Vector3.right * 6);
		// The grenade sits at 1 to the right, so the enemy at 2 is 1 away and inside radius 3,
		// while the one at 6 is 5 away and outside it.
		SelfExploder grenade = Exploder<SelfExploder>(p + Vector3.right, 1);
		Inspector.Set(grenade, "explodeEffect", PoolIds.POOLED_SCALEABLE_EXPLOSION, "scaleExplodeEffect", true, "effect", StatusEffectIds.STATUS_STUNNED, "effectDuration", 2f,
			"effectDurationSkill", ItemsJobsTests.Card((GameData.Instance.getSkills().DurationIncreaseUpgrade, 3f)));
		// The checks at 50 and 65 frames fall on either side of the lifeTime of 1.
		FrameLoop.Run(50);
		Assert.True(grenade.gameObject.activeSelf);
		Assert.Equal(100f, enemies[0].getHealth());

		FrameLoop.Run(15);
		Assert.False(grenade.gameObject.activeSelf);
		// 40 damage leaves the near enemy at 60 and stuns it.
		Assert.Equal(new[] { 60f, 100f }, System.Array.ConvertAll(enemies, e => e.getHealth()));
		Assert.True(enemies[0].GetComponent<StatusEffectHandler>().isEffectActive(StatusEffectIds.STATUS_STUNNED));
		Assert.Equal(1000f, LevelController.Instance.player.GetComponent<HealthHandler>().getHealth());
		GameObject blast = ListConfig<PoolSpecs, PoolIds>.instance.pool[PoolIds.POOLED_SCALEABLE_EXPLOSION][0];
		Assert.True(blast.activeSelf);
		// The explosion is scaled to 6, twice the radius of 3.
		Assert.Equal(Vector3.one * 6, blast.transform.localScale);
		FrameLoop.Run(150);
		Assert.True(enemies[0].GetComponent<StatusEffectHandler>().isEffectActive(StatusEffectIds.STATUS_STUNNED)); // the card's 3 s, not the base 2 s
	}

	[Fact]
	public void AMineArmsASecondAfterLandingThenBlowsUpWhenAHostileComesNear()
	{
		Vector3 p = EnemyJobsTests.Level().transform.position;
		HealthHandler enemy = Enemies(p + Vector3.right * 10)[0];
		// A lifeTime of 100 keeps the mine from exploding on its timer during the test.
		ProximityExploder mine = Exploder<ProximityExploder>(p + Vector3.right * 5, 100);
		Inspector.Set(mine, "detectionRange", 2f, "detectionType", HealthType.TYPE_HOSTILE);
		FrameLoop.Step();
		// A hostile placed within the 2-unit detection range before landing has no effect, because
		// the mine is not yet armed.
		enemy.transform.position = mine.transform.position + Vector3.forward;
		FrameLoop.Run(10);
		Assert.True(mine.gameObject.activeSelf);

		// A collision with an object on layer 8 counts as landing and starts the arming delay.
		var ground = new GameObject("Ground", typeof(BoxCollider)) { layer = 8 };
		mine.SendMessage("OnCollisionEnter", new Collision { collider = ground.GetComponent<Collider>() });
		FrameLoop.Run(50);
		Assert.True(mine.gameObject.activeSelf);
		FrameLoop.Run(15);
		Assert.False(mine.gameObject.activeSelf);
		// Once armed, the mine goes off on the nearby enemy, which drops from 100 to 60.
		Assert.Equal(60f, enemy.getHealth());
	}

	[Fact]
	public void AnInstantHitStrikesTheFirstThingOnEachOfItsSpreadRaysWithinRangeOncePerShot()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.SHOTGUN, range = 6, WeaponUpgradeSkills = new Skill[0] });
		Vector3 q = player.transform.position + Vector3.right * 20;
		// Gives a point at the given yaw and distance from q.
		Vector3 Ray(float angle, float distance) => q + Quaternion.Euler(0, angle, 0) * Vector3.forward * distance;
		// The wall sits on the 15-degree ray at 2, in front of the enemy at 4 on that ray.
		new GameObject("Wall", typeof(BoxCollider)).transform.position = Ray(15, 2);
		// Expected results: the first hits on the 0-degree and -15-degree rays take damage. The
		// enemy behind the wall and the one at 5.5 behind the first on the 0-degree ray are
		// untouched.
		HealthHandler[] enemies = Enemies(Ray(0, 4), Ray(-15, 5), Ray(15, 4), Ray(0, 5.5f));
		BulletHandler shot = Bullet(player, q, 30, typeof(InstantHitHandler));
		Inspector.Set(shot.GetComponent<InstantHitHandler>(), "weaponId", WeaponIds.SHOTGUN, "hitSpreadAngle", 30f);

		FrameLoop.Run(10);
		Assert.Equal(new[] { 70f, 70f, 100f, 100f }, System.Array.ConvertAll(enemies, e => e.getHealth()));
		// Disabling and re-enabling the shot fires it again, and each fire hits only once.
		shot.gameObject.SetActive(false);
		shot.gameObject.SetActive(true);
		FrameLoop.Step();
		// Each hit enemy loses 30 more, dropping from 70 to 40.
		Assert.Equal(new[] { 40f, 40f, 100f, 100f }, System.Array.ConvertAll(enemies, e => e.getHealth()));
	}

	[Fact]
	public void APiercingBulletPassesEnemiesAndFriendsButStopsAtAWallAndOneWithoutRangeEndsWithItsLife()
	{
		GameObject player = EnemyJobsTests.Level();
		Vector3 p = player.transform.position;
		HealthHandler enemy = Enemies(p + Vector3.right * 3)[0];
		BulletHandler piercing = Bullet(player, p, 30, typeof(BoxCollider), typeof(LinearMovementHandler));
		// With removeOnHit off, the bullet passes through what it hits.
		piercing.removeOnHit = false;
		BulletHandler timed = Bullet(player, p, 30, typeof(BoxCollider), typeof(LinearMovementHandler));
		// A one-second life; the test expects it to stay active at 55 frames and be gone by 65.
		timed.maxLife = 1;
		timed.setTarget(p + Vector3.back * 100);

		piercing.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		// The owner is passed through without being hurt.
		piercing.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Assert.True(piercing.gameObject.activeSelf);
		Assert.Equal(70f, enemy.getHealth());
		Assert.Equal(1000f, player.GetComponent<HealthHandler>().getHealth());
		// A plain collider without health stops even a piercing bullet.
		piercing.SendMessage("OnTriggerEnter", new GameObject("Wall", typeof(BoxCollider)).GetComponent<Collider>());
		Assert.False(piercing.gameObject.activeSelf);

		FrameLoop.Run(55);
		Assert.True(timed.gameObject.activeSelf);
		FrameLoop.Run(10);
		Assert.False(timed.gameObject.activeSelf);
	}
}
