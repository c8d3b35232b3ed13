using System.Linq;
using Game.Tests;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The player in combat from the start: the first mission started from the menu with the shipped player, enemies, items, boss and ally.
public class CombatStartTests
{
	/// <summary>A new player past the tutorial, its item slots holding the items, starts the first mission from the menu (the console's
	/// `loadscene Game`) and has landed; the player's spawner sends no waves, so that the test's own enemies fight alone. A player still in
	/// the menu's tutorials has the level's tutorial running beside the mission.</summary>
	static GameObject Mission(EquipmentIds[] items = null, bool tutorials = true)
	{
		// The flags and slots are set once the menu is up and before `loadscene Game`, so the
		// mission starts with them.
		PlayTests.Menu();
		GameData.Instance.tutorialSecondGameplayCompleted = tutorials;
		// A null items array leaves the slots as the menu had them; slot i takes items[i].
		for (int slot = 0; items != null && slot < items.Length; slot++) GameData.Instance.setActiveSkill(slot, items[slot]);
		Play.Scenes.Type("loadscene Game");
		// Instance is checked first because the condition is polled while the scene is still
		// loading; the landing handler's removal marks the landing.
		PlayTests.Until(() => LevelController.Instance != null && LevelController.Instance.player.GetComponent<ParachuteLandingAnimationHandler>() == null);
		// This comes after the landing, so the only enemies near the player are the ones each test
		// spawns, and the kill counts stay exact.
		LevelController.Instance.player.GetComponent<EnemySpawner>().SetSpawnerActive(false);
		return LevelController.Instance.player;
	}

	/// <summary>An enemy that the game spawns beside the player.</summary>
	static HealthHandler Spawn(EnemyIds id, GameObject player, Vector3 offset)
	{
		return SpawnerUtils.SpawnEnemy(player.transform.position + offset, id).GetComponent<HealthHandler>();
	}

	/// <summary>A finger on the lower left of the screen that drags to the right for the frames, then lifts.</summary>
	static void Drag(int frames)
	{
		Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(300, 200), phase = TouchPhase.Began } };
		FrameLoop.Step();
		Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(500, 200), phase = TouchPhase.Moved } };
		FrameLoop.Run(frames);
		Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(500, 200), phase = TouchPhase.Ended } };
		FrameLoop.Step();
		// With no finger left and one more frame, the next frame sees no touch at all.
		Input.touches = new Touch[0];
		FrameLoop.Step();
	}

	static AttackButton Attack() { return GameObject.Find("AttackButton").GetComponent<AttackButton>(); }

	/// <summary>The first planet's mission started from the galaxy map with the weapon that the console's `setWeapon` set; the player once landed.</summary>
	static GameObject MissionWith(WeaponIds weapon)
	{
		Play.Scenes.Type("setWeapon " + (int)weapon);
		PlayTests.Press("PlanetSelectButton", "Planet 1");
		PlayTests.Press("MissionPlayButton");
		PlayTests.Until(() => LevelController.Instance != null && LevelController.Instance.player.GetComponent<ParachuteLandingAnimationHandler>() == null, 900);
		return LevelController.Instance.player;
	}

	/// <summary>Back to the menu (the console's `loadscene MainMenu`), once it has started.</summary>
	static void BackToTheMenu()
	{
		Play.Scenes.Type("loadscene MainMenu");
		PlayTests.Until(() => Deeplink.Instance != null, 900);
		FrameLoop.Run(60);
	}

	/// <summary>
	/// The click listener is invoked directly, so a slot in cooldown is judged by what its listener
	/// does.
	/// </summary>
	static void Use(int slot) { LevelController.Instance.skillSlots[slot].GetComponent<Button>().onClick.Invoke(); }

	[Fact]
	public void TheJoystickWalksThePlayerWhereItPointsAndAttackFiresAtTheNearestEnemy()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			Vector3 start = player.transform.position;
			Drag(60);
			Vector3 way = player.transform.position - start;
			// For example, a way of (3, 0, -3) passes: the walk runs diagonally in the level, with
			// x + z near 0.
			Assert.True(way.x > 2 && way.z < -2 && Mathf.Abs(way.x + way.z) < 0.1f); // right on the screen, as the camera looks at the level
			Vector3 walked = player.transform.position;
			FrameLoop.Run(10);
			// Once the finger lifts, the player stops with no glide.
			Assert.Equal(walked, player.transform.position);

			// The near enemy is 6 straight ahead and the far one about 11.3 away, so damage to the
			// near one alone shows nearest-first targeting.
			HealthHandler near = Spawn(EnemyIds.ENEMY_JUNGLE_INFANTRY, player, new Vector3(0, 0, 6)), far = Spawn(EnemyIds.ENEMY_JUNGLE_INFANTRY, player, new Vector3(-8, 0, 8));
			Attack().OnPointerDown(null);
			PlayTests.Until(() => near.getHealth() < near.getMaxHealth(), 60);
			Assert.Equal(far.getMaxHealth(), far.getHealth());
		});
	}

	[Fact]
	public void BulletsKillAnEnemyOnceAndThePlayerPicksUpTheCoinsItDrops()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			HealthHandler tank = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, player, new Vector3(0, 0, 6));
			int kills = GameData.Instance.getSessionKillCount(), coins = GameData.Instance.getSessionEnemyCoins();
			Attack().OnPointerDown(null);
			// A dead enemy is deactivated, not destroyed, so the wait is on activeSelf.
			PlayTests.Until(() => !tank.gameObject.activeSelf, 240);
			Attack().OnPointerUp(null);
			Assert.Equal(kills + 1, GameData.Instance.getSessionKillCount());
			Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_JUNGLE_TANK));
			Assert.NotEmpty(Object.FindObjectsOfType<CollectibleHandler>());
			Assert.DoesNotContain(Object.FindObjectsOfType<CollectibleHandler>(), coin => coin.DestroyInstedOfDisabling); // from the level's pools (CollectibleSourcesPoolHandler)
			// With the player standing still, its coins are picked up within 180 frames.
			PlayTests.Until(() => Object.FindObjectsOfType<CollectibleHandler>().Length == 0, 180);
			Assert.True(GameData.Instance.getSessionEnemyCoins() > coins);
		});
	}

	[Fact]
	public void TheGunHeldUntilItOverheatsWhileTheLevelsTutorialRunsLeavesThePlayersTextEmptyWithNoException()
	{
		// The exceptions logged during the run must equal PlayTests.SignatureCheck exactly.
		Assert.Equal(PlayTests.SignatureCheck, PlayTests.Exceptions(PlayTests.Fresh(() =>
		{
			GameObject player = Mission(tutorials: false);
			Spawn(EnemyIds.ENEMY_JUNGLE_TANK, player, new Vector3(0, 0, 8));
			Attack().OnPointerDown(null);
			PlayTests.Until(() => player.GetComponent<OverheatHandler>().IsOverheat, 900);
			Attack().OnPointerUp(null);
			FrameLoop.Run(240); // the overheat's text shown and gone; the tutorial, with nothing of its own to say, empties it (as Unity's Text takes a null)
			Assert.Equal("", player.GetComponent<IngameTextHandler>().targetText.text);
		})));
	}

	[Fact]
	public void AScoutSeesThePlayerRaisesTheAlarmChasesItAndShootsItsHealthDown()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			HealthHandler scout = Spawn(EnemyIds.ENEMY_JUNGLE_SCOUT, player, new Vector3(0, 0, -12)); // facing the player
			HealthHandler health = player.GetComponent<HealthHandler>();
			AudioSource[] music = LevelController.Instance.GetComponents<AudioSource>(); // LevelMusic's tracks of the planet (LevelConfig)
			Assert.Equal(new[] { "MUSIC_JUNGLE_CALM", "MUSIC_JUNGLE_COMBAT" }, music.Select(m => m.clip.name));
			// Both tracks play from the start, and combat switches between them by volume alone.
			Assert.True(music.All(m => m.isPlaying) && music[0].volume == 1 && music[1].volume == 0);
			Assert.Equal(HealthType.TYPE_NEUTRAL, scout.type);
			// The scout starts neutral and turns hostile once it sees the player.
			PlayTests.Until(() => scout.type == HealthType.TYPE_HOSTILE, 120);
			PlayTests.Until(() => Vector3.Distance(scout.transform.position, player.transform.position) < 8, 180);
			PlayTests.Until(() => health.getHealth() < health.getMaxHealth(), 180);
			Assert.True(music[1].volume > 0); // in combat
		});
	}

	[Fact]
	public void ItemSlotsThrowAGrenadePlaceATurretAndHealThenCoolDown()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission(new[] { EquipmentIds.GRENADE, EquipmentIds.TURRET, EquipmentIds.HEALTH_PACK });
			// The player is hurt first, so the health pack later has something to restore.
			HealthHandler tank = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, player, new Vector3(0, 0, -7)), health = player.GetComponent<HealthHandler>();
			PlayTests.Until(() => health.getHealth() < health.getMaxHealth(), 180);

			Use(0);
			PlayTests.Until(() => tank.getHealth() < tank.getMaxHealth(), 120);
			Assert.Equal(1, GameData.Instance.getItemUsed(0));
			// Pressed again at once, while in cooldown, the use is not counted.
			Use(0);
			Assert.Equal(1, GameData.Instance.getItemUsed(0));

			Use(1); // the turret drops from orbit where its beacon shows, its time left on its bar
			Vector3 spot = Object.FindObjectOfType<ItemBeacon>().transform.position;
			Assert.True(Vector3.Distance(spot, player.transform.position) < 2);
			PlayTests.Until(() => Object.FindObjectOfType<TurretAI>() != null, 90);
			Transform turret = Object.FindObjectOfType<TurretAI>().transform;
			Assert.True(turret.position.y > 10 && Object.FindObjectOfType<ItemBeacon>() == null);
			// The position must match exactly: the turret lands on the beacon's spot.
			PlayTests.Until(() => turret.position == spot, 60);
			PlayTests.Until(() => tank.isDead(), 240);
			Image time = Object.FindObjectOfType<HealthBarElement>().timerFill;
			Assert.True(time.gameObject.activeInHierarchy);
			// A fill under 0.9 shows the turret's time counting down.
			PlayTests.Until(() => time.fillAmount < 0.9f, 120);
			TurretShootingHandler gun = turret.GetComponent<TurretShootingHandler>(); // a target that left its range gives way to one in it
			HealthHandler away = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, turret.gameObject, new Vector3(0, 0, 10));
			PlayTests.Until(() => gun.getTarget() == away.gameObject, 60);
			// Moved 30 further, out of the turret's range.
			away.transform.position += new Vector3(0, 0, 30);
			HealthHandler near = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, turret.gameObject, new Vector3(2.5f, 0, 0));
			PlayTests.Until(() => near.isDead(), 120); // six shots of its rifle, one each 0.2 s

			float hurt = health.getHealth();
			Use(2);
			PlayTests.Until(() => health.getHealth() > hurt, 60);
			// Each slot is counted once, after its single use.
			Assert.Equal(new[] { 1, 1, 1 }, new[] { 0, 1, 2 }.Select(GameData.Instance.getItemUsed));
			Assert.True(LevelController.Instance.skillSlots.All(slot => slot.isInCooldown()));
			PlayTests.Until(() => !turret.gameObject.activeSelf, 600); // its time over, it goes (PlayerSpawned's animated deactivation)
		});
	}

	[Fact]
	public void ABossComesShootsAndFreezesWithItsActionsAndDiesDroppingItsCoins()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			Play.Scenes.Type("dmg 250"); // the console's damage of the player's gun
			HealthHandler boss = Spawn(EnemyIds.ENEMY_JUNGLE_BOSS, player, new Vector3(0, 0, -16)), health = player.GetComponent<HealthHandler>();
			PlayTests.Until(() => Vector3.Distance(boss.transform.position, player.transform.position) < 10, 360);
			PlayTests.Until(() => health.getHealth() < health.getMaxHealth(), 300);
			// The freeze disables TapToMove and lifts within 150 frames.
			PlayTests.Until(() => !player.GetComponent<TapToMove>().enabled, 600);
			PlayTests.Until(() => player.GetComponent<TapToMove>().enabled, 150);

			Attack().OnPointerDown(null);
			PlayTests.Until(() => !boss.gameObject.activeSelf, 120);
			Assert.True(boss.isDead() && boss.GetComponent<Animator>().GetBool("Death")); // BossFightDeathAnimationHandler's trigger
			Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_JUNGLE_BOSS));
			Assert.True(Object.FindObjectsOfType<CollectibleHandler>().Length >= 10); // its coins, as many as GameData's boss reward at the first level
		});
	}

	[Fact]
	public void AFrozenPlayerCannotWalkForTheFreezesTime()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			Spawn(EnemyIds.ENEMY_JUNGLE_BOSS, player, new Vector3(0, 0, -8));
			PlayTests.Until(() => !player.GetComponent<TapToMove>().enabled, 600);
			Vector3 frozen = player.transform.position;
			// Drag(90) spends 93 frames, all inside the freeze.
			Drag(90);
			Assert.Equal(frozen, player.transform.position);
			Assert.False(GameObject.Find("AttackButton").GetComponent<Button>().interactable);
			// After 123 frames or more the freeze is over, so the next drag walks.
			FrameLoop.Run(30);
			Drag(30);
			Assert.True(Vector3.Distance(frozen, player.transform.position) > 1);
		});
	}

	[Fact]
	public void AGhostAllyTypedInTheConsoleLandsBesideThePlayerHeadsForTheAreaToHoldShootsTheEnemyAndDies()
	{
		Assert.Equal(PlayTests.SignatureCheck, PlayTests.Exceptions(PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			Vector3 area = MissionController.Instance.getCurrentObjectiveGameObject().transform.position;
			player.transform.position = area + new Vector3(14, 0, 0);
			FrameLoop.Run(60); // the vignette is hidden at full health
			Play.Scenes.Type("addGhost 1");
			FrameLoop.Run(2);
			// Single throws unless `addGhost 1` made exactly one ghost.
			GameObject ghost = GhostController.Instance.getSpawnedGhosts().Single();
			Assert.True(Vector3.Distance(ghost.transform.position, player.transform.position) < 4.3f);
			PlayTests.Until(() => Vector3.Distance(ghost.transform.position, area) < 9, 600);
			HealthHandler tank = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, ghost, new Vector3(8, 0, 0));
			PlayTests.Until(() => tank.getHealth() < tank.getMaxHealth(), 120);
			OverheatHandler gun = ghost.GetComponent<OverheatHandler>();
			PlayTests.Until(() => gun.WeaponTemperature == 0, 600); // its gun cools between bursts, as the player's does
			HealthHandler health = ghost.GetComponent<HealthHandler>();
			// A hit of full max health kills in one call, with the tank as its source.
			health.getHit(Vector3.zero, health.getMaxHealth(), DamageType.TYPE_DEFAULT, tank.gameObject);
			FrameLoop.Run(60); // dead, its health bar hidden
			Assert.False(ghost.transform.Find("HealthBar").gameObject.activeSelf);
		})));
	}

	[Fact]
	public void EachWeaponSetInTheConsoleIsThePlayersGunInTheNextMissionAndItsShotsHitTheEnemy()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			// The shotgun fires five pellets at once; the other weapons fire one shot each.
			foreach (var (weapon, pellets) in new[] { (WeaponIds.SHOTGUN, 5), (WeaponIds.HAND_CANNON, 1), (WeaponIds.FLAMETHROWER, 1), (WeaponIds.MACHINE_GUN, 1) })
			{
				GameObject player = MissionWith(weapon);
				// beside the player, which turns to its target: the shotgun's and machine gun's spread is aimed along its forward
				HealthHandler tank = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, player, player.transform.right * 4), behind = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, player, player.transform.right * 6.5f);
				// Unity names an instance after its prefab with "(Clone)" appended, so a resource
				// path a/b/c gives "c(Clone)" and only this weapon's bullets are counted.
				string bullet = GameData.Instance.getActiveWeapon().resourcePath.Split('/').Last() + "(Clone)";
				Attack().OnPointerDown(null);
				PlayTests.Until(() => Object.FindObjectsOfType<BulletHandler>().Count(b => b.name == bullet) >= pellets, 30); // the shotgun's five pellets at once
				PlayTests.Until(() => tank.getHealth() < tank.getMaxHealth(), 60); // the hand cannon's shot strikes at once (InstantHitHandler)
				// the pellets and the machine gun's bullets share their hit with the tank behind (DamegeShotgun, DamageSplit); the flames stagger (TargetStatusEffect)
				if (weapon == WeaponIds.SHOTGUN || weapon == WeaponIds.MACHINE_GUN) PlayTests.Until(() => behind.getHealth() < behind.getMaxHealth(), 60);
				// Only the flamethrower staggers.
				Assert.Equal(weapon == WeaponIds.FLAMETHROWER, tank.GetComponent<StatusEffectHandler>().isEffectActive(StatusEffectIds.STATUS_STAGGERED));
				Attack().OnPointerUp(null);
				Assert.Equal(weapon, player.GetComponent<PlayerShootingHandler>().getSpecs().id);
				// Returning to the menu between weapons lets the next MissionWith start from the
				// galaxy map.
				BackToTheMenu();
			}
		});
	}

	[Fact]
	public void WalkingAwayFromAnEnemyWhileFiringThePlayerTurnsBackToItAndEachWeaponsShotsHitIt()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			foreach (WeaponIds weapon in new[] { WeaponIds.SHOTGUN, WeaponIds.HAND_CANNON, WeaponIds.MACHINE_GUN })
			{
				GameObject player = MissionWith(weapon);
				// MissionWith leaves the spawner on, so it is switched off here.
				player.GetComponent<EnemySpawner>().SetSpawnerActive(false);
				HealthHandler tank = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, player, new Vector3(-3, 0, 3)); // behind the walk to the screen's right
				Attack().OnPointerDown(null);
				Drag(90); // the character turns to its walk a little each frame (ThirdPersonCharacter's turn speeds), the player back to its target
				Attack().OnPointerUp(null);
				// The tank started 3√2 ≈ 4.2 away, so more than 5 means the player walked away
				// from it.
				Assert.True(Vector3.Distance(tank.transform.position, player.transform.position) > 5); // walked away
				Assert.True(tank.getHealth() < tank.getMaxHealth(), weapon + " missed");
				BackToTheMenu();
			}
		});
	}

	[Fact]
	public void TheMinefieldsMinesLandArmAndTheOneThatAnEnemyComesNearBlowsUp()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission(new[] { EquipmentIds.MINEFIELD });
			Play.Scenes.Type("god"); // the player beside its mines lives through them
			for (int use = 0; use < 2; use++) // the second use's mines, back from the pool, as the first's
			{
				Use(0);
				// Each use lays three mines.
				PlayTests.Until(() => Object.FindObjectsOfType<ProximityExploder>().Length == 3, 60);
				HealthHandler infantry = Spawn(EnemyIds.ENEMY_JUNGLE_INFANTRY, player, new Vector3(0.5f, 0, -1)); // beside a mine
				FrameLoop.Run(30);
				Assert.Equal(3, Object.FindObjectsOfType<ProximityExploder>().Length); // not armed before it has landed
				PlayTests.Until(() => infantry.isDead(), 300);
				Assert.Equal(2, Object.FindObjectsOfType<ProximityExploder>().Length); // the others still wait for an enemy or their time
				PlayTests.Until(() => Object.FindObjectsOfType<ProximityExploder>().Length == 0, 300);
				// This waits out the minefield's cooldown before the second use.
				FrameLoop.Run(900); // the cooldown
			}
		});
	}

	// The rules that the jobs rest on.

	[Fact]
	public void AnInfantryChasesThePlayerInItsSightItsAttackClipHitsItAndItDiesToTheGun()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			HealthHandler infantry = Spawn(EnemyIds.ENEMY_JUNGLE_INFANTRY, player, new Vector3(0, 0, -10)), health = player.GetComponent<HealthHandler>();
			PlayTests.Until(() => Vector3.Distance(infantry.transform.position, player.transform.position) < 2, 240);
			AIAttackHandler attack = infantry.GetComponent<AIAttackHandler>();
			// The attack starts, its clip hurts the player, and it ends within 30 frames each.
			PlayTests.Until(() => attack.IsAttacking(), 60);
			PlayTests.Until(() => health.getHealth() < health.getMaxHealth(), 30);
			PlayTests.Until(() => !attack.IsAttacking(), 30);
			Attack().OnPointerDown(null);
			PlayTests.Until(() => infantry.isDead(), 120);
		});
	}

	[Fact]
	public void ATankKilledDropsItsPilotAndAnEnemyWithNoSpecsIsNotSpawned()
	{
		PlayTests.Fresh(() =>
		{
			GameObject player = Mission();
			// ENEMY_NONE spawns nothing and returns null.
			Assert.Null(SpawnerUtils.SpawnEnemy(player.transform.position, EnemyIds.ENEMY_NONE));
			HealthHandler tank = Spawn(EnemyIds.ENEMY_JUNGLE_TANK, player, new Vector3(0, 0, 30));
			// One frame lets the spawned tank start before it is hit.
			FrameLoop.Step();
			tank.getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, player);
			FrameLoop.Step();
			Assert.False(tank.gameObject.activeSelf);
			// The pilot appears at exactly the dead tank's position.
			Assert.Contains(Object.FindObjectsOfType<AIController>(), pilot => pilot.transform.position == tank.transform.position);
			Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_JUNGLE_TANK));
		});
	}
}
