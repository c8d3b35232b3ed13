using System.Linq;
using Game.Tests;
using UnityEngine;
using Xunit;

// The player's items and allies in combat: the assistant drone, the item kinds that the skill slots activate, homing needles, decoys, the robot and ghost allies.
public class ItemsJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose() { new MissionJobsTests().Dispose(); }

	/// <summary>An item's upgrade card: the value of the upgrade at every level, known to the profile.</summary>
	static Skill Card(params (SkillUpgradeType type, float value)[] upgrades)
	{
		Skill card = ScriptableObject.CreateInstance<Skill>();
		card.Id = "ITEMS_TEST_" + upgrades[0].type.name;
		Inspector.Set(card, "upgrades", upgrades.Select(u => new SkillUpgrade { UpgradeType = u.type, Values = new[] { u.value } }).ToList());
		GameData.Instance.getSkills().SkillsDictionary[card.Id] = card;
		return card;
	}

	/// <summary>A hostile enemy standing at the position, registered in the level.</summary>
	static HealthHandler Enemy(Vector3 position)
	{
		var enemy = Inspector.Add<HealthHandler>("Enemy", "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
		enemy.gameObject.AddComponent<BoxCollider>();
		enemy.transform.position = position;
		return enemy;
	}

	/// <summary>A pooled prefab of the level (PoolManager's specs) with the components, blank but for them.</summary>
	static GameObject Pooled(PoolIds id, params System.Type[] components)
	{
		ListConfig<PoolSpecs, PoolIds>.instance.specs = new[] { new PoolSpecs { id = id, initialPoolSize = 3, resourcePath = "ItemsTest/" + id } };
		GameObject prefab = Resources.Load<GameObject>("ItemsTest/" + id);
		foreach (System.Type type in components) prefab.AddComponent(type);
		return prefab;
	}

	[Fact]
	public void TheAssistantDronePullsInGemsNearItAndZapsTheClosestEnemy()
	{
		GameObject player = EnemyJobsTests.Level();
		Pooled(PoolIds.POOLED_ELECTRIC_BULLET, typeof(BoxCollider), typeof(LinearMovementHandler), typeof(BulletHandler));
		var drone = new GameObject("Drone");
		drone.SetActive(false);
		drone.transform.position = player.transform.position + new Vector3(20, 0, 0);
		drone.AddComponent<BoxCollider>();
		drone.AddComponent<TargetChaseHandler>().speed = 2;
		Inspector.Set(drone.AddComponent<AssistantDroneAI>(), "ModelTransform", drone.transform, "DroneSkill", Card((GameData.Instance.getSkills().DamageIncreaseUpgrade, 7)));
		var gem = Inspector.Add<CollectibleHandler>("Gem", "currencyType", GameCurrency.GEMS);
		gem.transform.position = drone.transform.position + new Vector3(0, 0, 2);
		HealthHandler enemy = Enemy(drone.transform.position + new Vector3(6, 0, 0));
		FrameLoop.Step();
		drone.SetActive(true);

		FrameLoop.Run(30);
		Assert.Equal(1, GameData.Instance.getSessionGemCount());
		Assert.True(Vector3.Distance(gem.transform.position, drone.transform.position) < 2);
		var bolts = System.Array.FindAll(Object.FindObjectsOfType<BulletHandler>(), b => b.gameObject.activeInHierarchy);
		Assert.Equal(3, bolts.Length);
		bolts[0].SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		Assert.Equal(93, enemy.getHealth());
	}

	/// <summary>A mission whose first item slot holds the item (the grenade's slot, its prefab blank but for what the test adds), set up before the level starts.</summary>
	static GameObject Item(float duration = 0)
	{
		MissionJobsTests.StartGame(0);
		PioneerSkills skills = GameData.Instance.getSkills();
		skills.SkillsDictionary[skills.PassiveDecreaseItemsCooldown.Id] = skills.PassiveDecreaseItemsCooldown;
		GameData.Instance.setActiveSkill(0, EquipmentIds.GRENADE);
		GameData.Instance.setActiveSkill(1, EquipmentIds.NONE);
		GameData.Instance.setActiveSkill(2, EquipmentIds.NONE);
		Inspector.Add<LevelInfo>("LevelInfo");
		Play.Scenes.Add<EquipmentConfig>().specs = new[] { new EquipmentSpecs { id = EquipmentIds.GRENADE, Skill = skills.Grenade, Cooldown = 5, Duration = duration, resourcePath = "ItemsTest/Item" } };
		return Resources.Load<GameObject>("ItemsTest/Item");
	}

	static LevelController Level()
	{
		return MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 99) });
	}

	[Fact]
	public void AWeaponItemArmsThePlayerWithItsWeaponForItsDuration()
	{
		Item(2).AddComponent<EquipWeapon>().weaponId = WeaponIds.SHOTGUN;
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, range = 6 }, new WeaponSpecs { id = WeaponIds.SHOTGUN, range = 3 } });
		LevelController level = Level();
		level.player.AddComponent<BoxCollider>();
		ShootingHandler gun = level.player.AddComponent<ShootingHandler>();
		FrameLoop.Step();

		level.skillSlots[0].activated();
		FrameLoop.Run(3);
		Assert.Equal(WeaponIds.SHOTGUN, gun.getSpecs().id);
		Assert.Equal(3, gun.getRange());
		FrameLoop.Run(110);
		Assert.Equal(WeaponIds.SHOTGUN, gun.getSpecs().id);
		FrameLoop.Run(20);
		Assert.Equal(WeaponIds.ASSAULT_RIFLE, gun.getSpecs().id);
	}

	/// <summary>The level's player, armed and able to walk: its collider, gun, hands and movement.</summary>
	static GameObject Player(LevelController level)
	{
		GameObject player = level.player;
		player.AddComponent<BoxCollider>();
		player.AddComponent<Rigidbody>();
		CombatJobsTests.Ground(player);
		player.AddComponent<UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter>();
		player.AddComponent<TapToMove>();
		player.AddComponent<ShootingHandler>();
		foreach (string part in new[] { "Biped_Shadow:LMiddle1", "Biped_Shadow:RMiddle1", "weapon" })
			new GameObject(part).transform.SetParent(player.transform.Find("Spine_03"), false);
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		FrameLoop.Step();
		return player;
	}

	[Fact]
	public void AHammerItemSwingsFromTheHandKeepsThePlayerSafeThenSmashesTheEnemiesInFrontAndEnds()
	{
		GameObject prefab = Item();
		GameObject smashPrefab = Resources.Load<GameObject>("ItemsTest/Smash");
		PioneerSkills skills = GameData.Instance.getSkills();
		smashPrefab.AddComponent<HammerHit>().HammerSkillReference = Card((skills.RadiusIncreaseUpgrade, 2), (skills.DamageIncreaseUpgrade, 40));
		Inspector.Set(prefab.AddComponent<MaleeSkill>(), "AttackAnimationTriggerName", "Hammer", "AnimationLengthSeconds", 1f, "SpawnEndPrefabAfterSeconds", 0.5f, "PrefabSpawnedOnEnd", smashPrefab, "PrefabSpawnedOnEndFrontOffset", 3f);
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, range = 6 } });
		LevelController level = Level();
		GameObject player = Player(level);
		Vector3 front = player.transform.position + player.transform.forward * 3;
		HealthHandler near = Enemy(front + Vector3.right * 2), far = Enemy(front + Vector3.right * 4);
		GameObject weapon = player.transform.Find("Spine_03/weapon").gameObject;
		HealthHandler health = player.GetComponent<HealthHandler>();

		level.skillSlots[0].activated();
		FrameLoop.Run(3);
		MaleeSkill swing = Object.FindObjectOfType<MaleeSkill>();
		Assert.Equal("Biped_Shadow:RMiddle1", swing.transform.parent.name);
		Assert.True(player.GetComponent<Animator>().GetBool("Hammer"));
		Assert.True(health.getGodMode() && player.GetComponent<ShootingHandler>().preventAttacks && SkillSlot.isAnyItemActive);
		Assert.False(weapon.activeSelf);
		FrameLoop.Run(33);
		GameObject smash = GameObject.Find("Smash(Clone)");
		Assert.Equal(front, smash.transform.position);
		Assert.Equal(60, near.getHealth());
		Assert.Equal(100, far.getHealth());

		FrameLoop.Run(32);
		Assert.True(swing == null && weapon.activeSelf);
		Assert.False(health.getGodMode() || player.GetComponent<ShootingHandler>().preventAttacks || SkillSlot.isAnyItemActive);
	}

	[Fact]
	public void AnOrbitalStrikeFollowsTheClosestEnemyAndStrikesItsCountOfTimesAroundIt()
	{
		GameObject prefab = Item();
		prefab.AddComponent<PlayerSpawned>().resetOnDropComplete = true;
		var lines = new[] { new GameObject("Area"), new GameObject("Strike") };
		foreach (GameObject line in lines) line.transform.SetParent(prefab.transform);
		Inspector.Set(prefab.AddComponent<OrbitalStriker>(), "count", 2, "explosionDmg", 30f, "explosionRadius", 3f, "interval", 1f, "strikeDelay", 1f, "startCooldown", 1f, "movementSpeed", 20f,
			"explosionEffect", PoolIds.POOLED_GROUND_EXPLOSION, "dmgAreaLine", lines[0].AddComponent<LineRenderer>(), "strikeLine", lines[1].AddComponent<LineRenderer>(),
			"targetType", HealthType.TYPE_HOSTILE, "damagesTypes", new[] { HealthType.TYPE_HOSTILE });
		LevelController level = Level();
		Pooled(PoolIds.POOLED_GROUND_EXPLOSION);
		Vector3 at = level.player.transform.position + new Vector3(8, 0, 0);
		HealthHandler closest = Enemy(at), beside = Enemy(at + new Vector3(0, 0, 2)), away = Enemy(at + new Vector3(0, 0, 6));
		FrameLoop.Step();

		level.skillSlots[0].activated();
		FrameLoop.Run(100);
		OrbitalStriker striker = Object.FindObjectOfType<OrbitalStriker>();
		Assert.Equal(at, striker.transform.position);
		Assert.Equal(100, closest.getHealth());
		FrameLoop.Run(30);
		Assert.Equal(new[] { 70f, 70f, 100f }, new[] { closest.getHealth(), beside.getHealth(), away.getHealth() });
		FrameLoop.Run(60);
		Assert.Equal(new[] { 40f, 40f, 100f }, new[] { closest.getHealth(), beside.getHealth(), away.getHealth() });
		Assert.False(striker.gameObject.activeSelf);
	}

	[Fact]
	public void AMinefieldItemScattersItsCardsCountOfMinesAroundItOnItsTimerAndGoes()
	{
		GameObject prefab = Item();
		prefab.AddComponent<PlayerSpawned>();
		Inspector.Set(prefab.AddComponent<SpawnItems>(), "spawnIds", new[] { PoolIds.POOLED_TIMED_GRENADE }, "chance", 1f, "onTimer", 1f, "countIncreaseSkill", Card((GameData.Instance.getSkills().CountIncreaseUpgrade, 4)));
		LevelController level = Level();
		Pooled(PoolIds.POOLED_TIMED_GRENADE);

		level.skillSlots[0].activated();
		FrameLoop.Run(30);
		SpawnItems field = Object.FindObjectOfType<SpawnItems>();
		GameObject[] Mines() => ListConfig<PoolSpecs, PoolIds>.instance.pool[PoolIds.POOLED_TIMED_GRENADE].Where(m => m.activeSelf).ToArray();
		Assert.Empty(Mines());
		FrameLoop.Run(35);
		Assert.Equal(4, Mines().Length);
		Assert.All(Mines(), mine => Assert.Equal(1.5f, Vector3.Distance(mine.transform.position, field.transform.position), 3));
		Assert.Equal(4, Mines().Select(mine => mine.transform.position).Distinct().Count());
		Assert.False(field.gameObject.activeSelf);
	}

	[Fact]
	public void AHomingNeedleSeeksOutAnEnemyNearThePlayerAndTurnsBackToHitItAgain()
	{
		GameObject player = EnemyJobsTests.Level();
		GameObject hit = Resources.Load<GameObject>("ItemsTest/NeedleHit");
		hit.AddComponent<ParticleSystem>();
		var needle = new GameObject("Needle");
		needle.transform.position = player.transform.position;
		Inspector.Set(needle.AddComponent<HomingNeedleAI>(), "HitFxPrefab", hit, "DamageUpgrade", Card((GameData.Instance.getSkills().DamageIncreaseUpgrade, 15)));
		HealthHandler enemy = Enemy(player.transform.position + new Vector3(-5, 0, 8));

		void Pass()
		{
			FrameLoop.Run(20);
			for (int i = 0; i < 240 && Vector3.Distance(needle.transform.position, enemy.transform.position + Vector3.up * 0.5f) > 0.5f; i++) FrameLoop.Step();
			needle.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		}
		Pass();
		Assert.Equal(85, enemy.getHealth());
		Assert.True(GameObject.Find("NeedleHit(Clone)").activeSelf);
		Pass();
		Assert.Equal(70, enemy.getHealth());
	}

	[Fact]
	public void ADecoyMakesTheEnemiesNearItDropTheirTarget()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, range = 1 });
		Vector3 at = player.transform.position + new Vector3(10, 0, 0);
		MeleeHandler near = Enemy(at + new Vector3(5, 0, 0)).gameObject.AddComponent<MeleeHandler>(), far = Enemy(at + new Vector3(20, 0, 0)).gameObject.AddComponent<MeleeHandler>();
		FrameLoop.Step();
		near.setTarget(player);
		far.setTarget(player);

		new GameObject("Decoy").AddComponent<RobotDecoy>().transform.position = at;
		FrameLoop.Step();
		Assert.Null(near.getTarget());
		Assert.Same(player, far.getTarget());
		near.setTarget(player);
		FrameLoop.Run(61);
		Assert.Null(near.getTarget());
	}

	[Fact]
	public void TheRobotAllyFollowsThePlayerHitsThePlayersTargetAndItsDeathIsRecorded()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, range = 1 }, new WeaponSpecs { id = WeaponIds.SHOTGUN, isMeleeAttack = true, damage = 10, firerate = 0.5f, range = 6 });
		player.AddComponent<MeleeHandler>();
		GameData.Instance.robotHPBoost = 0.5f;
		var robot = new GameObject("Robot");
		robot.transform.position = player.transform.position + new Vector3(15, 0, 0);
		robot.AddComponent<BoxCollider>();
		robot.AddComponent<Rigidbody>();
		HealthHandler health = Inspector.Set(robot.AddComponent<HealthHandler>(), "type", HealthType.TYPE_FRIENDLY, "healthBase", 100f);
		Inspector.Set(robot.AddComponent<MeleeHandler>(), "weaponId", WeaponIds.SHOTGUN, "damageBase", 1f);
		robot.AddComponent<TargetChaseHandler>().speed = 6;
		Inspector.Set(robot.GetComponent<TargetChaseHandler>(), "maxDistance", 3f, "maxAngleDelta", 720f);
		CombatJobsTests.Ground(player);
		robot.AddComponent<RobotFriendController>().recordKillFlag = false;
		HealthHandler enemy = Enemy(player.transform.position + new Vector3(5, 0, 5));
		FrameLoop.Step();
		player.GetComponent<MeleeHandler>().setTarget(enemy.gameObject);

		FrameLoop.Run(240);
		Assert.InRange(Vector3.Distance(robot.transform.position, player.transform.position), 2, 3.5f);
		Assert.Equal(150, health.getMaxHealth());
		Assert.True(enemy.getHealth() <= 80);
		Assert.True(GameData.Instance.isWithoutRobotDeath());
		health.kill();
		Assert.False(GameData.Instance.isWithoutRobotDeath());
	}
}
