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
}
