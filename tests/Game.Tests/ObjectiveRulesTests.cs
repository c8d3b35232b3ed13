/*
 * Each test builds a one-objective mission with MissionJobsTests.StartGame and Level, and adds or
 * adjusts skills, weapons, gear, pools or scene configs first. It then moves the player, kills
 * enemies or steps frames, and reads ObjectiveProgress, IsObjectiveCompleted or
 * isMissionStarObtained(0, 0). The weapon stars share the WithRifle setup. The boss stars reuse
 * ObjectiveJobsTests.BossStarEarned, and the escort case reuses Escorting and Follow. Dispose
 * hands the shared cleanup to MissionJobsTests.
 */
using Game.Tests;
using UnityEngine;
using Xunit;

// The rules of the objective types and star conditions that ObjectiveJobsTests leaves: each judged on its own rule.
public class ObjectiveRulesTests : System.IDisposable
{
	public void Dispose()
	{
		new MissionJobsTests().Dispose();
	}

	/// <summary>A profile with the assault rifle (as the skill "RIFLE", not bought, beside the shotgun) in hand, and a mission of two kills with the star condition.</summary>
	static LevelController WithRifle(StarCondition star)
	{
		MissionJobsTests.StartGame(0);
		Skill rifle = ScriptableObject.CreateInstance<Skill>();
		rifle.Id = "ASSAULT_RIFLE";
		// The rifle skill is stored under the key RIFLE with the Id ASSAULT_RIFLE, so star
		// parameters name it RIFLE. The shotgun uses SHOTGUN for both.
		GameData.Instance.getSkills().SkillsDictionary["RIFLE"] = rifle;
		Skill shotgun = ScriptableObject.CreateInstance<Skill>();
		shotgun.Id = "SHOTGUN";
		GameData.Instance.getSkills().SkillsDictionary["SHOTGUN"] = shotgun;
		// Each weapon spec lists its skill in WeaponUpgradeSkills, linking ASSAULT_RIFLE to the
		// RIFLE skill and SHOTGUN to its own.
		Object.FindObjectOfType<WeaponConfig>().specs = new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, WeaponUpgradeSkills = new[] { rifle } },
			new WeaponSpecs { id = WeaponIds.SHOTGUN, WeaponUpgradeSkills = new[] { shotgun } } };
		GameData.Instance.setActiveWeapon(WeaponIds.ASSAULT_RIFLE);
		// Two kills are needed, which lets one kill count as a weapon kill and the other not.
		return MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 2) }, new[] { star });
	}

	[Theory]
	[InlineData("RIFLE 0 2", 2, true)]
	[InlineData("RIFLE 0 2", 1, false)]
	[InlineData("RIFLE 1 1", 2, false)]
	public void KillsWithTheWeaponAtItsLevelEarnTheStar(string value, int kills, bool earned)
	{
		LevelController level = WithRifle(MissionJobsTests.Star<KillsWithWeaponStarCondition>(value));
		for (int i = 0; i < 2; i++)
		{
			// Only the first kills go through AIKillCallback. Every iteration still kills an
			// enemy, so the objective finishes in all cases.
			if (i < kills)
				level.AIKillCallback?.Invoke(); // as an enemy's AIHandler does when the player's shot kills it
			MissionJobsTests.KillEnemy();
		}
		FrameLoop.Run(400);
		Assert.True(level.resultsScreen.successScreen.activeSelf);
		Assert.Equal(earned, GameData.Instance.isMissionStarObtained(0, 0));
	}

	[Theory]
	[InlineData("RIFLE 0", true)]
	[InlineData("RIFLE 1", false)]
	[InlineData("SHOTGUN 0", false)]
	public void FinishingWithTheWeaponAtItsLevelEarnsTheStar(string value, bool earned)
	{
		LevelController level = WithRifle(MissionJobsTests.Star<FinishMissionWithWeaponStarCondition>(value));
		MissionJobsTests.KillEnemy();
		MissionJobsTests.KillEnemy();
		FrameLoop.Run(400);
		Assert.True(level.resultsScreen.successScreen.activeSelf);
		Assert.Equal(earned, GameData.Instance.isMissionStarObtained(0, 0));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AnOverheatedGunLosesTheStar(bool overheat)
	{
		MissionJobsTests.StartGame(0);
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1) }, new[] { MissionJobsTests.Star<AvoidOverheatStarCondition>() });
		if (overheat)
			level.player.GetComponent<OverheatHandler>().IsOverheat = true; // as the gun's ShootingHandler does at the top temperature
		// One step runs with the flag set before the kill ends the mission.
		FrameLoop.Step();
		MissionJobsTests.KillEnemy();
		FrameLoop.Run(400);
		Assert.True(level.resultsScreen.successScreen.activeSelf);
		Assert.Equal(!overheat, GameData.Instance.isMissionStarObtained(0, 0));
	}

	[Fact]
	public void AnAreaIsDefendedForItsTimeOnceThePlayerEnteredItEvenIfHeLeaves()
	{
		MissionJobsTests.StartGame(0);
		// Circle_Stay with a DefendTime of 2. The test checks that entering once starts the
		// defence and that leaving does not stop it.
		MissionJobsTests.Level(new[] { MissionJobsTests.Objective<DefendArea>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5, ActivationMode = AreaSpecificData.AreaActivationMode.Circle_Stay },
			"defendAreaSpecificData", new DefendAreaSpeicifcData { DefendTime = 2 }, "healthHandlers", new HealthHandler[0]) });
		Objective objective = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		GameObject player = LevelController.Instance.player;
		// Far away for 60 steps gives no progress. Then 30 steps inside start the defence, it is
		// still open after 60 steps outside, and it is done after 60 more.
		player.transform.position = objective.transform.position + new Vector3(20, 0, 0);
		FrameLoop.Run(60);
		Assert.Equal(0f, objective.ObjectiveProgress);

		player.transform.position = objective.transform.position;
		FrameLoop.Run(30);
		player.transform.position = objective.transform.position + new Vector3(20, 0, 0);
		FrameLoop.Run(60);
		Assert.False(objective.IsObjectiveCompleted);
		FrameLoop.Run(60);
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void TheToiToiShakesOutABandageOnceThePlayerCameAndPickingItUpCompletesTheObjective()
	{
		MissionJobsTests.StartGame(0);
		GameObject bandage = ObjectiveJobsTests.Collectible("Bandage");
		var spawn = new GameObject("BandageSpawn");
		// The spawn point is at (0, 0.5, 10), and the bandage must appear exactly there.
		spawn.transform.position = new Vector3(0, 0.5f, 10);
		MissionJobsTests.Level(new[] { MissionJobsTests.Objective<ToiToi>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 },
			"toiToiSpecificData", new ToiToiSpecificData { ToiToi = new GameObject("ToiToi"), BandagesToPick = 1, BandagePrefab = bandage, SpawnTransform = spawn.transform }) });
		Objective objective = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		GameObject player = LevelController.Instance.player;
		player.AddComponent<BoxCollider>();
		player.transform.position = objective.transform.position + new Vector3(20, 0, 0);
		FrameLoop.Run(30);
		// No bandage drops while the player is 20 units away. Entering the radius-5 area makes one
		// drop within 30 steps.
		Assert.Null(Object.FindObjectOfType<CollectHandler>());

		player.transform.position = objective.transform.position;
		FrameLoop.Run(30);
		CollectHandler dropped = Object.FindObjectOfType<CollectHandler>();
		Assert.Equal(spawn.transform.position, dropped.transform.position);
		dropped.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		FrameLoop.Run(60);
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void TheHatchOfAnObjectiveClosesWhenItIsCompleted()
	{
		MissionJobsTests.StartGame(0);
		ObjectiveData data = MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1);
		var hatch = new GameObject("Hatch");
		hatch.transform.SetParent(data.ObjectiveDataAsset.MainPrefab.transform, false);
		// The hatch is a child of the prefab with a HatchCloser pointing at the prefab's
		// Objective. The test then finds it by name under the instantiated objective.
		Inspector.Set(hatch.AddComponent<HatchCloser>(), "objective", data.ObjectiveDataAsset.MainPrefab.GetComponent<Objective>());
		MissionJobsTests.Level(new[] { data });
		Transform closed = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective.transform.Find("Hatch");
		FrameLoop.Run(60);
		Assert.Equal(0f, closed.localEulerAngles.x);

		MissionJobsTests.KillEnemy();
		FrameLoop.Run(60);
		// Within 60 steps of the kill the hatch has turned to an x angle of 1.8 degrees. Before
		// the kill it stays at 0.
		Assert.Equal(1.8f, closed.localEulerAngles.x, 2);
	}

	[Theory]
	[InlineData("TURRET 0", true, true)]
	[InlineData("TURRET 1", true, false)]
	[InlineData("TURRET 0", false, false)]
	public void FinishingWithTheGearEquippedAtItsLevelEarnsTheStar(string value, bool equipped, bool earned)
	{
		MissionJobsTests.StartGame(0);
		Skill turret = ScriptableObject.CreateInstance<Skill>();
		turret.Id = "TURRET";
		PioneerSkills skills = GameData.Instance.getSkills();
		skills.SkillsDictionary["TURRET"] = turret;
		// The passive cooldown skill is added to the dictionary under its own Id, alongside
		// TURRET.
		skills.SkillsDictionary[skills.PassiveDecreaseItemsCooldown.Id] = skills.PassiveDecreaseItemsCooldown;
		(Object.FindObjectOfType<EquipmentConfig>() ?? Play.Scenes.Add<EquipmentConfig>()).specs = new[] { new EquipmentSpecs { id = EquipmentIds.TURRET, Skill = turret, Cooldown = 2 } };
		// All three slots are cleared first, so only the equipped case ends with the turret in
		// slot 1.
		for (int slot = 0; slot < 3; slot++)
			GameData.Instance.setActiveSkill(slot, EquipmentIds.NONE);
		if (equipped)
			GameData.Instance.setActiveSkill(1, EquipmentIds.TURRET);
		// "TURRET 0" is earned only with the turret equipped. "TURRET 1" fails even when it is
		// equipped.
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1) }, new[] { MissionJobsTests.Star<FinishMissionWithGearStarCondition>(value) });
		MissionJobsTests.KillEnemy();
		FrameLoop.Run(400);
		Assert.True(level.resultsScreen.successScreen.activeSelf);
		Assert.Equal(earned, GameData.Instance.isMissionStarObtained(0, 0));
	}

	[Fact]
	public void ACapturedEvacuationAreaFliesThePlayerOutAndThenWinsTheLevel()
	{
		MissionJobsTests.StartGame(0);
		ObjectiveData data = MissionJobsTests.Objective<CaptureAreaEvacuate>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 },
			"captureAreaSpecificData", new CaptureAreaSpecificData { CaptureTime = 1 });
		Objective prefab = data.ObjectiveDataAsset.MainPrefab.GetComponent<Objective>();
		var evacuate = new UnityEngine.Events.UnityEvent();
		evacuate.AddPersistentListener(prefab, "EvacuateEndCallback");
		// The helper's event is replaced by one that calls EvacuateEndCallback, so completing the
		// capture starts the evacuation and not the standard end.
		Inspector.Set(prefab, "objectiveCompletedCallback", evacuate);
		LevelController level = MissionJobsTests.Level(new[] { data });
		// The pool is created after the level and holds one helicopter from the Helicopter
		// resource. Unity names its clone Helicopter(Clone).
		Inspector.Add<PoolManager>("Pools", "specs", new[] { new PoolSpecs { id = PoolIds.POOLED_HELICOPTER_EVACUATE, initialPoolSize = 1, resourcePath = "Helicopter" } });
		level.player.transform.position = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective.transform.position;
		// 240 steps capture the area (CaptureTime 1) and start the evacuation. The player is in
		// god mode, the helicopter sits at his position, and the level has not yet succeeded.
		FrameLoop.Run(240);
		Assert.True(level.player.GetComponent<HealthHandler>().getGodMode());
		Assert.Equal(level.player.transform.position, GameObject.Find("Helicopter(Clone)").transform.position);
		Assert.NotEqual(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());

		// Another 15 seconds of steps finish the flight, and the level then ends in success.
		FrameLoop.Run(60 * 15);
		Assert.Equal(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());
	}

	[Fact]
	public void TheStuffIsPackedPieceByPieceAsTheAreaIsCaptured()
	{
		MissionJobsTests.StartGame(0);
		ObjectiveData data = MissionJobsTests.Objective<CaptureAreaPackStuff>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 },
			"captureAreaSpecificData", new CaptureAreaSpecificData { CaptureTime = 2 });
		var stage = new GameObject("Stage");
		stage.transform.SetParent(data.ObjectiveDataAsset.MainPrefab.transform, false);
		for (int i = 0; i < 4; i++)
		{
			var piece = new GameObject("Piece");
			piece.transform.SetParent(stage.transform, false);
			piece.SetActive(false);
		}
		// Stage holds 4 inactive pieces and is passed as stageGameObjects, so pieces switch on as
		// the 2-second capture advances.
		Inspector.Set(data.ObjectiveDataAsset.MainPrefab.GetComponent<Objective>(), "stageGameObjects", new[] { stage });
		LevelController level = MissionJobsTests.Level(new[] { data });
		Transform packed = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective.transform.Find("Stage");
		int Packed() => System.Linq.Enumerable.Count(System.Linq.Enumerable.Range(0, 4), i => packed.GetChild(i).gameObject.activeSelf);
		level.player.transform.position = packed.position;
		FrameLoop.Run(60);
		// About halfway through the capture (60 steps) between 1 and 3 pieces show. After 90 more
		// steps all 4 do.
		Assert.InRange(Packed(), 1, 3);

		FrameLoop.Run(90);
		Assert.Equal(4, Packed());
	}

	[Fact]
	public void AMultipleAreaObjectiveTakesTheNameOfEachPartInTurnAndEndsWithTheLast()
	{
		MissionJobsTests.StartGame(0);
		ObjectiveData first = MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1), second = MissionJobsTests.Objective<SurviveGivenTime>(false,
			"surviveGivenTimeSpecificData", new SurviveGivenTimeSpecificData { SurviveTime = 1 });
		MissionJobsTests.Level(new[] { MissionJobsTests.Objective<MultipleAreaObjective>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 },
			"objectivesDataAssets", new[] { first.ObjectiveDataAsset, second.ObjectiveDataAsset }) });
		Objective objective = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		// The objective takes the name of its current part: KillXEnemies first, then
		// SurviveGivenTime after the kill, and it completes after that part's 1 second.
		Assert.Equal("KillXEnemies", objective.ObjectiveName);

		MissionJobsTests.KillEnemy();
		FrameLoop.Step();
		Assert.Equal("SurviveGivenTime", objective.ObjectiveName);
		Assert.False(objective.IsObjectiveCompleted);
		FrameLoop.Run(90);
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void AHordeIsGatheredWhenEnoughEnemiesStandInTheArea()
	{
		MissionJobsTests.StartGame(0);
		Inspector.Add<LevelInfo>("LevelInfo");
		MissionJobsTests.Level(new[] { MissionJobsTests.Objective<GatherHorde>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 },
			"gatherHordeSpecificData", new GatherHordeSpecificData { EnemiesToGather = 2 }) });
		Objective objective = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		// Each call places a hostile enemy with 100 health x units along the x axis from the
		// objective's centre.
		HealthHandler Enemy(float x)
		{
			var enemy = Inspector.Add<HealthHandler>("Enemy", "type", HealthType.TYPE_HOSTILE, "healthBase", 100f);
			enemy.transform.position = objective.transform.position + new Vector3(x, 0, 0);
			return enemy;
		}
		// With 2 to gather, the enemy 2 units away gives 0.5. Moving the one at 20 onto it brings
		// both inside the radius-5 area and completes the objective.
		HealthHandler inside = Enemy(2), outside = Enemy(20);
		FrameLoop.Run(5);
		Assert.Equal(0.5f, objective.ObjectiveProgress);

		outside.transform.position = inside.transform.position;
		FrameLoop.Run(2);
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void ASwarmIsDestroyedWhenItsWholeWaveIsKilled()
	{
		MissionJobsTests.StartGame(0);
		Inspector.Add<LevelInfo>("LevelInfo");
		ObjectiveData data = MissionJobsTests.Objective<DestroySwarm>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 });
		var spawner = Inspector.Add<ObjectiveEnemySpawner>("Spawner", "spawnerSettings", new EnemySpawnerSettings { MaxEnemiesCount = 2, EnemiesPerWaveCount = 2, WaveInterval = 1 });
		spawner.transform.SetParent(data.ObjectiveDataAsset.MainPrefab.transform, false);
		Inspector.Set(data.ObjectiveDataAsset.MainPrefab.GetComponent<Objective>(), "spawner", spawner);
		spawner.enabled = false; // it starts with the mission's enemy weights, set once the level made the mission
		LevelController level = MissionJobsTests.Level(new[] { data });
		EnemyJobsTests.Zombies();
		Objective objective = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		objective.GetComponentInChildren<ObjectiveEnemySpawner>().enabled = true;
		objective.transform.position = level.player.transform.position + new Vector3(6, 0, 0); // its wave spawns clear of the player's body
		FrameLoop.Run(120);
		var zombies = System.Array.FindAll(Object.FindObjectsOfType<HealthHandler>(), h => h.name.StartsWith("Zombie") && h.gameObject.activeSelf);
		// With 2 enemies per wave and 2 at most, exactly two zombies are active after 120 steps.
		Assert.Equal(2, zombies.Length);

		zombies[0].kill();
		FrameLoop.Step();
		// Each kill from the wave adds 0.5, so the second kill completes the objective.
		Assert.Equal(0.5f, objective.ObjectiveProgress);
		zombies[1].kill();
		FrameLoop.Step();
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void BossStarsAreLostForATooLateDefeatTooLittleGearDamageOrAFinalBlowFromTheGun()
	{
		// These mirror ObjectiveJobsTests' boss cases: 3 seconds against a limit of 2, gear damage
		// of 0.4 below the 0.5 asked for, and a final blow from the gun.
		Assert.False(ObjectiveJobsTests.BossStarEarned(MissionJobsTests.Star<DefeatBossUnderGivenTime>("2"), 3, 0, (1, false)));
		Assert.False(ObjectiveJobsTests.BossStarEarned(MissionJobsTests.Star<DealDamageWithGearStarCondition>("0.5"), 1, 0, (0.4f, true), (0.6f, false)));
		Assert.False(ObjectiveJobsTests.BossStarEarned(ObjectiveJobsTests.FinalDamage(FinalDamageStarCondition.FinalDamageConditionType.FINAL_DAMAGE_WITH_GEAR), 1, 0, (0.1f, true), (0.9f, false)));
	}

	[Theory]
	[InlineData(FinalDamageStarCondition.FinalDamageConditionType.HAVING_LESS_THAN_X_HP, true)]
	[InlineData(FinalDamageStarCondition.FinalDamageConditionType.HAVING_MORE_THAN_X_HP, false)]
	public void TheBossFinalBlowStarJudgesThePlayersHealthLeft(FinalDamageStarCondition.FinalDamageConditionType kind, bool earned)
	{
		// The player loses 70% of max health before the fight and keeps 0.3, which is below 0.5.
		// So HAVING_LESS_THAN_X_HP earns the star and HAVING_MORE_THAN_X_HP does not.
		Assert.Equal(earned, ObjectiveJobsTests.BossStarEarned(ObjectiveJobsTests.FinalDamage(kind, "0.5"), 3, 0.7f, (1, false)));
	}

	[Theory]
	[InlineData(AreaSpecificData.AreaActivationMode.Circle_Stay, false)]
	[InlineData(AreaSpecificData.AreaActivationMode.Single, true)]
	public void AnEscortedPersonLeftBehindStopsOnlyWhenItsCircleNeedsThePlayerToStay(AreaSpecificData.AreaActivationMode mode, bool walksOn)
	{
		Transform escort = ObjectiveJobsTests.Escorting(out Objective objective, mode);
		ObjectiveJobsTests.Follow(escort, 60);
		// After 60 steps of following, the player jumps 30 units away. Positions taken 60 steps
		// apart show a Circle_Stay escort standing still while a Single one keeps walking, and
		// neither is completed.
		LevelController.Instance.player.transform.position = escort.position + new Vector3(30, 0, 0);
		FrameLoop.Run(60);
		Vector3 left = escort.position;
		FrameLoop.Run(60);
		Assert.Equal(walksOn, left != escort.position);
		Assert.False(objective.IsObjectiveCompleted);
	}
}
