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
		static GalaxyMapPanel Map(GalaxyMapPanel previous = null)
		{
			Until(() => Object.FindObjectOfType<GalaxyMapPanel>() != null && Object.FindObjectOfType<GalaxyMapPanel>() != previous, 900);
			FrameLoop.Run(30);
			return Object.FindObjectOfType<GalaxyMapPanel>();
		}

		static PlanetUIHandler Planet(GalaxyMapPanel map, int number)
		{
			return map.ChaptersScrollView.ChapterContainerCenter.GetComponentInChildren<ChapterMapUIHandler>().GetPlanetHandler(number);
		}

		/// <summary>A player past the tutorial who won the first mission (the console's `unLvl 1`), on the galaxy map.</summary>
		static GalaxyMapPanel MapAfterTheFirstMission()
		{
			Menu();
			GalaxyMapPanel map = Map();
			Scenes.Type("unLvl 1");
			return Map(map);
		}

		/// <summary>The planet's mission started from its details popup's play button.</summary>
		static LevelController Play(GalaxyMapPanel map, int planet)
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

		[Fact]
		public void ANewPlayersFirstMissionLeadsThroughTheTutorialFromItsFirstSteps()
		{
			Fresh(() =>
			{
				Scenes.Start();
				Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
				FrameLoop.Run(60);
				LevelController level = LevelController.Instance;
				InGameTutorial tutorial = Object.FindObjectOfType<InGameTutorial>();
				Assert.Same(GameData.Instance.getCampaign().GetFirstMission(), GameData.Instance.GetCurrentMission());
				Assert.Equal("Move the stick to run", tutorial.talkingPortraits.BottomFadeText.text);
				Assert.All(level.skillSlots, slot => Assert.False(slot.gameObject.activeSelf));

				level.player.transform.position += new Vector3(2, 0, 0);
				FrameLoop.Run(60);
				Assert.Equal("Follow the footsteps", level.player.GetComponent<IngameTextHandler>().targetText.text);
			});
		}

		[Fact]
		public void AMissionsObjectivesCompleteInTheirOrderAndItsResultsShowTheStarsAndRewardsSavedToTheProfile()
		{
			string folder = Folder();
			Fresh(() =>
			{
				LevelController level = Play(MapAfterTheFirstMission(), 2);
				Scenes.Type("god"); // the enemies of the level may not end it first
				GameData profile = GameData.Instance;
				int coins = profile.getCoins();
				Objective[] objectives = profile.GetCurrentMission().ObjectivesData.Select(o => o.Objective).ToArray();
				Objective defend = objectives[0], survive = objectives[1];
				Assert.Equal(new[] { true, false, true }, objectives.Select(o => o.IsObjectiveActive));

				level.player.transform.position = defend.transform.position;
				Until(() => defend.IsObjectiveCompleted, 600);
				Until(() => survive.IsObjectiveActive, 300);
				Assert.False(survive.IsObjectiveCompleted);
				Assert.Equal("Defend the area", GameObject.FindGameObjectWithTag("ObjectivePopup").GetComponent<ObjectivePopup>().objectiveName.text);
				Until(() => survive.IsObjectiveCompleted, 900);
				ResultsScreenHandler results = level.resultsScreen;
				Until(() => results.victoryPanel.activeInHierarchy, 1200);
				results.victoryPanel.GetComponent<Button>().onClick.Invoke();
				FrameLoop.Run(240);

				Assert.True(results.successScreen.activeSelf);
				Assert.Equal(new[] { "Finish the mission within 05:00", "Keep at least 50% health", "Don't get hit" }, results.starContainers.Select(s => s.description.text));
				Assert.True(results.starContainers[0].starIconSuccess.gameObject.activeSelf);
				int won = profile.getSessionMandatoryObjectivesCoins() + profile.getSessionOptionalObjectivesCoins() + profile.getSessionEnemyCoins();
				Assert.Equal("+" + won, results.totalCoins.text);
				Assert.Equal(coins + won, profile.getCoins());
				Assert.Equal("+" + results.xpLevelProgressHandler.GetTotalXp(), results.xpLevelProgressHandler.XpTextToUpdate.text);
			}, folder);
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
		public void ThePlayerKilledSeesTheFailureScreenWhereReviveForGemsIsRefusedWithTooFewAndGrantedWithEnough()
		{
			Fresh(() =>
			{
				LevelController level = Play(MapAfterTheFirstMission(), 2);
				HealthHandler health = level.player.GetComponent<HealthHandler>();
				health.getHit(Vector3.zero, health.getMaxHealth() * 2, DamageType.TYPE_DEFAULT, null, true, "Grenade");
				FailureScreenHandler failure = level.resultsScreen.failureScreen;
				Until(() => failure.gameObject.activeSelf, 300);
				Assert.True(failure.ReviveForHCButton.gameObject.activeSelf);
				int gems = GameData.Instance.getGems();
				Assert.True(gems < failure.ReviveForHCAmount);

				failure.ReviveForHCButton.GetComponent<Button>().onClick.Invoke();
				Assert.True(health.isDead());
				Assert.True(failure.gameObject.activeSelf);

				Scenes.Type("addGems 10");
				FrameLoop.Run(2);
				failure.ReviveForHCButton.GetComponent<Button>().onClick.Invoke();
				Assert.False(health.isDead());
				Assert.True(health.getGodMode());
				Assert.False(failure.gameObject.activeSelf);
				Assert.True(level.gameRunning);
				Assert.Equal(gems + 10 - failure.ReviveForHCAmount, GameData.Instance.getGems());
			});
		}

		[Fact]
		public void ThePauseButtonStopsTheLevelResumeRunsItAgainAndExitLeavesForTheMenu()
		{
			Fresh(() =>
			{
				LevelController level = Play(MapAfterTheFirstMission(), 2);
				Button pause = GameObject.Find("PauseButton").GetComponent<Button>();
				pause.onClick.Invoke();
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
			});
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
	}
}
