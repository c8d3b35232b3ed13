using Game.Tests;
using UnityEngine;
using Xunit;

// The enemy jobs: enemy AI of the handler kind and the action kind, spawning.
public class EnemyJobsTests : System.IDisposable
{
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>A level under way, its player a friendly target, LevelInfo registering who is in it, and the weapons' specs.</summary>
	internal static GameObject Level(params WeaponSpecs[] weapons)
	{
		MissionJobsTests.StartGame(0);
		GameData.Instance.getCampaign().EasyModeMultipliers.EnemyDamageMultiplier = new AnimationCurve(new Keyframe(0, 2));
		Inspector.Add<LevelInfo>("LevelInfo");
		Inspector.Add<WeaponConfig>("Weapons", "specs", weapons);
		GameObject player = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 100) }).player;
		player.AddComponent<BoxCollider>();
		player.GetComponent<HealthHandler>().type = HealthType.TYPE_FRIENDLY;
		player.GetComponent<HealthHandler>().setMaxHealth(1000);
		LevelInfo.Instance.register(player);
		return player;
	}

	/// <summary>An enemy as its prefab holds it: the AI, its health, a melee attack and a movement toward its target.</summary>
	internal static T Enemy<T>(GameObject player, float distance, float health = 50) where T : AIHandler
	{
		var enemy = new GameObject(typeof(T).Name);
		enemy.transform.position = player.transform.position + new Vector3(distance, 0, 0);
		enemy.AddComponent<BoxCollider>();
		Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", health);
		enemy.AddComponent<MeleeHandler>().damageBase = 1;
		enemy.AddComponent<LinearMovementHandler>().speed = 6;
		return enemy.AddComponent<T>();
	}

	[Fact]
	public void AnEnemyGoesForThePlayerAndHitsItInRange()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		SpiderAI spider = Enemy<SpiderAI>(player, 10);
		FrameLoop.Run(150);
		Assert.True(Vector3.Distance(spider.transform.position, player.transform.position) < 1);
		Assert.Equal(990, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AnExploderSpiderBlowsUpOnReachingThePlayer()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 100, range = 0 });
		ExploderSpiderAI spider = Enemy<ExploderSpiderAI>(player, 5);
		Inspector.Set(spider, "explosionDmg", 300, "DoTAreaPrefab", new GameObject("DoTArea"), "ExplosionPrefab", new GameObject("Explosion"));
		FrameLoop.Run(150);
		Assert.True(spider.GetComponent<HealthHandler>().isDead());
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
		health.getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Run(150);
		Assert.True(Vector3.Distance(enemy.transform.position, player.transform.position) < 2);
		Assert.True(enemy.GetComponent<AIAttackHandler>().IsAttacking());
		enemy.SendMessage("AttackStartEvent");
		Assert.Equal(950, player.GetComponent<HealthHandler>().getHealth());
	}

	[Fact]
	public void AScoutShotAtRaisesTheAlarmAndTurnsHostileAndTougher()
	{
		GameObject player = Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, damage = 10, firerate = 1, range = 1 });
		ScoutAI scout = Enemy<ScoutAI>(player, 20, 100);
		Inspector.Set(scout, "scoutTimeSeconds", 1f, "healthIncreaseModifier", 2f, "scoutIndicator", new GameObject("Indicator"), "scoutIndicatorFill", new GameObject("Fill").AddComponent<UnityEngine.UI.Image>());
		FrameLoop.Run(2);
		HealthHandler health = scout.GetComponent<HealthHandler>();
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
		Inspector.Add<EnemyConfig>("Enemies", "specs", new[] { new EnemySpecs { id = EnemyIds.ENEMY_ZOMBIE_PLAIN, resourcePath = "Enemies/Zombie", xp = 7 } });
		GameObject prefab = Resources.Load<GameObject>("Enemies/Zombie");
		prefab.AddComponent<BoxCollider>().size = new Vector3(0.5f, 2f, 0.5f);
		prefab.AddComponent<MeshRenderer>();
		Inspector.Set(prefab.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 50f);
		GameData.Instance.GetCurrentMission().EasyModeWeights = new[] { new WeightedEnemy { EnemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN, Weight = 1 } };
		MultipliersData multipliers = GameData.Instance.getCampaign().EasyModeMultipliers;
		multipliers.MaximumEnemyCountMultiplier = multipliers.EnemiesPerWaveCountMultiplier = multipliers.EnemiesWaveIntervalMultiplier = multipliers.EnemyHealthMultiplier = multipliers.EnemyExpMultiplier = new AnimationCurve(new Keyframe(0, 1));
		multipliers.EliteEnemyHealthMultiplier = new AnimationCurve(new Keyframe(0, 10));
		FrameLoop.Step();
	}

	[Fact]
	public void ASpawnerSendsItsWaveAroundItAndKillsAreRecorded()
	{
		GameObject player = Level();
		Zombies();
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
		Assert.Equal(1, GameData.Instance.getSessionKillCount());
		Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_ZOMBIE_PLAIN));
	}

	[Fact]
	public void AnEliteIsBiggerAndStrongerAndAnEnemyFarFromThePlayerIsPutAway()
	{
		GameObject player = Level();
		Zombies();
		GameObject elite = SpawnerUtils.SpawnEnemy(player.transform.position + new Vector3(5, 0, 0), EnemyIds.ENEMY_ZOMBIE_PLAIN, EnemyMode.Elite, false, true);
		FrameLoop.Step();
		Assert.Equal(1.25f, elite.transform.localScale.x);
		Assert.Equal(500, elite.GetComponent<HealthHandler>().getMaxHealth());
		Assert.True(elite.activeSelf);
		elite.transform.position = player.transform.position + new Vector3(40, 0, 0);
		FrameLoop.Run(61);
		Assert.False(elite.activeSelf);
	}
}
