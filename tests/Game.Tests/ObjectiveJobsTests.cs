using UnityEngine;
using Xunit;

// The objective types and star conditions of a mission, each reaching its end on its own rule.
public class ObjectiveJobsTests : System.IDisposable
{
	public void Dispose()
	{
		new MissionJobsTests().Dispose();
	}

	/// <summary>The level of a mission with the one objective (made once the game started), which is active.</summary>
	static Objective Active(System.Func<ObjectiveData> objective, params StarCondition[] stars)
	{
		MissionJobsTests.StartGame(0);
		MissionJobsTests.Level(new[] { objective() }, stars);
		Objective active = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		Assert.True(active.IsObjectiveActive);
		return active;
	}

	static void HitPlayer()
	{
		LevelController.Instance.player.GetComponent<HealthHandler>().getHit(Vector3.zero, 10, DamageType.TYPE_DEFAULT, null, true, "Grenade");
	}

	[Fact]
	public void KillsInGivenTimeCountAgainWhenTheTimeRunsOut()
	{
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
		player.transform.position = objective.transform.position + new Vector3(20, 0, 0);
		FrameLoop.Run(90);
		Assert.Equal(0f, objective.ObjectiveProgress);

		player.transform.position = objective.transform.position + new Vector3(3, 0, 0);
		FrameLoop.Run(90);
		Assert.True(objective.IsObjectiveCompleted);
		FrameLoop.Run(200);
		Assert.Equal(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());
	}

	[Fact]
	public void SurvivingTheGivenTimeCompletesTheObjective()
	{
		Objective objective = Active(() => MissionJobsTests.Objective<SurviveGivenTime>(false, "surviveGivenTimeSpecificData", new SurviveGivenTimeSpecificData { SurviveTime = 2 }));
		FrameLoop.Run(60);
		Assert.False(objective.IsObjectiveCompleted);

		FrameLoop.Run(70);
		Assert.True(objective.IsObjectiveCompleted);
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

	[Fact]
	public void MedsThatEnemiesDropArePickedUpByThePlayer()
	{
		Objective objective = Active(() =>
		{
			var med = new GameObject("Med");
			med.SetActive(false);
			med.AddComponent<CollectHandler>();
			return MissionJobsTests.Objective<PickupMedsFromEnemies>(false, "pickupMedsFromEnemiesSpecificData",
				new PickupMedsFromEnemiesSpecificData { MedsToCollect = 1, MedDropChance = 1, MedsPrefabs = new[] { med } });
		});
		GameObject player = LevelController.Instance.player;
		player.AddComponent<BoxCollider>();
		MissionJobsTests.KillEnemy();
		CollectHandler dropped = Object.FindObjectOfType<CollectHandler>();
		Assert.False(objective.IsObjectiveCompleted);

		dropped.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		FrameLoop.Run(60);
		Assert.True(objective.IsObjectiveCompleted);
	}
}
