/*
 * Runs single objective types and star conditions inside a real mission built with
 * MissionJobsTests' helpers, stepping frames and moving the player to trigger each type's own end
 * rule. Active builds a one-objective level and checks that the objective started. Escorting and
 * Follow drive escort missions, Collectible makes pick-up prefabs, and BossStarEarned plays a boss
 * fight and reports whether star 0 was earned. ObjectiveRulesTests reuses several of these
 * internal helpers, and Dispose hands cleanup to MissionJobsTests so both classes clear the same
 * shared state.
 */
using UnityEngine;
using Xunit;

// The objective types and star conditions of a mission, each reaching its end on its own rule.
public class ObjectiveJobsTests : System.IDisposable
{
	public void Dispose()
	{
		// A throwaway MissionJobsTests instance is created only to run its Dispose, which clears
		// the frame loop, PlayerPrefs, the ad fill flag and the SDK resource file.
		new MissionJobsTests().Dispose();
	}

	/// <summary>The level of a mission with the one objective (made once the game started), which is active.</summary>
	static Objective Active(System.Func<ObjectiveData> objective, params StarCondition[] stars)
	{
		// The delegate is invoked only after StartGame, so the objective prefab and any extra
		// objects it adds are made on top of the prepared profile and managers.
		MissionJobsTests.StartGame(0);
		MissionJobsTests.Level(new[] { objective() }, stars);
		Objective active = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		Assert.True(active.IsObjectiveActive);
		return active;
	}

	static void HitPlayer()
	{
		// A 10-damage hit that the player survives, used to break a kill streak.
		LevelController.Instance.player.GetComponent<HealthHandler>().getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, null, true, "Grenade");
	}

	[Fact]
	public void KillsInGivenTimeCountAgainWhenTheTimeRunsOut()
	{
		// Two kills are needed within 1 second. The first kill and the 60 steps after it let the
		// time run out, so the second kill only starts a new count and the third completes it.
		Objective objective = Active(() => MissionJobsTests.Objective<KillXEnemiesInGivenTime>(false, "enemiesToKill", 2, "givenTime", 1f));
		MissionJobsTests.KillEnemy();
		FrameLoop.Run(60);
		MissionJobsTests.KillEnemy();
		Assert.False(objective.IsObjectiveCompleted);

		MissionJobsTests.KillEnemy();
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void UninterruptedKillsCountAgainAfterAHit()
	{
		Objective objective = Active(() => MissionJobsTests.Objective<UninterruptedKills>(false, "enemiesToKill", 2));
		MissionJobsTests.KillEnemy();
		// The hit resets the streak, so the next kill counts as the first of two again.
		HitPlayer();
		MissionJobsTests.KillEnemy();
		Assert.False(objective.IsObjectiveCompleted);

		MissionJobsTests.KillEnemy();
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void AnAreaIsCapturedAfterThePlayerStaysInItForTheCaptureTime()
	{
		Objective objective = Active(() => MissionJobsTests.Objective<CaptureArea>(false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 },
			"captureAreaSpecificData", new CaptureAreaSpecificData { CaptureTime = 1 }));
		GameObject player = LevelController.Instance.player;
		// At 20 units the player is outside the radius-5 area and gains no progress in 90 steps.
		// At 3 units the 1-second capture completes within 90 steps.
		player.transform.position = objective.transform.position + new Vector3(20, 0, 0);
		FrameLoop.Run(90);
		Assert.Equal(0f, objective.ObjectiveProgress);

		player.transform.position = objective.transform.position + new Vector3(3, 0, 0);
		FrameLoop.Run(90);
		Assert.True(objective.IsObjectiveCompleted);
		FrameLoop.Run(200);
		Assert.Equal(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void StarsAreEarnedForAQuickMissionWithHealthKeptAndEnoughKills(bool slowHurtAndFewKills)
	{
		MissionJobsTests.StartGame(0);
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 2) }, new[] {
			MissionJobsTests.Star<FinishMissionStarCondition>("5"), MissionJobsTests.Star<KillXEnemiesStarCondition>("3"), MissionJobsTests.Star<LifeMaintainStarCondition>("0.5") });
		HealthHandler health = level.player.GetComponent<HealthHandler>();
		// The three stars take the parameters 5, 3 and 0.5. The slow run waits 360 steps, loses
		// 80% of max health and kills only 2, and is expected to miss every star. The quick run
		// kills 3 unhurt and earns all of them. Both runs still complete the 2-kill objective, so
		// the success screen shows either way.
		if (slowHurtAndFewKills)
		{
			FrameLoop.Run(360);
			health.getHit(Vector3.zero, health.getMaxHealth() * 0.8f, DamageType.TYPE_DEFAULT, null, true, "Grenade");
		}
		for (int i = slowHurtAndFewKills ? 2 : 3; i > 0; i--)
			MissionJobsTests.KillEnemy();
		FrameLoop.Run(400);

		Assert.True(level.resultsScreen.successScreen.activeSelf);
		for (int star = 0; star < 3; star++)
			Assert.Equal(!slowHurtAndFewKills, GameData.Instance.isMissionStarObtained(0, star));
	}

	[Fact]
	public void AMultipleObjectiveRunsItsPartsInTurnAndEndsWithTheLast()
	{
		// MultipleObjective gets the assets of two 1-kill objectives, so one kill moves its
		// progress to 0.5 and the second kill completes it.
		Objective objective = Active(() => MissionJobsTests.Objective<MultipleObjective>(false, "objectivesDataAssets", new[] {
			MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1).ObjectiveDataAsset, MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1).ObjectiveDataAsset }));
		MissionJobsTests.KillEnemy();
		FrameLoop.Step();
		Assert.Equal(0.5f, objective.ObjectiveProgress);

		MissionJobsTests.KillEnemy();
		FrameLoop.Run(60);
		Assert.True(objective.IsObjectiveCompleted);
		Assert.Equal(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());
	}

	/// <summary>The prefab of a thing that the player picks up.</summary>
	internal static GameObject Collectible(string name)
	{
		var prefab = new GameObject(name);
		// The prefab stays inactive. FindObjectOfType skips inactive objects, so later searches
		// find only the dropped copies and never the prefab.
		prefab.SetActive(false);
		prefab.AddComponent<CollectHandler>();
		return prefab;
	}

	[Fact]
	public void MedsThatEnemiesDropArePickedUpByThePlayer()
	{
		// A MedDropChance of 1 makes the killed enemy drop a med every time, and one med is enough
		// to complete the objective.
		Objective objective = Active(() => MissionJobsTests.Objective<PickupMedsFromEnemies>(false, "pickupMedsFromEnemiesSpecificData",
			new PickupMedsFromEnemiesSpecificData { MedsToCollect = 1, MedDropChance = 1, MedsPrefabs = new[] { Collectible("Med") } }));
		GameObject player = LevelController.Instance.player;
		// The BoxCollider gives the player a Collider to pass to OnTriggerEnter.
		player.AddComponent<BoxCollider>();
		MissionJobsTests.KillEnemy();
		CollectHandler dropped = Object.FindObjectOfType<CollectHandler>();
		Assert.False(objective.IsObjectiveCompleted);

		// SendMessage calls the dropped item's OnTriggerEnter directly with the player's collider,
		// in place of a physics contact.
		dropped.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		FrameLoop.Run(60);
		Assert.True(objective.IsObjectiveCompleted);
	}

	[Fact]
	public void KillingTheEliteThatComesWithItsPackCompletesTheObjective()
	{
		Objective objective = Active(() =>
		{
			Game.Tests.Inspector.Add<LevelInfo>("LevelInfo");
			EnemyJobsTests.Zombies();
			// The plain and elite specs share the Enemies/Zombie resource, so the elite and its
			// pack of 2 all spawn as objects whose names start with Zombie.
			Object.FindObjectOfType<EnemyConfig>().specs = new[] { new EnemySpecs { id = EnemyIds.ENEMY_ZOMBIE_PLAIN, resourcePath = "Enemies/Zombie" },
				new EnemySpecs { id = EnemyIds.ENEMY_JUNGLE_ELITE, resourcePath = "Enemies/Zombie" } };
			return MissionJobsTests.Objective<KillEliteEnemy>(false, "killEliteEnemySpecificData", new KillEliteEnemySpecificData { EliteId = EnemyIds.ENEMY_JUNGLE_ELITE,
				packEnemies = new[] { new KillEliteEnemySpecificData.PackEnemy { EnemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN, Count = 2 } } });
		});
		FrameLoop.Run(30);
		// After 30 steps the filter counts active HealthHandlers named Zombie: the elite plus its
		// pack of 2 makes 3.
		var spawned = System.Array.FindAll(Object.FindObjectsOfType<HealthHandler>(), h => h.name.StartsWith("Zombie") && h.gameObject.activeSelf);
		HealthHandler elite = Object.FindObjectOfType<EliteEnemyHandler>().GetComponent<HealthHandler>();
		Assert.Equal(3, spawned.Length);
		// Killing a pack member leaves the objective open. Only the elite's death completes it.
		System.Array.Find(spawned, h => h != elite).kill();
		FrameLoop.Step();
		Assert.False(objective.IsObjectiveCompleted);

		elite.kill();
		FrameLoop.Step();
		Assert.True(objective.IsObjectiveCompleted);
	}

	/// <summary>A mission of one kill with the star condition and a boss in the level, the player hurt by the share of its health, the boss fought after
	/// the seconds by the hits (a share of its health each, from the gear or the gun), its result shown: whether the star was earned.</summary>
	internal static bool BossStarEarned(StarCondition star, float seconds, float playerHurt, params (float share, bool gear)[] hits)
	{
		MissionJobsTests.StartGame(0);
		Game.Tests.Inspector.Add<LevelInfo>("LevelInfo");
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		// A flat multiplier of 1 leaves enemy health unscaled, so each hit's share maps straight
		// onto the boss's max health.
		campaign.EasyModeMultipliers.EnemyHealthMultiplier = new AnimationCurve(new Keyframe(0, 1));
		campaign.Chapters[0].Missions.Add(campaign.GetFirstMission()); // a chapter of two: its first planet is not the ultra boss's, that keeps 5% health
		// OnEnable is private, so reflection calls it again on the campaign after its chapter was
		// changed.
		typeof(GalaxyCampaign).GetMethod("OnEnable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(campaign, null);
		Object.FindObjectOfType<WeaponConfig>().specs = new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE } };
		GameData.Instance.setActiveWeapon(WeaponIds.ASSAULT_RIFLE);
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1) }, new[] { star });
		GameObject boss = BossJobsTests.Boss(level.player, 12);
		boss.AddComponent<MeshRenderer>();
		boss.AddComponent<BossEnemyHandler>();
		HealthHandler player = level.player.GetComponent<HealthHandler>();
		player.getHit(Vector3.zero, playerHurt * player.getMaxHealth(), DamageType.TYPE_DEFAULT, null, true, "Grenade");
		// Seconds become steps at 60 per second, so a 5-second wait is 300 steps before the first
		// hit.
		FrameLoop.Run((int)(seconds * 60));
		HealthHandler health = boss.GetComponent<HealthHandler>();
		foreach (var hit in hits)
		{
			// Gun hits first record a gun shot and pass an empty source. Gear hits pass true and
			// the Grenade source.
			if (!hit.gear)
				GameData.Instance.recordShootFromGun();
			health.getHit(Vector3.zero, hit.share * health.getMaxHealth(), DamageType.TYPE_DEFAULT, level.player, hit.gear, hit.gear ? "Grenade" : "");
			FrameLoop.Step();
		}
		// The shares must add up to the boss's full health, as every case here does: 1, 0.6 + 0.4,
		// and 0.9 + 0.1.
		Assert.True(health.isDead());
		// This kill then completes the one-kill objective, so the level ends in success and the
		// star gets judged.
		MissionJobsTests.KillEnemy();
		FrameLoop.Run(400);
		Assert.True(level.resultsScreen.successScreen.activeSelf);
		return GameData.Instance.isMissionStarObtained(0, 0);
	}

	internal static StarCondition FinalDamage(FinalDamageStarCondition.FinalDamageConditionType kind, string value = "0")
	{
		StarCondition star = MissionJobsTests.Star<FinalDamageStarCondition>(value);
		((FinalDamageStarCondition)star.StarConditionScript).finalDamageCondition = kind;
		return star;
	}

	[Fact]
	public void BossStarsAreEarnedForADefeatInTimeEnoughGearDamageOrAFinalBlowWithGear()
	{
		// Each case passes: a defeat after 5 seconds against a limit of 10, 60% of the damage from
		// gear against 0.5, and the last 10% dealt by gear.
		Assert.True(BossStarEarned(MissionJobsTests.Star<DefeatBossUnderGivenTime>("10"), 5, 0, (1, false)));
		Assert.True(BossStarEarned(MissionJobsTests.Star<DealDamageWithGearStarCondition>("0.5"), 1, 0, (0.6f, true), (0.4f, false)));
		Assert.True(BossStarEarned(FinalDamage(FinalDamageStarCondition.FinalDamageConditionType.FINAL_DAMAGE_WITH_GEAR), 1, 0, (0.9f, false), (0.1f, true)));
	}

	/// <summary>The level of a mission whose one objective is to escort a person (its one part) to the objective's place, with the circle's activation mode; the person's walker.</summary>
	internal static Transform Escorting(out Objective objective, AreaSpecificData.AreaActivationMode mode = AreaSpecificData.AreaActivationMode.Multiple)
	{
		objective = Active(() =>
		{
			ObjectiveData escort = MissionJobsTests.Escort();
			// The escort prefab's area data is replaced to carry the requested mode, and its
			// person gets a health bar root.
			Game.Tests.Inspector.Set(escort.ObjectiveDataAsset.MainPrefab.GetComponent<Escort>(), "areaSpecificData", new AreaSpecificData { AreaRadius = 5, ActivationMode = mode });
			escort.ObjectiveDataAsset.MainPrefab.GetComponentInChildren<HealthHandler>().healthBarRoot = new GameObject("HealthBar");
			// The escort is wrapped as the only part of a MultipleObjective. The returned walker
			// is the first game object that objective reports.
			return MissionJobsTests.Objective<MultipleObjective>(false, "objectivesDataAssets", new[] { escort.ObjectiveDataAsset });
		});
		return System.Linq.Enumerable.First(objective.GetObjectiveGameObjects()).transform;
	}

	/// <summary>The player keeps to the target for the frames, or until the objective is completed.</summary>
	internal static void Follow(Transform target, int frames, Objective until = null)
	{
		// The loop stops early once until is completed. With until null it runs all of the frames.
		for (int frame = 0; frame < frames && !(until != null && until.IsObjectiveCompleted); frame++)
		{
			LevelController.Instance.player.transform.position = target.position;
			FrameLoop.Step();
		}
	}

	[Fact]
	public void ThePersonEscortedByThePlayerWalksToTheAreaAndIsFlownOut()
	{
		Transform escort = Escorting(out Objective objective);
		Vector3 start = escort.position;
		FrameLoop.Run(60);
		// With the player not near, the escort stays in place for 60 steps.
		Assert.Equal(start, escort.position);

		// Following for up to 1200 steps walks the person to within 5 units of the objective.
		Follow(escort, 1200, objective);
		Assert.True(objective.IsObjectiveCompleted);
		Assert.InRange(Vector3.Distance(escort.position, objective.transform.position), 0, 5);
		// 15 seconds of steps let the fly-out deactivate the person and end the level in success.
		FrameLoop.Run(60 * 15);
		Assert.False(escort.Find("Person").gameObject.activeSelf);
		Assert.Equal(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());
	}

	[Fact]
	public void TheFoodThatTheEscapingTruckDropsIsCollectedByThePlayerWhoFollowsIt()
	{
		Objective truck = Active(() =>
		{
			var prefab = Play.Scenes.Add<EscapingFoodTruck>();
			prefab.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			var back = new GameObject("Back").transform;
			back.SetParent(prefab.transform, false);
			// Back marks the food spawn point, 0.5 above and 2 behind the truck's origin.
			back.localPosition = new Vector3(0, 0.5f, -2);
			return MissionJobsTests.Objective(prefab, false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 }, "escapeFoodSpecificData", new EscapeFoodSpecificData {
				FoodPrefabsToCollect = new[] { Collectible("Food") }, FoodSpawnTransform = back, FoodToCollectCount = 2, MaxTruckSpeed = 4, TruckAcceleration = 4, FoodSpawnInterval = 2 });
		});
		GameObject player = LevelController.Instance.player;
		player.AddComponent<BoxCollider>();
		Vector3 parked = truck.transform.position;
		FrameLoop.Run(60);
		// Left alone, the truck stays parked and drops nothing.
		Assert.Equal(parked, truck.transform.position);
		Assert.Null(Object.FindObjectOfType<CollectHandler>());

		// 250 steps of following set the truck moving. With one food every 2 seconds, this is
		// enough for both foods to drop within 8 units of it.
		Follow(truck.transform, 250);
		var dropped = Object.FindObjectsOfType<CollectHandler>();
		Assert.Equal(2, dropped.Length);
		Assert.NotEqual(parked, truck.transform.position);
		Assert.All(dropped, food => Assert.InRange(Vector3.Distance(food.transform.position, truck.transform.position), 0, 8));
		foreach (CollectHandler food in dropped)
			food.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		FrameLoop.Run(60);
		Assert.True(truck.IsObjectiveCompleted);
	}
}
