/*
 * Unity play-mode tests that drive each boss action end to end: every test builds a level with a
 * grounded melee player, places a boss with one action container at a set distance, steps frames
 * through FrameLoop, and checks positions, health, animator parameters and pooled objects. Some
 * actions wait on animation events, which the tests send by SendMessage after a few frames so the
 * action has already started. Pooled objects are loaded from Resources and given their components
 * before the boss acts, so every pooled copy carries them. Dispose hands the shared scene teardown
 * to MissionJobsTests.
 */
using System.Collections.Generic;
using Game.Tests;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The boss actions that BossJobsTests and EnemyKindsTests leave: bullets, areas, frog, moves, summons.
public class BossActionsTests : System.IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test and disposes it afterwards, so this teardown runs
	/// once after every test.
	/// </summary>
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>
	/// Goes through BossJobsTests.Asset, which takes alternating field names and values for the new
	/// ScriptableObject.
	/// </summary>
	static T Asset<T>(params object[] fieldValues) where T : ScriptableObject { return BossJobsTests.Asset<T>(fieldValues); }

	/// <summary>
	/// Wraps the action with a usage-count condition of 1, so the boss is limited to one use of it
	/// and later checks see the result of that single run.
	/// </summary>
	static BossActionContainer Once(BossAction action)
	{
		return new BossActionContainer { BossAction = action, ActionConditions = new List<ActionCondition> { Asset<UsageCountCondition>("numberOfUses", 1) } };
	}

	/// <summary>A level under way, its player able to walk as its prefab is, on the ground.</summary>
	static GameObject Level()
	{
		// A melee weapon with range 1 keeps the player's own attacks from reaching a boss placed
		// at 10 or more.
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = 0, isMeleeAttack = true, range = 1 });
		CombatJobsTests.Ground(player);
		return player;
	}

	/// <summary>The bullet pools as the pool config holds them: each bullet a prefab that flies and hits.</summary>
	static void BulletPools()
	{
		// The homing bullet gets HomingMovementHandler and every other id gets
		// LinearMovementHandler; the freezing bullet gets FreezingBulletHandler in place of
		// BulletHandler. All bullets are hostile.
		var ids = new[] { PoolIds.POOLED_BOSS_DESERT_BULLET, PoolIds.POOLED_SMALL_BULLET, PoolIds.POOLED_SPLIT_BULLET, PoolIds.POOLED_HOMING_BULLET, PoolIds.POOLED_BOSS_FRAG_BULLET, PoolIds.POOLED_FREEZING_BULLET };
		var specs = new List<PoolSpecs>();
		foreach (PoolIds id in ids)
		{
			// The pool entry and the Resources.Load use the same path, so the components added
			// below reach every pooled copy of the prefab.
			specs.Add(new PoolSpecs { id = id, initialPoolSize = 2, resourcePath = "Bosses/" + id });
			GameObject prefab = Resources.Load<GameObject>("Bosses/" + id);
			prefab.AddComponent<BoxCollider>();
			if (id == PoolIds.POOLED_HOMING_BULLET) prefab.AddComponent<HomingMovementHandler>();
			else prefab.AddComponent<LinearMovementHandler>();
			if (id == PoolIds.POOLED_FREEZING_BULLET) prefab.AddComponent<FreezingBulletHandler>().type = HealthType.TYPE_HOSTILE;
			else prefab.AddComponent<BulletHandler>().type = HealthType.TYPE_HOSTILE;
		}
		Inspector.Add<PoolManager>("Pools", "specs", specs.ToArray());
	}

	static BossAction BulletAction(string name)
	{
		// Any name not listed, such as "FreezingHoming", falls through to
		// FreezingHomingProjectileAction.
		switch (name)
		{
			case "Pattern": return Asset<BulletPatternShootAction>("NumberOfShots", 1);
			case "SpreadHoming": return Asset<BulletSpreadHomingShootAction>();
			case "BackForth": return Asset<BulletsBackForthSpreadAction>("BulletsShootTime", 1f);
			// Split waves of 2 and then 3 bullets, one second apart.
			case "Split": return Asset<BulletsSplitShootAction>("PatternBulletsCount", new[] { 2, 3 }, "SplitInterval", 1f);
			case "Homing": return Asset<HomingBulletsShootAction>();
			case "Frag": return Asset<FragShotAction>("NumberOfShots", 2);
			case "LaserShot": return Asset<LaserShotAction>();
			case "Freezing": return Asset<FreezingProjectileAction>();
			default: return Asset<FreezingHomingProjectileAction>();
		}
	}

	/// <summary>
	/// The third value is the number of active bullets expected after about 100 frames. Frag and
	/// LaserShot wait for the named animation event, and the other rows send none.
	/// </summary>
	[Theory]
	[InlineData("Pattern", "", 9)]
	[InlineData("SpreadHoming", "", 6)]
	[InlineData("BackForth", "", 16)]
	[InlineData("Split", "", 6)]
	[InlineData("Homing", "", 3)]
	[InlineData("Frag", "RightLaserShot", 2)]
	[InlineData("LaserShot", "HotLaserShot", 9)]
	[InlineData("Freezing", "", 1)]
	[InlineData("FreezingHoming", "", 1)]
	public void ABossBulletActionShootsItsBulletsThatFlyOff(string action, string animationEvent, int bullets)
	{
		GameObject player = Level();
		BulletPools();
		GameObject boss = BossJobsTests.Boss(player, 12, Once(BulletAction(action)));
		// Facing the player gives the shots a line toward it.
		boss.transform.LookAt(player.transform);
		// Bone objects under the boss that the laser and eye-shot actions look up by name.
		foreach (string bone in new[] { "EyesLaser", "LaserEnd_R", "LaserEnd_L" })
			new GameObject(bone).transform.SetParent(boss.transform, false);
		FrameLoop.Run(3);
		// The event is sent twice, and only for rows that name one.
		for (int i = 0; i < 2 && animationEvent != ""; i++)
			boss.SendMessage("AnimationEvent", animationEvent);
		FrameLoop.Run(100);
		// Only active bullets are counted, since pooled bullets that have not been fired stay
		// inactive.
		var shot = System.Array.FindAll(Object.FindObjectsOfType<BulletHandler>(), b => b.gameObject.activeInHierarchy);
		Assert.Equal(bullets, shot.Length);
		// One more frame must move the first bullet, proving it flies and does not just sit in
		// place.
		Vector3 before = shot[0].transform.position;
		FrameLoop.Step();
		Assert.NotEqual(before, shot[0].transform.position);
	}

	static BossAction AreaAction(string name)
	{
		// Given to LaserAttackAction as its line prefab.
		var lineRenderer = new GameObject("Line");
		lineRenderer.AddComponent<LineRenderer>();
		switch (name)
		{
			case "Mortar": return Asset<MortarAreaAttack>("NumberOfShots", 2);
			case "LaserAttack": return Asset<LaserAttackAction>("LineRendererPrefab", lineRenderer, "ExpandingDuration", 1f, "EndRadius", 3f, "Damage", 40f);
			// Damage falls from 100 at curve time 0 to 0 at time 1.
			default: return Asset<RhinoRangeAttackPlayerAction>("AttackParticlePrefab", new GameObject("Stomp"), "AttackDamageAmountCurve", new AnimationCurve(new Keyframe(0, 100), new Keyframe(1, 0)));
		}
	}

	/// <summary>
	/// The last value is the player's health after the attack, starting from 1000. Mortar costs
	/// 100, LaserAttack 40 (its Damage), RhinoRange 21.6 at distance 12 and nothing at 16, which is
	/// outside its reach.
	/// </summary>
	[Theory]
	[InlineData("Mortar", "MortarShot", 12, 900)]
	[InlineData("LaserAttack", "", 12, 960)]
	[InlineData("RhinoRange", "RhinoStomp", 12, 978.4f)]
	[InlineData("RhinoRange", "RhinoStomp", 16, 1000)]
	public void ABossAreaAttackHitsThePlayerInItsArea(string action, string animationEvent, float distance, float health)
	{
		GameObject player = Level();
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_SCALEABLE_EXPLOSION, initialPoolSize = 1, resourcePath = "Bosses/Explosion" } });
		var indicator = (GameObject)Resources.Load("Prefabs/Weapons/AreaAttackIndicator");
		// The indicator prefab is given the timer image, one-second explosion time, particle
		// systems and projectile it needs before the area attack spawns it.
		Inspector.Set(indicator.AddComponent<AreaAttackIndicator>(), "TimerImage", new GameObject("Timer").AddComponent<Image>(), "ExplosionTime", 1f,
			"CirclesParticleSystem", new GameObject("Circles").AddComponent<ParticleSystem>(), "SmokeParticleSystem", new GameObject("Smoke").AddComponent<ParticleSystem>(), "Projectile", new GameObject("Projectile"));
		// A curve with its single key at value 1 evaluates to 1 everywhere, so the difficulty
		// scaling leaves the damage as the action sets it.
		var difficulty = Inspector.Set(GameData.Instance.gameObject.AddComponent<DifficultyManager>(), "damageCurve", new AnimationCurve(new Keyframe(0, 1)));
		Inspector.Set(GameData.Instance, "_difficultyManager", difficulty);
		GameObject boss = BossJobsTests.Boss(player, distance, Once(AreaAction(action)));
		boss.AddComponent<LineRenderer>();
		// The arm bone that the area actions fire from.
		new GameObject("WeaponArm3").transform.SetParent(boss.transform, false);
		FrameLoop.Run(3);
		for (int i = 0; i < 2 && animationEvent != ""; i++)
			boss.SendMessage("AnimationEvent", animationEvent);
		FrameLoop.Run(150);
		// Compared to one decimal place so that the 978.4 case passes.
		Assert.Equal(health, player.GetComponent<HealthHandler>().getHealth(), 1);
	}

	[Fact]
	public void AFrogLeapsTowardAFarPlayerLeavingPoisonCloudsBehind()
	{
		GameObject player = Level();
		// The frog starts 30 away and has to close to within 8.
		GameObject frog = BossJobsTests.Boss(player, 30, Once(Asset<FrogChasePlayerAction>("TargetDistance", 8f)));
		Vector3 start = frog.transform.position;
		frog.GetComponent<Animator>().Play("Enemy_Frog_Jump");
		FrameLoop.Run(240);
		// Landing within 8 and the Jump bool being cleared show that the leap finished.
		Assert.InRange(Vector3.Distance(frog.transform.position, player.transform.position), 0, 8);
		Assert.False(frog.GetComponent<Animator>().GetBool("Jump"));
		AreaDamage cloud = Object.FindObjectOfType<AreaDamage>();
		// The poison cloud is left where the frog started, not where it landed.
		Assert.Equal(start, cloud.Center);
		Assert.Equal(10, cloud.Damage);
	}

	[Fact]
	public void AFrogTurnsToThePlayerAndSpitsAcidOnItForASecond()
	{
		GameObject player = Level();
		GameObject frog = BossJobsTests.Boss(player, 5, Once(Asset<FrogPoisonAttackAction>("DamagePerSecond", 20f)));
		// Looking at the point mirrored through the frog leaves it facing straight away from the
		// player, so the attack has to turn it first.
		frog.transform.LookAt(2 * frog.transform.position - player.transform.position);
		FrameLoop.Run(300);
		Assert.True(Vector3.Angle(frog.transform.forward, player.transform.position - frog.transform.position) < 25);
		// At 20 damage per second for about a second, the player loses between 2 and 20.
		Assert.InRange(player.GetComponent<HealthHandler>().getHealth(), 980, 998);
		Assert.False(frog.GetComponent<Animator>().GetBool("Attack1"));
	}

	[Fact]
	public void ARhinoStaysStunnedForItsTimeThenIdlesTurningToThePlayer()
	{
		GameObject player = Level();
		// Stun for exactly one second, then idle for exactly one second, since the idle minimum
		// and maximum are both 1.
		var sequence = Asset<SequentialAction>("BossActionsSequence", new List<BossAction> { Asset<RhinoStunAction>("StunTimeMax", 1f, "StunParticlePrefab", new GameObject("Stars")), Asset<RhinoRandomTimeIdleAction>("IdeTimeMin", 1f, "IdleTimeMax", 1f) });
		GameObject rhino = BossJobsTests.Boss(player, 12, Once(sequence));
		rhino.AddComponent<ChargeIndicatorArrows>();
		// Faced directly away, as in the frog test.
		rhino.transform.LookAt(2 * rhino.transform.position - player.transform.position);
		FrameLoop.Run(30);
		Assert.True(rhino.GetComponent<Animator>().GetBool("IsStunned"));
		Assert.NotNull(GameObject.Find("Stars(Clone)"));
		// Still facing away shows the rhino does not turn while stunned.
		Assert.True(Vector3.Angle(rhino.transform.forward, player.transform.position - rhino.transform.position) > 170);
		FrameLoop.Run(60);
		Assert.False(rhino.GetComponent<Animator>().GetBool("IsStunned"));
		Assert.Null(GameObject.Find("Stars(Clone)"));
		FrameLoop.Run(90);
		// The turn to the player happens only in the idle that follows the stun.
		Assert.True(Vector3.Angle(rhino.transform.forward, player.transform.position - rhino.transform.position) < 5);
	}

	[Fact]
	public void ARhinosChargePushesThePlayerWhoCannotMoveOrShootUntilItStops()
	{
		GameObject player = Level();
		// The first frame lets the player settle on the ground before its starting point is
		// recorded.
		FrameLoop.Step();
		Vector3 start = player.transform.position;
		// The push carries the player right at 4 units per second; the check after 45 frames
		// expects about 2 units moved.
		Inspector.Set(player.AddComponent<RhinoCollisionMovingPlayer>(), "MovementDirection", Vector3.right, "MovementSpeed", 4f);
		FrameLoop.Run(15);
		Assert.True(player.GetComponent<AttackHandler>().preventAttacks);
		// TapToMove is checked through its private _enabled field, not through the component's
		// enabled flag.
		Assert.False((bool)Inspector.Get(player.GetComponent<TapToMove>(), "_enabled"));
		FrameLoop.Run(30);
		Assert.InRange(Vector3.Distance(start, player.transform.position), 1.8f, 2.1f);
		Assert.False(player.GetComponent<AttackHandler>().preventAttacks);
		Assert.True((bool)Inspector.Get(player.GetComponent<TapToMove>(), "_enabled"));
	}

	[Theory]
	[InlineData(PoolIds.POOLED_TIMED_GRENADE)]
	[InlineData(PoolIds.POOLED_BOSS_BOMB)]
	public void ABossThrowsAGrenadeThatLandsNearThePlayerAndExplodesOnIt(PoolIds grenade)
	{
		GameObject player = Level();
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = grenade, initialPoolSize = 1, resourcePath = "Bosses/" + grenade } });
		GameObject prefab = Resources.Load<GameObject>("Bosses/" + grenade);
		// A small collider so the grenade lands by collision.
		prefab.AddComponent<BoxCollider>().size = 0.3f * Vector3.one;
		Inspector.Set(prefab.AddComponent<PhysicsLauncher>(), "maxDistance", 30f, "minArcHeight", 1f, "maxArcHeight", 5f);
		// A lifeTime of -1 together with explodeOnCollision makes the grenade go off on landing.
		// It targets only friendly health, which includes the player, with a 9-unit radius.
		Inspector.Set(prefab.AddComponent<SelfExploder>(), "explodeOnCollision", true, "lifeTime", -1f, "damageBase", 20f, "dmgRadius", 9f,
			"targetTypes", new[] { HealthType.TYPE_FRIENDLY }, "explodeEffect", PoolIds.POOLED_UNNASSIGNED);
		// The bomb uses BombThrowAction; the timed grenade uses GrenadeThrowAction with one throw.
		BossAction action = grenade == PoolIds.POOLED_BOSS_BOMB ? Asset<BombThrowAction>() : (BossAction)Asset<GrenadeThrowAction>("NumberOfThrows", 1);
		GameObject boss = BossJobsTests.Boss(player, 12, Once(action));
		var bomb = new GameObject("Bomb");
		bomb.transform.SetParent(boss.transform, false);
		bomb.transform.localPosition = new Vector3(0, 3, 0);
		// The boss holds the item "Bomb" 3 units above it, and the throw starts from there.
		boss.AddComponent<BossItemsHandler>().items = new List<BossItemsHandler.Item> { new BossItemsHandler.Item { id = "Bomb", item = bomb } };
		FrameLoop.Run(3);
		boss.SendMessage("AnimationEvent", "Throw");
		FrameLoop.Run(30);
		// Pool slot 0 is the single grenade, since the pool size is 1.
		GameObject thrown = ListConfig<PoolSpecs, PoolIds>.instance.pool[grenade][0];
		// Higher than the 3-unit start point means it is in flight on an arc.
		Assert.True(thrown.activeSelf && thrown.transform.position.y > 3);
		FrameLoop.Run(150);
		Assert.False(thrown.activeSelf);
		// Landing within 7 of the player and inside the 9-unit radius gives the player damage.
		Assert.InRange(Vector3.Distance(thrown.transform.position, player.transform.position), 0, 7);
		Assert.True(player.GetComponent<HealthHandler>().getHealth() < 1000);
	}

	/// <summary>A guard as its prefab holds it: its health and bar, its model, a chase and an exploder.</summary>
	static GameObject Guard()
	{
		var guard = new GameObject("Guard");
		guard.AddComponent<BoxCollider>();
		// 10 health and hostile, so the guard counts among the summoned hostiles in the checks.
		Inspector.Set(guard.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 10f, "healthBarRoot", new GameObject("Bar"));
		new GameObject("Model").AddComponent<SkinnedMeshRenderer>().transform.SetParent(guard.transform, false);
		guard.AddComponent<TargetChaseHandler>();
		Inspector.Set(guard.AddComponent<SelfExploder>(), "lifeTime", -1f, "damageBase", 20f, "dmgRadius", 3f, "targetTypes", new[] { HealthType.TYPE_FRIENDLY }, "explodeEffect", PoolIds.POOLED_UNNASSIGNED);
		return guard;
	}

	[Theory]
	[InlineData("Mobs", 3, 10)]
	[InlineData("Kamikaze", 4, 8)]
	[InlineData("KamikazeInASequence", 4, 8)]
	[InlineData("RoyalGuards", 2, 8)]
	public void ABossSummonsItsMobsOntoTheGroundAroundIt(string summon, int count, float distance)
	{
		GameObject player = Level();
		EnemyJobsTests.Zombies();
		Resources.Load<GameObject>("Prefabs/LevelPieces/Objectives/SwarmSkullSprite").AddComponent<SpriteRenderer>();
		var wave = new Wave { EnemyTypes = new[] { default(EnemyType) }, MobsToSpawn = 3, SpawnDistanceFromPlayer = 10 };
		// The guard action scales each kamikaze or guard by 3; the check expects a final x scale
		// of 1.5 × 3 = 4.5.
		var guardAction = Once(Asset<ScaleSizeAction>("Scale", 3f));
		BossAction action = summon == "Mobs" ? Asset<SpawnMobsAction>("Waves", new[] { wave })
			: summon.StartsWith("Kamikaze") ? Asset<SpawnKamikazeAction>("TeleportEffect", new GameObject("Teleport"), "EnemyPrefab", Guard(), "GuardAction", guardAction, "NumberOfKamikazesInWave", 2, "NumberOfWaves", 2, "randomDelayInSpawn", 0f)
			: (BossAction)Asset<SpawnRoyalGuardsAction>("TeleportEffect", new GameObject("Teleport"), "EnemyPrefab", Guard(), "GuardAction", guardAction);
		// The same kamikaze action inside a sequence has to give the same result.
		if (summon == "KamikazeInASequence") action = Asset<SequentialAction>("BossActionsSequence", new List<BossAction> { action });
		GameObject boss = BossJobsTests.Boss(player, 12, Once(action));
		FrameLoop.Run(120);
		// Mobs gather around the player; kamikazes and guards gather around the boss.
		Vector3 around = summon == "Mobs" ? player.transform.position : boss.transform.position;
		// Summoned hostiles are told apart from the boss by the "(Clone)" suffix that
		// instantiation adds.
		var summoned = System.Array.FindAll(Object.FindObjectsOfType<HealthHandler>(), h => h.type == HealthType.TYPE_HOSTILE && h.name.EndsWith("(Clone)"));
		Assert.Equal(count, summoned.Length);
		foreach (HealthHandler mob in summoned)
		{
			// Distance is measured on the ground plane, with the mob's height replaced by the
			// centre's.
			Assert.Equal(distance, Vector3.Distance(new Vector3(mob.transform.position.x, around.y, mob.transform.position.z), around), 1);
			if (summon != "Mobs") Assert.Equal(1.5f * 3, mob.transform.localScale.x, 1);
		}
	}

	[Fact]
	public void ABossTeleportsNearThePlayerOntoFreeFloorFacingIt()
	{
		GameObject player = Level();
		// Tagging the terrain Floor marks it as ground the boss may land on.
		GameObject.Find("Terrain").tag = "Floor";
		var wall = new GameObject("Wall");
		// The wall sits 5 straight ahead of the player, so the landing point shifts off that line.
		wall.transform.position = player.transform.position + new Vector3(0, 0, 5);
		wall.AddComponent<BoxCollider>();
		var effect = new GameObject("Teleport", typeof(ParticleSystem));
		var colliderEffect = new GameObject("TeleportCollider", typeof(ParticleSystem), typeof(BoxCollider));
		GameObject boss = BossJobsTests.Boss(player, 12, Once(Asset<TeleportAction>("TeleportEffect", effect, "ColliderTeleportEffect", colliderEffect, "MinDistanceFromPlayer", 5, "MaxDistanceFromPlayer", 6, "TeleportDelay", 0.5f)));
		FrameLoop.Run(60);
		// The expected landing is at the minimum distance of 5, turned 45 degrees about the
		// vertical from straight ahead.
		Vector3 landed = player.transform.position + Quaternion.AngleAxis(45, Vector3.up) * Vector3.forward * 5;
		Assert.Equal(0, Vector3.Distance(landed, boss.transform.position), 2);
		Assert.True(Vector3.Angle(boss.transform.forward, player.transform.position - boss.transform.position) < 1);
		// The collider on the teleport effect has to end up disabled so it does not block
		// anything.
		Assert.False(GameObject.Find("TeleportCollider(Clone)").GetComponent<Collider>().enabled);
	}

	[Fact]
	public void AKamikazeRunsAtThePlayerAndBlowsUpBesideIt()
	{
		GameObject player = Level();
		GameObject kamikaze = BossJobsTests.Boss(player, 10, Once(Asset<KamikazeAction>("DelayBeforeExplode", 0.5f)));
		new GameObject("DistanceLineIndicator", typeof(LineRenderer)).transform.SetParent(kamikaze.transform, false);
		// The kamikaze explodes within 4 units, damaging only friendly health such as the player.
		Inspector.Set(kamikaze.AddComponent<SelfExploder>(), "lifeTime", -1f, "damageBase", 20f, "dmgRadius", 4f, "targetTypes", new[] { HealthType.TYPE_FRIENDLY }, "explodeEffect", PoolIds.POOLED_UNNASSIGNED);
		Inspector.Set(kamikaze.AddComponent<TargetChaseHandler>(), "speed", 3.5f, "minDistance", 1f, "maxDistance", 3f, "maxAngleDelta", 360f);
		kamikaze.AddComponent<MeleeHandler>();
		kamikaze.AddComponent<SpiderAI>();
		FrameLoop.Run(60);
		// After one second the player is still untouched, because the 0.5-second delay before
		// exploding has not yet run out.
		Assert.Equal(1000, player.GetComponent<HealthHandler>().getHealth());
		// The distance line starts within 3 units to the kamikaze's right on x.
		Assert.InRange(kamikaze.GetComponentInChildren<LineRenderer>().GetPosition(0).x, kamikaze.transform.position.x, kamikaze.transform.position.x + 3);
		FrameLoop.Run(180);
		Assert.True(player.GetComponent<HealthHandler>().getHealth() < 1000);
		Assert.False(kamikaze.activeSelf);
	}

	[Fact]
	public void ABossHookGrabsThePlayerAndPullsItInWhileItCannotShoot()
	{
		GameObject player = Level();
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_HOOK, initialPoolSize = 1, resourcePath = "Bosses/Hook" } });
		Resources.Load<GameObject>("Bosses/Hook").AddComponent<HookMovement>();
		// The action looks for this object, and under it the test expects an AttackButton.
		new GameObject("ActionButtons");
		GameObject boss = BossJobsTests.Boss(player, 12, Once(Asset<HookAction>("HooksCount", 1, "SpreadDistance", 20f, "SpreadDuration", 1f, "ShrinkDuration", 1f)));
		FrameLoop.Run(40);
		HookMovement hook = Object.FindObjectOfType<HookMovement>();
		// The hook is made to hit the player directly, without waiting for it to fly there.
		hook.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Button attack = GameObject.Find("AttackButton").GetComponent<Button>();
		FrameLoop.Run(20);
		// While being pulled, the player cannot attack.
		Assert.False(attack.interactable);
		FrameLoop.Run(60);
		Assert.False(hook.gameObject.activeSelf);
		Assert.True(attack.interactable);
		// Pulled from 12 to within 6 of the boss.
		Assert.InRange(Vector3.Distance(player.transform.position, boss.transform.position), 0, 6);
	}

	[Fact]
	public void ABossRunsOffThroughAPortalAndIsGoneWhileThePlayerCannotDie()
	{
		GameObject player = Level();
		new GameObject("CameraMain").AddComponent<CameraMain>();
		GameObject panel = Object.FindObjectOfType<IngameActionPanel>().gameObject;
		GameObject boss = BossJobsTests.Boss(player, 12, Once(Asset<RunOffToPortalAction>()));
		boss.AddComponent<Rigidbody>();
		// The shake is set to fire when the boss is disabled as it leaves.
		boss.AddComponent<ShakeCameraFX>().shakeOnDisable = true;
		// The expected portal spot is 7 ahead of the boss's start along z.
		Vector3 portal = boss.transform.position + new Vector3(0, 0, 7);
		FrameLoop.Run(60);
		Assert.False(panel.activeSelf);
		// While the boss runs off, the camera follows it and the action panel is hidden.
		Assert.Equal(boss.transform, Camera.main.GetComponent<CameraFollow>().player);
		// 5000 damage would kill the player, so surviving it shows the player cannot die during
		// the run.
		player.GetComponent<HealthHandler>().getHit(Vector3.zero, 5000, DamageType.TYPE_DEFAULT, boss);
		Assert.False(player.GetComponent<HealthHandler>().isDead());
		FrameLoop.Run(360);
		Assert.False(boss.activeSelf);
		// The boss ends 3 above the portal, shrunk to zero scale and inactive, and control and
		// camera return to the player.
		Assert.Equal(portal + Vector3.up * 3, boss.transform.position);
		Assert.Equal(Vector3.zero, boss.transform.localScale);
		Assert.True(panel.activeSelf);
		Assert.Equal(player.transform, Camera.main.GetComponent<CameraFollow>().player);
	}

	[Fact]
	public void AFreezingBulletThatHitsFreezesThePlayerForItsTime()
	{
		GameObject player = Level();
		BulletPools();
		Resources.Load<GameObject>("Bosses/" + PoolIds.POOLED_FREEZING_BULLET).GetComponent<FreezingBulletHandler>().FreezeEffect = new GameObject("Ice");
		LevelController level = LevelController.Instance;
		level.elementsParent.gameObject.AddComponent<Canvas>();
		// The frozen duration shown on screen needs a DurationElement with a fill image in the
		// level's element prefab.
		level.durationElementPrefab.AddComponent<DurationElement>().TimerFill = level.durationElementPrefab.AddComponent<Image>();
		new GameObject("CameraMain").AddComponent<CameraMain>();
		BossJobsTests.Boss(player, 12, Once(Asset<FreezingProjectileAction>("FreezeDuration", 1f)));
		FrameLoop.Run(3);
		// Triggering the hit by message removes any need for the bullet to reach the player.
		Object.FindObjectOfType<FreezingBulletHandler>().SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		FrameLoop.Step();
		Assert.False(player.GetComponent<TapToMove>().enabled);
		Assert.False(GameObject.Find("AttackButton").GetComponent<Button>().interactable);
		Assert.NotNull(GameObject.Find("Ice(Clone)"));
		// Freezing costs the player between 5 and 20 health.
		Assert.InRange(player.GetComponent<HealthHandler>().getHealth(), 980, 995);
		// After the one-second freeze, movement, the attack button and the ice effect are all
		// restored.
		FrameLoop.Run(60);
		Assert.True(player.GetComponent<TapToMove>().enabled);
		Assert.True(GameObject.Find("AttackButton").GetComponent<Button>().interactable);
		Assert.Null(GameObject.Find("Ice(Clone)"));
	}

	[Fact]
	public void ABossLaserBurnsThePlayerStandingInItAndStopsWhenThePlayerGetsAside()
	{
		GameObject player = Level();
		BulletPools();
		GameObject boss = BossJobsTests.Boss(player, 12, Once(Asset<LaserShotAction>()));
		boss.transform.LookAt(player.transform);
		new GameObject("LaserEnd_L").transform.SetParent(boss.transform, false);
		FrameLoop.Run(3);
		boss.SendMessage("AnimationEvent", "HotLaserShot");
		LaserHeatDamage laser = Object.FindObjectOfType<LaserHeatDamage>();
		// The trigger stay is sent once per frame for 60 frames, costing 40 health in total.
		for (int i = 0; i < 60; i++)
		{
			FrameLoop.Step();
			laser.SendMessage("OnTriggerStay", player.GetComponent<Collider>());
		}
		Assert.Equal(960, player.GetComponent<HealthHandler>().getHealth(), 0);
		// Moving the player 10 along z takes it out of the laser's line.
		player.transform.position = boss.transform.position + new Vector3(0, 0, 10);
		FrameLoop.Run(60);
		Assert.False(laser.gameObject.activeSelf);
		// The boss is told to switch off its left laser.
		Assert.True(boss.GetComponent<Animator>().GetBool("LeftLaserOff"));
	}

	[Fact]
	public void ADyingBossPlaysItsDeathAnimationAndParticlesAndStopsActing()
	{
		GameObject player = Level();
		GameObject boss = BossJobsTests.Boss(player, 12, Once(Asset<MoveToPlayerAction>("TargetDistance", 3f)));
		var corpse = new GameObject("Corpse").AddComponent<BoxCollider>();
		// The corpse collider starts disabled so the check can show that death switches it on.
		corpse.enabled = false;
		Inspector.Set(boss.AddComponent<BossFightDeathAnimationHandler>(), "AnimatorTriggerToSetOnDeath", "Die", "DeathParticlePrefab", new GameObject("Smoke"),
			"DeathParticlePrefabPosition", Vector3.up, "DeathParticlePrefabStartDelay", 0.5f, "DeathCollider", corpse);
		FrameLoop.Run(30);
		// 500 damage kills the boss.
		boss.GetComponent<HealthHandler>().getHit(Vector3.zero, 500, DamageType.TYPE_DEFAULT, player);
		Assert.True(boss.GetComponent<Animator>().GetBool("Die"));
		Assert.True(corpse.enabled);
		FrameLoop.Step();
		Vector3 fallen = boss.transform.position;
		FrameLoop.Run(40);
		// The boss stays where it fell, so the move action stops once it dies.
		Assert.Equal(fallen, boss.transform.position);
		// The smoke sits at DeathParticlePrefabPosition, one unit above the boss.
		Assert.Equal(boss.transform.position + Vector3.up, boss.transform.Find("Smoke(Clone)").position);
	}

	[Fact]
	public void SpreadBulletsTurnToHomeInOnThePlayerAfterTheirTime()
	{
		GameObject player = Level();
		BulletPools();
		// Two bullets 90 degrees apart, each flying straight for exactly one second before it
		// starts homing.
		BossJobsTests.Boss(player, 12, Once(Asset<BulletSpreadHomingShootAction>("BulletsCount", 2, "AngularSpread", 90f, "PreHomingTimeMin", 1f, "PreHomingTimeMax", 1f)));
		FrameLoop.Run(30);
		var bullets = System.Array.FindAll(Object.FindObjectsOfType<BulletHandler>(), b => b.gameObject.activeInHierarchy);
		foreach (BulletHandler bullet in bullets)
			Assert.InRange(Vector3.Angle(bullet.transform.forward, player.transform.position - bullet.transform.position), 40, 90);
		FrameLoop.Run(40);
		foreach (BulletHandler bullet in bullets)
			Assert.InRange(Vector3.Angle(bullet.transform.forward, player.transform.position - bullet.transform.position), 0, 5);
	}

	[Fact]
	public void AFrozenBossDropsItsActionAndTakesUpAnotherWhenItThaws()
	{
		GameObject player = Level();
		// With no conditions the move can be taken up again and again, so after thawing the boss
		// picks it up once more.
		var move = new BossActionContainer { BossAction = Asset<MoveToPlayerAction>("TargetDistance", 3f), ActionConditions = new List<ActionCondition>() };
		GameObject boss = BossJobsTests.Boss(player, 12, move);
		// The status handler must list STATUS_FROZEN before the effect can be applied.
		Inspector.Set(boss.AddComponent<StatusEffectHandler>(), "effects", new[] { new StatusEffect { id = StatusEffectIds.STATUS_FROZEN } });
		FrameLoop.Run(60);
		// Freezes for one second.
		boss.GetComponent<StatusEffectHandler>().applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f, 0f, player);
		FrameLoop.Run(6);
		Vector3 frozen = boss.transform.position;
		Assert.True(Vector3.Distance(frozen, player.transform.position) > 5);
		FrameLoop.Run(50);
		// The boss does not move while frozen.
		Assert.Equal(frozen, boss.transform.position);
		FrameLoop.Run(330);
		// After thawing, it moves again to within its target distance of 3, plus a margin.
		Assert.InRange(Vector3.Distance(boss.transform.position, player.transform.position), 0, 3.5f);
	}

	[Fact]
	public void ABossWalksForwardUpToThePlayerAtItsSpeedAndStopsAtItsDistance()
	{
		GameObject player = Level();
		GameObject boss = BossJobsTests.Boss(player, 10, Once(Asset<MoveForwardToPlayerAction>("TargetDistance", 4f, "speed", 4f)));
		FrameLoop.Run(60);
		// Moving is 1 while walking and 0 once stopped.
		Assert.Equal(1, boss.GetComponent<Animator>().GetFloat("Moving"));
		FrameLoop.Run(60);
		Assert.InRange(Vector3.Distance(boss.transform.position, player.transform.position), 2.5f, 4);
		Assert.Equal(0, boss.GetComponent<Animator>().GetFloat("Moving"));
		// The boss walks by itself, without a TargetChaseHandler.
		Assert.Null(boss.GetComponent<TargetChaseHandler>());
	}
}
