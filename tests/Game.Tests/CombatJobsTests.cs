/*
 * Drives the player's combat loop frame by frame in scenes built entirely in code, then checks
 * positions, health, pools and UI after fixed FrameLoop runs. Level and Ground, which
 * ItemsJobsTests also uses, give a mission that keeps running with the player standing on a
 * collider. Weapon, Gun, Enemy, Mech and Stunnable then add bullets, the player's gun, targets and
 * the mech, and each test sends pointer events, OnTriggerEnter messages or getHit calls before
 * stepping. Prefabs are described by JSON files written into Resources.folder under the name their
 * resourcePath gives. The frame counts in the assertions line up with 60 frames a second: a 12
 * units/s bullet is 2 units out after 10 frames.
 */
using System.IO;
using System.Linq;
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

	/// <summary>The Game scene of a mission that lasts, its player (able to walk) on the ground.</summary>
	internal static LevelController Level()
	{
		// Everything between StartGame and the MissionJobsTests.Level call sets up the profile and
		// the configs that the mission then starts with; ItemsJobsTests.Item keeps the same order.
		MissionJobsTests.StartGame(0);
		PioneerSkills skills = GameData.Instance.getSkills();
		// The passive cooldown card is stored in the profile's skill dictionary under its own Id,
		// so lookups of that card by Id find it.
		skills.SkillsDictionary[skills.PassiveDecreaseItemsCooldown.Id] = skills.PassiveDecreaseItemsCooldown;
		// Slot 0 holds the grenade and slots 1 and 2 are emptied, so only one skill slot carries
		// an item.
		GameData.Instance.setActiveSkill(0, EquipmentIds.GRENADE);
		GameData.Instance.setActiveSkill(1, EquipmentIds.NONE);
		GameData.Instance.setActiveSkill(2, EquipmentIds.NONE);
		// A prefab description whose single component is PlayerSpawned; the grenade spec below
		// names it through resourcePath "CombatTestItem".
		File.WriteAllText(Path.Combine(Resources.folder, "CombatTestItem.json"), "{ \"m_Components\": [ { \"m_Script\": \"PlayerSpawned\" } ] }");
		// The equipment config holds only the grenade spec, bound to the pioneer's Grenade skill,
		// with Cooldown 2.
		Play.Scenes.Add<EquipmentConfig>().specs = new[] { new EquipmentSpecs { id = EquipmentIds.GRENADE, Skill = skills.Grenade, Cooldown = 2, resourcePath = "CombatTestItem" } };
		// A single default WeaponSpecs fills WeaponConfig; tests that need a real weapon replace
		// ListConfig's specs afterwards.
		Inspector.Add<ListConfig<WeaponSpecs, WeaponIds>>("WeaponConfig", "specs", new[] { new WeaponSpecs() });
		// enemiesToKill 99 keeps the mission from finishing during a test; the frozen test reads
		// its counter as "1/99" after one kill.
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 99) });
		Ground(level.player);
		return level;
	}

	/// <summary>The scene's terrain: a wide box that the player's collider stands on.</summary>
	internal static void Ground(GameObject player)
	{
		// Placed on the TerrainPlane layer; the 1000 by 1000 box lets the player walk far in any
		// direction without leaving it.
		var terrain = new GameObject("Terrain") { layer = LayerMask.NameToLayer("TerrainPlane") };
		terrain.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
		// Centred one unit below the player with a height of 1, the top face sits half a unit
		// below the player's position: a player at y = 0 gives a top at y = -0.5.
		terrain.transform.position = player.transform.position + Vector3.down;
	}

	[Fact]
	public void TheJoystickWalksThePlayerAndTheCameraFollowsAndShakes()
	{
		LevelController level = Level();
		// The joystick has its own RectTransform and Image plus an "Inner" child, and that child
		// is created before JoystickHandler is added.
		var joystick = new GameObject("Joystick", typeof(RectTransform), typeof(Image));
		new GameObject("Inner", typeof(RectTransform), typeof(Image)).transform.SetParent(joystick.transform, false);
		JoystickHandler stick = joystick.AddComponent<JoystickHandler>();
		level.player.AddComponent<MeleeHandler>();
		Inspector.Set(level.player.AddComponent<TapToMove>(), "joystick", joystick);
		// 120 frames pass before the start position is taken, so the run begins from a settled
		// player.
		FrameLoop.Run(120);

		Vector3 start = level.player.transform.position;
		// Pressing at (100, 1) must move the player along the +x/-z diagonal: after 60 frames both
		// components are beyond 1 unit and their sum stays within 0.1, so x is about -z.
		stick.OnPointerDown(new Vector2(100, 1));
		FrameLoop.Run(60);
		Vector3 walked = level.player.transform.position;
		Vector3 way = walked - start;
		Assert.True(way.x > 1f && way.z < -1f);
		Assert.True(Mathf.Abs(way.x + way.z) < 0.1f);

		// After release one frame is stepped and the position taken; the next 10 frames must leave
		// the player exactly there, so walking stops with the stick.
		stick.OnPointerUp(Vector2.zero);
		FrameLoop.Step();
		walked = level.player.transform.position;
		FrameLoop.Run(10);
		Assert.Equal(walked, level.player.transform.position);
		CameraFollow follow = level.mainCamera.GetComponent<CameraFollow>();
		Vector3 still = level.mainCamera.transform.position;
		// The camera's x is the player's x plus CameraFollow.xOffset, compared to one decimal
		// place.
		Assert.Equal(walked.x + follow.xOffset, still.x, 1);

		// shake(0.5f, 2f) must move the camera off its resting point on the very next frame and
		// bring it back exactly to that point within 41 frames.
		follow.shake(0.5f, 2f);
		FrameLoop.Step();
		Assert.NotEqual(still, level.mainCamera.transform.position);
		FrameLoop.Run(40);
		Assert.Equal(still, level.mainCamera.transform.position);
	}

	/// <summary>A weapon whose bullet prefab (a collider, a movement and the BulletHandler) the pool loads from Resources.</summary>
	static WeaponSpecs Weapon(string movement)
	{
		// The movement type's name is part of the file name, so each movement gets its own prefab
		// file and resourcePath.
		string name = "CombatTestBullet" + movement;
		// The prefab holds a BoxCollider, the named movement component and a BulletHandler with
		// removeOnHit set.
		File.WriteAllText(Path.Combine(Resources.folder, name + ".json"), "{ \"m_Components\": [ { \"m_Script\": \"UnityEngine.BoxCollider\" }, { \"m_Script\": \"" + movement + "\" }, { \"m_Script\": \"BulletHandler\", \"removeOnHit\": true } ] }");
		// The figures the tests rely on: damage 30 takes a 100-health enemy to 70; range 6 at
		// speed 12 ends a miss after half a second (30 frames); firerate 0.25 spaces shots 15
		// frames apart, so the hold test sees 3 shots in 40 frames.
		return new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, resourcePath = name, initialPoolSize = 2, damage = 30, firerate = 0.25f, range = 6, projectileSpeed = 12, nrOfBullets = 1 };
	}

	static HealthHandler Enemy(Vector3 position)
	{
		// A hostile HealthHandler with 100 base health; the BoxCollider gives tests a Collider to
		// pass to OnTriggerEnter.
		var enemy = Inspector.Add<HealthHandler>("Enemy", "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
		enemy.gameObject.AddComponent<BoxCollider>();
		enemy.transform.position = position;
		// One frame is stepped before the enemy is returned, so it has run a frame before any test
		// hits it.
		FrameLoop.Step();
		return enemy;
	}

	[Fact]
	public void ABulletFliesHitsItsTargetDealsItsDamageAndGoesBackToThePool()
	{
		LevelController level = Level();
		WeaponSpecs weapon = Weapon("LinearMovementHandler");
		// The weapon replaces ListConfig's specs, and its pool is filled with its initialPoolSize
		// of 2 bullets before getFromPool is used.
		ListConfig<WeaponSpecs, WeaponIds>.instance.specs = new[] { weapon };
		ListConfig<WeaponSpecs, WeaponIds>.AddNewElementsToPool(weapon);
		Vector3 from = level.player.transform.position;
		HealthHandler enemy = Enemy(from + Vector3.forward * 3);

		// Fire takes a pooled bullet, moves it to the player's position, then calls init, sets
		// MaxRange and sets the target, in that order.
		BulletHandler Fire(Vector3 at)
		{
			BulletHandler bullet = ListConfig<WeaponSpecs, WeaponIds>.getFromPool(weapon.id).GetComponent<BulletHandler>();
			bullet.transform.position = from;
			bullet.init(weapon.projectileSpeed, 1, weapon.damage, DamageType.TYPE_DEFAULT, level.player);
			bullet.MaxRange = weapon.range;
			bullet.setTarget(at);
			return bullet;
		}
		// One bullet is aimed at the enemy 3 units ahead, the other 20 units behind, well beyond
		// the range of 6.
		BulletHandler hit = Fire(enemy.transform.position), miss = Fire(from + Vector3.back * 20);
		FrameLoop.Run(10);
		// 12 units/s for 10 frames carries the bullet 2 units, 1 unit short of the enemy; the hit
		// is then delivered by sending OnTriggerEnter directly.
		Assert.Equal(from.z + 2f, hit.transform.position.z, 0);
		hit.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());

		// 100 base health minus damage 30 leaves 70, and removeOnHit has deactivated the bullet
		// while the miss is still out.
		Assert.Equal(70f, enemy.getHealth());
		Assert.False(hit.gameObject.activeSelf);
		Assert.True(miss.gameObject.activeSelf);
		// After 35 frames in all, the miss has passed the 30 frames that range 6 allows at 12
		// units/s; it is inactive and stopped at z - 6.
		FrameLoop.Run(25);
		Assert.False(miss.gameObject.activeSelf);
		Assert.Equal(from.z - weapon.range, miss.transform.position.z, 0);
		// With both bullets inactive again, the pool's next handout must be the bullet that hit.
		Assert.Same(hit.gameObject, ListConfig<WeaponSpecs, WeaponIds>.getFromPool(weapon.id));
	}

	[Fact]
	public void FrozenStopsTheEnemyAndHurtsGodModeBlocksDamageAndTheKillIsCounted()
	{
		LevelController level = Level();
		var enemy = new GameObject("Enemy");
		enemy.AddComponent<BoxCollider>();
		// The status handler is given a FROZEN entry in its effects list before any freeze is
		// applied.
		Inspector.Set(enemy.AddComponent<StatusEffectHandler>(), "effects", new[] { new StatusEffect { id = StatusEffectIds.STATUS_FROZEN } });
		var health = Inspector.Set(enemy.AddComponent<HealthHandler>(), "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
		var attack = enemy.AddComponent<MeleeHandler>();
		var movement = enemy.AddComponent<LinearMovementHandler>();
		FrameLoop.Step();
		// The enemy is registered as spawned, so the kill at the end shows up in the objective
		// counter.
		SpawnerUtils.EnemySpawned(enemy);

		// A 1-second freeze carrying 10 damage from the player: 5 of it is expected by frame 30
		// and the rest by frame 65, with MeleeHandler and LinearMovementHandler disabled during
		// the freeze and enabled again after it.
		enemy.GetComponent<StatusEffectHandler>().applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f, 10f, level.player);
		FrameLoop.Run(30);
		Assert.False(attack.enabled || movement.enabled);
		Assert.Equal(95f, health.getHealth(), 0);
		FrameLoop.Run(35);
		Assert.True(attack.enabled && movement.enabled);
		Assert.Equal(90f, health.getHealth(), 0);
		enemy.GetComponent<StatusEffectHandler>().applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f); // a freeze that does no harm after one that did
		FrameLoop.Run(65);
		Assert.Equal(90f, health.getHealth(), 0);

		// God mode absorbs the whole 50-point hit; with god mode off, 200 exceeds the remaining 90
		// and the enemy dies.
		health.setGodMode(true);
		health.getHit(Vector3.zero, 50f, DamageType.TYPE_DEFAULT, level.player);
		Assert.Equal(90f, health.getHealth(), 0);
		health.setGodMode(false);
		health.getHit(Vector3.zero, 200f, DamageType.TYPE_DEFAULT, level.player);
		Assert.True(health.isDead());
		// One kill out of enemiesToKill 99 is shown as "1/99".
		Assert.Equal("1/99", MissionController.Instance.TopObjectiveCounter.text);
	}

	[Fact]
	public void AKilledEnemyDropsGemsThatFlyToThePlayerAndCountInTheSession()
	{
		LevelController level = Level();
		HealthHandler enemy = Enemy(level.player.transform.position + Vector3.forward * 4);
		// With minSpawnCount and maxSpawnCount both 2, exactly two gems drop on death.
		Inspector.Set(enemy.gameObject.AddComponent<CollectibleSource>(), "currencyType", GameCurrency.GEMS, "minSpawnCount", 2, "maxSpawnCount", 2);
		FrameLoop.Step();

		// 100 damage matches the enemy's 100 base health, so this single hit kills it.
		enemy.getHit(Vector3.zero, 100f, DamageType.TYPE_DEFAULT, level.player);
		CollectibleHandler[] gems = Object.FindObjectsOfType<CollectibleHandler>();
		Assert.Equal(2, gems.Length);
		// After 30 frames the gems are still on their way and nothing is counted; by frame 90 both
		// have reached the player and the session count is 2.
		FrameLoop.Run(30);
		Assert.Equal(0, GameData.Instance.getSessionGemCount());
		FrameLoop.Run(60);
		Assert.Equal(2, GameData.Instance.getSessionGemCount());
		// Each gem must end destroyed or inactive; a destroyed component compares equal to null in
		// Unity.
		Assert.All(gems, gem => Assert.False(gem != null && gem.gameObject.activeSelf));
	}

	/// <summary>The player's gun: its model holds the bullet spawn point, its overheat time, damage and range come from its upgrade card.</summary>
	static PlayerShootingHandler Gun(LevelController level, WeaponSpecs weapon, float overheatTime)
	{
		PioneerSkills skills = GameData.Instance.getSkills();
		Skill card = ScriptableObject.CreateInstance<Skill>();
		card.Id = "COMBAT_TEST_GUN";
		var upgrades = new System.Collections.Generic.List<SkillUpgrade>();
		// One card carries three upgrades: overheat time, damage and range. Each Values array
		// repeats the value, so every entry of an upgrade gives the same number.
		foreach (var (type, value) in new[] { (skills.WeaponOverheat, overheatTime), (skills.WeaponDamage, weapon.damage), (skills.WeaponRange, weapon.range) })
			upgrades.Add(new SkillUpgrade { UpgradeType = type, Values = new[] { value, value } });
		Inspector.Set(card, "upgrades", upgrades);
		skills.SkillsDictionary[card.Id] = card;
		weapon.WeaponUpgradeSkills = new[] { card };
		// The weapon's model prefab is loaded from "CombatTestGun" and given a BulletSpawnPoint
		// child before the new gun is added.
		weapon.weaponPrefabPath = "CombatTestGun";
		ListConfig<WeaponSpecs, WeaponIds>.instance.specs = new[] { weapon };
		new GameObject("BulletSpawnPoint").transform.SetParent(((GameObject)Resources.Load(weapon.weaponPrefabPath)).transform);
		Play.Scenes.Add<ConsoleManager>();
		Play.Scenes.Add<IngameTextHandler>(level.player);
		Object.DestroyImmediate(level.player.GetComponent<PlayerShootingHandler>()); // the scene's gun, which this one replaces
		var gun = level.player.AddComponent<PlayerShootingHandler>();
		// The overheat system is switched on, and bullets spawn from the player's own transform.
		gun.isOverheatSystemAvaible = true;
		gun.weaponSpawnTransform = level.player.transform;
		// The OverheatHandler on the player gets an Image to use as its cooling indicator.
		gun.GetComponent<OverheatHandler>().CoolingIndicator = new GameObject("CoolingIndicator", typeof(RectTransform)).AddComponent<Image>();
		return gun;
	}

	[Fact]
	public void HoldingAttackFiresPooledBulletsAtTheRateUntilTheGunOverheatsThenItCools()
	{
		LevelController level = Level();
		WeaponSpecs weapon = Weapon("LinearMovementHandler");
		// With cooling 0.5 and range 30, a 12 units/s bullet lasts 2.5 s. None expires before the
		// last count, taken 105 frames after the press, so Fired counts every shot.
		weapon.coolingTime = 0.5f;
		weapon.range = 30;
		PlayerShootingHandler gun = Gun(level, weapon, 1f);
		var button = new GameObject("AttackButton", typeof(Button)).AddComponent<AttackButton>();
		gun.attackButton = button;
		FrameLoop.Step();
		// Fired counts the active bullets in this weapon's pool.
		int Fired() => ListConfig<WeaponSpecs, WeaponIds>.instance.pool[weapon.id].Count(b => b.activeSelf);
		OverheatHandler heat = gun.GetComponent<OverheatHandler>();

		button.OnPointerDown(null);
		FrameLoop.Run(40);
		// Shots 0.25 s apart fall at frames 0, 15 and 30, so 3 are out after 40 frames, and the 1
		// s overheat time has not yet been reached.
		Assert.Equal(3, Fired());
		Assert.False(heat.IsOverheat);
		// By frame 75, after 1.25 s of holding, the 1-second overheat time has passed.
		FrameLoop.Run(35);
		Assert.True(heat.IsOverheat);
		int fired = Fired();
		// While the gun is overheated, 30 more frames of holding add no bullets.
		FrameLoop.Run(30);
		Assert.Equal(fired, Fired());
		// After release, 60 frames are enough for the 0.5 s cooling to end and the temperature to
		// return to 0.
		button.OnPointerUp(null);
		FrameLoop.Run(60);
		Assert.False(heat.IsOverheat || heat.IsCooling);
		Assert.Equal(0f, heat.WeaponTemperature);
	}

	[Fact]
	public void HoldingAttackAimsAtTheClosestEnemyInSightAndRangeMarksAndShootsItThenTheNext()
	{
		LevelController level = Level();
		WeaponSpecs weapon = Weapon("LinearMovementHandler");
		// Overheat time 10 keeps the gun from overheating in this test; the range stays at
		// Weapon's 6.
		PlayerShootingHandler gun = Gun(level, weapon, 10f);
		gun.targetingIndicatorPrefab = new GameObject("Indicator");
		var button = new GameObject("AttackButton", typeof(Button)).AddComponent<AttackButton>();
		gun.attackButton = button;
		Inspector.Add<LevelInfo>("LevelInfo");
		Vector3 p = level.player.transform.position;
		// The wall stands one unit left of the player, between it and the enemy two units left.
		new GameObject("Wall", typeof(BoxCollider)).transform.position = p + Vector3.left;
		// Enemies sit 5 ahead, 4 right, 2 left (behind the wall) and 8 behind (beyond range 6).
		// The closest one in sight and range is the one on the right, enemies[1].
		HealthHandler[] enemies = BulletKindsTests.Enemies(p + Vector3.forward * 5, p + Vector3.right * 4, p + Vector3.left * 2, p + Vector3.back * 8);

		button.OnPointerDown(null);
		FrameLoop.Run(3);
		Assert.Same(enemies[1].gameObject, gun.getTarget());
		GameObject indicator = GameObject.Find("Indicator(Clone)");
		// The indicator sits half a unit below the target's position.
		Assert.Equal(enemies[1].transform.position + Vector3.down * 0.5f, indicator.transform.position);
		// By frame 15 a bullet is flying toward +x, the target's side, along the player's z.
		FrameLoop.Run(12);
		BulletHandler bullet = ListConfig<WeaponSpecs, WeaponIds>.instance.pool[weapon.id].First(b => b.activeSelf).GetComponent<BulletHandler>();
		Assert.True(bullet.transform.position.x > p.x + 1 && Mathf.Abs(bullet.transform.position.z - p.z) < 0.1f);

		// Killing the target moves the aim to the next valid enemy, 5 ahead. After that one dies,
		// the remaining two are behind the wall or out of range, so the gun has no target and the
		// indicator is hidden.
		enemies[1].getHit(Vector3.zero, 100, DamageType.TYPE_DEFAULT, level.player);
		FrameLoop.Run(3);
		Assert.Same(enemies[0].gameObject, gun.getTarget());
		Assert.Equal(enemies[0].transform.position + Vector3.down * 0.5f, indicator.transform.position);
		enemies[0].getHit(Vector3.zero, 100, DamageType.TYPE_DEFAULT, level.player);
		FrameLoop.Run(3);
		Assert.Null(gun.getTarget());
		Assert.False(indicator.activeSelf);
	}

	[Fact]
	public void ATurretAimsAtTheClosestEnemyInRangeAndItsAnimationFiresWithAFlashUntilItsClipReloads()
	{
		WeaponSpecs weapon = Weapon("LinearMovementHandler");
		// A clip of 2 with a 1 s reload, and a muzzle flash loaded from "CombatTestFlash" that
		// shows for 0.1 s per shot.
		weapon.clipSize = 2;
		weapon.reloadTime = 1;
		weapon.isWeaponWithMuzzleFlash = true;
		weapon.muzzleFlashPath = "CombatTestFlash";
		weapon.muzzleFlashTime = 0.1f;
		GameObject player = EnemyJobsTests.Level(weapon);
		((GameObject)Resources.Load(weapon.muzzleFlashPath)).AddComponent<MuzzleFlash>();
		Vector3 p = player.transform.position;
		// Enemies stand 15 and 9 units right of the player. The turret, 5 right, puts them 10 and
		// 4 away, so only the nearer one is within range 6.
		HealthHandler[] enemies = BulletKindsTests.Enemies(p + Vector3.right * 15, p + Vector3.right * 9);
		var turret = new GameObject("Turret", typeof(BoxCollider));
		turret.transform.position = p + Vector3.right * 5;
		var muzzle = new GameObject("Muzzle").transform;
		muzzle.SetParent(turret.transform, false);
		// No extra spawn points or shell emitters are given; bullets come from the single Muzzle
		// child.
		Inspector.Set(turret.AddComponent<TurretShootingHandler>(), "weaponId", weapon.id, "bulletSpawn", muzzle, "bulletSpawns", new Transform[0], "ShellEmiters", new ParticleSystem[0]);
		turret.AddComponent<TurretAI>();
		FrameLoop.Run(40);
		Assert.Same(enemies[1].gameObject, turret.GetComponent<AttackHandler>().getTarget());
		// GetComponentInChildren with true also finds the flash while it is inactive.
		GameObject flash = muzzle.GetComponentInChildren<MuzzleFlash>(true).gameObject;
		int Flying() => ListConfig<WeaponSpecs, WeaponIds>.instance.pool[weapon.id].Count(b => b.activeSelf);

		float[] turns = new float[2];
		// Three spawn events go out: left, right, left. The first two each put one bullet out and
		// show the flash. The third finds the clip of 2 empty, so the count stays at 2 and no
		// flash appears.
		for (int shot = 0; shot < 3; shot++)
		{
			turret.SendMessage(shot == 1 ? "SpawnRightBullet" : "SpawnLeftBullet");
			FrameLoop.Run(2);
			Assert.Equal(shot == 2 ? 2 : shot + 1, Flying());
			// The flash's local y angle is kept for the left and the right shot; the two must
			// differ.
			if (shot < 2) turns[shot] = flash.transform.localEulerAngles.y;
			Assert.Equal(shot < 2, flash.activeSelf);
			// Ten frames after each spawn the flash must be hidden again, past its 0.1 s (6
			// frames).
			FrameLoop.Run(8);
			Assert.False(flash.activeSelf);
		}
		Assert.NotEqual(turns[0], turns[1]);
		BulletHandler bullet = ListConfig<WeaponSpecs, WeaponIds>.instance.pool[weapon.id].First(b => b.activeSelf).GetComponent<BulletHandler>();
		Assert.True(bullet.transform.position.x > turret.transform.position.x + 1);
		// 60 frames later every bullet has used up its range and the 1 s reload has passed, so the
		// next left spawn fires again.
		FrameLoop.Run(60);
		Assert.Equal(0, Flying());
		turret.SendMessage("SpawnLeftBullet");
		FrameLoop.Run(2);
		Assert.Equal(1, Flying());
	}

	[Fact]
	public void ADestroyedHordeTurretIsRepairedByStandingInItsCircle()
	{
		LevelController level = Level();
		var turret = new GameObject("Turret");
		turret.transform.position = level.player.transform.position + Vector3.right * 10;
		turret.AddComponent<BoxCollider>();
		HealthHandler health = Play.Scenes.Add<HealthHandler>(turret);
		health.hitAnimationBone = null;
		var bar = new GameObject("Bar");
		bar.transform.SetParent(turret.transform, false);
		// The health bar is moved under Bar, whose active state the test reads as the bar's
		// visibility.
		health.healthbar.transform.SetParent(bar.transform, false);
		turret.AddComponent<TurretShootingHandler>();
		turret.AddComponent<TurretAI>();
		Play.Scenes.Add<IngameTextHandler>(turret);
		// The ObjectiveCircle child is the area the player must stand in for the repair.
		new GameObject("Circle").AddComponent<ObjectiveCircle>().transform.SetParent(turret.transform, false);
		HordeTurretHandler handler = Play.Scenes.Add<HordeTurretHandler>(turret);
		// timeToHeal 1: standing in the circle for 60 frames restores the turret, and halfway
		// through, at 30 frames, the progress fill is between 0.4 and 0.6.
		handler.timeToHeal = 1;
		FrameLoop.Step();

		// A 100-point hit with no attacker destroys the turret; after 90 frames its shooting is
		// off, its bar is hidden and the repair progress is shown.
		health.getHit(Vector3.zero, 100f, DamageType.TYPE_DEFAULT, null);
		FrameLoop.Run(90);
		Assert.True(health.isDead());
		Assert.False(turret.GetComponent<TurretShootingHandler>().enabled || bar.activeSelf);
		Assert.True(handler.progressBase.activeSelf);

		// The player is moved 3 units in front of the turret, inside its circle.
		level.player.transform.position = turret.transform.position + Vector3.forward * 3;
		FrameLoop.Run(30);
		Assert.InRange(handler.progressFill.fillAmount, 0.4f, 0.6f);
		FrameLoop.Run(40);
		// After 70 frames in the circle the turret is back at full health, shooting and showing
		// its bar, and the progress is hidden.
		Assert.Equal(health.getMaxHealth(), health.getHealth());
		Assert.True(turret.GetComponent<TurretShootingHandler>().enabled && bar.activeSelf);
		Assert.False(handler.progressBase.activeSelf);
	}

	/// <summary>The player's mech as its prefab holds it: its health of the passive cards (the first card locked, the others bought), its body and blood effects.</summary>
	static PlayerHealthHandler Mech(float regeneration, float thorns)
	{
		PioneerSkills skills = GameData.Instance.getSkills();
		// Each passive card gets one upgrade of a fresh SkillUpgradeType holding the value, has
		// its skillUpgrades cleared, and is stored in the skill dictionary.
		foreach (var (card, value) in new[] { (skills.PassiveIncreasedHealth, 200f), (skills.PassiveHealthRegeneration, regeneration), (skills.PassiveMeleeDamageReturn, thorns) })
		{
			var upgrade = new SkillUpgrade { UpgradeType = ScriptableObject.CreateInstance<SkillUpgradeType>(), Values = new[] { value } };
			Inspector.Set(card, "upgrades", new System.Collections.Generic.List<SkillUpgrade> { upgrade }, "skillUpgrades", null);
			skills.SkillsDictionary[card.Id] = card;
			// Only the regeneration and melee-return cards are added to the bought skill ids.
			if (card != skills.PassiveIncreasedHealth) GameData.Instance.AddBoughtSkillId(card.Id);
		}
		var mech = new GameObject("Mech", typeof(Animator), typeof(ThirdPersonCharacter), typeof(BoxCollider));
		new GameObject("Body", typeof(SkinnedMeshRenderer)).transform.SetParent(mech.transform, false);
		// The PlayerHealthHandler gets autoHealTickRate 1, a health bar root, the three blood
		// effects, and the mech's BoxCollider as bodyPosition.
		return Inspector.Set(mech.AddComponent<PlayerHealthHandler>(), "type", HealthType.TYPE_FRIENDLY, "autoHealTickRate", 1, "healthBarRoot", new GameObject("Bar"), "bodyPosition", mech.GetComponent<Collider>(),
			"deathBloodEffect", new GameObject("Blood").AddComponent<ParticleSystem>(), "deathBloodPuddle", new GameObject("Puddle").AddComponent<ParticleSystem>(), "hitBloodEffect", new GameObject("Hit").AddComponent<ParticleSystem>());
	}

	[Fact]
	public void ThePlayersMechRegeneratesHealthEachTickAndItsThornsHurtWhoHitsItInMelee()
	{
		// The rifle spec is a melee attack of range 1 and the shotgun spec a ranged one of range
		// 9; each enemy below attacks with one of them.
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true, range = 1 }, new WeaponSpecs { id = WeaponIds.SHOTGUN, range = 9 });
		Image vignette = new GameObject("VignetteEffect", typeof(RectTransform)).AddComponent<Image>();
		PlayerHealthHandler mech = Mech(5, 50);
		HealthHandler[] enemies = BulletKindsTests.Enemies(player.transform.position + Vector3.right * 20, player.transform.position + Vector3.right * 30);
		// enemies[0] attacks with the melee rifle spec and enemies[1] with the non-melee shotgun
		// spec.
		enemies[0].gameObject.AddComponent<MeleeHandler>().weaponId = WeaponIds.ASSAULT_RIFLE;
		enemies[1].gameObject.AddComponent<MeleeHandler>().weaponId = WeaponIds.SHOTGUN;
		FrameLoop.Step();
		Assert.Equal(200, mech.getMaxHealth());
		Assert.False(vignette.gameObject.activeSelf);

		// Hits of 160, 20 and 10 leave 200 - 190 = 10. Thorns of 50 return half of the melee hit,
		// 160 / 2 = 80, so enemies[0] drops from 100 to 20; the shotgun hit and the hit with no
		// attacker return nothing.
		mech.getHit(Vector3.zero, 160, DamageType.TYPE_DEFAULT, enemies[0].gameObject);
		mech.getHit(Vector3.zero, 20, DamageType.TYPE_DEFAULT, enemies[1].gameObject);
		mech.getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, null);
		Assert.Equal(new[] { 20f, 100f }, System.Array.ConvertAll(enemies, e => e.getHealth()));
		Assert.Equal(10f, mech.getHealth());
		FrameLoop.Run(2);
		Assert.True(vignette.gameObject.activeSelf);
		// At 10 of 200 health the vignette is shown with alpha 0.45.
		Assert.Equal(0.45f, vignette.color.a, 2);
		// Regeneration adds 10 in each 60-frame run: 10, then 20, then 30.
		FrameLoop.Run(60);
		Assert.Equal(20f, mech.getHealth());
		FrameLoop.Run(60);
		Assert.Equal(30f, mech.getHealth());
		// A -500 TYPE_HEAL hit heals, and health stops at the 200 maximum; back at full health,
		// the vignette is hidden.
		mech.getHit(Vector3.zero, -500, DamageType.TYPE_HEAL, null);
		FrameLoop.Run(2);
		Assert.Equal(200f, mech.getHealth());
		Assert.False(vignette.gameObject.activeSelf);
	}

	/// <summary>An enemy that can be stunned, with its melee attack and its movement.</summary>
	static HealthHandler Stunnable(GameObject player)
	{
		// 20 frames pass before the enemy is made, 5 units right of the player, with melee and
		// linear movement.
		FrameLoop.Run(20);
		return BulletKindsTests.Enemies(new[] { typeof(MeleeHandler), typeof(LinearMovementHandler) }, player.transform.position + Vector3.right * 5)[0];
	}

	[Fact]
	public void AStunningBulletStopsItsTargetsMovementAndAttacksForItsTime()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true });
		HealthHandler enemy = Stunnable(player);
		var bullet = new GameObject("Bullet", typeof(BoxCollider), typeof(LinearMovementHandler), typeof(BulletHandler)).GetComponent<BulletHandler>();
		// TargetStatusEffect makes the bullet stun whatever it hits for 1 s.
		Inspector.Set(bullet.gameObject.AddComponent<TargetStatusEffect>(), "status", StatusEffectIds.STATUS_STUNNED, "duration", 1f);
		FrameLoop.Step();
		// init runs after a frame has been stepped; the bullet carries damage 10.
		bullet.init(12, 1, 10, DamageType.TYPE_DEFAULT, player);

		// The hit takes the enemy from 100 to 90. Both components are off at 30 frames and on
		// again by 65, just past the 60-frame stun.
		bullet.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		FrameLoop.Run(30);
		Assert.Equal(90f, enemy.getHealth());
		Assert.False(enemy.GetComponent<MeleeHandler>().enabled || enemy.GetComponent<LinearMovementHandler>().enabled);
		FrameLoop.Run(35);
		Assert.True(enemy.GetComponent<MeleeHandler>().enabled && enemy.GetComponent<LinearMovementHandler>().enabled);
	}

	[Fact]
	public void AChargeStunsForASecondAndAStunnedEnemysHitBoneHoldsStill()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, isMeleeAttack = true });
		HealthHandler enemy = Stunnable(player);
		// The enemy's hit bone rotates by hitRotationAmount 10 about Vector3.up when hit.
		Inspector.Set(enemy, "hitAnimationBone", new GameObject("Bone").transform, "hitRotationAmount", 10f, "hitRotationAxis", Vector3.up);
		// An ordinary hit turns the bone off identity and does not stun.
		enemy.getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Step();
		Assert.NotEqual(Quaternion.identity, enemy.hitAnimationBone.rotation);
		Assert.True(enemy.GetComponent<MeleeHandler>().enabled);

		FrameLoop.Run(20);
		enemy.hitAnimationBone.rotation = Quaternion.identity;
		// A TYPE_CHARGE hit stuns instead: at 55 frames the bone is still at identity and both
		// components are off, and by 65 frames, past one second, attacks are back on.
		enemy.getHit(Vector3.zero, 10, DamageType.TYPE_CHARGE, player);
		FrameLoop.Run(55);
		Assert.Equal(Quaternion.identity, enemy.hitAnimationBone.rotation);
		Assert.False(enemy.GetComponent<MeleeHandler>().enabled || enemy.GetComponent<LinearMovementHandler>().enabled);
		FrameLoop.Run(10);
		Assert.True(enemy.GetComponent<MeleeHandler>().enabled);
	}

	[Fact]
	public void AFrozenBossIsOnlySlowedToHalfSpeedUntilItThaws()
	{
		GameObject boss = BossJobsTests.Boss(EnemyJobsTests.Level(), 12);
		// A flat curve at 1 leaves the boss's health unscaled.
		GameData.Instance.getCampaign().EasyModeMultipliers.EnemyHealthMultiplier = new AnimationCurve(new Keyframe(0, 1));
		boss.AddComponent<MeshRenderer>();
		boss.AddComponent<Animation>();
		Inspector.Set(boss.AddComponent<StatusEffectHandler>(), "effects", new[] { new StatusEffect { id = StatusEffectIds.STATUS_FROZEN } });
		var movement = boss.AddComponent<LinearMovementHandler>();
		movement.speed = 4;
		boss.AddComponent<BossEnemyHandler>();
		FrameLoop.Run(2);

		// On a boss the 1 s freeze leaves movement enabled and halves its speed from 4 to 2; after
		// 65 frames the speed is back at 4.
		boss.GetComponent<StatusEffectHandler>().applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f);
		FrameLoop.Run(30);
		Assert.True(movement.enabled);
		Assert.Equal(2f, movement.speed);
		FrameLoop.Run(35);
		Assert.Equal(4f, movement.speed);
		// Frozen again for one frame and then reset mid-freeze, the boss must be back at speed 4
		// at once.
		boss.GetComponent<StatusEffectHandler>().applyStatusEffect(StatusEffectIds.STATUS_FROZEN, 1f);
		FrameLoop.Step();
		boss.GetComponent<StatusEffectHandler>().reset(); // as its pool resets it
		Assert.Equal(4f, movement.speed);
	}

	[Fact]
	public void APoisonAreaHurtsTheFriendsWithinFiveMetresEveryHalfSecondForItsDuration()
	{
		GameObject player = EnemyJobsTests.Level();
		HealthHandler enemy = BulletKindsTests.Enemies(player.transform.position + Vector3.right * 4)[0];
		var area = Inspector.Add<AreaDamage>("PoisonCloud", "Damage", 10f, "Duration", 1.25f);
		// The cloud is 3 units from the player and 1 from the hostile enemy; only the friendly
		// player is hurt.
		area.transform.position = player.transform.position + Vector3.right * 3;
		FrameLoop.Run(2);
		// The player's health steps down 995, 990, 985: one drop by frame 2, one by frame 32, and
		// only one more by frame 152. Ticks at 0, 0.5 and 1.0 s fit within the 1.25 s duration;
		// one at 1.5 s does not.
		Assert.Equal(995f, player.GetComponent<HealthHandler>().getHealth());
		FrameLoop.Run(30);
		Assert.Equal(990f, player.GetComponent<HealthHandler>().getHealth());
		FrameLoop.Run(120);
		Assert.Equal(985f, player.GetComponent<HealthHandler>().getHealth());
		Assert.Equal(100f, enemy.getHealth());
	}

	[Fact]
	public void AnEnemysHealthBarFollowsItOnScreenShowsItsHealthAndGoesWithIt()
	{
		GameObject player = EnemyJobsTests.Level(new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE });
		LevelController level = LevelController.Instance;
		// The health-element prefab is a HealthBarElement kept inactive, and bars appear under the
		// Canvas set as elementsParent.
		level.healthElementPrefab = Play.Scenes.Add<HealthBarElement>(new GameObject("HealthBar", typeof(RectTransform))).gameObject;
		level.healthElementPrefab.SetActive(false);
		level.elementsParent = new GameObject("Canvas", typeof(Canvas)).transform;
		new GameObject("CameraMain").AddComponent<CameraMain>();
		var enemy = Inspector.Add<HealthHandler>("Enemy", "type", HealthType.TYPE_HOSTILE, "healthBase", 100f, "useGenericDeath", true);
		enemy.transform.position = player.transform.position + Vector3.forward * 5;
		// HealthBarAssigner gives the enemy a bar; after 120 frames the bar's fill image is the
		// enemy's own healthbar, full.
		enemy.gameObject.AddComponent<HealthBarAssigner>();
		FrameLoop.Run(120);
		HealthBarElement bar = level.elementsParent.GetComponentInChildren<HealthBarElement>();
		Assert.Same(bar.healthFill, enemy.healthbar);
		Assert.Equal(1f, bar.healthFill.fillAmount, 2);
		Vector2 at = bar.GetComponent<RectTransform>().anchoredPosition;

		// At half health and after a 2-unit move right, the fill reads 0.5 and the bar's anchored
		// x has grown.
		enemy.getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, player);
		enemy.transform.position += Vector3.right * 2;
		FrameLoop.Run(120);
		Assert.Equal(0.5f, bar.healthFill.fillAmount, 2);
		Assert.True(bar.GetComponent<RectTransform>().anchoredPosition.x > at.x);
		// The second 50 kills the enemy (useGenericDeath), and one frame later both the bar and
		// its base are hidden.
		enemy.getHit(Vector3.zero, 50, DamageType.TYPE_DEFAULT, player);
		FrameLoop.Step();
		Assert.False(bar.gameObject.activeSelf || bar.healthBase.activeSelf);
	}
}
