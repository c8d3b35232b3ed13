using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Play;
using SwrveUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The galaxy jobs: the campaign's chapters generated from their seed, the galaxy map, starting a mission from a planet.
public class GalaxyJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile, no Swrve resources and a connection.</summary>
	public void Dispose()
	{
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>The generator's inspector values (objective prefabs, hints, star condition scripts); its star conditions come from Swrve.</summary>
	static MissionsGenerator Generator()
	{
		MissionsGenerator generator = ScriptableObject.CreateInstance<MissionsGenerator>();
		generator.MandatoryObjectives = new[] { "Kill", "Destroy", "Rescue", "Defend" }.Select(Resources.Load<GameObject>).ToList();
		generator.OptionalObjectives = new[] { "Collect", "Scan" }.Select(Resources.Load<GameObject>).ToList();
		generator.EndObjective = Resources.Load<GameObject>("Extract");
		generator.BossObjective = Resources.Load<GameObject>("Boss");
		generator.HintsIds = new List<string> { "HINT" };
		foreach (string id in new[] { "KillAll", "NoDamage", "BossTime", "Time" })
		{
			StarConditionScript condition = ScriptableObject.CreateInstance<StarConditionScript>();
			condition.SWRVE_ID = id;
			generator.StarConditionList.Add(condition);
		}
		File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile), "{ \"GenerateStarConditions\": { \"Count\": \"4\", \"MaxSlots\": \"2\", " +
			"\"StarCondition_0\": \"[0, Kill All, 50, 0]\", \"StarCondition_1\": \"[1, No Damage, 0, 1]\", \"StarCondition_2\": \"[1, Boss Time, 60, 2]\", \"StarCondition_3\": \"[2, Time, 120, 0]\" } }");
		Scenes.Add<SwrveComponent>();
		FrameLoop.Step();
		SceneManager.LoadScene("MainMenu");
		FrameLoop.Step();
		return generator;
	}

	/// <summary>A campaign of the given chapters, as Unity enables the asset once its fields are loaded.</summary>
	static GalaxyCampaign Campaign(MissionsGenerator generator, params Chapter[] chapters)
	{
		GalaxyCampaign campaign = ScriptableObject.CreateInstance<GalaxyCampaign>();
		campaign.MissionsGenerator = generator;
		campaign.Chapters = chapters.ToList();
		typeof(GalaxyCampaign).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(campaign, null);
		return campaign;
	}

	static string Describe(Mission mission)
	{
		return string.Join(" ", mission.ObjectivesData.Select(o => o.ObjectiveDataAsset.MainPrefab.name + (o.ObjectiveDataAsset.IsOptional ? "?" : "")))
			+ " | " + string.Join(" ", mission.ObjectivesDependencies.Select(d => d.ParentIndex + ">" + d.ChildIndex))
			+ " | " + string.Join(" ", mission.StarsConditionsList.Select(s => s.StarConditionScript.SWRVE_ID + "=" + s.StarConditionParam));
	}

	[Fact]
	public void ChapterIsGeneratedWithObjectivesDependenciesABossMissionAndStarConditions()
	{
		FrameLoop.Reset();
		MissionsGenerator generator = Generator();
		Chapter chapter = generator.GenerateRandomChapter(2, 9);
		GalaxyCampaign campaign = Campaign(generator, generator.GenerateRandomChapter(1, 1), chapter);

		Assert.Equal(8, chapter.Missions.Count);
		foreach (Mission mission in chapter.Missions.Take(7))
		{
			int end = mission.ObjectivesData.Count - 1;
			int[] mandatory = Enumerable.Range(0, end).Where(i => !mission.ObjectivesData[i].ObjectiveDataAsset.IsOptional).ToArray();
			Assert.InRange(mandatory.Length, 2, 3);
			Assert.Equal(Enumerable.Range(0, mandatory.Length), mandatory);
			Assert.Equal("Extract", mission.ObjectivesData[end].ObjectiveDataAsset.MainPrefab.name);
			Assert.Equal(mandatory, mission.ObjectivesDependencies.Where(d => d.ChildIndex == end).Select(d => d.ParentIndex));
			Assert.All(mission.ObjectivesDependencies, d => Assert.True(d.ParentIndex < d.ChildIndex && d.ChildIndex < mandatory.Length || d.ChildIndex == end));
			Assert.Equal(new[] { "KillAll", "NoDamage", "Time" }, mission.StarsConditionsList.Select(s => s.StarConditionScript.SWRVE_ID));
		}
		Assert.Equal("Boss Extract | 0>1 | KillAll=50 BossTime=60 Time=120", Describe(chapter.Missions[7]));
		Assert.Equal(16, campaign.GetTotalDefinedMissions());
		Assert.Equal(9, campaign.GetChapterFirstPlanetNumber(2));
		Assert.Equal(2, campaign.GetMissionChapterNumber(16));
		Assert.Same(chapter.Missions[0], campaign.GetChapter(campaign.GetMissionChapterNumber(9)).Missions[0]);
	}

	[Fact]
	public void SameSeedGivesTheSameChapterAndAnotherSeedAnother()
	{
		FrameLoop.Reset();
		MissionsGenerator generator = Generator();
		string[] first = generator.GenerateRandomChapter(3, 17).Missions.Select(Describe).ToArray();
		Random.InitState(99);
		string[] again = generator.GenerateRandomChapter(3, 17).Missions.Select(Describe).ToArray();
		string[] other = generator.GenerateRandomChapter(4, 25).Missions.Select(Describe).ToArray();

		Assert.Equal(first, again);
		Assert.NotEqual(first, other);
	}
}
