/*
 * Exercises the chest and reward jobs in scenes built in code. StartGame adds the loading scene's
 * managers and gives the profile a chosen set of cards. Each test then adds only the panels its
 * job reaches, presses their buttons by calling the handlers, and moves time with FrameLoop. Chest
 * builds a one-tier chest from a few numbers, and ChestPanel or RewardPanel wraps it in an
 * inactive panel the way the menu holds it. Results are read back from GameData as tokens, gems,
 * coins and rank points, sometimes after Reloaded has rebuilt GameData from what was saved.
 * Dispose runs after each test and wipes the frame loop, the saved prefs and the Swrve resources
 * file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using Game.Tests;
using GoogleMobileAds.Api;
using Play;
using SwrveUnity;
using UnityEngine;
using Xunit;

// The chest and reward jobs: opening a chest, the free timed chests, the campaign's star chest, the tournament's reward, the reward panels.
public class ChestJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		// The prefs are deleted and then saved so the empty state is written out too. The Swrve
		// resources file is removed as well, since Swrve() leaves it on disk where a later
		// SwrveComponent would read it.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>The loading scene's managers that the jobs reach; a profile past the tutorial that owns the given cards.</summary>
	internal static GameData StartGame(bool adsFill, params Skill[] cards)
	{
		// StartGame clears the loop and the prefs itself, so it also works when called several
		// times within one test, as AnotherChestOpensAfterARewardedAdOnly does.
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		// Fill decides whether a rewarded ad is available; the ad tests run once with each
		// setting.
		MobileAds.Fill = adsFill;
		Scenes.Add<InternetConnectionManager>();
		GameData gameData = Scenes.Add<GameData>();
		Scenes.Add<AudioManager>();
		Scenes.Add<SoundConfig>();
		// The first rarity spec needs 2, 4 and 8 cards for its levels.
		// TokensPastTheLastLevelAreRefundedInGemsOrInCoinsForACoinsChest relies on this to cap a
		// 2-level card at 2 tokens.
		Scenes.Add<RarityConfig>().specs[0].CardsRequiredForLevel = new[] { 2, 4, 8 }; // the cards these tests count on
		Scenes.Add<AdvertisementManager>();
		Scenes.Add<TransitionManager>();
		FrameLoop.Step();
		// Every tutorial flag is set, so the profile counts as past the tutorial when the jobs
		// run.
		gameData.tutorialFirstGameplayCompleted = gameData.tutorialSecondGameplayCompleted = gameData.tutorialMedkitGameplayCompleted = true;
		gameData.tutorialAbilityUpgradeCompleted = gameData.tutorialGearUpgradeCompleted = gameData.tutorialDailyRewardsCompleted = true;
		// The dictionary is emptied so the passed cards are the only ones, and each is also marked
		// bought. With no cards, as in the tournament and panel tests, the profile owns none.
		gameData.getSkills().SkillsDictionary.Clear();
		foreach (Skill card in cards)
		{
			gameData.getSkills().SkillsDictionary[card.Id] = card;
			gameData.AddBoughtSkillId(card.Id);
		}
		return gameData;
	}

	/// <summary>The profile as the next start loads it.</summary>
	internal static GameData Reloaded(GameData gameData)
	{
		// Object.Destroy only takes effect at the end of a frame, so the step after it is needed
		// before a fresh GameData is added. That new GameData loads the saved profile on the
		// following step.
		FrameLoop.Step();
		Object.Destroy(gameData.gameObject);
		FrameLoop.Step();
		GameData loaded = Scenes.Add<GameData>();
		FrameLoop.Step();
		return loaded;
	}

	/// <summary>Swrve's remote resources as the game reads them.</summary>
	static void Swrve(string resources)
	{
		// The file is written before the component is added, so its start-up reads this JSON.
		// Passing "{}" gives no remote resources.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile), resources);
		Scenes.Add<SwrveComponent>();
		FrameLoop.Step();
	}

	static Skill Card(string id, int levels)
	{
		Skill card = ScriptableObject.CreateInstance<Skill>();
		card.Id = id;
		card.Levels = levels;
		return card;
	}

	/// <summary>
	/// Builds a chest with a single rewards-scaling tier holding the total tokens and the coins.
	/// The refund test shows that which price is set, gems or coins, decides the currency in which
	/// excess tokens come back. The name "TestChest" is what the tournament reward refers to.
	/// </summary>
	internal static TokenCurrencyChest Chest(int cards, int tokens, int coins, int gemsCost, int coinsCost = 0)
	{
		TokenCurrencyChest chest = ScriptableObject.CreateInstance<TokenCurrencyChest>();
		chest.name = chest.ChestName = "TestChest";
		chest.CommonTokenFrequency = 1;
		chest.DisplayedCardsAmount = cards;
		chest.RewardsScalling.Add(new TokenCurrencyChest.RewardScalling { TotalTokenAmount = tokens, CoinsAmount = coins });
		chest.GemsCost = gemsCost;
		chest.CoinsCost = coinsCost;
		return chest;
	}

	/// <summary>The chest panel as the menu holds it, inactive, its cards made from a skill card.</summary>
	internal static ChestOpeningPanelHandler ChestPanel(TokenCurrencyChest chest)
	{
		var panel = Scenes.Add<ChestOpeningPanelHandler>();
		// The panel starts hidden; a job opens it by activating it, which the tests read through
		// activeSelf.
		panel.gameObject.SetActive(false);
		// A SkillCardHandler object added to the scene serves as the card prefab.
		panel.SkillCardPrefab = Scenes.Add<SkillCardHandler>().gameObject;
		panel.ChestsConfigs = new List<TokenCurrencyChest> { chest };
		return panel;
	}

	/// <summary>Opens the chest through its panel up to the continue button.</summary>
	static ChestOpeningPanelHandler Open(TokenCurrencyChest chest)
	{
		ChestOpeningPanelHandler panel = ChestPanel(chest);
		// Activates the panel, gives it one step to set up, taps it, then waits 300 frames for the
		// opening to reach its continue button.
		panel.gameObject.SetActive(true);
		FrameLoop.Step();
		panel.TapToOpenClicked();
		FrameLoop.Run(300);
		return panel;
	}

	[Fact]
	public void TokensPastTheLastLevelAreRefundedInGemsOrInCoinsForACoinsChest()
	{
		// Card A has 2 levels. The first chest (2 cards, 5 tokens, gem price 10) leaves the count
		// at 2 and is expected to add 6 gems. The second chest, priced 20 coins, changes neither
		// tokens nor gems and pays back 20 coins.
		GameData gameData = StartGame(false, Card("A", 2));
		int gems = gameData.getGems();
		int coins = gameData.getCoins();

		Open(Chest(2, 5, 0, 10)).OnContinueClicked();
		Assert.Equal(2, gameData.getTokenCount("A"));
		Assert.Equal(gems + 6, gameData.getGems());

		Open(Chest(1, 5, 0, 0, 20)).OnContinueClicked();
		Assert.Equal(2, gameData.getTokenCount("A"));
		Assert.Equal(gems + 6, gameData.getGems());
		Assert.Equal(coins + 20, gameData.getCoins());
	}

	[Fact]
	public void QueuedChestsPayEachItsOwnCoinsOnContinue()
	{
		GameData gameData = StartGame(false, Card("A", 9));
		int coins = gameData.getCoins();
		ChestOpeningPanelHandler panel = Open(Chest(1, 3, 50, 0));
		// The second chest is queued after the first has opened. Continue pays the first chest's
		// 50 coins and the second's 0, so a total of +50 shows that the coins are not paid twice.
		panel.ChestsConfigs.Add(Chest(1, 3, 0, 0)); // a bundle's second chest, opened next
		panel.OnContinueClicked();
		Assert.Equal(coins + 50, gameData.getCoins());
	}

	[Fact]
	public void AnotherChestOpensAfterARewardedAdOnly()
	{
		// Both fill settings run in one test; each StartGame resets the prefs and the loop in
		// between.
		foreach (bool adsFill in new[] { true, false })
		{
			GameData gameData = StartGame(adsFill, Card("A", 9));
			ChestOpeningPanelHandler panel = Open(Chest(1, 3, 0, 10));
			// The double chest button is shown only when an ad can fill.
			Assert.Equal(adsFill, panel.DoubleChestButton.activeSelf);

			panel.AnotherChestClicked();
			FrameLoop.Step();
			// With fill, the second chest adds 3 more tokens (3 + 3 = 6) and tap-to-open comes
			// back. Without fill, the count stays at 3 and tap-to-open stays hidden.
			Assert.Equal(adsFill ? 6 : 3, gameData.getTokenCount("A"));
			Assert.Equal(adsFill, panel.TapToOpen.activeSelf);
		}
	}

	/// <summary>The shop's two free chest slots, shown once the menu has given them their chests.</summary>
	static FreeChest[] FreeChests(ChestOpeningPanelHandler panel, bool watchAd = false)
	{
		// The handler needs the colour, shop and push-notification managers plus empty Swrve
		// resources. Pending notifications are cancelled first, and the ready and greyed looks get
		// plain Standard-shader materials.
		Scenes.Add<ColorConfig>();
		Scenes.Add<ShopManager>();
		Scenes.Add<PushNotificationsManager>();
		Swrve("{}");
		NotificationManager.CancelAll();
		var handler = Scenes.Add<FreeChestsHandler>();
		handler.readyChestMaterial = new Material(Shader.Find("Standard"));
		handler.grayedChestMaterial = new Material(Shader.Find("Standard"));
		handler.FreeChests = new FreeChest[2];
		for (int i = 0; i < 2; i++)
		{
			handler.FreeChests[i] = Scenes.Add<FreeChest>();
			handler.FreeChests[i].gameObject.SetActive(false);
			// Fields are set as name/value pairs while the slot is inactive. Both slots share the
			// panel and its first chest, and they differ only by SlotIndex.
			Inspector.Set(handler.FreeChests[i], "FreeChestsHandler", handler, "SlotIndex", i, "WatchAd", watchAd, "ChestOpeningPanel", panel, "ChestConfig", panel.ChestsConfigs[0]);
		}
		FrameLoop.Step();
		handler.InitFreeChests();
		// The slots are activated only after InitFreeChests, then given 70 frames to show their
		// chests.
		foreach (FreeChest chest in handler.FreeChests) chest.gameObject.SetActive(true);
		FrameLoop.Run(70);
		return handler.FreeChests;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void FreeChestForAnAdOpensOnlyAfterTheAd(bool adsFill)
	{
		GameData gameData = StartGame(adsFill, Card("A", 9));
		ChestOpeningPanelHandler panel = ChestPanel(Chest(1, 3, 0, 0));
		// watchAd is true, so clicking a slot needs a rewarded ad.
		FreeChest[] slots = FreeChests(panel, true);

		slots[0].OnClick();
		FrameLoop.Step();
		// With fill, the panel opens and pays the chest's 3 tokens. Without fill, the panel stays
		// hidden and nothing is paid.
		Assert.Equal(adsFill, panel.gameObject.activeSelf);
		Assert.Equal(adsFill ? 3 : 0, gameData.getTokenCount("A"));
	}

	/// <summary>The chapter map's star chest (a chest for 2 stars then one for 5) claimed by a player with the stars.</summary>
	static ChapterChestRewardUIHandler ClaimStarChest(int stars, out GameData gameData, out ChestOpeningPanelHandler panel)
	{
		gameData = StartGame(false, Card("A", 9));
		panel = ChestPanel(Chest(1, 3, 50, 0));
		// The same chest sits behind both thresholds, 2 stars and 5 stars.
		gameData.getCampaign().ChestRewards = new List<StarsRewardChest> {
			new StarsRewardChest { StarsAmount = 2, ChestReward = panel.ChestsConfigs[0] },
			new StarsRewardChest { StarsAmount = 5, ChestReward = panel.ChestsConfigs[0] } };
		// Star i goes to (i / 3, i % 3). So 2 stars set (0,0) and (0,1), and 1 star sets only
		// (0,0).
		for (int i = 0; i < stars; i++) gameData.setMissionStar(i / 3, i % 3);
		var starChest = Scenes.Add<ChapterChestRewardUIHandler>();
		starChest.ChestOpeningPanelHandler = panel;
		// The hint is disabled instead of destroyed, so the too-few-stars test can still read its
		// activeSelf.
		starChest.ChestWaitAndDestroy = starChest.ChestContentsHint.AddComponent<WaitAndDestroy>();
		starChest.ChestWaitAndDestroy.DisableInsteadOfDestroy = true;
		FrameLoop.Step();
		starChest.ClaimButtonClicked();
		FrameLoop.Step();
		return starChest;
	}

	[Fact]
	public void StarChestOpensWithEnoughStarsAndIsCounted()
	{
		ChapterChestRewardUIHandler starChest = ClaimStarChest(2, out GameData gameData, out ChestOpeningPanelHandler panel);
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal(1, gameData.GetClaimedCampaignChestsAmount());
		Assert.Equal(3, gameData.getTokenCount("A"));
		panel.OnContinueClicked();
		// After continue, the counter moves to the next threshold, 5.
		Assert.Equal("2/5", starChest.StarsAmountText.text);
	}

	[Fact]
	public void TooFewStarsOpenNoChestAndShowWhatItHolds()
	{
		ChapterChestRewardUIHandler starChest = ClaimStarChest(1, out GameData gameData, out ChestOpeningPanelHandler panel);
		// One star is below the 2 needed, so no panel opens and the hint shows the contents
		// instead.
		Assert.False(panel.gameObject.activeSelf);
		Assert.True(starChest.ChestContentsHint.activeSelf);
		Assert.Equal(0, gameData.GetClaimedCampaignChestsAmount());
		Assert.Equal(0, gameData.getTokenCount("A"));
	}

	/// <summary>The live events panel's result tile of a horde tournament that ended with the player at the position.</summary>
	static TournamentResultTileHandler TournamentResult(int position, GameData gameData)
	{
		// The position picks the range: position 1 falls in [0,3] for 50 gems and 60 rank points.
		// Position 5 falls in [3,10] for TestChest and 20 points. The keys' Level1 matches the
		// message's eventLevel 1.
		Swrve("{ \"LiveEvents\": { \"TournamentRewards_Level1_League1\": \"[0,3]=50 GEMS;[3,10]=TestChest\", \"TournamentRankPointsRewards_Level1_League1\": \"[0,3]=60;[3,10]=20\" } }");
		Scenes.Add<LeaderboardController>();
		Scenes.Add<LiveEventsController>();
		Scenes.Add<LiveEventsPanelHandler>();
		Scenes.Add<RankPointsHandler>();
		var message = new SWIMManager.TournamentEndMessage { tid = 7, bp = position, sv = 900, tcfg = new SWIMManager.TournamentCustomConfig { eventLevel = 1, eventType = "HORDE" } };
		// The message is stored in GameData before the tile shows it; claiming removes it, as the
		// first tournament test asserts after reload.
		gameData.AddTournamentEndMessage(message);
		var tile = Scenes.Add<TournamentResultTileHandler>();
		tile.leaguesInfo = new TournamentResultTileHandler.LeagueInfo[5];
		// Five leagues, each with three emblem slots, are given so the tile has a sprite slot for
		// each league.
		for (int i = 0; i < 5; i++) tile.leaguesInfo[i].leagueEmblems = new Sprite[3];
		FrameLoop.Step();
		tile.setTournamentResult(message);
		return tile;
	}

	[Fact]
	public void TournamentRewardGivesItsGemsAndRankPointsSavesTheLeagueAndRemovesTheMessage()
	{
		GameData gameData = StartGame(false);
		int gems = gameData.getGems();
		TournamentResultTileHandler tile = TournamentResult(1, gameData);
		Assert.Equal("+50", tile.currencyRewardAmountText.text);

		tile.claimReward();
		FrameLoop.Step();
		// Reloading makes the gems, points, league and message removal checks read what was saved.
		gameData = Reloaded(gameData);
		Assert.Equal(gems + 50, gameData.getGems());
		Assert.Equal(60, gameData.getPlayerTotalRankPoints());
		Assert.Equal(1, gameData.getTournamentLeagueIndex("HORDE", 0));
		Assert.Empty(gameData.GetTournamentEndMessages());
	}

	[Fact]
	public void TournamentChestRewardOpensTheShopsChestPanelAndGivesTheRankPointsOnContinue()
	{
		// The chest JSON is written where ChestsConfig loads chests by name, so the TestChest
		// reward loads this 3-token chest. The shop panel's own chest gives only 1 token, so a
		// count of 3 shows the loaded chest was the one opened.
		string chestFile = Path.Combine(Resources.folder, ChestsConfig.ChestsResourcePath + "TestChest.json");
		Directory.CreateDirectory(Path.GetDirectoryName(chestFile));
		File.WriteAllText(chestFile, JsonUtility.ToJson(Chest(1, 3, 0, 0)));
		GameData gameData = StartGame(false, Card("A", 9));
		Scenes.Add<ShopManager>().ChestOpeningPanel = ChestPanel(Chest(1, 1, 0, 0));
		TournamentResultTileHandler tile = TournamentResult(5, gameData);

		tile.claimReward();
		FrameLoop.Step();
		Assert.True(ShopManager.Instance.ChestOpeningPanel.gameObject.activeSelf);
		Assert.Equal(3, gameData.getTokenCount("A"));
		// Rank points are paid only on continue: 0 before, 20 after. At 20 the league index stays
		// 0, whereas the 60 points of the first tournament test raised it to 1.
		Assert.Equal(0, gameData.getPlayerTotalRankPoints());
		ShopManager.Instance.ChestOpeningPanel.OnContinueClicked();
		Assert.Equal(20, gameData.getPlayerTotalRankPoints());
		Assert.Equal(0, gameData.getTournamentLeagueIndex("HORDE", 0));
	}

	/// <summary>A reward panel (the shared chest, fade and buttons) holding the given panel, both hidden until shown.</summary>
	static T RewardPanel<T>() where T : Component
	{
		// The shared reward panel starts hidden. Its chest gets the sine movement and an Animation
		// with an empty clip. A 3D preview with no models serves as its skills prefab.
		var rewardPanel = Scenes.Add<RewardPanelHandler>();
		rewardPanel.gameObject.SetActive(false);
		rewardPanel.Chest.AddComponent<SineMovement>();
		rewardPanel.Chest.AddComponent<Animation>().clip = new AnimationClip();
		var preview = Scenes.Add<Skills3DPreview>();
		preview.Skill3dModels = new List<Skill3DModel>();
		rewardPanel.Skills3DPrefab = preview.gameObject;
		T panel = Scenes.Add<T>();
		panel.gameObject.SetActive(false);
		// The inner panel reaches the shared one through its rewardPanel field.
		Inspector.Set(panel, "rewardPanel", rewardPanel);
		return panel;
	}

	/// <summary>The player opens the shown panel's chest and presses continue.</summary>
	static void OpenAndContinue(RewardPanelHandler rewardPanel)
	{
		// Waits 180 frames for the panel to appear, taps, waits 300 frames, and checks that
		// continue is shown before pressing it.
		FrameLoop.Run(180);
		rewardPanel.TapToOpenClicked();
		FrameLoop.Run(300);
		Assert.True(rewardPanel.ContinueButton.activeSelf);
		rewardPanel.ContinueClicked();
		FrameLoop.Step();
	}

	[Fact]
	public void AchievementRewardPanelGivesItsSkill()
	{
		StartGame(false);
		Skill card = Card("Shotgun", 3);
		var panel = RewardPanel<AchievementRewardPanel>();

		panel.ShowCollectionReward(card, "3 BRONZE BADGES");
		OpenAndContinue(panel.rewardPanel);

		// The card starts as a fresh, unbought skill; the panel is expected to unlock it and
		// close.
		Assert.False(card.IsLocked());
		Assert.False(panel.gameObject.activeSelf);
	}

	[Fact]
	public void RankUpRewardPanelGivesTheRanksRewardOnce()
	{
		GameData gameData = StartGame(false);
		// The 50 rank points are added before the panel is shown; the reward read from
		// RankReward_01 is 500 coins.
		Swrve("{ \"Ranks\": { \"RankReward_01\": \"500 COINS\" } }");
		gameData.addPlayerRankPoints(50);
		int coins = gameData.getCoins();
		var panel = RewardPanel<RankUpRewardPanel>();

		panel.Show();
		OpenAndContinue(panel.rewardPanel);
		Assert.Equal(coins + 500, gameData.getCoins());
		Assert.False(panel.gameObject.activeSelf);

		// A second Show finds nothing left to pay: the panel closes within 300 frames and coins
		// stay at +500.
		panel.Show();
		FrameLoop.Run(300);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Equal(coins + 500, gameData.getCoins());
	}

	[Fact]
	public void LevelUpRewardPanelGivesEachLevelsCoinsOrSkillOnce()
	{
		// L is unlocked by reaching level 5; it is put in the dictionary but not bought, so it
		// starts locked.
		Skill card = Card("L", 3);
		card.IsUnlockedByLevel = true;
		card.LevelRequirement = 5;
		GameData gameData = StartGame(false);
		gameData.getSkills().SkillsDictionary["L"] = card;
		while (gameData.getPlayerLevel() < 5) gameData.addXp(100);
		// The loop above adds 100 xp at a time until the player reaches level 5, so the coins are
		// read only after leveling.
		int coins = gameData.getCoins();
		var panel = RewardPanel<LevelUpRewardPanel>();
		// Coins are 100 from threshold 0 and 300 from threshold 5. The first reward pays 100
		// coins. The second, at level 5, unlocks L and pays no coins, and the given-reward level
		// ends at 5.
		panel.RewardedCoinsAmounts = new[] { 100, 300 };
		panel.RewardedCoinsLevelThresholds = new[] { 0, 5 };

		panel.Show();
		OpenAndContinue(panel.rewardPanel);
		Assert.Equal(coins + 100, gameData.getCoins());
		Assert.True(card.IsLocked());
		OpenAndContinue(panel.rewardPanel);
		Assert.False(card.IsLocked());
		Assert.Equal(coins + 100, gameData.getCoins());
		Assert.Equal(5, gameData.getPlayerLevelRewardGiven());

		// With no rewards left, Show closes the panel within one step.
		panel.Show();
		FrameLoop.Step();
		Assert.False(panel.gameObject.activeSelf);
	}

	[Fact]
	public void GalaxyResetPopupGivesItsGemsWhenClosed()
	{
		GameData gameData = StartGame(false);
		// The flag is set before the popup is added. Deactivating the popup then pays 100 gems,
		// clears the flag and destroys it. The == null check works because Unity's equality treats
		// a destroyed object as null.
		gameData.setShouldShowGalaxyResetPopup(true);
		int gems = gameData.getGems();
		var popup = Scenes.Add<GalaxyResetPopupHandler>();
		FrameLoop.Step();

		popup.gameObject.SetActive(false);
		FrameLoop.Step();
		Assert.Equal(gems + 100, gameData.getGems());
		Assert.False(gameData.getShouldShowGalaxyResetPopup());
		Assert.True(popup == null);
	}

	[Fact]
	public void EndlessModePopupOpensItsChestWhenClosed()
	{
		GameData gameData = StartGame(false, Card("A", 9));
		ChestOpeningPanelHandler panel = ChestPanel(Chest(1, 3, 0, 0));
		var popup = Scenes.Add<EndlessModePopupHandler>();
		popup.chestOpeningPanel = panel;
		popup.rewardChest = panel.ChestsConfigs[0];
		popup.endlessModePopupPrefabPath = "Prefabs/UI/EndlessModePopup";
		FrameLoop.Step();

		// Deactivating the popup's last child closes it; two frames later the popup is hidden and
		// the chest panel is open with its 3 tokens paid.
		popup.transform.GetChild(popup.transform.childCount - 1).gameObject.SetActive(false);
		FrameLoop.Run(2);
		Assert.False(popup.gameObject.activeSelf);
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal(3, gameData.getTokenCount("A"));
	}
}
