using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.PlayTests;

namespace Game.Tests
{
	/// <summary>The campaign from the start: the first mission's tutorial, a mission's objectives and results, its failure and pause screens, the galaxy map.</summary>
	public class CampaignJobsTests
	{
		/// <summary>The galaxy map of the menu that has started (again, once it is another than the previous).</summary>
		internal static GalaxyMapPanel Map(GalaxyMapPanel previous = null)
		{
			// A console command reloads the menu and the old map may still be found, so the wait
			// is for a different one, for up to 900 frames.
			Until(() => Object.FindObjectOfType<GalaxyMapPanel>() != null && Object.FindObjectOfType<GalaxyMapPanel>() != previous, 900);
			FrameLoop.Run(30);
			return Object.FindObjectOfType<GalaxyMapPanel>();
		}

		static PlanetUIHandler Planet(GalaxyMapPanel map, int number)
		{
			return map.ChaptersScrollView.ChapterContainerCenter.GetComponentInChildren<ChapterMapUIHandler>().GetPlanetHandler(number);
		}

		/// <summary>The planet's details popup opened shows its mission's star conditions.</summary>
		internal static void Details(GalaxyMapPanel map, int planet, string[] stars)
		{
			Planet(map, planet).PlanetSelectButton.onClick.Invoke();
			Assert.Equal(stars, map.PlanetDetailsPopup.MissionStars.Select(s => s.StarConditionText.text));
		}

		/// <summary>The won level's results show its star conditions, each one won.</summary>
		internal static void StarsWon(LevelController level, string[] stars)
		{
			Until(() => level.resultsScreen.successScreen.activeInHierarchy, 1200);
			// The stars won show one by one.
			FrameLoop.Run(120); // the stars won show one by one
			// A star not won reads "not won", so the list shows which one failed.
			Assert.Equal(stars, level.resultsScreen.starContainers.Select(s => s.starIconSuccess.gameObject.activeInHierarchy ? s.description.text : "not won"));
		}

		/// <summary>A player past the tutorial who won the first mission (the console's `unLvl 1`), on the galaxy map.</summary>
		static GalaxyMapPanel MapAfterTheFirstMission()
		{
			Menu();
			GalaxyMapPanel map = Map();
			Scenes.Type("unLvl 1");
			// The map from before the command is passed, so the wait is for the reloaded one.
			return Map(map);
		}

		/// <summary>The planet's mission started from its details popup's play button.</summary>
		internal static LevelController Play(GalaxyMapPanel map, int planet)
		{
			Planet(map, planet).PlanetSelectButton.onClick.Invoke();
			Press(map.PlanetDetailsPopup.transform, "MissionPlayButton");
			Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
			FrameLoop.Run(30);
			return LevelController.Instance;
		}

		static void Press(Transform parent, string button)
		{
			parent.Find(button).GetComponent<Button>().onClick.Invoke();
		}

		/// <summary>A finger on the lower left of the screen holds the joystick toward the current objective (the way its footsteps show), or
		/// toward where `to` says each frame (nowhere when null), until it is done, then lifts.</summary>
		internal static void Walk(System.Func<bool> done, int frames = 1800, System.Func<Vector3?> to = null)
		{
			Transform player = LevelController.Instance.player.transform;
			Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(300, 200), phase = TouchPhase.Began } };
			// At least one frame is always played, even when `done` already holds.
			for (int frame = 0; frame == 0 || frame < frames && !done(); frame++)
			{
				FrameLoop.Step();
				GameObject objective = MissionController.Instance.getCurrentObjectiveGameObject();
				Vector3? target = to != null ? to() : objective == null ? (Vector3?)null : objective.transform.position;
				Vector3 way = target == null ? Vector3.zero : target.Value - player.position;
				// Within 1 unit of the target the stick rests at the centre. Otherwise it points
				// up to 200 pixels from (300, 200).
				way = way.magnitude < 1 ? Vector3.zero : Quaternion.Euler(0, 0, 45) * new Vector3(way.x, way.z, 0).normalized; // the stick turned as the camera looks
				Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(300, 200) + 200 * (Vector2)way, phase = TouchPhase.Moved } };
			}
			// An ended touch and one more frame let the joystick see the lift before the touches
			// are cleared.
			Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(300, 200), phase = TouchPhase.Ended } };
			FrameLoop.Step();
			Input.touches = new Touch[0];
			// Fails when the frame budget ran out first.
			Assert.True(done());
		}

		/// <summary>Plays the level as a player does until its victory: the stick toward the current objective's arrow, and from its point (or without one) toward the objective
		/// itself (its part under way, for one of several parts), and while an enemy is in reach another finger holds the attack button, lifted before the gun overheats and while a horde is lured onto its bomb; with nothing in sight where it stands, it steps aside now and then.</summary>
		static void Fight(LevelController level)
		{
			Transform player = level.player.transform;
			AttackHandler gun = level.player.GetComponent<AttackHandler>();
			OverheatHandler heat = level.player.GetComponent<OverheatHandler>();
			AttackButton attack = GameObject.Find("AttackButton").GetComponent<AttackButton>();
			for (int frame = 0; frame < 9000 && !level.resultsScreen.victoryPanel.activeInHierarchy; frame++)
			{
				GameObject current = MissionController.Instance.getCurrentObjectiveGameObject();
				Objective objective = current == null ? null : current.GetComponent<Objective>();
				// Of an objective with several parts, the first part active and not yet done;
				// otherwise the objective itself.
				Objective part = objective == null ? null : objective.GetObjectiveGameObjects().Select(o => o.GetComponent<Objective>()).FirstOrDefault(o => o.IsObjectiveActive && !o.IsObjectiveCompleted) ?? objective;
				Vector3 way = objective == null ? Vector3.zero : objective.GetIndicatorDestinationPosition() - player.position;
				// Once within 3 units of the arrow's point, or with no arrow shown, the walk heads
				// for the part itself.
				if (objective != null && (!objective.ShouldShowIndicator || way.magnitude < 3)) way = part.transform.position - player.position;
				// Firing stops at 80% of the overheat temperature, and stays off while a horde is
				// being gathered.
				bool enemy = gun.getClosestTarget() != null && heat.WeaponTemperature < 0.8f * heat.OverheatWeaponTemperature && !(objective is GatherHorde);
				// The button is pressed or lifted only when the wish changes, so each press is one
				// down and one up.
				if (enemy != attack.isPressed()) { if (enemy) attack.OnPointerDown(null); else attack.OnPointerUp(null); }
				Vector2 stick = way.magnitude < 1 ? Vector2.zero : (Vector2)(Quaternion.Euler(0, 0, 45) * new Vector3(way.x, way.z, 0).normalized);
				if (stick == Vector2.zero && !enemy && !(objective is GatherHorde) && frame % 120 < 20) stick = Vector2.right; // with nothing in sight, a step aside: an enemy pressed against the player is out of its gun's sight
				Input.touches = new[] { frame == 0 ? new Touch { fingerId = 1, position = new Vector2(300, 200), phase = TouchPhase.Began } : new Touch { fingerId = 1, position = new Vector2(300, 200) + 200 * stick, phase = TouchPhase.Moved } };
				FrameLoop.Step();
			}
			attack.OnPointerUp(null);
			Input.touches = new Touch[0];
			// On failure the message names the objective the fight stuck on.
			Assert.True(level.resultsScreen.victoryPanel.activeInHierarchy, MissionController.Instance.getCurrentObjectiveName());
		}

		/// <summary>From the won level's results through the chest that they open, back to the menu's galaxy map.</summary>
		static GalaxyMapPanel ResultsToTheMap(LevelController level)
		{
			Until(() => level.resultsScreen.successScreen.activeInHierarchy, 1200);
			level.resultsScreen.SuccessScreenContinueButton.GetComponent<Button>().onClick.Invoke();
			Open(level.resultsScreen.chestOpeningPanel);
			Until(() => SceneManager.GetActiveScene().name == "MainMenu");
			return Map();
		}

		/// <summary>The chest shown tapped open, then continued once its cards show.</summary>
		internal static void Open(ChestOpeningPanelHandler chest)
		{
			chest.TapToOpen.GetComponent<Button>().onClick.Invoke();
			Until(() => chest.ContinueButton.activeInHierarchy);
			chest.ContinueButton.GetComponent<Button>().onClick.Invoke();
		}

		[Fact]
		public void ANewPlayerPlaysTheTutorialMissionToItsEndAndTheNextStartFindsItDone()
		{
			string folder = Folder();
			// Both runs share one folder, so the second starts from the profile the first saved.
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() =>
			{
				Scenes.Start();
				// The level begins once the player's parachute landing is over.
				Until(() => LevelController.Instance != null && LevelController.Instance.player.GetComponent<ParachuteLandingAnimationHandler>() == null, 900);
				LevelController level = LevelController.Instance;
				Text says = Object.FindObjectOfType<InGameTutorial>().talkingPortraits.BottomFadeText;
				Assert.Same(GameData.Instance.getCampaign().GetFirstMission(), GameData.Instance.GetCurrentMission());
				Assert.Equal("Move the stick to run", says.text);
				Assert.All(level.skillSlots, slot => Assert.False(slot.gameObject.activeSelf));

				// Each stage of the tutorial stops time, which ends each walk.
				Walk(() => Time.timeScale == 0); // an ambush on the way stops the game
				Assert.Equal("Hold to shoot", says.text);
				GameObject.Find("AttackButton").GetComponent<AttackButton>().OnPointerDown(null); // held from now on
				Walk(() => Time.timeScale == 0); // beside the area to hold
				Assert.Equal("Tap to deploy a turret", says.text);
				level.skillSlots[1].GetComponent<Button>().onClick.Invoke();
				Walk(() => Time.timeScale == 0); // the area held, an ambush on the way to the elite
				Assert.Equal("Use a grenade", says.text);
				level.skillSlots[0].GetComponent<Button>().onClick.Invoke();
				Walk(() => GameData.Instance.tutorialFirstGameplayCompleted, 3600); // the elite in sight and killed, at the beacon until the rescue
				Until(() => Object.FindObjectOfType<CaptureAreaEvacuate>().GetComponent<AudioSource>().isPlaying, 300); // the helicopter heard

				ResultsToTheMap(level);
				Assert.True(GameData.Instance.isLevelCompleted(0));
				// One kill of the elite is counted, not zero and not two.
				Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_JUNGLE_ELITE)); // the elite's gems do not hide its kill
			}, folder)));
			Fresh(() =>
			{
				Scenes.Start();
				Map();
				Assert.True(GameData.Instance.tutorialFirstGameplayCompleted);
				Assert.True(GameData.Instance.isLevelCompleted(0));
			}, folder);
		}

		[Fact]
		public void AMissionsObjectivesCompleteInTheirOrderAndItsResultsShowTheStarsAndRewardsSavedToTheProfile()
		{
			string folder = Folder();
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() =>
			{
				LevelController level = Play(MapAfterTheFirstMission(), 2);
				// The console's `god` keeps the level's enemies from ending it first.
				Scenes.Type("god"); // the enemies of the level may not end it first
				GameData profile = GameData.Instance;
				int coins = profile.getCoins(), kills = profile.getTotalKillCount(), deaths = 0;
				// Every spawned enemy's death is counted, to check each kill is counted once.
				SpawnerUtils.EnemySpawned += enemy => enemy.GetComponent<HealthHandler>().addOnDeathCallback(() => deaths++);
				Objective[] objectives = profile.GetCurrentMission().ObjectivesData.Select(o => o.Objective).ToArray();
				Objective defend = objectives[0], survive = objectives[1];
				// Survive starts inactive and only turns on once defend is done.
				Assert.Equal(new[] { true, false, true }, objectives.Select(o => o.IsObjectiveActive));

				GameObject.Find("AttackButton").GetComponent<AttackButton>().OnPointerDown(null);
				level.player.transform.position = defend.transform.position;
				Until(() => defend.IsObjectiveCompleted, 600);
				Until(() => survive.IsObjectiveActive, 300);
				Assert.False(survive.IsObjectiveCompleted);
				Assert.Equal("Defend the area", GameObject.FindGameObjectWithTag("ObjectivePopup").GetComponent<ObjectivePopup>().objectiveName.text);
				Until(() => survive.IsObjectiveCompleted, 2100);
				Assert.True(objectives[2].IsObjectiveCompleted); // the waves of the player's spawner, ten of them killed
				int waves = profile.getSessionKillCount();
				Assert.Equal(waves, profile.getEnemyKillCount(EnemyIds.ENEMY_JUNGLE_INFANTRY) + profile.getEnemyKillCount(EnemyIds.ENEMY_JUNGLE_SCOUT)); // the mission's weights
				// Each kill counts once in the profile's total, and gives 5 xp.
				Assert.Equal((waves, waves, 5 * waves), (deaths, profile.getTotalKillCount() - kills, profile.getSessionEnemyXp())); // each kill counted once
				ResultsScreenHandler results = level.resultsScreen;
				Until(() => results.victoryPanel.activeInHierarchy, 1200);
				results.victoryPanel.GetComponent<Button>().onClick.Invoke();
				FrameLoop.Run(240);

				Assert.True(results.successScreen.activeSelf);
				Assert.Equal(new[] { "Finish the mission within 05:00", "Keep at least 50% health", "Don't get hit" }, results.starContainers.Select(s => s.description.text));
				Assert.True(results.starContainers[0].starIconSuccess.gameObject.activeInHierarchy);
				Assert.All(results.starContainers, s => Assert.True(s.description.color.a > 0 && s.flagImage.color.a > 0)); // painted in visible colours
				// A won star's flag has the first star's colour, and a lost one differs, since the
				// first star is always won.
				Assert.Equal(results.starContainers.Select(s => s.starIconSuccess.gameObject.activeInHierarchy), results.starContainers.Select(s => s.flagImage.color == results.starContainers[0].flagImage.color)); // a won flag unlike a failed one
				int won = profile.getSessionMandatoryObjectivesCoins() + profile.getSessionOptionalObjectivesCoins() + profile.getSessionEnemyCoins();
				// The total shown is the sum of the three coin sources, and the profile gains
				// exactly that.
				Assert.Equal("+" + won, results.totalCoins.text);
				Assert.Equal(coins + won, profile.getCoins());
				Assert.Equal("+" + results.xpLevelProgressHandler.GetTotalXp(), results.xpLevelProgressHandler.XpTextToUpdate.text);
			}, folder)));
			Fresh(() =>
			{
				Scenes.Start();
				Map();
				Assert.Equal(1, GameData.Instance.getHighestCompletedLevel());
				Assert.True(GameData.Instance.isMissionStarObtained(1, 0));
				Assert.True(GameData.Instance.getPlayerXp() > 0);
			}, folder);
		}

		[Fact]
		public void TheThirdPlanetsBossComesHurtsThePlayerAndDiesToItsGunDroppingItsCoins()
		{
			Fresh(() =>
			{
				Menu();
				GalaxyMapPanel map = Map();
				Scenes.Type("unLvl 2");
				LevelController level = Play(Map(map), 3);
				HealthHandler health = level.player.GetComponent<HealthHandler>();
				BossEnemyHandler boss = Object.FindObjectOfType<BossEnemyHandler>(); // the mission's objective
				GameObject.Find("AttackButton").GetComponent<AttackButton>().OnPointerDown(null);
				// The walk stops once the boss is within 10 units and has hurt the player.
				Walk(() => Vector3.Distance(boss.transform.position, level.player.transform.position) < 10 && health.getHealth() < health.getMaxHealth());
				Scenes.Type("god"); // to survive the fight
				int coins = GameData.Instance.getSessionEnemyCoins();
				Walk(() => !boss.gameObject.activeSelf, 4800);
				Assert.Equal(1, GameData.Instance.getEnemyKillCount(EnemyIds.ENEMY_JUNGLE_BOSS));
				// The boss's coins are picked up, adding at least 10.
				Until(() => GameData.Instance.getSessionEnemyCoins() >= coins + 10, 600); // its coins, as many as GameData's boss reward at this level, picked up
				Until(() => level.resultsScreen.victoryPanel.activeInHierarchy, 1200);
			});
		}

		[Fact]
		public void ThePlayerKilledSeesTheFailureScreenWhereReviveForGemsIsRefusedWithTooFewAndGrantedWithEnough()
		{
			Fresh(() =>
			{
				LevelController level = Play(MapAfterTheFirstMission(), 2);
				HealthHandler health = level.player.GetComponent<HealthHandler>();
				// Twice the maximum health is a sure kill.
				health.getHit(Vector3.zero, health.getMaxHealth() * 2, DamageType.TYPE_DEFAULT, null, true, "Grenade");
				FailureScreenHandler failure = level.resultsScreen.failureScreen;
				Until(() => failure.gameObject.activeSelf, 300);
				Assert.True(failure.ReviveForHCButton.gameObject.activeSelf);
				int gems = GameData.Instance.getGems();
				// The player must have too few gems at first, so the first tap is refused.
				Assert.True(gems < failure.ReviveForHCAmount);

				failure.ReviveForHCButton.GetComponent<Button>().onClick.Invoke();
				Assert.True(health.isDead());
				// A refused revive leaves the player dead and the screen up.
				Assert.True(failure.gameObject.activeSelf);

				Scenes.Type("addGems 10");
				// Two frames let the added gems reach the screen.
				FrameLoop.Run(2);
				failure.ReviveForHCButton.GetComponent<Button>().onClick.Invoke();
				Assert.False(health.isDead());
				Assert.True(health.getGodMode());
				Assert.False(failure.gameObject.activeSelf);
				Assert.True(level.gameRunning);
				// The revive costs exactly its price: gems + 10 − price remain.
				Assert.Equal(gems + 10 - failure.ReviveForHCAmount, GameData.Instance.getGems());
			});
		}

		/// <summary>The player falls beside the living boss of the level: its failure screen shows.</summary>
		static FailureScreenHandler FallBesideTheBoss(LevelController level)
		{
			Until(() => Object.FindObjectOfType<BossEnemyHandler>() != null, 600);
			HealthHandler health = level.player.GetComponent<HealthHandler>();
			health.getHit(Vector3.zero, health.getMaxHealth() * 2, DamageType.TYPE_DEFAULT, null, true, "Grenade");
			FailureScreenHandler failure = level.resultsScreen.failureScreen;
			Until(() => failure.gameObject.activeSelf, 300);
			return failure;
		}

		[Fact]
		public void ALostBossMissionIsRetriedThenLeftFromItsFailureScreenWithNoException()
		{
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() =>
			{
				Menu();
				GalaxyMapPanel map = Map();
				Scenes.Type("unLvl 13");
				LevelController level = Play(Map(map), 2); // the ice boss's planet
				// The boss is put away as its level goes, and it shakes no camera that is gone.
				Press(FallBesideTheBoss(level).transform, "RestartButton"); // the boss, put away as its level goes, shakes no camera that is gone
				// The restart is a new LevelController, not the old one.
				Until(() => LevelController.Instance != null && LevelController.Instance != level, 900);
				Press(FallBesideTheBoss(LevelController.Instance).transform, "FailureContinueButton");
				Map();
				FrameLoop.Run(120);
			})));
		}

		[Fact]
		public void ThePauseButtonStopsTheLevelResumeRunsItAgainAndExitLeavesForTheMenu()
		{
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() =>
			{
				GalaxyMapPanel map = MapAfterTheFirstMission();
				Scenes.Type("setWeapon " + (int)WeaponIds.MACHINE_GUN);
				LevelController level = Play(map, 2);
				GameObject.Find("AttackButton").GetComponent<AttackButton>().OnPointerDown(null); // its bullets in flight as the level goes
				ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_COLLECTIBLE_COIN_SMALL).transform.position = level.player.transform.position + new Vector3(40, 0, 0); // a coin on the ground
				Button pause = GameObject.Find("PauseButton").GetComponent<Button>();
				pause.onClick.Invoke();
				// Two frames let the pause take hold.
				FrameLoop.Run(2);
				Assert.Equal(0f, Time.timeScale);
				Assert.True(level.pauseScreen.gameObject.activeSelf);

				Press(level.pauseScreen.transform, "ResumeButton");
				FrameLoop.Run(30);
				Assert.Equal(1f, Time.timeScale);
				Assert.False(level.pauseScreen.gameObject.activeSelf);

				pause.onClick.Invoke();
				Press(level.pauseScreen.transform, "ExitButton");
				Map();
				Assert.Equal(1f, Time.timeScale);
				Assert.Equal(LevelEndState.STATE_CANCELLED, GameData.Instance.getReturningFromLevelState());
				// Nothing of the level runs in the menu.
				FrameLoop.Run(120); // nothing of the level runs in the menu
			})));
		}

		[Fact]
		public void TheGalaxyMapRefusesALockedPlanetShowsTheSecondMissionUnlockedOnceTheFirstIsWonAndPlayStartsIt()
		{
			Fresh(() =>
			{
				Menu();
				GalaxyMapPanel map = Map();
				Assert.Equal("SpritesGrayedOut", Planet(map, 2).HexBase.material.name);
				Planet(map, 2).PlanetSelectButton.onClick.Invoke();
				Assert.Equal("Your current mission is on planet 1", map.NextPlanetToPlayHint.HintText.text);
				Assert.False(map.PlanetDetailsPopup.gameObject.activeSelf);
				CanvasGroup hint = map.NextPlanetToPlayHint.GetComponent<CanvasGroup>();
				// The hint shows for two seconds, then fades; at 135 frames it is part faded.
				FrameLoop.Run(135); // shown for two seconds, then it fades
				Assert.True(hint.gameObject.activeInHierarchy && hint.alpha > 0 && hint.alpha < 1);
				// By 195 frames it is gone.
				FrameLoop.Run(60);
				Assert.False(hint.gameObject.activeSelf);

				Scenes.Type("unLvl 1");
				map = Map(map);
				Assert.False(Planet(map, 1).MissionNumberInfestedCircle.gameObject.activeSelf);
				Assert.Equal("SpritesDefault", Planet(map, 2).HexBase.material.name);
				Planet(map, 2).PlanetSelectButton.onClick.Invoke();
				Assert.Equal("MISSION 2", map.PlanetDetailsPopup.HeaderText.text);
				Assert.Equal("A turret holds an area while you fight elsewhere", map.PlanetDetailsPopup.HintDescriptionText.text);

				Play(map, 2);
				Assert.Same(GameData.Instance.getCampaign().GetChapter(1).Missions[1], GameData.Instance.GetCurrentMission());
				Assert.Equal(new[] { "Defend the area", "Survive", "Kill 10 enemies" },
					GameData.Instance.GetCurrentMission().ObjectivesData.Select(o => o.Objective.LocalizedObjectiveName));
			});
		}

		[Fact]
		public void TheBackKeyPausesAndResumesTheMission()
		{
			Fresh(() =>
			{
				LevelController level = Play(MapAfterTheFirstMission(), 2);
				Input.PressKey(KeyCode.Escape);
				FrameLoop.Run(2);
				Assert.Equal(0f, Time.timeScale);
				Assert.True(level.pauseScreen.isPaused() && level.pauseScreen.gameObject.activeSelf);
				Input.PressKey(KeyCode.Escape);
				FrameLoop.Run(30);
				Assert.Equal(1f, Time.timeScale);
				Assert.False(level.pauseScreen.gameObject.activeSelf);
			});
		}

		[Fact]
		public void TheSecondChaptersMissionsArePlayedToTheirEndsOneAfterAnotherFromItsPlanets()
		{
			Assert.Equal(SignatureCheck, Exceptions(Fresh(() =>
			{
				Menu();
				GalaxyMapPanel map = Map();
				int first = GameData.Instance.getCampaign().GetChapterFirstPlanetNumber(2);
				// Planet numbers count from 1, so the planets before this chapter's first are the
				// whole first chapter.
				Scenes.Type("unLvl " + (first - 1)); // the first chapter won
				map = Map(map);
				Assert.Equal("CHAPTER 2", map.ChapterHeaderText.text);
				Assert.Equal("SpritesGrayedOut", Planet(map, 2).HexBase.material.name);
				// The first mission's start gives the assault rifle, and skiptut does not.
				GameData.Instance.AddBoughtSkillId("ASSAULT_RIFLE"); // as the first mission's start gives it (skiptut does not)
				string[][] stars = {
					new[] { "Finish the mission within 05:00", "Finish the mission with TURRET level 1", "Don't get hit" },
					new[] { "Finish the mission within 05:00", "Keep at least 50% health", "Defeat 10 enemies" },
					new[] { "Finish the mission within 05:00", "Keep at least 50% health", "Don't let your gun overheat" },
					new[] { "Finish the mission with ASSAULT RIFLE level 1", "Defeat 3 enemies with ASSAULT RIFLE level 1", "Don't get hit" } };
				string[][] kinds = {
					new[] { "ToiToi", "CaptureAreaPackStuff" },
					new[] { "EscapingFoodTruck", "DestroySwarm" },
					new[] { "KillXEnemiesInGivenTime", "UninterruptedKills", "MultipleObjective", "PickupMedsFromEnemies" },
					new[] { "GatherHorde", "CaptureArea", "Escort", "MultipleAreaObjective" } };
				for (int planet = 1; planet <= kinds.Length; planet++)
				{
					Assert.Equal("SpritesDefault", Planet(map, planet).HexBase.material.name);
					Details(map, planet, stars[planet - 1]);
					LevelController level = Play(map, planet);
					// `god 1` keeps the waves from ending the mission first.
					Scenes.Type("god 1"); // the waves of the mission's enemies may not end it first
					Objective[] objectives = GameData.Instance.GetCurrentMission().ObjectivesData.SelectMany(o => o.Objective.GetObjectiveGameObjects()).Select(o => o.GetComponent<Objective>()).ToArray();
					Assert.Equal(kinds[planet - 1], objectives.Select(o => o.GetType().Name));
					// Only on the first planet is there a hatch to check.
					Transform hatch = planet == 1 ? objectives[1].transform.Find("Hatch") : null;
					int xp = GameData.Instance.getPlayerXp();

					Fight(level);
					Assert.All(objectives, o => Assert.True(o.IsObjectiveCompleted, o.GetType().Name));
					if (hatch != null) Assert.NotEqual(Quaternion.identity, hatch.localRotation); // the HatchCloser closed it
					if (planet == 4) Assert.True(objectives[2].GetComponent<AudioSource>().isPlaying); // the helicopter that takes the survivor
					StarsWon(level, stars[planet - 1]);
					map = ResultsToTheMap(level);
					ChapterChestRewardUIHandler chest = map.GetComponentInChildren<ChapterChestRewardUIHandler>();
					// The stars won fly to the map's chest.
					Until(() => GameData.Instance.LastMissionStarsObtained == 0); // the stars won fly to the map's chest
					if (planet == 2) // six stars fill the first chest, which is opened
					{
						Assert.True(chest.ClaimNotification.activeSelf);
						int coins = GameData.Instance.getCoins();
						Press(chest.transform, "ChapterChestButton");
						Assert.Equal("STAR_CHEST", chest.ChestOpeningPanelHandler.ChestsConfigs.Single().ChestName);
						Open(chest.ChestOpeningPanelHandler);
						Assert.Equal(coins + 200, GameData.Instance.getCoins());
					}
					// Three stars a planet: 3/6 after the first. The full first chest is claimed
					// on the second planet, and the count then runs toward 15.
					Assert.Equal(3 * planet + (planet < 2 ? "/6" : "/15"), chest.StarsAmountText.text);
					// Level indices count from 0 and planet numbers from 1, so this chapter's
					// planet k is level first + k − 2.
					Assert.True(GameData.Instance.isLevelCompleted(first + planet - 2));
					Assert.True(GameData.Instance.getPlayerXp() > xp);
				}
			})));
		}
	}
}
