using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

// The tutorials: the menu flows that highlight a button and advance on its press.
public class TutorialJobsTests : System.IDisposable
{
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	/// <summary>The menu's tutorial overlay: the fade, the hint with its typewriter, the hand.</summary>
	static TutorialManager Overlay()
	{
		var hint = new GameObject("hint", typeof(RectTransform), typeof(Image));
		Add<Typewriter>("typewriter", "targetText", new GameObject("text").AddComponent<Text>()).transform.SetParent(hint.transform);
		var hand = Add<TutorialHandHandler>("hand", "uiCamera", new GameObject("ui").AddComponent<Camera>(), "handCam", new GameObject("handCam").AddComponent<Camera>(), "handRoot", new GameObject("handRoot"), "handModel", new GameObject("model"));
		return Add<TutorialManager>("TutorialManager", "TutorialHandHandler", hand, "BackgroundFade", new GameObject("fade").AddComponent<Image>(), "TutorialHint", hint.GetComponent<Image>());
	}

	[Fact]
	public void ChestTutorialHighlightsContinueAndEndsTheFadeOnItsPress()
	{
		FrameLoop.Reset();
		TutorialManager overlay = Overlay();
		var cont = new GameObject("continue", typeof(RectTransform), typeof(Button));
		Add<TutorialChestOpening>("TutorialChestOpening", "ContinueButton", cont);
		FrameLoop.Step();
		Assert.True(overlay.BackgroundFade.gameObject.activeSelf);
		Assert.True(cont.GetComponent<Canvas>().overrideSorting);

		cont.GetComponent<Button>().onClick.Invoke();
		Assert.False(overlay.BackgroundFade.gameObject.activeSelf);
	}

	[Fact]
	public void AbilityTutorialResumedAtItsPlanetSavesItsFlagOnPlaySoTheMenuMovesOn()
	{
		GameData gameData = MenuJobsTests.Loading(false);
		TutorialManager overlay = Overlay();
		Skill skill = ScriptableObject.CreateInstance<Skill>();
		skill.Id = "HEALTH_PACK";
		gameData.increaseSkillLevel(skill.Id); // upgraded before the player left the flow
		var map = new GameObject("ChapterMap");
		map.SetActive(false);
		var planet = new GameObject("Planet2").AddComponent<PlanetUIHandler>();
		planet.transform.SetParent(map.transform);
		planet.PlanetSelectButton = new GameObject("select", typeof(RectTransform)).AddComponent<Button>();
		var chapter = Set(map.AddComponent<ChapterMapUIHandler>(), "planetsUIHandlers", new System.Collections.Generic.List<PlanetUIHandler> { null, planet });
		var play = new GameObject("play", typeof(RectTransform), typeof(Button));
		var closeMission = new GameObject("closeMission");
		Add<TutorialAbilityUpgrade>("TutorialAbilityUpgrade", "UpgradedSkill", skill, "ChapterMap", chapter, "GalaxyMapScroll", new GameObject("galaxy").AddComponent<ScrollRect>(), "PlayButton", play, "CloseMissionPopupButton", closeMission);
		FrameLoop.Step();
		Assert.True(planet.GetComponent<Canvas>().overrideSorting);
		Assert.False(closeMission.activeSelf);

		planet.PlanetSelectButton.onClick.Invoke();
		FrameLoop.Step();
		Assert.True(planet.GetComponent<Canvas>() == null);
		Assert.NotNull(play.GetComponent<Canvas>());
		Assert.False(gameData.tutorialAbilityUpgradeCompleted);

		play.GetComponent<Button>().onClick.Invoke();
		FrameLoop.Step();
		FrameLoop.Reset(); // the next start reads the saved profile
		gameData = Play.Scenes.Add<GameData>();
		FrameLoop.Step();
		Assert.True(gameData.tutorialAbilityUpgradeCompleted);
		Assert.False(gameData.tutorialGearUpgradeCompleted);
	}
}
