using System.IO;
using Game.Tests;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;

// The player in combat: moving, shooting, bullets and hits, health and status, pickups, items and allies.
public class CombatJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>The Game scene of a mission that lasts, its player able to walk.</summary>
	static LevelController Level()
	{
		MissionJobsTests.StartGame(0);
		Inspector.Add<ListConfig<WeaponSpecs, WeaponIds>>("WeaponConfig", "specs", new[] { new WeaponSpecs() });
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 99) });
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		level.player.AddComponent<BoxCollider>();
		level.player.AddComponent<Rigidbody>();
		level.player.AddComponent<ThirdPersonCharacter>();
		return level;
	}

	[Fact]
	public void TheJoystickWalksThePlayerAndTheCameraFollowsAndShakes()
	{
		LevelController level = Level();
		var joystick = new GameObject("Joystick", typeof(RectTransform), typeof(Image));
		new GameObject("Inner", typeof(RectTransform), typeof(Image)).transform.SetParent(joystick.transform, false);
		JoystickHandler stick = joystick.AddComponent<JoystickHandler>();
		level.player.AddComponent<MeleeHandler>();
		Inspector.Set(level.player.AddComponent<TapToMove>(), "joystick", joystick);
		FrameLoop.Run(120);

		Vector3 start = level.player.transform.position;
		stick.OnPointerDown(new Vector2(100, 1));
		FrameLoop.Run(60);
		Vector3 walked = level.player.transform.position;
		Vector3 way = walked - start;
		Assert.True(way.x > 1f && way.z < -1f);
		Assert.True(Mathf.Abs(way.x + way.z) < 0.1f);

		stick.OnPointerUp(Vector2.zero);
		FrameLoop.Run(10);
		Assert.Equal(walked, level.player.transform.position);
		CameraFollow follow = level.mainCamera.GetComponent<CameraFollow>();
		Vector3 still = level.mainCamera.transform.position;
		Assert.Equal(walked.x + follow.xOffset, still.x, 1);

		follow.shake(0.5f, 2f);
		FrameLoop.Step();
		Assert.NotEqual(still, level.mainCamera.transform.position);
		FrameLoop.Run(40);
		Assert.Equal(still, level.mainCamera.transform.position);
	}

	/// <summary>A weapon whose bullet prefab (a collider, a movement and the BulletHandler) the pool loads from Resources.</summary>
	static WeaponSpecs Weapon(string movement)
	{
		string name = "CombatTestBullet" + movement;
		File.WriteAllText(Path.Combine(Resources.folder, name + ".json"), "{ \"m_Components\": [ { \"m_Script\": \"UnityEngine.BoxCollider\" }, { \"m_Script\": \"" + movement + "\" }, { \"m_Script\": \"BulletHandler\", \"removeOnHit\": true } ] }");
		return new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, resourcePath = name, initialPoolSize = 2, damage = 30, firerate = 0.25f, range = 6, projectileSpeed = 12, clipSize = 3, reloadTime = 0.5f, nrOfBullets = 1 };
	}

	static HealthHandler Enemy(Vector3 position)
	{
		var enemy = Inspector.Add<HealthHandler>("Enemy", "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
		enemy.gameObject.AddComponent<BoxCollider>();
		enemy.transform.position = position;
		FrameLoop.Step();
		return enemy;
	}

	[Fact]
	public void ABulletFliesHitsItsTargetDealsItsDamageAndGoesBackToThePool()
	{
		LevelController level = Level();
		WeaponSpecs weapon = Weapon("LinearMovementHandler");
		ListConfig<WeaponSpecs, WeaponIds>.instance.specs = new[] { weapon };
		ListConfig<WeaponSpecs, WeaponIds>.AddNewElementsToPool(weapon);
		Vector3 from = level.player.transform.position;
		HealthHandler enemy = Enemy(from + Vector3.forward * 3);

		BulletHandler Fire(Vector3 at)
		{
			BulletHandler bullet = ListConfig<WeaponSpecs, WeaponIds>.getFromPool(weapon.id).GetComponent<BulletHandler>();
			bullet.transform.position = from;
			bullet.init(weapon.projectileSpeed, 1, weapon.damage, DamageType.TYPE_DEFAULT, level.player);
			bullet.MaxRange = weapon.range;
			bullet.setTarget(at);
			return bullet;
		}
		BulletHandler hit = Fire(enemy.transform.position), miss = Fire(from + Vector3.back * 20);
		FrameLoop.Run(10);
		Assert.Equal(from.z + 2f, hit.transform.position.z, 0);
		hit.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());

		Assert.Equal(70f, enemy.getHealth());
		Assert.False(hit.gameObject.activeSelf);
		Assert.True(miss.gameObject.activeSelf);
		FrameLoop.Run(25);
		Assert.False(miss.gameObject.activeSelf);
		Assert.Equal(from.z - weapon.range, miss.transform.position.z, 0);
		Assert.Same(hit.gameObject, ListConfig<WeaponSpecs, WeaponIds>.getFromPool(weapon.id));
	}

	[Fact]
	public void FrozenStopsTheEnemyAndHurtsGodModeBlocksDamageAndTheKillIsCounted()
	{
		LevelController level = Level();
		var enemy = new GameObject("Enemy");
		enemy.AddComponent<BoxCollider>();
		Inspector.Set(enemy.AddComponent<StatusEffectHandler>(), "effects", new[] { new StatusEffect { id = StatusEffectIds.STATUS_FROZEN } });
		var health = Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
		var attack = enemy.AddComponent<MeleeHandler>();
		var movement = enemy.AddComponent<LinearMovementHandler>();
		FrameLoop.Step();
		SpawnerUtils.EnemySpawned(enemy);

		enemy.GetComponent<StatusEffectHandler>().applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f, 10f, level.player);
		FrameLoop.Run(30);
		Assert.False(attack.enabled || movement.enabled);
		Assert.Equal(95f, health.getHealth(), 0);
		FrameLoop.Run(35);
		Assert.True(attack.enabled && movement.enabled);
		Assert.Equal(90f, health.getHealth(), 0);

		health.setGodMode(true);
		health.getHit(Vector3.zero, 50f, DamageType.TYPE_DEFAULT, level.player);
		Assert.Equal(90f, health.getHealth(), 0);
		health.setGodMode(false);
		health.getHit(Vector3.zero, 200f, DamageType.TYPE_DEFAULT, level.player);
		Assert.True(health.isDead());
		Assert.Equal("1/99", MissionController.Instance.TopObjectiveCounter.text);
	}

	[Fact]
	public void AKilledEnemyDropsGemsThatFlyToThePlayerAndCountInTheSession()
	{
		LevelController level = Level();
		HealthHandler enemy = Enemy(level.player.transform.position + Vector3.forward * 4);
		Inspector.Set(enemy.gameObject.AddComponent<CollectibleSource>(), "currencyType", GameCurrency.GEMS, "minSpawnCount", 2, "maxSpawnCount", 2);
		FrameLoop.Step();

		enemy.getHit(Vector3.zero, 100f, DamageType.TYPE_DEFAULT, level.player);
		CollectibleHandler[] gems = Object.FindObjectsOfType<CollectibleHandler>();
		Assert.Equal(2, gems.Length);
		FrameLoop.Run(30);
		Assert.Equal(0, GameData.Instance.getSessionGemCount());
		FrameLoop.Run(60);
		Assert.Equal(2, GameData.Instance.getSessionGemCount());
		Assert.All(gems, gem => Assert.False(gem != null && gem.gameObject.activeSelf));
	}
}
