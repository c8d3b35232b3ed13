/*
 * Exercises special enemy components and one-shot boss actions end to end: each test builds a
 * level and player through the shared helpers of the other job tests, adds the components under
 * test to bare game objects, advances frames with FrameLoop and asserts on health, position, speed
 * or scale. Boss actions are wrapped by Once so each fires a single time. Pooled effects and
 * bullets are registered through Inspector.Add on a PoolManager, and a prefab loaded from
 * Resources gets its components added before the pool needs it. Teardown reuses the mission tests'
 * Dispose.
 */
using System.Collections.Generic;
using Game.Tests;
using UnityEngine;
using Xunit;

// The special enemies and the boss actions that the enemy and boss jobs' tests leave: summons, moves.
public class EnemyKindsTests : System.IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test and calls Dispose after it, so every test here
	/// ends with the same teardown that MissionJobsTests runs.
	/// </summary>
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>
	/// Creates an action asset of type T, sets its fields from alternating name/value pairs, and
	/// pairs it with a UsageCountCondition whose numberOfUses is 1. Passing the result to
	/// BossJobsTests.Boss gives a boss that acts once.
	/// </summary>
	static BossActionContainer Once<T>(params object[] fieldValues) where T : BossAction
	{
		var action = Inspector.Set(ScriptableObject.CreateInstance<T>(), fieldValues);
		var once = Inspector.Set(ScriptableObject.CreateInstance<UsageCountCondition>(), "numberOfUses", 1);
		return new BossActionContainer { BossAction = action, ActionConditions = new List<ActionCondition> { once } };
	}

	[Fact]
	public void ABossSummonsAHealingDroneThatHealsItUntilItDies()
	{
		GameObject player = EnemyJobsTests.Level();
		var drone = new GameObject("Drone");
		drone.AddComponent<BoxCollider>();
		Inspector.Set(drone.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 10f, "healthBarRoot", new GameObject("Bar"));
		drone.AddComponent<TargetChaseHandler>().speed = 4;
		drone.AddComponent<HealingDroneAI>().particlesTransform = new GameObject("Particles").transform;
		// The drone stays inactive as the prefab. The summoned copy is found later as the only
		// active HealingDroneAI.
		drone.SetActive(false);
		GameObject boss = BossJobsTests.Boss(player, 12, Once<SpawnHealingDroneAction>("TeleportEffect", new GameObject("Teleport"), "DronePrefab", drone));
		FrameLoop.Run(2);
		// Lowers the boss's health so the drone has something to heal. The assert after 61 more
		// frames expects it back between 45 and 50.
		boss.GetComponent<HealthHandler>().setHealth(40);
		FrameLoop.Run(61);
		HealthHandler summoned = System.Array.Find(Object.FindObjectsOfType<HealingDroneAI>(), d => d.gameObject.activeSelf).GetComponent<HealthHandler>();
		Assert.InRange(boss.GetComponent<HealthHandler>().getHealth(), 45, 50);
		// The drone must go inactive within one frame of its boss going inactive.
		boss.SetActive(false);
		FrameLoop.Step();
		Assert.False(summoned.gameObject.activeSelf);
	}

	[Fact]
	public void ASequenceRunsItsActionsInTurnAndAFasterBossRunsFaster()
	{
		GameObject player = EnemyJobsTests.Level();
		GameObject boss = BossJobsTests.Boss(player, 12);
		boss.AddComponent<LinearMovementHandler>().speed = 2;
		AIHandler ai = boss.AddComponent<SpiderAI>();
		var sequence = Once<SequentialAction>();
		((SequentialAction)sequence.BossAction).BossActionsSequence = new List<BossAction> { Inspector.Set(ScriptableObject.CreateInstance<ScaleSpeedAction>(), "Scale", 3f), Inspector.Set(ScriptableObject.CreateInstance<ScaleSizeAction>(), "Scale", 2f) };
		boss.GetComponent<BossBehaviour>().BossFightConfig.ActionContainers.Add(sequence);
		float runSpeed = ai.runAnimationSpeed;
		FrameLoop.Run(120);
		Assert.Equal(6, boss.GetComponent<MovementHandler>().speed);
		Assert.Equal(3 * runSpeed, ai.runAnimationSpeed);
		Assert.Equal(2f, boss.transform.localScale.x, 2);
	}

	[Fact]
	public void AnActionEnemyWandersNearItsSpawnSlowlyAndRetreatsFromThePlayerComingClose()
	{
		GameObject player = EnemyJobsTests.Level();
		var enemy = new GameObject("Soldier");
		Vector3 spawn = enemy.transform.position = player.transform.position + new Vector3(20, 0, 0);
		enemy.AddComponent<BoxCollider>();
		enemy.AddComponent<Animator>();
		var agent = enemy.AddComponent<UnityEngine.AI.NavMeshAgent>();
		agent.speed = 6;
		Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		enemy.AddComponent<AIAttackHandler>();
		enemy.AddComponent<WanderingAIAction>();
		// A zero delay lets a retreat start as soon as the player comes close.
		enemy.AddComponent<RetreatAIAction>().delayBetweenRetreats = 0;
		enemy.AddComponent<AIController>();
		FrameLoop.Run(300);
		// The agent was given speed 6, so the assert expects wandering to have slowed it to 2. It
		// must also have moved at least 0.1 from its spawn, but no more than 8.
		Assert.Equal(2, agent.speed, 1);
		Assert.InRange(Vector3.Distance(enemy.transform.position, spawn), 0.1f, 8);
		// Puts the player 2 units from the enemy. Within 30 frames the agent must be back at speed
		// 6, and within 90 more it must be over 5 units away.
		player.transform.position = enemy.transform.position + new Vector3(2, 0, 0);
		FrameLoop.Run(30);
		Assert.Equal(6, agent.speed, 1);
		FrameLoop.Run(90);
		Assert.True(Vector3.Distance(enemy.transform.position, player.transform.position) > 5);
	}

	[Fact]
	public void ARangedActionEnemyStopsInRangeAndFiresAFanOfBulletsThatHurtThePlayer()
	{
		GameObject player = EnemyJobsTests.Level();
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_SMALL_BULLET, initialPoolSize = 3, resourcePath = "Enemies/SmallBullet" } });
		EnemyJobsTests.Bullet("Enemies/SmallBullet");
		var enemy = new GameObject("Shooter");
		enemy.transform.position = player.transform.position + new Vector3(15, 0, 0);
		enemy.AddComponent<BoxCollider>();
		enemy.AddComponent<Animator>();
		enemy.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 6;
		Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		Inspector.Set(enemy.AddComponent<AIAttackHandler>(), "attackType", AIAttackHandler.AttackType.RANGED, "rangedDamage", 8f, "bulletPoolId", PoolIds.POOLED_SMALL_BULLET,
			"bulletSpawnPoint", enemy.transform, "numberOfBullets", 3, "bulletsSpreadAngle", 30f);
		enemy.AddComponent<ChaseAIAction>();
		enemy.AddComponent<AttackAIAction>();
		enemy.AddComponent<AIController>();
		// One frame passes before the enemy is hit by the player, 15 units away. The next 150
		// frames must leave it attacking, 5 to 7 units from the player.
		FrameLoop.Step();
		enemy.GetComponent<HealthHandler>().getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Run(150);
		Assert.True(enemy.GetComponent<AIAttackHandler>().IsAttacking());
		Assert.InRange(Vector3.Distance(enemy.transform.position, player.transform.position), 5, 7);
		// The attack is started by sending the message directly, and then 10 frames pass for the
		// bullets to leave the spawn point.
		enemy.SendMessage("AttackStartEvent");
		FrameLoop.Run(10);
		// Only active bullets count. The pool holds 3, and all 3 must have been fired.
		BulletHandler[] bullets = System.Array.FindAll(Object.FindObjectsOfType<BulletHandler>(), b => b.gameObject.activeInHierarchy);
		Assert.Equal(3, bullets.Length);
		// Each bullet's signed angle about the up axis is measured from the enemy-to-player line.
		// The angles are sorted and rounded so their order and small errors do not matter.
		var angles = System.Array.ConvertAll(bullets, b => Vector3.SignedAngle(player.transform.position - enemy.transform.position, b.transform.position - enemy.transform.position, Vector3.up));
		System.Array.Sort(angles);
		Assert.Equal(new[] { -15f, 0f, 15f }, System.Array.ConvertAll(angles, a => (float)System.Math.Round(a)));
		// Delivers one bullet's trigger hit by hand, with the player's collider.
		bullets[0].SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Assert.Equal(984, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AChaserKeepsBetweenItsDistancesFromItsTargetComingCloserOrBackingOff()
	{
		GameObject player = EnemyJobsTests.Level();
		var chaser = new GameObject("Chaser");
		chaser.transform.position = player.transform.position + new Vector3(10, 0, 0);
		chaser.AddComponent<BoxCollider>();
		// With minDistance 3 and maxDistance 5, a chaser starting 10 away should settle between
		// 4.5 and 5. Once the player is moved to 1 away, it should back off to between 3 and 3.5.
		var chase = Inspector.Set(chaser.AddComponent<TargetChaseHandler>(), "speed", 4f, "maxAngleDelta", 720f, "minDistance", 3f, "maxDistance", 5f);
		// Lets the handler's first frame pass before the target is given to it.
		FrameLoop.Step();
		chase.setTarget(player);
		FrameLoop.Run(120);
		Assert.InRange(Vector3.Distance(chaser.transform.position, player.transform.position), 4.5f, 5);
		player.transform.position = chaser.transform.position + new Vector3(-1, 0, 0);
		FrameLoop.Run(90);
		Assert.InRange(Vector3.Distance(chaser.transform.position, player.transform.position), 3, 3.5f);
	}

	[Fact]
	public void ARandomlyMovingEnemyRoamsAboutItsStartWithoutStraying()
	{
		GameObject player = EnemyJobsTests.Level();
		var enemy = new GameObject("Roamer");
		Vector3 start = enemy.transform.position = player.transform.position + new Vector3(20, 0, 0);
		enemy.AddComponent<BoxCollider>();
		Inspector.Set(enemy.AddComponent<TargetChaseHandler>(), "speed", 4f, "maxAngleDelta", 720f);
		enemy.AddComponent<RandomMovement>();
		var visited = new List<Vector3>();
		// Samples the position every 30 frames, ten times. More than five samples must be over 0.5
		// from the start, and every sample must stay within 6.
		for (int i = 0; i < 10; i++)
		{
			FrameLoop.Run(30);
			visited.Add(enemy.transform.position);
		}
		Assert.True(visited.FindAll(p => Vector3.Distance(p, start) > 0.5f).Count > 5);
		Assert.All(visited, p => Assert.True(Vector3.Distance(p, start) < 6));
	}

	[Fact]
	public void ABossBreathesFireOnThePlayerInItsConeForItsDuration()
	{
		GameObject player = EnemyJobsTests.Level();
		var flames = new GameObject("Flames");
		flames.AddComponent<ParticleSystem>();
		// The same flames object serves as all three prefab fields. With DamagePerSecond 60 and
		// Duration 1, the player, 1000 at the start, should lose about 60, so the assert allows
		// 935 to 945.
		GameObject boss = BossJobsTests.Boss(player, 4, Once<ConeBreathAction>("Duration", 1f, "DamagePerSecond", 60f, "FlameParticlesDesertPrefab", flames, "FlameParticlesJunglePrefab", flames, "FlameParticlesArcticPrefab", flames));
		// The boss faces the player so the player falls inside the cone.
		boss.transform.LookAt(player.transform);
		FrameLoop.Run(90);
		Assert.InRange(player.GetComponent<HealthHandler>().getHealth(), 935, 945);
		// No cloned flames object may remain after the breath ends.
		Assert.Null(GameObject.Find("Flames(Clone)"));
	}

	[Fact]
	public void ABossGetsTiredShowingItsDizzinessForItsTimeThenGoesOn()
	{
		GameObject player = EnemyJobsTests.Level();
		BossActionContainer next = Once<ScaleSizeAction>("Scale", 2f);
		// The scale action waits behind GetTiredAction. After 90 frames the dizzy effect must be
		// showing and the scale still 1. After 180 the effect must be inactive, and after 240 the
		// scale must be 2.
		next.Frequency = 0.0001f;
		GameObject boss = BossJobsTests.Boss(player, 12, Once<GetTiredAction>("TimeSeconds", 2f), next);
		new GameObject("Spine4").transform.parent = boss.transform;
		FrameLoop.Run(90);
		GameObject dizzy = GameObject.Find("ConfusedBossEffect(Clone)");
		Assert.True(dizzy.activeSelf);
		Assert.Equal(Vector3.one, boss.transform.localScale);
		FrameLoop.Run(90);
		Assert.False(dizzy.activeSelf);
		FrameLoop.Run(60);
		Assert.Equal(2f, boss.transform.localScale.x, 2);
	}

	[Fact]
	public void ABossStompSendsOutAGrowingShockWaveThatHitsThePlayer()
	{
		GameObject player = EnemyJobsTests.Level();
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_SHOCK_WAVE, initialPoolSize = 1, resourcePath = "Bosses/ShockWave" } });
		// The component is added to the loaded prefab asset, so the pooled copy made from it
		// carries a ShockWave.
		Resources.Load<GameObject>("Bosses/ShockWave").AddComponent<ShockWave>();
		GameObject boss = BossJobsTests.Boss(player, 12, Once<ShockWaveAction>("Dmg", 12f, "Radius", 10f, "Time", 1f));
		FrameLoop.Run(2);
		// Fires the boss's animation event by hand. The wave must appear at the boss's position.
		boss.SendMessage("AnimationEvent", "ShockWave");
		ShockWave wave = Object.FindObjectOfType<ShockWave>();
		Assert.Equal(boss.transform.position, wave.transform.position);
		FrameLoop.Run(30);
		// With Radius 10 and Time 1, after 30 frames the wave is expected to have grown to a scale
		// between 3 and 7.
		Assert.InRange(wave.transform.localScale.x, 3, 7);
		wave.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		// Dmg 12 from 1000 leaves 988.
		Assert.Equal(988, player.GetComponent<HealthHandler>().getHealth());
		FrameLoop.Run(40);
		// Unity's overloaded equality reports a destroyed object as null, so the wave must be gone
		// within 70 frames of the stomp.
		Assert.True(wave == null);
	}

	[Fact]
	public void AToxicEnemysAuraPoisonsThePlayerNearItAndBlowsUpWhenItDies()
	{
		GameObject player = EnemyJobsTests.Level();
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_TOXIC_AURA, initialPoolSize = 1, resourcePath = "Effects/ToxicAura" } });
		GameObject prefab = Resources.Load<GameObject>("Effects/ToxicAura");
		prefab.AddComponent<ParticleSystem>();
		// An aura duration of 1 is what lets the aura go inactive within the 90 frames after the
		// enemy's death.
		prefab.AddComponent<ToxicAuraHandler>().auraDurationTime = 1;
		var enemy = new GameObject("Toxic");
		enemy.transform.position = player.transform.position + Vector3.right;
		Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		enemy.AddComponent<ToxicAuraSpawner>();
		HealthHandler health = player.GetComponent<HealthHandler>();
		// After 61 frames the aura must sit on the enemy, 1 unit from the player, and have cost
		// the player 5 to 15 health.
		FrameLoop.Run(61);
		ToxicAuraHandler aura = Object.FindObjectOfType<ToxicAuraHandler>();
		Assert.Equal(enemy.transform.position, aura.transform.position);
		float poisoned = health.getHealth();
		Assert.InRange(poisoned, 985, 995);
		enemy.GetComponent<HealthHandler>().kill();
		// Killing the enemy must take exactly 25 more health at once, in the same frame.
		Assert.Equal(poisoned - 25, health.getHealth());
		FrameLoop.Run(90);
		Assert.False(aura.gameObject.activeSelf);
	}

	[Fact]
	public void AGorillaRunsSlowerForAPlayerWhoHasNotCompletedALevel()
	{
		// The melee weapon spec stands for the player's loadout. The assert expects the gorilla's
		// run animation speed, set to 2, to be down to 1 and its movement speed to be 3.
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		GorillaAI gorilla = EnemyJobsTests.Enemy<GorillaAI>(player, 10);
		gorilla.runAnimationSpeed = 2;
		FrameLoop.Run(60);
		Assert.Equal(3, gorilla.GetComponent<MovementHandler>().speed);
		Assert.Equal(1, gorilla.runAnimationSpeed);
	}

	[Fact]
	public void APlantLetsGoOfATargetOutOfItsReachAndHitsOneWithinIt()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 2 });
		PlantAI plant = EnemyJobsTests.Enemy<PlantAI>(player, 6);
		// A speed of 0 keeps the plant in place, 6 from the player, so only the player's position
		// decides whether it is in reach.
		plant.GetComponent<MovementHandler>().speed = 0;
		FrameLoop.Run(120);
		Assert.Null(plant.GetComponent<AttackHandler>().getTarget());
		Assert.Equal(1000, player.GetComponent<HealthHandler>().getHealth());
		// Moving the player to 1 unit away brings it within reach, and its health must drop below
		// 1000 within 120 frames.
		player.transform.position = plant.transform.position + Vector3.right;
		FrameLoop.Run(120);
		Assert.True(player.GetComponent<HealthHandler>().getHealth() < 1000);
	}

	[Fact]
	public void AScientistNeitherGoesForThePlayerNorStrikesBackWhenShot()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		ScientistAI scientist = EnemyJobsTests.Enemy<ScientistAI>(player, 3);
		Vector3 start = scientist.transform.position;
		FrameLoop.Run(30);
		// The scientist is hit by the player. For the next 120 frames it must stay exactly where
		// it started, with no target, and leave the player's health at 1000.
		scientist.GetComponent<HealthHandler>().getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Run(120);
		Assert.Equal(start, scientist.transform.position);
		Assert.Null(scientist.GetComponent<AttackHandler>().getTarget());
		Assert.Equal(1000, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void ALavaGolemStopsToHurlLavaAtThePlayerAtRange()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 },
			new WeaponSpecs { id = WeaponIds.SHOTGUN, damage = 20, projectileSpeed = 10, resourcePath = "Enemies/Lava", initialPoolSize = 1 });
		EnemyJobsTests.Bullet("Enemies/Lava");
		LavaGolemAI golem = EnemyJobsTests.Enemy<LavaGolemAI>(player, 8);
		var attack = new AnimationClip { name = "LavaAttack" };
		golem.gameObject.AddComponent<Animation>().AddClip(attack, attack.name);
		Inspector.Set(golem, "lavaAttackWeaponId", WeaponIds.SHOTGUN, "lavaAttackAnimation", attack, "lavaAttackSpawn", golem.transform, "meleeAttackFx", new GameObject("Fx"), "lavaAttackDelay", 0.5f);
		// After 75 frames the golem must have stopped, and its position must not change over the
		// next 40.
		FrameLoop.Run(75);
		Vector3 stopped = golem.transform.position;
		FrameLoop.Run(40);
		Assert.Equal(stopped, golem.transform.position);
		BulletHandler lava = System.Array.Find(Object.FindObjectsOfType<BulletHandler>(), b => b.gameObject.activeInHierarchy);
		// Measures the active lava's distance to the player. Five frames later it must be closer,
		// showing that it flies toward the player.
		float flown = Vector3.Distance(lava.transform.position, player.transform.position);
		FrameLoop.Run(5);
		Assert.True(Vector3.Distance(lava.transform.position, player.transform.position) < flown);
		lava.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Assert.Equal(980, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AFrogGrabsThePlayerWithItsTonguePullsItInAndBitesIt()
	{
		GameObject player = EnemyJobsTests.Level();
		GameObject frog = BossJobsTests.Boss(player, 8, Once<FrogBiteAttackAction>("DamageBite", 30f, "DamageTongue", 10f));
		frog.transform.LookAt(player.transform);
		var tongue = new GameObject("Tongue");
		tongue.transform.SetParent(frog.transform, false);
		// The tongue bone sits 2 units in front of the frog, which faces the player.
		tongue.transform.localPosition = new Vector3(0, 0, 2);
		frog.AddComponent<FrogTongueHandler>().TongueBone = tongue.transform;
		FrameLoop.Run(180);
		// DamageBite 30 plus DamageTongue 10 takes 40 from 1000, and the frog must end within 3
		// units of the player.
		Assert.Equal(960, player.GetComponent<HealthHandler>().getHealth());
		Assert.True(Vector3.Distance(frog.transform.position, player.transform.position) < 3);
	}

	[Fact]
	public void AFrogLeapsOntoThePlayerAndItsStompHitsAndPushesIt()
	{
		GameObject player = EnemyJobsTests.Level();
		GameObject frog = BossJobsTests.Boss(player, 10, Once<FrogStompAction>("Damage", 50f, "JumpTime", 1f));
		frog.transform.LookAt(player.transform);
		Vector3 before = player.transform.position;
		FrameLoop.Run(30);
		// JumpTime is 1. Thirty frames in, the frog must be more than 5 units up.
		Assert.True(frog.transform.position.y > 5);
		FrameLoop.Run(60);
		// After 90 frames the frog must stand exactly where the player was. The player must be at
		// 950 after Damage 50 and have been pushed 2 units from that spot.
		Assert.Equal(before, frog.transform.position);
		Assert.Equal(950, player.GetComponent<HealthHandler>().getHealth());
		Assert.Equal(2, Vector3.Distance(before, player.transform.position), 2);
	}
}
