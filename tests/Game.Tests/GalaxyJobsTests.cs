using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Tests;
using Play;
using SwrveUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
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

	/// <summary>A profile past the tutorial that completed missions 1 to 3 (mission 1 with its three stars), in a campaign of two generated chapters.</summary>
	static GameData StartGame()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		MissionsGenerator generator = Generator();
		Scenes.Add<InternetConnectionManager>();
		GameData gameData = Scenes.Add<GameData>();
		Scenes.Add<AudioManager>();
		Scenes.Add<SoundConfig>();
		Scenes.Add<TransitionManager>();
		Scenes.Add<AndroidBackButtonManager>();
		FrameLoop.Step();
		gameData.tutorialFirstGameplayCompleted = gameData.tutorialSecondGameplayCompleted = gameData.tutorialMedkitGameplayCompleted = true;
		gameData.tutorialAbilityUpgradeCompleted = gameData.tutorialGearUpgradeCompleted = gameData.tutorialDailyRewardsCompleted = true;
		Inspector.Set(gameData, "_galaxyCampaign", Campaign(generator, generator.GenerateRandomChapter(1, 1), generator.GenerateRandomChapter(2, 9)));
		gameData.setLevelAsCompleted(2);
		for (int i = 0; i < 3; i++) gameData.setMissionStar(0, i);
		return gameData;
	}

	/// <summary>The main menu's galaxy map, as its prefab holds it: a chapter map of a planet (three stars) and a link, the three chapter containers, the dots and the links between chapters.</summary>
	static GalaxyMapPanel GalaxyMap()
	{
		GalaxyMapPanel map = Scenes.Add<GalaxyMapPanel>();
		PlanetUIHandler planet = Scenes.Add<PlanetUIHandler>(new GameObject("Planet", typeof(RectTransform)));
		planet.MissionStars = Stars(planet.transform);
		map.PlanetDetailsPopup.MissionStars = Stars(map.PlanetDetailsPopup.transform);
		ChapterMapUIHandler chapter = new GameObject("ChapterMap", typeof(RectTransform)).AddComponent<ChapterMapUIHandler>();
		chapter.PlanetTemplate = planet.gameObject;
		chapter.PlanetLinkTemplate = Link(new GameObject("PlanetLink", typeof(RectTransform))).gameObject;
		planet.transform.SetParent(chapter.transform, false);
		chapter.PlanetLinkTemplate.transform.SetParent(chapter.transform, false);
		ChaptersScrollView scroll = map.ChaptersScrollView;
		scroll.ChapterMapContainers = new List<RectTransform> { scroll.ChapterContainerLeft, scroll.ChapterContainerCenter, scroll.ChapterContainerRight };
		foreach (RectTransform container in scroll.ChapterMapContainers) container.SetParent(scroll.ScrollContent, false);
		scroll.ChapterUIControlTemplate = chapter.gameObject;
		chapter.transform.SetParent(scroll.ChapterContainerCenter, false);
		map.NavigationDots.DotTemplate.gameObject.AddComponent<NavigationDot>().CircleIcon = map.NavigationDots.DotTemplate;
		Link(map.ChaptersLinks.ChaptersLinkTemplate.gameObject);
		foreach (Component part in new Component[] { scroll, map.NavigationDots, map.ChaptersLinks }) part.gameObject.SetActive(true);
		FrameLoop.Step();
		return map;
	}

	static List<MissionStarUIHandler> Stars(Transform parent)
	{
		var stars = new List<MissionStarUIHandler>();
		for (int i = 0; i < 3; i++)
		{
			stars.Add(Scenes.Add<MissionStarUIHandler>(new GameObject("Star" + i)));
			stars[i].StarIndex = i;
			stars[i].transform.SetParent(parent, false);
		}
		return stars;
	}

	static PlanetLinkUIHandler Link(GameObject line)
	{
		PlanetLinkUIHandler link = Scenes.Add<PlanetLinkUIHandler>(line);
		link.FullLineSprite = new Sprite { name = "Full" };
		link.DottedLineSprite = new Sprite { name = "Dotted" };
		return link;
	}

	/// <summary>The planet of the chapter that the map shows, and the line that leads to it.</summary>
	static PlanetUIHandler Planet(GalaxyMapPanel map, int number, out string line)
	{
		Transform chapter = map.ChaptersScrollView.ChapterContainerCenter.GetChild(0);
		line = number > 1 ? chapter.Find("PlanetLink " + (number - 1)).GetComponent<PlanetLinkUIHandler>().LineImage.sprite.name : null;
		return chapter.GetComponent<ChapterMapUIHandler>().GetPlanetHandler(number);
	}

	static string State(GalaxyMapPanel map, int number)
	{
		PlanetUIHandler planet = Planet(map, number, out string line);
		return planet.MissionNumberText.text + (planet.MissionNumberFlawlessCircle.gameObject.activeSelf ? " flawless " : planet.OverlayGlow.gameObject.activeSelf ? " done " : " infested ")
			+ string.Concat(planet.MissionStars.Select(s => s.CompletedStar.activeSelf ? "*" : "-")) + " " + line;
	}

	static void Swipe(GalaxyMapPanel map, float fromX, float toX)
	{
		map.ChaptersScrollView.OnBeginDrag(new PointerEventData(null) { position = new Vector2(fromX, 500) });
		map.ChaptersScrollView.OnEndDrag(new PointerEventData(null) { position = new Vector2(toX, 500) });
		FrameLoop.Run(20);
	}

	[Fact]
	public void GalaxyMapShowsPlanetStatesAndStarsSwipesToTheNextChapterAndHintsTheCurrentPlanet()
	{
		StartGame();
		GalaxyMapPanel map = GalaxyMap();

		Assert.Equal(new[] { "1 flawless *** ", "3 done --- Full", "4 infested --- Full", "5 infested --- Dotted" }, new[] { 1, 3, 4, 5 }.Select(n => State(map, n)));
		Assert.Equal("CHAPTER 1", map.ChapterHeaderText.text);
		Assert.Equal("Dotted", map.ChaptersLinks.transform.Find("ChapterLink3").GetComponent<PlanetLinkUIHandler>().LineImage.sprite.name);
		Planet(map, 5, out _).PlanetButtonPressed();
		Assert.True(map.NextPlanetToPlayHint.gameObject.activeSelf);
		Assert.Equal("Your current mission is on planet 4", map.NextPlanetToPlayHint.HintText.text);
		Assert.False(map.PlanetDetailsPopup.gameObject.activeSelf);

		Swipe(map, 1500, 300);
		Assert.Equal("CHAPTER 2", map.ChapterHeaderText.text);
		Assert.Equal("9 infested --- ", State(map, 1));
		Assert.True(map.NavigationDots.DotsLeftArrow.activeSelf);
		Assert.False(map.NavigationDots.DotsRightArrow.activeSelf);
	}

	[Fact]
	public void SwipingBeforeTheFirstChapterOrPastTheLastKeepsTheChapter()
	{
		StartGame();
		GalaxyMapPanel map = GalaxyMap();
		Swipe(map, 300, 1500);
		Assert.Equal("1 flawless *** ", State(map, 1));
		Swipe(map, 1500, 300);
		Swipe(map, 1500, 300);
		Assert.Equal("CHAPTER 2", map.ChapterHeaderText.text);
		Assert.Equal("9 infested --- ", State(map, 1));
	}

	/// <summary>The player opens the current planet (mission 4) on the map, once the connection was checked, and presses play; gives the scenes that load.</summary>
	static List<string> PressPlay(GalaxyMapPanel map, PopupHandler noConnectionPopup)
	{
		map.PlanetDetailsPopup.CheckInternetConnection.noConnectionPopup = noConnectionPopup;
		noConnectionPopup.gameObject.SetActive(false);
		FrameLoop.Run(70);
		Planet(map, 4, out _).PlanetButtonPressed();
		Assert.Equal("MISSION 4", map.PlanetDetailsPopup.HeaderText.text);
		var scenes = new List<string>();
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (scene, mode) => scenes.Add(scene.name);
		SceneManager.sceneLoaded += loaded;
		map.PlanetDetailsPopup.ButtonPlayPressed();
		FrameLoop.Run(120);
		SceneManager.sceneLoaded -= loaded;
		return scenes;
	}

	[Fact]
	public void WithoutConnectionPlayShowsTheNoConnectionPopupAndLoadsNothingUntilRetried()
	{
		GameData gameData = StartGame();
		Application.internetReachability = NetworkReachability.NotReachable;
		PopupHandler popup = Scenes.Add<PopupHandler>();

		Assert.Empty(PressPlay(GalaxyMap(), popup));
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("NO CONNECTION", popup.TitleText.text);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal(0, gameData.getTotalMissionNo());
		Assert.Equal(-1, gameData.LastMissionNumberPlayedThisSession);

		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		FrameLoop.Run(300);
		popup.OkButton.onClick.Invoke();
		FrameLoop.Run(120);
		Assert.False(popup.gameObject.activeSelf);
		Assert.Equal("Game", SceneManager.GetActiveScene().name);
		Assert.Equal(3, gameData.getSessionLevel());
	}
}
