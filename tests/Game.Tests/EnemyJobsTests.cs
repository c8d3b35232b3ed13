/*
 * Builds running levels through the MissionJobsTests helpers and checks how enemies behave in
 * them. Level starts a game with enemy damage doubled and returns a friendly player with 1000
 * health. Enemy, Bait, Bullet and Zombies then add the components that prefabs and configs would
 * carry. The tests run the frame loop and check targets, positions, health, spawn counts and kill
 * counts. Zombies reads GameData's campaign, so it needs Level (or StartGame) to have run first.
 * Dispose hands cleanup to MissionJobsTests.
 */
using System.Linq;
using Game.Tests;
using UnityEngine;
using Xunit;

// The enemy jobs: enemy AI of the handler kind and the action kind, spawning.
public class EnemyJobsTests : System.IDisposable
{
	/// <summary>
	/// Reuses MissionJobsTests' cleanup by disposing a fresh instance of it.
	/// </summary>
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>A level under way, its player a friendly target, LevelInfo registering who is in it, and the weapons' specs.</summary>
	internal static GameObject Level(params WeaponSpecs[] weapons)
	{
		MissionJobsTests.StartGame(0);
		// A constant curve of 2, so the action enemy's 25 melee damage costs the player 50 (1000 →
		// 950).
		GameData.Instance.getCampaign().EasyModeMultipliers.EnemyDamageMultiplier = new AnimationCurve(new Keyframe(0, 2));
		Inspector.Add<LevelInfo>("LevelInfo");
		Inspector.Add<WeaponConfig>("Weapons", "specs", weapons);
		// The level's only objective is to kill 100 enemies.
		GameObject player = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 100) }).player;
		BoxCollider box = player.GetComponent<BoxCollider>(); // these tests' player: a unit box at its feet
		box.center = Vector3.zero;
		box.size = Vector3.one;
		// The player is friendly so that hostile enemies can target it. Its 1000 health is the
		// base for the 990, 950 and 700 checked below.
		player.GetComponent<HealthHandler>().type = HealthType.TYPE_FRIENDLY;
		player.GetComponent<HealthHandler>().setMaxHealth(1000);
		LevelInfo.Instance.register(player);
		return player;
	}

	/// <summary>An enemy as its prefab holds it: the AI, its health, a melee attack and a movement toward its target.</summary>
	internal static T Enemy<T>(GameObject player, float distance, float health = 50) where T : AIHandler
	{
		var enemy = new GameObject(typeof(T).Name);
		// The enemy is placed distance units along x from the player.
		enemy.transform.position = player.transform.position + new Vector3(distance, 0, 0);
		enemy.AddComponent<BoxCollider>();
		Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", health);
		enemy.AddComponent<MeleeHandler>().damageBase = 1;
		enemy.AddComponent<LinearMovementHandler>().speed = 6;
		return enemy.AddComponent<T>();
	}

	/// <summary>An enemy's bullet prefab: it flies to its target and hurts the friendly side that it touches.</summary>
	internal static void Bullet(string path)
	{
		// Resources.Load returns the prefab asset itself, so the components added here are on
		// every bullet cloned from this path afterwards.
		GameObject prefab = Resources.Load<GameObject>(path);
		prefab.AddComponent<BoxCollider>();
		prefab.AddComponent<LinearMovementHandler>();
		prefab.AddComponent<BulletHandler>().type = HealthType.TYPE_HOSTILE;
	}

	/// <summary>A friendly unit that the level registers, with its target priorities.</summary>
	static GameObject Bait(Vector3 position, int priority, int attackerPriority = 0)
	{
		var bait = new GameObject("Bait");
		bait.transform.position = position;
		bait.AddComponent<BoxCollider>();
		Inspector.Set(bait.AddComponent<HealthHandler>(), "type", HealthType.TYPE_FRIENDLY, "healthBase", 100f);
		// defaultPriority and attackerPriority are the two numbers the AI weighs when it picks a
		// target.
		Inspector.Set(bait.AddComponent<AttackTarget>(), "defaultPriority", priority, "attackerPriority", attackerPriority);
		return bait;
	}

	[Fact]
	public void AnEnemyGoesForTheTargetOfHighestPriorityOverTheNearerPlayer()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		SpiderAI spider = Enemy<SpiderAI>(player, 10);
		// The bait is 22 units away against the player's 10, but its priority of 20 draws the
		// spider past the player. The player stays at 1000.
		GameObject bait = Bait(spider.transform.position + new Vector3(12, 0, 0), 20);
		FrameLoop.Run(180);
		Assert.True(Vector3.Distance(spider.transform.position, bait.transform.position) < 2);
		Assert.True(bait.GetComponent<HealthHandler>().getHealth() < 100);
		Assert.Equal(1000, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AnEnemyTurnsWithItsNearAlliesOnAnAttackerOfHigherPriorityAndLeavesThePlayerForABetterTarget()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		SpiderAI spider = Enemy<SpiderAI>(player, 10), near = Enemy<SpiderAI>(player, 10), far = Enemy<SpiderAI>(player, 16);
		// The shooter has a default priority of −1 and an attacker priority of 50. Hitting the
		// spider with it as the source makes the spider, and near at the same spot, turn on it.
		// far, 6 units further off, stays on the player.
		GameObject shooter = Bait(spider.transform.position + new Vector3(0, 0, 6), -1, 50);
		FrameLoop.Run(40);
		spider.GetComponent<HealthHandler>().getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, shooter);
		Assert.Same(shooter, spider.GetComponent<AttackHandler>().getTarget());
		Assert.Same(shooter, near.GetComponent<AttackHandler>().getTarget());
		Assert.Same(player, far.GetComponent<AttackHandler>().getTarget());
		FrameLoop.Run(90);
		Assert.True(shooter.GetComponent<HealthHandler>().getHealth() < 100);

		// an enemy hitting the player (no priority) looks on for a target of priority, and goes back when that one dies
		far.transform.position = player.transform.position + new Vector3(0.5f, 0, 0);
		FrameLoop.Run(30);
		// A priority-20 bait 3 units from far, which is already hitting the player.
		GameObject bait = Bait(far.transform.position + new Vector3(3, 0, 0), 20);
		FrameLoop.Run(60);
		Assert.Same(bait, far.GetComponent<AttackHandler>().getTarget());
		bait.GetComponent<HealthHandler>().kill();
		FrameLoop.Run(60);
		Assert.Same(player, far.GetComponent<AttackHandler>().getTarget());
	}

	[Fact]
	public void AnEnemyShowsItsSpawnEffectAndWaitsOutItsSpawnAnimationAndOneFallenOutOfTheWorldDies()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		// A one-object pool for the spawn dust.
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_GROUND_EXPLOSION, initialPoolSize = 1, resourcePath = "Effects/SpawnDust" } });
		Zombies();
		SpiderAI spider = Enemy<SpiderAI>(player, 10);
		spider.enemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN;
		spider.spawn = new AnimationClip { name = "Spawn" };
		spider.spawnEffect = PoolIds.POOLED_GROUND_EXPLOSION;
		spider.gameObject.AddComponent<Animation>().AddClip(spider.spawn, "Spawn");
		Vector3 start = spider.transform.position;
		FrameLoop.Run(50);
		// After 50 frames the spider has not moved while its spawn animation plays, and the dust
		// sits where it spawned. By 80 frames it has started moving.
		Assert.Equal(start, spider.transform.position);
		Assert.Equal(start, GameObject.Find("SpawnDust(Clone)").transform.position);
		FrameLoop.Run(30);
		Assert.NotEqual(start, spider.transform.position);
		spider.transform.position = new Vector3(0, -2000, 0);
		FrameLoop.Run(2);
		// Below −2000 the enemy is turned off and counted as one kill for its enemyId.
		Assert.False(spider.gameObject.activeSelf);
		Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_ZOMBIE_PLAIN));
	}

	[Fact]
	public void AnExploderSpiderBlowsUpOnReachingThePlayer()
	{
		// firerate 100 and range 0.
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 100, range = 0 });
		ExploderSpiderAI spider = Enemy<ExploderSpiderAI>(player, 5);
		Inspector.Set(spider, "explosionDmg", 300, "DoTAreaPrefab", new GameObject("DoTArea"), "ExplosionPrefab", new GameObject("Explosion"));
		FrameLoop.Run(150);
		Assert.True(spider.GetComponent<HealthHandler>().isDead());
		// The explosion's 300 damage takes the player from 1000 to 700. The spider is dead and the
		// Explosion prefab has been cloned.
		Assert.Equal(700, player.GetComponent<HealthHandler>().getHealth());
		Assert.NotNull(GameObject.Find("Explosion(Clone)"));
	}

	[Fact]
	public void AnActionEnemyChasesItsAttackerAndHitsItWhenItsAttackLands()
	{
		GameObject player = Level();
		var enemy = new GameObject("Zombie");
		enemy.transform.position = player.transform.position + new Vector3(10, 0, 0);
		enemy.AddComponent<BoxCollider>();
		enemy.AddComponent<Animator>();
		enemy.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 6;
		HealthHandler health = Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		Inspector.Set(enemy.AddComponent<AIAttackHandler>(), "meleeDamage", 25f);
		enemy.AddComponent<ChaseAIAction>();
		enemy.AddComponent<AttackAIAction>();
		enemy.AddComponent<AIController>();
		FrameLoop.Step();
		// Hitting the enemy with the player as the source gives it its attacker. The chase action
		// then brings it within 2 units.
		health.getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Run(150);
		Assert.True(Vector3.Distance(enemy.transform.position, player.transform.position) < 2);
		Assert.True(enemy.GetComponent<AIAttackHandler>().IsAttacking());
		// AttackStartEvent is the message that lands the hit. 25 melee damage, doubled, takes the
		// player to 950.
		enemy.SendMessage("AttackStartEvent");
		Assert.Equal(950, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AMechKilledOutsideTheBaseDropsItsPilotWhoCountsAsSpawned()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_MECH_PILOT, resourcePath = "Enemies/Pilot" } });
		Zombies();
		PilotedMechAI mech = Enemy<PilotedMechAI>(player, 10);
		mech.enemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN;
		mech.GetComponent<HealthHandler>().useGenericDeath = false;
		FrameLoop.Run(30);
		int spawned = GameData.Instance.GetSessionEnemySpawnCount();
		// 50 damage equals the mech's health. With generic death off, it drops a Pilot at its own
		// position and the session spawn count rises by 1.
		mech.GetComponent<HealthHandler>().getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Step();
		Assert.False(mech.gameObject.activeSelf);
		Assert.Equal(mech.transform.position, GameObject.Find("Pilot(Clone)").transform.position);
		Assert.Equal(spawned + 1, GameData.Instance.GetSessionEnemySpawnCount());
	}

	[Fact]
	public void ABigMechStopsToAimItsLaserAtWhereThePlayerStoodAndBlowsUpThatSpot()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.SHOTGUN, damage = 10, firerate = 1, range = 4, projectileSpeed = 10, clipSize = -1, resourcePath = "Enemies/MechBullet" });
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_SCALEABLE_EXPLOSION, initialPoolSize = 1, resourcePath = "Effects/LaserExplosion" } });
		var mech = new GameObject("BigMech");
		mech.transform.position = player.transform.position + new Vector3(12, 0, 0);
		mech.AddComponent<BoxCollider>();
		Inspector.Set(mech.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		Inspector.Set(mech.AddComponent<ShootingHandler>(), "weaponId", WeaponIds.SHOTGUN, "rotatedTransform", mech.transform, "bulletSpawn", mech.transform);
		mech.AddComponent<LinearMovementHandler>().speed = 6;
		var lines = new[] { new GameObject("Laser").AddComponent<LineRenderer>(), new GameObject("Circle").AddComponent<LineRenderer>() };
		Inspector.Set(mech.AddComponent<BigMechAI>(), "laserAttackCooldown", 1.2f, "laserAttackDelay", 1f, "laserExplosion", PoolIds.POOLED_SCALEABLE_EXPLOSION, "primaryLineRenderer", lines[0], "secondaryLineRenderer", lines[1], "secondaryLinePoints", 8);
		// The spot is where the player stood when the laser was aimed. The player then moves 5
		// along z, but the mech stays stopped and the explosion still lands on the old spot.
		Vector3 spot = player.transform.position;
		FrameLoop.Run(80);
		Vector3 stopped = mech.transform.position;
		Assert.True(lines[0].enabled);
		player.transform.position += new Vector3(0, 0, 5);
		FrameLoop.Run(30);
		Assert.Equal(stopped, mech.transform.position);
		FrameLoop.Run(30);
		Assert.Equal(spot, GameObject.Find("LaserExplosion(Clone)").transform.position);
		Assert.False(lines[0].enabled);
	}

	[Fact]
	public void ASpiderShooterStopsAtItsRangeAndShootsBulletsThatHurtThePlayer()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.SHOTGUN, damage = 10, firerate = 0.5f, range = 4, projectileSpeed = 10, clipSize = -1, nrOfBullets = 1, initialPoolSize = 1, resourcePath = "Enemies/SpiderBullet" });
		Bullet("Enemies/SpiderBullet");
		player.AddComponent<AttackTarget>().defaultPriority = 1;
		var spider = new GameObject("SpiderShooter");
		spider.transform.position = player.transform.position + new Vector3(12, 0, 0);
		spider.AddComponent<BoxCollider>();
		Inspector.Set(spider.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		Inspector.Set(spider.AddComponent<ShootingHandler>(), "weaponId", WeaponIds.SHOTGUN, "damageBase", 1f, "rotatedTransform", spider.transform, "keepRotated", true, "maxAngleDelta", -1f);
		spider.AddComponent<LinearMovementHandler>().speed = 6;
		spider.AddComponent<SpiderShooterAI>();
		FrameLoop.Run(150);
		// The shooter stops between 4 and 5 units from the player, just beyond its range of 4.
		Assert.InRange(Vector3.Distance(spider.transform.position, player.transform.position), 4, 5);
		// The bullet nearest the shooter is the one just fired. One more Step must bring it closer
		// to the player.
		BulletHandler bullet = System.Linq.Enumerable.First(System.Linq.Enumerable.OrderBy(Object.FindObjectsOfType<BulletHandler>(), b => Vector3.Distance(b.transform.position, spider.transform.position)));
		float flown = Vector3.Distance(bullet.transform.position, player.transform.position);
		FrameLoop.Step();
		Assert.True(Vector3.Distance(bullet.transform.position, player.transform.position) < flown);
		// Sending OnTriggerEnter with the player's collider stands in for the touch. It costs the
		// player 10 health (1000 → 990).
		bullet.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		Assert.Equal(990, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AScoutShotAtRaisesTheAlarmAndTurnsHostileAndTougher()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		ScoutAI scout = Enemy<ScoutAI>(player, 20, 100);
		Inspector.Set(scout, "scoutTimeSeconds", 1f, "healthIncreaseModifier", 2f, "scoutIndicator", new GameObject("Indicator"), "scoutIndicatorFill", new GameObject("Fill").AddComponent<UnityEngine.UI.Image>());
		FrameLoop.Run(2);
		HealthHandler health = scout.GetComponent<HealthHandler>();
		// The scout starts neutral. A hit shows its indicator, and once its 1 second has run out
		// it turns hostile with its 100 health doubled to 200.
		Assert.Equal(HealthType.TYPE_NEUTRAL, health.type);
		health.getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Run(30);
		Assert.True(scout.scoutIndicator.activeSelf);
		Assert.Equal(HealthType.TYPE_NEUTRAL, health.type);
		FrameLoop.Run(40);
		Assert.False(scout.scoutIndicator.activeSelf);
		Assert.Equal(HealthType.TYPE_HOSTILE, health.type);
		Assert.Equal(200, health.getMaxHealth());
	}

	/// <summary>The enemies' specs and the zombie's prefab (its health, its collider, its model), the mission's weights for the spawners.</summary>
	internal static void Zombies()
	{
		// One enemy kind, the plain zombie, loaded from Enemies/Zombie.
		Inspector.Add<EnemyConfig>("Enemies", "specs", new[] { new EnemySpecs { id = EnemyIds.ENEMY_ZOMBIE_PLAIN, resourcePath = "Enemies/Zombie", xp = 7 } });
		GameObject prefab = Resources.Load<GameObject>("Enemies/Zombie");
		prefab.AddComponent<BoxCollider>().size = new Vector3(0.5f, 2f, 0.5f);
		prefab.AddComponent<MeshRenderer>();
		Inspector.Set(prefab.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		Mission mission = GameData.Instance.GetCurrentMission(); // none yet when the zombies are in before the level
		if (mission != null)
			mission.EasyModeWeights = new[] { new WeightedEnemy { EnemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN, Weight = 1 } };
		MultipliersData multipliers = GameData.Instance.getCampaign().EasyModeMultipliers;
		// Every multiplier curve is a flat 1, so counts, health and experience stay as configured.
		// Elites get 10 times health: 50 × 10 = 500, as checked at the end.
		multipliers.MaximumEnemyCountMultiplier = multipliers.EnemiesPerWaveCountMultiplier = multipliers.EnemiesWaveIntervalMultiplier = multipliers.EnemyHealthMultiplier = multipliers.EnemyExpMultiplier = new AnimationCurve(new Keyframe(0, 1));
		multipliers.EliteEnemyHealthMultiplier = new AnimationCurve(new Keyframe(0, 10));
		FrameLoop.Step();
	}

	[Fact]
	public void ASpawnerSendsItsWaveAroundItAndKillsAreRecorded()
	{
		GameObject player = Level();
		Zombies();
		// Waves of 2 every second, capped at 3 enemies. After 240 frames exactly 3 are active,
		// each 0.3 to 1.4 units from the spawner.
		var spawner = Inspector.Add<ObjectiveEnemySpawner>("Spawner", "spawnerSettings", new EnemySpawnerSettings { MaxEnemiesCount = 3, EnemiesPerWaveCount = 2, WaveInterval = 1 });
		spawner.transform.position = player.transform.position + new Vector3(5, 0, 0);
		FrameLoop.Step();
		spawner.SetSpawnerActive(true);
		FrameLoop.Run(240);
		var zombies = System.Array.FindAll(Object.FindObjectsOfType<HealthHandler>(), h => h.name.StartsWith("Zombie") && h.gameObject.activeSelf);
		Assert.Equal(3, zombies.Length);
		Assert.All(zombies, z => Assert.InRange(Vector3.Distance(z.transform.position, spawner.transform.position), 0.3f, 1.4f));
		zombies[0].kill();
		FrameLoop.Step();
		// One kill counts once in the session total and once for the plain zombie.
		Assert.Equal(1, GameData.Instance.getSessionKillCount());
		Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_ZOMBIE_PLAIN));
	}

	/// <summary>A horde spawner of zombies on the level's ground, away from the player, started as the scene's event starts it.</summary>
	static HordeEnemySpawner Horde(params object[] fieldValues)
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		CombatJobsTests.Ground(player);
		Zombies();
		GameObject prefab = Resources.Load<GameObject>("Enemies/Zombie");
		// The zombie prefab gets a melee attack and an AI with the plain zombie's id.
		prefab.AddComponent<MeleeHandler>();
		prefab.AddComponent<SpiderAI>().enemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN;
		var horde = Inspector.Add<HordeEnemySpawner>("Horde", "enemiesSpawnTable", new System.Collections.Generic.List<EnemySpawnConfig> { new EnemySpawnConfig { enemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN, weight = 1 } });
		// Each test's name/value pairs override the horde's fields.
		Inspector.Set(horde, fieldValues);
		horde.transform.position = player.transform.position + new Vector3(20, 0, 0);
		FrameLoop.Step();
		// Started after a Step, so the horde has already run its own start.
		horde.startSpawner();
		return horde;
	}

	static HealthHandler[] ActiveZombies()
	{
		// Counts only active objects whose name starts with Zombie, so killed ones that have been
		// turned off drop out.
		return System.Array.FindAll(Object.FindObjectsOfType<HealthHandler>(), h => h.name.StartsWith("Zombie") && h.gameObject.activeSelf);
	}

	[Fact]
	public void AHordeSpawnerSendsItsWavesOnTheGroundAroundItWithAnEliteInTheLast()
	{
		HordeEnemySpawner horde = Horde("numberOfWaves", 2, "waveInterval", 2f, "healthMultiplier", 2f, "spawnElite", true);
		FrameLoop.Run(300);
		HealthHandler[] zombies = ActiveZombies();
		// Two waves give 6 zombies, 2.9 to 9 units from the horde, and exactly one of them is an
		// elite. The others have 50 × 2 = 100 health. One kill out of 6 gives a kill progress of
		// 1/6.
		Assert.Equal(6, zombies.Length);
		Assert.All(zombies, z => Assert.InRange(Vector3.Distance(z.transform.position, horde.transform.position), 2.9f, 9));
		Assert.Single(zombies, z => z.GetComponent<EliteEnemyHandler>() != null);
		Assert.Equal(100, System.Array.Find(zombies, z => z.GetComponent<EliteEnemyHandler>() == null).getMaxHealth());
		Assert.Equal(1f, horde.getSpawnerProgress());
		zombies[0].kill();
		Assert.Equal(1f / 6, horde.getKillEnemyProgress(), 3);
	}

	[Fact]
	public void AHordeSpawnerWaitsForKillsToStayUnderItsLimitAndStopsWhenStopped()
	{
		HordeEnemySpawner horde = Horde("numberOfEnemiesPerWave", 3, "spawnedEnemiesLimit", 4, "waveInterval", 1f);
		FrameLoop.Run(240);
		HealthHandler[] zombies = ActiveZombies();
		// Waves of 3 against a limit of 4: a second wave would exceed 4, so it waits. After 2
		// kills leave 1, the next wave of 3 brings the count to 4.
		Assert.Equal(3, zombies.Length);
		zombies[0].kill();
		zombies[1].kill();
		FrameLoop.Run(120);
		Assert.Equal(4, ActiveZombies().Length);
		horde.stopSpawner();
		ActiveZombies()[0].kill();
		ActiveZombies()[0].kill();
		FrameLoop.Run(180);
		// Once the spawner is stopped, killing 2 of the 4 leaves 2, and nothing more spawns in 180
		// frames.
		Assert.Equal(2, ActiveZombies().Length);
	}

	[Fact]
	public void TheZombieConsoleCommandSpawnsDebugZombiesOnTheGroundAroundThePlayer()
	{
		GameObject player = Level();
		CombatJobsTests.Ground(player);
		new GameObject("Debug").AddComponent<DebugZombieSpawner>();
		Resources.Load<GameObject>("DebugZombie").AddComponent<BoxCollider>();
		FrameLoop.Step();
		// The console command spawns 10 DebugZombie clones, each 5 to 7 units from the player and
		// all at different positions.
		ConsoleCommandManager.CallConsoleCommand("zombie 10");
		GameObject[] zombies = Object.FindObjectsOfType<BoxCollider>().Where(c => c.name == "DebugZombie(Clone)").Select(c => c.gameObject).ToArray();
		Assert.Equal(10, zombies.Length);
		Assert.All(zombies, z => Assert.InRange(Vector3.Distance(z.transform.position, player.transform.position), 4.9f, 7.1f));
		Assert.Equal(10, zombies.Select(z => z.transform.position).Distinct().Count());
	}

	[Fact]
	public void ASpawnersWaveKeepsToTheMissionsWeightsOfEnemyKinds()
	{
		GameObject player = Level();
		Zombies();
		GameObject tank = Resources.Load<GameObject>("Enemies/Tank");
		tank.AddComponent<BoxCollider>().size = new Vector3(0.5f, 2f, 0.5f);
		Inspector.Set(tank.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		var config = ListConfig<EnemySpecs, EnemyIds>.instance;
		config.specs = config.specs.Append(new EnemySpecs { id = EnemyIds.ENEMY_JUNGLE_TANK, resourcePath = "Enemies/Tank" }).ToArray();
		// Weights of 2 to 1 over a wave of 6 give 4 zombies and 2 tanks.
		GameData.Instance.GetCurrentMission().EasyModeWeights = new[] { new WeightedEnemy { EnemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN, Weight = 2 }, new WeightedEnemy { EnemyId = EnemyIds.ENEMY_JUNGLE_TANK, Weight = 1 } };
		var spawner = Inspector.Add<ObjectiveEnemySpawner>("Spawner", "spawnerSettings", new EnemySpawnerSettings { MaxEnemiesCount = 6, EnemiesPerWaveCount = 6, WaveInterval = 1 });
		spawner.transform.position = player.transform.position + new Vector3(5, 0, 0);
		FrameLoop.Step();
		spawner.SetSpawnerActive(true);
		FrameLoop.Run(240);
		var spawned = Object.FindObjectsOfType<HealthHandler>().Where(h => h.gameObject.activeSelf && h.name.EndsWith("(Clone)")).ToArray();
		Assert.Equal(4, spawned.Count(h => h.name.StartsWith("Zombie")));
		Assert.Equal(2, spawned.Count(h => h.name.StartsWith("Tank")));
	}

	[Fact]
	public void AnEnemySpawnedToChaseGoesStraightForThePlayerAndOneMarkedWithASkullLosesItOnDeath()
	{
		GameObject player = Level();
		Zombies();
		GameObject prefab = Resources.Load<GameObject>("Enemies/Zombie");
		prefab.AddComponent<Animator>();
		prefab.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 6;
		prefab.AddComponent<AIAttackHandler>();
		prefab.AddComponent<ChaseAIAction>();
		prefab.AddComponent<AIController>();
		// In Chase mode the zombie comes from 15 units away to within 2 of the player. The one
		// spawned in Normal mode at −20 stays there with one child, which it loses once it is
		// killed.
		GameObject chaser = SpawnerUtils.SpawnEnemy(player.transform.position + new Vector3(15, 0, 0), EnemyIds.ENEMY_ZOMBIE_PLAIN, EnemyMode.Chase);
		GameObject marked = SpawnerUtils.SpawnEnemy(player.transform.position + new Vector3(-20, 0, 0), EnemyIds.ENEMY_ZOMBIE_PLAIN, EnemyMode.Normal, true, false);
		FrameLoop.Run(150);
		Assert.True(Vector3.Distance(chaser.transform.position, player.transform.position) < 2);
		Assert.Equal(player.transform.position + new Vector3(-20, 0, 0), marked.transform.position);
		Assert.Equal(1, marked.transform.childCount);
		marked.GetComponent<HealthHandler>().kill();
		FrameLoop.Step();
		Assert.Equal(0, marked.transform.childCount);
	}

	[Fact]
	public void AnEliteIsBiggerAndStrongerAndAnEnemyFarFromThePlayerIsPutAway()
	{
		GameObject player = Level();
		Zombies();
		// An elite spawns at scale 1.25 with 50 × 10 = 500 health and an EliteSkullSprite child.
		GameObject elite = SpawnerUtils.SpawnEnemy(player.transform.position + new Vector3(5, 0, 0), EnemyIds.ENEMY_ZOMBIE_PLAIN, EnemyMode.Elite, false, true);
		FrameLoop.Step();
		Assert.Equal(1.25f, elite.transform.localScale.x);
		Assert.Equal(500, elite.GetComponent<HealthHandler>().getMaxHealth());
		Assert.NotNull(elite.transform.Find("EliteSkullSprite(Clone)"));
		Assert.True(elite.activeSelf);
		// Moved 40 units from the player, the elite is inactive after 61 frames.
		elite.transform.position = player.transform.position + new Vector3(40, 0, 0);
		FrameLoop.Run(61);
		Assert.False(elite.activeSelf);
	}
}
