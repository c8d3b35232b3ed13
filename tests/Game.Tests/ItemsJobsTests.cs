/*
 * Tests the player's items and allies frame by frame in scenes built in code, reusing
 * MissionJobsTests for missions and CombatJobsTests.Ground for the floor. Item must run before
 * Level: it starts the game, puts the grenade in slot 0 and returns the blank "ItemsTest/Item"
 * prefab. A test adds the item's components to that prefab and only then starts the level and
 * presses level.skillSlots[0]. Card registers upgrade cards in the profile, Pooled gives
 * PoolManager's specs one pooled prefab, and Drone, Robot, Ghost and GhostLevel assemble the
 * allies. The later tests check the limits and refusals that these jobs rely on.
 */
using System.Collections.Generic;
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
	internal static Skill Card(params (SkillUpgradeType type, float value)[] upgrades)
	{
		Skill card = ScriptableObject.CreateInstance<Skill>();
		// The Id comes from the first upgrade type's name, so two cards led by the same type share
		// an Id, and the later one replaces the earlier in SkillsDictionary.
		card.Id = "ITEMS_TEST_" + upgrades[0].type.name;
		// Each upgrade gets a one-element Values array holding its value.
		Inspector.Set(card, "upgrades", upgrades.Select(u => new SkillUpgrade { UpgradeType = u.type, Values = new[] { u.value } }).ToList());
		GameData.Instance.getSkills().SkillsDictionary[card.Id] = card;
		return card;
	}

	/// <summary>A hostile enemy standing at the position, registered in the level.</summary>
	static HealthHandler Enemy(Vector3 position)
	{
		// No frame is stepped here, unlike CombatJobsTests.Enemy; the tests step on their own.
		var enemy = Inspector.Add<HealthHandler>("Enemy", "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
		enemy.gameObject.AddComponent<BoxCollider>();
		enemy.transform.position = position;
		return enemy;
	}

	/// <summary>A pooled prefab of the level (PoolManager's specs) with the components, blank but for them.</summary>
	static GameObject Pooled(PoolIds id, params System.Type[] components)
	{
		// The specs are replaced by this single entry, so a later call drops the earlier pooled id
		// from the specs; the entry asks for 3 initial instances.
		ListConfig<PoolSpecs, PoolIds>.instance.specs = new[] { new PoolSpecs { id = id, initialPoolSize = 3, resourcePath = "ItemsTest/" + id } };
		GameObject prefab = Resources.Load<GameObject>("ItemsTest/" + id);
		// The prefab at the same resource path is loaded and given the requested components.
		foreach (System.Type type in components) prefab.AddComponent(type);
		return prefab;
	}

	/// <summary>A mission whose first item slot holds the item (the grenade's slot, its prefab blank but for what the test adds), set up before the level starts.</summary>
	static GameObject Item(float duration = 0)
	{
		MissionJobsTests.StartGame(0);
		PioneerSkills skills = GameData.Instance.getSkills();
		skills.SkillsDictionary[skills.PassiveDecreaseItemsCooldown.Id] = skills.PassiveDecreaseItemsCooldown;
		// Slot 0 holds the grenade and slots 1 and 2 are emptied in one loop.
		for (int slot = 0; slot < 3; slot++) GameData.Instance.setActiveSkill(slot, slot == 0 ? EquipmentIds.GRENADE : EquipmentIds.NONE);
		Inspector.Add<LevelInfo>("LevelInfo");
		Skill card = ScriptableObject.CreateInstance<Skill>(); // a card of no upgrades: the item's cooldown and duration are its spec's
		// Cooldown 5 and the given Duration; resourcePath names the very prefab this method
		// returns, so components added to it shape the item.
		Play.Scenes.Add<EquipmentConfig>().specs = new[] { new EquipmentSpecs { id = EquipmentIds.GRENADE, Skill = card, Cooldown = 5, Duration = duration, resourcePath = "ItemsTest/Item" } };
		return Resources.Load<GameObject>("ItemsTest/Item");
	}

	/// <summary>The Game scene of a mission that lasts.</summary>
	static LevelController Level()
	{
		// enemiesToKill 99 keeps the mission running for the whole test.
		return MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 99) });
	}

	/// <summary>The level's player (armed and able to walk: its collider, gun, hands and movement, as the scene holds it) on the ground.</summary>
	static GameObject Player(LevelController level)
	{
		// The ground is placed under the player and one frame is stepped before the player is
		// returned.
		CombatJobsTests.Ground(level.player);
		FrameLoop.Step();
		return level.player;
	}

	/// <summary>A level with the drone twenty steps from the player, its bolts pooled, a gem and an enemy at the given distances from it.</summary>
	static (GameObject drone, CollectibleHandler gem, HealthHandler enemy) Drone(float speed, float gemAway, float enemyAway)
	{
		GameObject player = EnemyJobsTests.Level();
		Pooled(PoolIds.POOLED_ELECTRIC_BULLET, typeof(BoxCollider), typeof(LinearMovementHandler), typeof(BulletHandler));
		var drone = new GameObject("Drone");
		// The drone stays inactive while its parts, the gem and the enemy are set up, and is
		// switched on only after a frame has been stepped.
		drone.SetActive(false);
		drone.transform.position = player.transform.position + new Vector3(20, 0, 0);
		drone.AddComponent<BoxCollider>();
		drone.AddComponent<TargetChaseHandler>().speed = speed;
		// The drone's card carries a damage value of 7, which its bolts are expected to deal.
		Inspector.Set(drone.AddComponent<AssistantDroneAI>(), "ModelTransform", drone.transform, "DroneSkill", Card((GameData.Instance.getSkills().DamageIncreaseUpgrade, 7)));
		var gem = Inspector.Add<CollectibleHandler>("Gem", "currencyType", GameCurrency.GEMS);
		// The gem is gemAway units from the drone along z, and the enemy enemyAway units from it
		// along x.
		gem.transform.position = drone.transform.position + new Vector3(0, 0, gemAway);
		HealthHandler enemy = Enemy(drone.transform.position + new Vector3(enemyAway, 0, 0));
		FrameLoop.Step();
		drone.SetActive(true);
		return (drone, gem, enemy);
	}

	/// <summary>The bullets flying.</summary>
	static BulletHandler[] Bolts() { return System.Array.FindAll(Object.FindObjectsOfType<BulletHandler>(), b => b.gameObject.activeInHierarchy); }

	/// <summary>The robot ally at the distance from the player: its body, health, melee gun (the shotgun's specs) and the chase after the player.</summary>
	static GameObject Robot(GameObject player, float distance)
	{
		var robot = new GameObject("Robot");
		robot.transform.position = player.transform.position + new Vector3(distance, 0, 0);
		robot.AddComponent<BoxCollider>();
		robot.AddComponent<Rigidbody>();
		Inspector.Set(robot.AddComponent<HealthHandler>(), "type", HealthType.TYPE_FRIENDLY, "healthBase", 100f);
		Inspector.Set(robot.AddComponent<MeleeHandler>(), "weaponId", WeaponIds.SHOTGUN, "damageBase", 1f);
		// maxDistance 3 is why the follow tests expect the robot to end 2 to 3.5 units from the
		// player, and speed 6 is the base that tripling turns into 18.
		Inspector.Set(robot.AddComponent<TargetChaseHandler>(), "speed", 6f, "maxDistance", 3f, "maxAngleDelta", 720f);
		robot.AddComponent<RobotFriendController>().recordKillFlag = false;
		// The ground goes under the player, not the robot.
		CombatJobsTests.Ground(player);
		return robot;
	}

	/// <summary>The ghost's prefab: a pioneer as the player is, its gun the rifle, its AI the ghost's.</summary>
	static GameObject Ghost()
	{
		PioneerSkills skills = GameData.Instance.getSkills();
		// The ghost's rifle fires shots 0.25 s apart and carries a card giving overheat 10, damage
		// 10 and range 12; the ghost test expects its hit to take an enemy from 100 to 90.
		var rifle = new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, resourcePath = "ItemsTest/Bullet", weaponPrefabPath = "ItemsTest/Gun", initialPoolSize = 4, firerate = 0.25f, projectileSpeed = 12, nrOfBullets = 1, coolingTime = 0.5f,
			WeaponUpgradeSkills = new[] { Card((skills.WeaponOverheat, 10), (skills.WeaponDamage, 10), (skills.WeaponRange, 12)) } };
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { rifle });
		// The bullet prefab's parts and the gun model's BulletSpawnPoint child are added to the
		// loaded prefabs before the ghost is built.
		foreach (System.Type part in new[] { typeof(BoxCollider), typeof(LinearMovementHandler), typeof(BulletHandler) }) Resources.Load<GameObject>(rifle.resourcePath).AddComponent(part);
		new GameObject("BulletSpawnPoint").transform.SetParent(((GameObject)Resources.Load(rifle.weaponPrefabPath)).transform);
		// The health passive card is given a single armour upgrade of 200.
		Inspector.Set(skills.PassiveIncreasedHealth, "upgrades", new List<SkillUpgrade> { new SkillUpgrade { UpgradeType = skills.ArmourIncreaseUpgrade, Values = new[] { 200f } } });
		Play.Scenes.Add<ConsoleManager>();
		new GameObject("VignetteEffect", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
		GameObject ghost = Resources.Load<GameObject>("ItemsTest/Ghost");
		// ObjectiveIndicators and Body children are added, and Body then gets a
		// SkinnedMeshRenderer.
		foreach (string part in new[] { "ObjectiveIndicators", "Body" }) new GameObject(part).transform.SetParent(ghost.transform, false);
		ghost.transform.Find("Body").gameObject.AddComponent<SkinnedMeshRenderer>();
		// The ghost carries a collider, a rigidbody, the character, an animator, status effects
		// and a PlayerController.
		foreach (System.Type part in new[] { typeof(BoxCollider), typeof(Rigidbody), typeof(UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter), typeof(Animator), typeof(StatusEffectHandler), typeof(PlayerController) })
			ghost.AddComponent(part);
		Play.Scenes.Add<IngameTextHandler>(ghost);
		Play.Scenes.Add<PlayerHealthHandler>(ghost).type = HealthType.TYPE_FRIENDLY;
		Play.Scenes.Add<OverheatHandler>(ghost);
		// The attack button is a child of the ghost, and the PlayerShootingHandler uses it with
		// the overheat system on.
		var button = new GameObject("AttackButton", typeof(UnityEngine.UI.Button));
		button.transform.SetParent(ghost.transform);
		Inspector.Set(ghost.AddComponent<PlayerShootingHandler>(), "isOverheatSystemAvaible", true, "damageBase", 1f, "weaponSpawnTransform", ghost.transform, "attackButton", button.AddComponent<AttackButton>());
		Play.Scenes.Add<GhostMovementHandler>(ghost);
		return ghost;
	}

	/// <summary>A level, its ghost's beacon falling the distance away from the player; its mission may end with a return to the beacon.</summary>
	static LevelController GhostLevel(bool returnToBeacon = false, float away = 4)
	{
		// The item slot is prepared first, and its prefab gets PlayerSpawned; ghostSkills below
		// gives the ghost the same grenade.
		Item().AddComponent<PlayerSpawned>();
		GameObject ghost = Ghost();
		// With returnToBeacon the mission has two objectives of one kill each, the second named
		// OBJECTIVE_RETURN_TO_BEACON, so one kill completes the first.
		LevelController level = !returnToBeacon ? Level() : MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1),
			MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1, "objectiveGeneralData", new ObjectiveGeneralData { ObjectiveName = "OBJECTIVE_RETURN_TO_BEACON" }) }, (0, 1));
		// GhostController spawns from the prefab built above, with the grenade as the ghost's
		// skill.
		Inspector.Set(level.player.GetComponent<GhostController>(), "ghostPrefab", ghost, "ghostSkills", new List<EquipmentIds> { EquipmentIds.GRENADE });
		CombatJobsTests.Ground(level.player);
		var beacon = new GameObject("Beacon");
		new GameObject("Trail").transform.SetParent(beacon.transform);
		// "Ghost" is the name the tests later pass to getSpawnedGhosts.
		Inspector.Set(beacon.AddComponent<GhostBeacon>(), "trail", beacon.transform.Find("Trail").gameObject).setGhostInfo("Ghost", 1);
		// The beacon starts five units up and away units along x; the ghost is expected to land at
		// the player's height, away units along x.
		beacon.transform.position = level.player.transform.position + new Vector3(away, 5, 0);
		return level;
	}

	[Fact]
	public void TheAssistantDronePullsInGemsNearItAndZapsTheClosestEnemy()
	{
		// Gem 2 and enemy 6 units from the drone: within 30 frames the gem is pulled within 2
		// units and counted, and three bolts are out. One bolt's hit deals the card's 7, taking
		// the enemy from 100 to 93.
		var (drone, gem, enemy) = Drone(2, 2, 6);
		FrameLoop.Run(30);
		Assert.Equal(1, GameData.Instance.getSessionGemCount());
		Assert.True(Vector3.Distance(gem.transform.position, drone.transform.position) < 2);
		BulletHandler[] bolts = Bolts();
		Assert.Equal(3, bolts.Length);
		bolts[0].SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		Assert.Equal(93, enemy.getHealth());
	}

	[Fact]
	public void AKilledEnemyDropsCoinsWorthItsCountTimesTheEnemyMultiplierThatFlyToThePlayer()
	{
		Item();
		// Written to the Swrve resources file in persistentDataPath before the level starts,
		// CoinsMultiplierForEnemies is 2.
		System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, SwrveUnity.SwrveSDK.ResourcesFile), "{ \"Gameplay\": { \"CoinsMultiplierForEnemies\": \"2\" } }");
		// The profile gets a single coin-value row, with MediumCoinFrequency 1.
		Inspector.Set(GameData.Instance, "coinsValueAtPlayerLevels", new List<CoinsValueAtPlayerLevel> { new CoinsValueAtPlayerLevel { MediumCoinFrequency = 1 } });
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs() });
		LevelController level = Level();
		level.player.AddComponent<BoxCollider>();
		CombatJobsTests.Ground(level.player);
		HealthHandler enemy = Enemy(level.player.transform.position + new Vector3(4, 0, 0));
		// An enemy-sourced drop of exactly three coins, since minSpawnCount and maxSpawnCount are
		// both 3.
		Inspector.Set(enemy.gameObject.AddComponent<CollectibleSource>(), "coinSource", CoinsSources.SOURCE_ENEMY, "currencyType", GameCurrency.COINS, "minSpawnCount", 3, "maxSpawnCount", 3);
		FrameLoop.Step();

		enemy.getHit(Vector3.zero, 100f, DamageType.TYPE_DEFAULT, level.player);
		// The drop is five coins valued 5, 5, 5, 5 and 10, 30 in all; after 120 frames every coin
		// has reached the player and the session's enemy coins are 30.
		Assert.Equal(new[] { 5, 5, 5, 5, 10 }, Object.FindObjectsOfType<CollectibleHandler>().Select(coin => coin.currencyAmount).OrderBy(a => a));
		FrameLoop.Run(120);
		Assert.Equal(30, GameData.Instance.getSessionEnemyCoins());
		Assert.Empty(Object.FindObjectsOfType<CollectibleHandler>());
	}

	[Fact]
	public void AWeaponItemArmsThePlayerWithItsWeaponForItsDuration()
	{
		// Duration 2 is 120 frames of holding the shotgun.
		Item(2).AddComponent<EquipWeapon>().weaponId = WeaponIds.SHOTGUN;
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, range = 6 }, new WeaponSpecs { id = WeaponIds.SHOTGUN, range = 3 } });
		LevelController level = Level();
		level.player.AddComponent<BoxCollider>();
		Object.DestroyImmediate(level.player.GetComponent<PlayerShootingHandler>()); // the scene's gun, which this one replaces
		ShootingHandler gun = level.player.AddComponent<ShootingHandler>();
		FrameLoop.Step();

		// Three frames after the slot is used, the gun reports the shotgun spec and its range 3.
		// At frame 113 it still does; by frame 133 it is back on the rifle.
		level.skillSlots[0].activated();
		FrameLoop.Run(3);
		Assert.Equal(WeaponIds.SHOTGUN, gun.getSpecs().id);
		Assert.Equal(3, gun.getRange());
		FrameLoop.Run(110);
		Assert.Equal(WeaponIds.SHOTGUN, gun.getSpecs().id);
		FrameLoop.Run(20);
		Assert.Equal(WeaponIds.ASSAULT_RIFLE, gun.getSpecs().id);
	}

	[Fact]
	public void AHammerItemSwingsFromTheHandKeepsThePlayerSafeThenSmashesTheEnemiesInFrontAndEnds()
	{
		GameObject prefab = Item();
		GameObject smashPrefab = Resources.Load<GameObject>("ItemsTest/Smash");
		PioneerSkills skills = GameData.Instance.getSkills();
		// The smash's card gives radius 2 and damage 40.
		smashPrefab.AddComponent<HammerHit>().HammerSkillReference = Card((skills.RadiusIncreaseUpgrade, 2), (skills.DamageIncreaseUpgrade, 40));
		// The animation trigger is "Hammer" for 1 s, with the smash spawned 0.5 s in, 3 units in
		// front of the player.
		Inspector.Set(prefab.AddComponent<MaleeSkill>(), "AttackAnimationTriggerName", "Hammer", "AnimationLengthSeconds", 1f, "SpawnEndPrefabAfterSeconds", 0.5f, "PrefabSpawnedOnEnd", smashPrefab, "PrefabSpawnedOnEndFrontOffset", 3f);
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, range = 6 } });
		LevelController level = Level();
		GameObject player = Player(level);
		Vector3 front = player.transform.position + player.transform.forward * 3;
		// Seen from the smash point, near stands 2 right (on the radius), far 4 right, and a
		// friendly unit 1 left.
		HealthHandler near = Enemy(front + Vector3.right * 2), far = Enemy(front + Vector3.right * 4), friend = Inspector.Set(Enemy(front + Vector3.left), "type", HealthType.TYPE_FRIENDLY);
		// The gun model at Spine_03/weapon must be hidden during the swing.
		GameObject weapon = player.transform.Find("Spine_03/weapon").gameObject;
		HealthHandler health = player.GetComponent<HealthHandler>();

		level.skillSlots[0].activated();
		FrameLoop.Run(3);
		MaleeSkill swing = Object.FindObjectOfType<MaleeSkill>();
		// The swing is attached to the player's hand bone "Biped_Shadow:RMiddle1".
		Assert.Equal("Biped_Shadow:RMiddle1", swing.transform.parent.name);
		Assert.True(player.GetComponent<Animator>().GetBool("Hammer"));
		// While swinging, the player is in god mode, its attacks are blocked and
		// SkillSlot.isAnyItemActive is set.
		Assert.True(health.getGodMode() && player.GetComponent<ShootingHandler>().preventAttacks && SkillSlot.isAnyItemActive);
		Assert.False(weapon.activeSelf);
		// At 36 frames, past 0.5 s, the smash stands at the front point; near drops to 100 - 40 =
		// 60, while far and the friend are untouched.
		FrameLoop.Run(33);
		GameObject smash = GameObject.Find("Smash(Clone)");
		Assert.Equal(front, smash.transform.position);
		Assert.Equal(60, near.getHealth());
		Assert.Equal(new[] { 100f, 100f }, new[] { far.getHealth(), friend.getHealth() });

		// At 68 frames, past the 1 s animation, the swing is destroyed and each state set during
		// it is undone.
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
		// Two strikes of 30 damage in radius 3, against hostiles only. The timings add up to no
		// damage by frame 100, the first strike by frame 130 and the second by frame 190.
		Inspector.Set(prefab.AddComponent<OrbitalStriker>(), "count", 2, "explosionDmg", 30f, "explosionRadius", 3f, "interval", 1f, "strikeDelay", 1f, "startCooldown", 1f, "movementSpeed", 20f,
			"explosionEffect", PoolIds.POOLED_GROUND_EXPLOSION, "dmgAreaLine", lines[0].AddComponent<LineRenderer>(), "strikeLine", lines[1].AddComponent<LineRenderer>(),
			"targetType", HealthType.TYPE_HOSTILE, "damagesTypes", new[] { HealthType.TYPE_HOSTILE });
		LevelController level = Level();
		// Called after Level, Pooled leaves the ground explosion as the only pool spec.
		Pooled(PoolIds.POOLED_GROUND_EXPLOSION);
		Vector3 at = level.player.transform.position + new Vector3(8, 0, 0);
		// The closest enemy is 8 right; beside is 2 from it, inside radius 3; away is 6 from it,
		// outside.
		HealthHandler closest = Enemy(at), beside = Enemy(at + new Vector3(0, 0, 2)), away = Enemy(at + new Vector3(0, 0, 6));
		FrameLoop.Step();

		level.skillSlots[0].activated();
		// By frame 100 the striker sits on the closest enemy and has not struck yet.
		FrameLoop.Run(100);
		OrbitalStriker striker = Object.FindObjectOfType<OrbitalStriker>();
		Assert.Equal(at, striker.transform.position);
		Assert.Equal(100, closest.getHealth());
		FrameLoop.Run(30);
		// Each strike takes 30 from the two inside the radius, leaving 70 and then 40; after the
		// second the striker is inactive.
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
		// chance 1 and onTimer 1 s, with the count taken from the card's value of 4.
		Inspector.Set(prefab.AddComponent<SpawnItems>(), "spawnIds", new[] { PoolIds.POOLED_TIMED_GRENADE }, "chance", 1f, "onTimer", 1f, "countIncreaseSkill", Card((GameData.Instance.getSkills().CountIncreaseUpgrade, 4)));
		LevelController level = Level();
		Pooled(PoolIds.POOLED_TIMED_GRENADE);

		level.skillSlots[0].activated();
		// No mine after 30 frames. By frame 65 there are four mines, each 1.5 units from the field
		// at four distinct points, and the field is gone.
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
	public void AnAimedItemSetsOffFromTheGunTowardTheClosestEnemyAndTurnsThePlayerToIt()
	{
		GameObject prefab = Item();
		// The item aims itself and moves forward at speed 6.
		prefab.AddComponent<PlayerSpawned>().autoTargeting = true;
		prefab.AddComponent<LinearMovementHandler>().speed = 6;
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, range = 10 } });
		LevelController level = Level();
		level.player.AddComponent<BoxCollider>();
		Object.DestroyImmediate(level.player.GetComponent<PlayerShootingHandler>()); // the scene's gun, which this one replaces
		ShootingHandler gun = level.player.AddComponent<ShootingHandler>();
		// Bullets spawn from the Spine_03 child, raised one unit.
		gun.bulletSpawn = level.player.transform.Find("Spine_03");
		gun.bulletSpawn.localPosition = Vector3.up;
		// The enemy at (-6, 0, 6) is about 8.5 units away, inside range 10.
		HealthHandler enemy = Enemy(level.player.transform.position + new Vector3(-6, 0, 6));
		FrameLoop.Step();

		level.skillSlots[0].activated();
		FrameLoop.Run(3);
		Vector3 toEnemy = (enemy.transform.position - level.player.transform.position).normalized;
		// Within 3 frames the player faces the enemy, less than 1 degree off, and the item appears
		// about one unit from the spawn point toward the enemy.
		Assert.True(Vector3.Angle(toEnemy, level.player.transform.forward) < 1);
		Transform rocket = Object.FindObjectOfType<PlayerSpawned>().transform;
		Assert.True(Vector3.Distance(gun.bulletSpawn.position + toEnemy, rocket.position) < 0.2f);
		float away = Vector3.Distance(rocket.position, enemy.transform.position);
		FrameLoop.Run(30);
		// 30 frames at speed 6 close 3 units.
		Assert.Equal(away - 3, Vector3.Distance(rocket.position, enemy.transform.position), 1);
	}

	[Fact]
	public void AMissileSalvoArcsOutToBothSidesAndComesDownOnTheTarget()
	{
		// Four missiles per shot at projectileSpeed 1, with firerate 0.5 and range 20.
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.HAND_CANNON, resourcePath = "ItemsTest/Missile", nrOfBullets = 4, projectileSpeed = 1, firerate = 0.5f, range = 20 });
		GameObject missile = Resources.Load<GameObject>("ItemsTest/Missile");
		Inspector.Set(missile.AddComponent<MissileLauncher>(), "maxDistance", 50f, "amplitude", 2f);
		missile.AddComponent<BulletHandler>().maxLife = 10;
		var launcher = new GameObject("Launcher");
		// The launcher sits 3 up and 20 ahead; the enemy is 10 along x and 3 down from it, back at
		// the player's height.
		launcher.transform.position = player.transform.position + new Vector3(0, 3, 20);
		launcher.AddComponent<BoxCollider>();
		Inspector.Set(launcher.AddComponent<ShootingHandler>(), "weaponId", WeaponIds.HAND_CANNON, "damageBase", 1f);
		HealthHandler enemy = Enemy(launcher.transform.position + new Vector3(10, -3, 0));
		FrameLoop.Step();
		// firerate 0.5 s is 30 frames, so clearing the target at frame 20 leaves a single salvo to
		// check.
		launcher.transform.forward = Vector3.right;
		launcher.GetComponent<ShootingHandler>().setTarget(enemy.gameObject);

		FrameLoop.Run(20);
		launcher.GetComponent<ShootingHandler>().setTarget(null);
		MissileLauncher[] salvo = Object.FindObjectsOfType<MissileLauncher>().Where(m => m.gameObject.activeInHierarchy).ToArray();
		Assert.Equal(4, salvo.Length);
		// Each missile's z offset from the launcher, clamped to ±1 and rounded, must read -1, 0,
		// 0, 1: one arcs to each side and two stay central.
		var sides = salvo.Select(m => Mathf.Round(Mathf.Clamp(m.transform.position.z - launcher.transform.position.z, -1, 1))).OrderBy(z => z);
		Assert.Equal(new[] { -1f, 0f, 0f, 1f }, sides);
		var landed = new Dictionary<MissileLauncher, Vector3>();
		// For up to 240 frames, each missile's position is recorded on the first frame that
		// hasReachedTarget reports true.
		for (int i = 0; i < 240 && landed.Count < 4; i++)
		{
			FrameLoop.Step();
			foreach (MissileLauncher m in salvo.Where(m => m.hasReachedTarget() && !landed.ContainsKey(m))) landed[m] = m.transform.position;
		}
		Assert.Equal(4, landed.Count);
		// Each landing must be within 0.3 of the enemy horizontally and below y 0.1.
		Assert.All(landed.Values, at => Assert.True(Vector3.Scale(at - enemy.transform.position, new Vector3(1, 0, 1)).magnitude < 0.3f && at.y < 0.1f));
	}

	[Fact]
	public void AHomingNeedleSeeksOutAnEnemyNearThePlayerAndTurnsBackToHitItAgain()
	{
		GameObject player = EnemyJobsTests.Level();
		GameObject hit = Resources.Load<GameObject>("ItemsTest/NeedleHit");
		hit.AddComponent<ParticleSystem>();
		var needle = new GameObject("Needle");
		needle.transform.position = player.transform.position;
		// The card gives damage 15, and the hit effect prefab has a ParticleSystem.
		Inspector.Set(needle.AddComponent<HomingNeedleAI>(), "HitFxPrefab", hit, "DamageUpgrade", Card((GameData.Instance.getSkills().DamageIncreaseUpgrade, 15)));
		HealthHandler enemy = Enemy(player.transform.position + new Vector3(-5, 0, 8));

		// Pass waits 20 frames, then steps up to 240 more until the needle is within 0.5 of a
		// point 0.5 above the enemy, then delivers the hit by trigger.
		void Pass()
		{
			FrameLoop.Run(20);
			for (int i = 0; i < 240 && Vector3.Distance(needle.transform.position, enemy.transform.position + Vector3.up * 0.5f) > 0.5f; i++) FrameLoop.Step();
			needle.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		}
		Pass();
		// One pass takes the enemy from 100 to 85 and shows the effect; a second pass after the
		// needle turns back brings it to 70.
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
		// near stands 5 units from the decoy point, far 20.
		MeleeHandler near = Enemy(at + new Vector3(5, 0, 0)).gameObject.AddComponent<MeleeHandler>(), far = Enemy(at + new Vector3(20, 0, 0)).gameObject.AddComponent<MeleeHandler>();
		FrameLoop.Step();
		near.setTarget(player);
		far.setTarget(player);

		new GameObject("Decoy").AddComponent<RobotDecoy>().transform.position = at;
		// One frame after the decoy appears, near has dropped the player and far has not; when
		// near takes the player again, it is cleared again within 61 frames.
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
		// The shotgun spec is the robot's melee attack: damage 10 every 0.5 s within range 6.
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, range = 1 }, new WeaponSpecs { id = WeaponIds.SHOTGUN, isMeleeAttack = true, damage = 10, firerate = 0.5f, range = 6 });
		player.AddComponent<MeleeHandler>();
		// robotHPBoost 0.5 raises the robot's 100 base health by half, to 150.
		GameData.Instance.robotHPBoost = 0.5f;
		GameObject robot = Robot(player, 15);
		HealthHandler health = robot.GetComponent<HealthHandler>();
		HealthHandler enemy = Enemy(player.transform.position + new Vector3(5, 0, 5));
		FrameLoop.Step();
		// The robot is expected to go after the player's target.
		player.GetComponent<MeleeHandler>().setTarget(enemy.gameObject);

		FrameLoop.Run(240);
		Assert.InRange(Vector3.Distance(robot.transform.position, player.transform.position), 2, 3.5f);
		Assert.Equal(150, health.getMaxHealth());
		// After 240 frames the robot is 2 to 3.5 units from the player and has hit at least twice,
		// taking the enemy to 80 or below.
		Assert.True(enemy.getHealth() <= 80);
		Assert.True(GameData.Instance.isWithoutRobotDeath());
		// The robot's death clears isWithoutRobotDeath.
		health.kill();
		Assert.False(GameData.Instance.isWithoutRobotDeath());
	}

	[Fact]
	public void AGhostAllyLandsWithItsBeaconAndShootsAtTheEnemyNearIt()
	{
		LevelController level = GhostLevel();
		HealthHandler enemy = Enemy(level.player.transform.position + new Vector3(10, 0, 0));

		FrameLoop.Run(20);
		GameObject ghost = GhostController.Instance.getSpawnedGhosts("Ghost").Single();
		// After 20 frames the beacon's ghost stands 4 along x from the player at its height, is
		// counted as one ghost and is among the players.
		Assert.Equal(level.player.transform.position + new Vector3(4, 0, 0), ghost.transform.position);
		Assert.Equal(1, GameData.Instance.numberOfGhosts);
		Assert.Contains(ghost, level.getPlayers());
		BulletHandler Shot() => Object.FindObjectsOfType<BulletHandler>().FirstOrDefault(b => b.gameObject.activeInHierarchy);
		// The loop waits up to 120 frames for a first active bullet. Ten frames later its path
		// points at the enemy within 1 degree, and its hit deals the card's 10.
		for (int i = 0; i < 120 && Shot() == null; i++) FrameLoop.Step();
		BulletHandler shot = Shot();
		Vector3 from = shot.transform.position;
		FrameLoop.Run(10);
		Assert.True(Vector3.Angle(shot.transform.position - from, enemy.transform.position - from) < 1);
		shot.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		Assert.Equal(90, enemy.getHealth());
	}

	[Fact]
	public void AGhostThrowsItsGrenadeBesideItWhenEnemiesCrowdItsTarget()
	{
		LevelController level = GhostLevel();
		Vector3 crowd = level.player.transform.position + new Vector3(12, 0, 0);
		// Three enemies stand bunched 12 away, 1 unit apart along z.
		foreach (Vector3 at in new[] { Vector3.zero, Vector3.forward, Vector3.back }) Enemy(crowd + at);
		FrameLoop.Run(20);
		GameObject ghost = GhostController.Instance.getSpawnedGhosts("Ghost").Single();

		GameObject Grenade() => ListConfig<EquipmentSpecs, EquipmentIds>.instance.pool[EquipmentIds.GRENADE].FirstOrDefault(item => item.activeSelf);
		for (int i = 0; i < 240 && Grenade() == null; i++) FrameLoop.Step();
		// The ghost's grenade is placed 1 to 2 units from it.
		Assert.InRange(Vector3.Distance(Grenade().transform.position, ghost.transform.position), 1, 2);
	}

	[Fact]
	public void AGhostWalksBackToItsBeaconAndLeavesWhenTheObjectiveSaysReturn()
	{
		GhostLevel(true);
		FrameLoop.Run(20);
		GameObject ghost = GhostController.Instance.getSpawnedGhosts("Ghost").Single();
		// Moved 6 units off before the return objective is active, the ghost is still there 60
		// frames later.
		ghost.transform.position += new Vector3(0, 0, 6);
		FrameLoop.Run(60);
		Assert.True(ghost != null);

		// Completing the first kill objective starts the return; within 600 frames the ghost is
		// gone and the ghost count is 0.
		MissionJobsTests.KillEnemy();
		for (int i = 0; i < 600 && ghost != null; i++) FrameLoop.Step();
		Assert.True(ghost == null);
		Assert.Equal(0, GameData.Instance.numberOfGhosts);
	}

	// The rules and error paths that the jobs rest on.

	[Fact]
	public void TheDroneLeavesGemsAndEnemiesBeyondItsReachAlone()
	{
		// Speed 0 with the gem 4 and the enemy 10 away, both beyond the distances of the first
		// drone test: in 30 frames nothing is collected and no bolt is fired.
		Drone(0, 4, 10);
		FrameLoop.Run(30);
		Assert.Equal(0, GameData.Instance.getSessionGemCount());
		Assert.Empty(Bolts());
	}

	[Fact]
	public void NoCoinsDropAtNoDropChanceNorInALiveEventsLevel()
	{
		Item();
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs() });
		LevelController level = Level();
		HealthHandler unlucky = Enemy(level.player.transform.position + new Vector3(4, 0, 0));
		// dropChance 0, so this enemy drops nothing.
		Inspector.Set(unlucky.gameObject.AddComponent<CollectibleSource>(), "currencyType", GameCurrency.COINS, "dropChance", 0f);
		FrameLoop.Step();
		// The session's live event is set after the first enemy's source has had its frame; the
		// second enemy's source is made under the event.
		Inspector.Set(Inspector.Get(GameData.Instance, "_sessionData"), "liveEvent", new LiveEvent());
		HealthHandler eventEnemy = Enemy(level.player.transform.position + new Vector3(-4, 0, 0));
		eventEnemy.gameObject.AddComponent<CollectibleSource>().currencyType = GameCurrency.COINS;
		FrameLoop.Step();

		// Neither kill leaves a collectible.
		unlucky.kill();
		eventEnemy.kill();
		Assert.Empty(Object.FindObjectsOfType<CollectibleHandler>());
	}

	[Fact]
	public void AnItemSlotRefusesWhileAMeleeItemSwingsOrWhenThePlayerIsDead()
	{
		// The swing lasts 1 s, and slot 1 also holds the grenade.
		Inspector.Set(Item().AddComponent<MaleeSkill>(), "AnimationLengthSeconds", 1f, "SpawnEndPrefabAfterSeconds", 1f);
		GameData.Instance.setActiveSkill(1, EquipmentIds.GRENADE);
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, range = 6 } });
		LevelController level = Level();
		Player(level);

		level.skillSlots[0].activated();
		FrameLoop.Run(3);
		// Pressed 3 frames into slot 0's swing, slot 1 records no use; 65 frames later, with the
		// swing over, it does.
		level.skillSlots[1].activated();
		Assert.Equal(0, GameData.Instance.getItemUsed(1));
		FrameLoop.Run(65);
		level.skillSlots[1].activated();
		Assert.Equal(1, GameData.Instance.getItemUsed(1));

		// 400 frames clear slot 1's 5 s cooldown, so the press refused after the player's death is
		// refused because of the death.
		FrameLoop.Run(400);
		level.player.GetComponent<HealthHandler>().kill();
		level.skillSlots[1].activated();
		Assert.Equal(1, GameData.Instance.getItemUsed(1));
	}

	[Fact]
	public void AnItemOfTwoUsesIsPlacedAgainAfterAPauseThenWaitsForItsFirstUsesCooldown()
	{
		Item(4).AddComponent<PlayerSpawned>();
		// NumberOfUses 2 on the only equipment spec.
		Object.FindObjectOfType<EquipmentConfig>().specs[0].NumberOfUses = 2;
		SkillSlot slot = Level().skillSlots[0];
		// Press steps the given frames, uses the slot and returns slot 0's use count.
		int Press(int frames) { FrameLoop.Run(frames); slot.activated(); return GameData.Instance.getItemUsed(0); }

		// Presses land at frames 1, 61, 191, 251, 311 and 381, and only those at 1, 191 and 381
		// count. The count text reads 1 after the first use, 0 after the second, and 1 again by
		// frame 311, just past 300 frames (Cooldown 5) from the first use.
		Assert.Equal(1, Press(1));
		Assert.Equal("1", slot.instanceCountText.text);
		Assert.Equal(1, Press(60));
		Assert.Equal(2, Press(130));
		Assert.Equal("0", slot.instanceCountText.text);
		Assert.Equal(2, Press(60));
		Assert.Equal(2, Press(60));
		Assert.Equal("1", slot.instanceCountText.text);
		Assert.Equal(3, Press(70));
	}

	[Fact]
	public void AnItemThatScattersOnItsDeathWaitsUntilItIsDestroyed()
	{
		GameObject prefab = Item();
		prefab.AddComponent<PlayerSpawned>();
		Inspector.Set(prefab.AddComponent<HealthHandler>(), "type", HealthType.TYPE_FRIENDLY, "healthBase", 50f);
		// Three timed grenades with chance 1, released only on death.
		Inspector.Set(prefab.AddComponent<SpawnItems>(), "spawnIds", new[] { PoolIds.POOLED_TIMED_GRENADE }, "count", 3, "chance", 1f, "onDeath", true);
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs() });
		LevelController level = Level();
		Pooled(PoolIds.POOLED_TIMED_GRENADE);
		GameObject[] Mines() => ListConfig<PoolSpecs, PoolIds>.instance.pool[PoolIds.POOLED_TIMED_GRENADE].Where(m => m.activeSelf).ToArray();

		level.skillSlots[0].activated();
		// No mine after 60 frames. One lethal hit on the 50-health item, and a frame later three
		// mines are out and the item is inactive.
		FrameLoop.Run(60);
		SpawnItems item = Object.FindObjectOfType<SpawnItems>();
		Assert.Empty(Mines());
		item.GetComponent<HealthHandler>().getHit(Vector3.zero, 100, DamageType.TYPE_DEFAULT, null);
		FrameLoop.Step();
		Assert.Equal(3, Mines().Length);
		Assert.False(item.gameObject.activeSelf);
	}

	[Fact]
	public void AnItemComesAfterItsActivationDelayCutByThePassiveCard()
	{
		Item().AddComponent<PlayerSpawned>();
		Object.FindObjectOfType<EquipmentConfig>().specs[0].ActivationDelay = 2;
		PioneerSkills skills = GameData.Instance.getSkills();
		// A CooldownUpgrade of 50 on the passive card halves the 2 s delay to 1 s: nothing is
		// placed by frame 55, and the item is there by frame 65.
		Inspector.Set(skills.PassiveDecreaseItemsCooldown, "upgrades", new List<SkillUpgrade> { new SkillUpgrade { UpgradeType = skills.CooldownUpgrade, Values = new[] { 50f } } }, "skillUpgrades", null);
		LevelController level = Level();
		GameObject Placed() => ListConfig<EquipmentSpecs, EquipmentIds>.instance.pool[EquipmentIds.GRENADE].FirstOrDefault(item => item.activeSelf);

		level.skillSlots[0].activated();
		FrameLoop.Run(55);
		Assert.Null(Placed());
		FrameLoop.Run(10);
		Assert.NotNull(Placed());
	}

	[Fact]
	public void ASummonedUnitDiesWhenItsItemsTimeRunsOut()
	{
		GameObject prefab = Item(2);
		prefab.AddComponent<PlayerSpawned>();
		Inspector.Set(prefab.AddComponent<HealthHandler>(), "type", HealthType.TYPE_FRIENDLY, "healthBase", 100f);
		LevelController level = Level();

		level.skillSlots[0].activated();
		// Duration 2 is 120 frames: the unit is alive at 110 and dead by 125.
		FrameLoop.Run(110);
		HealthHandler unit = Object.FindObjectsOfType<HealthHandler>().Single(h => h.GetComponent<PlayerSpawned>());
		Assert.False(unit.isDead());
		FrameLoop.Run(15);
		Assert.True(unit.isDead());
	}

	[Fact]
	public void AnAnimatedItemWhoseTimeRunsOutStopsAttackingPlaysItsGoingAndLeavesAfterItsDelay()
	{
		GameObject prefab = Item(1);
		// Time runs out after 1 s; the item then sets the "Fold" trigger and leaves 0.5 s later.
		Inspector.Set(prefab.AddComponent<PlayerSpawned>(), "AnimationControlledDeactivation", true, "DeactivationAnimatorTriggerName", "Fold", "ObjectDeactivationDelayTime", 0.5f);
		prefab.AddComponent<BoxCollider>();
		prefab.AddComponent<MeleeHandler>();
		new GameObject("Model", typeof(Animator)).transform.SetParent(prefab.transform);
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, range = 6 } });
		LevelController level = Level();

		level.skillSlots[0].activated();
		// At 50 frames it still attacks. At 65 attacks are stopped and Fold is set while the item
		// stays active. At 95, past 60 + 30 frames, it is inactive.
		FrameLoop.Run(50);
		PlayerSpawned item = Object.FindObjectOfType<PlayerSpawned>();
		Assert.False(item.GetComponent<MeleeHandler>().preventAttacks);
		FrameLoop.Run(15);
		Assert.True(item.GetComponent<MeleeHandler>().preventAttacks && item.GetComponentInChildren<Animator>().GetBool("Fold"));
		Assert.True(item.gameObject.activeSelf);
		FrameLoop.Run(30);
		Assert.False(item.gameObject.activeSelf);
	}

	[Fact]
	public void ARobotFarFromThePlayerDropsItsTargetAndHurriesBackAtTripleSpeed()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, range = 1 }, new WeaponSpecs { id = WeaponIds.SHOTGUN, isMeleeAttack = true, damage = 10, firerate = 0.5f, range = 6 });
		player.AddComponent<MeleeHandler>();
		GameObject robot = Robot(player, 30);
		// The robot stands 30 from the player, with an enemy 2 beyond it.
		HealthHandler enemy = Enemy(robot.transform.position + new Vector3(2, 0, 0));
		FrameLoop.Step();
		player.GetComponent<MeleeHandler>().setTarget(enemy.gameObject);

		// Two frames in, the robot has dropped its target and chases at 18, three times its 6.
		// Once it is back within 2 to 3.5 units, its speed returns to 6.
		FrameLoop.Run(2);
		Assert.Null(robot.GetComponent<MeleeHandler>().getTarget());
		Assert.Equal(18, robot.GetComponent<TargetChaseHandler>().speed);
		FrameLoop.Run(240);
		Assert.InRange(Vector3.Distance(robot.transform.position, player.transform.position), 2, 3.5f);
		Assert.Equal(6, robot.GetComponent<TargetChaseHandler>().speed);
	}

	[Fact]
	public void AGhostThatLandsFarFromThePlayerComesToItsSide()
	{
		// The beacon lands 30 along x; after 360 more frames the ghost is within 11 units of the
		// player.
		LevelController level = GhostLevel(false, 30);
		FrameLoop.Run(20);
		GameObject ghost = GhostController.Instance.getSpawnedGhosts("Ghost").Single();
		FrameLoop.Run(360);
		Assert.True(Vector3.Distance(ghost.transform.position, level.player.transform.position) < 11);
	}

	[Fact]
	public void TheConsoleAddsGhostsBesideThePlayerKillsOneAndWithdrawsThemAll()
	{
		LevelController level = GhostLevel();
		FrameLoop.Run(20);
		// addGhost 2 adds two ghosts to the beacon's one, 3 in all, and the two added stand within
		// 4.3 of the player.
		ConsoleCommandManager.CallConsoleCommand("addGhost 2");
		FrameLoop.Step();
		List<GameObject> ghosts = GhostController.Instance.getSpawnedGhosts();
		Assert.Equal(3, GameData.Instance.numberOfGhosts);
		Assert.All(ghosts.Skip(1), ghost => Assert.InRange(Vector3.Distance(ghost.transform.position, level.player.transform.position), 0, 4.3f));

		// Two killGhost calls kill the first two ghosts in the list. removeGhost then destroys the
		// third, and removeGhosts the rest, bringing the count back to 0.
		ConsoleCommandManager.CallConsoleCommand("killGhost");
		ConsoleCommandManager.CallConsoleCommand("killGhost");
		Assert.Equal(new[] { true, true, false }, ghosts.Select(ghost => ghost.GetComponent<HealthHandler>().isDead()));
		ConsoleCommandManager.CallConsoleCommand("removeGhost");
		FrameLoop.Step();
		Assert.Equal(new[] { false, false, true }, ghosts.Select(ghost => ghost == null));
		ConsoleCommandManager.CallConsoleCommand("removeGhosts");
		FrameLoop.Step();
		Assert.All(ghosts, ghost => Assert.True(ghost == null));
		Assert.Equal(0, GameData.Instance.numberOfGhosts);
	}
}
