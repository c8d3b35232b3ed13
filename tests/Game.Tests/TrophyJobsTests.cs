/*
 * Tests give GameData a built PioneerTrophies config and check trophy progress and its conditions,
 * the server's count of players who completed a trophy, the trophy room's tiles and claims,
 * collection rewards and the completion banner. Config builds three tiers worth 5, 10 and 20
 * tokens and five trophies, then runs the config's private initialize. StartGame clears statics
 * and saved data and adds the managers with that config, and Room and Tile give the room panel the
 * objects it builds from and find a trophy's tile. Dispose unhooks banners still listening to
 * scene changes and clears the static completion event and PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Tests;
using Play;
using Swim.Social;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The trophy jobs: progress and the server's count of players, the trophy room and its claims, the collection rewards, the banner.
public class TrophyJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile, and no banner left listening to scene changes (in the game it lives as long as the app).</summary>
	public void Dispose()
	{
		// Reads SceneManager's private activeSceneChanged delegate and removes each listener whose
		// target is a TrophyNotificationsManager, leaving other listeners in place.
		var sceneChanged = (System.Delegate)typeof(SceneManager).GetField("activeSceneChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		foreach (System.Delegate listener in sceneChanged.GetInvocationList())
			if (listener.Target is TrophyNotificationsManager)
				SceneManager.activeSceneChanged -= (UnityEngine.Events.UnityAction<Scene, Scene>)listener;
		TrophiesManager.TrophyCompleted = null;
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	static TrophyTier Tier(string nameId, int tokens)
	{
		TrophyTier tier = ScriptableObject.CreateInstance<TrophyTier>();
		tier.NameId = nameId;
		tier.TokensRewarded = tokens;
		return tier;
	}

	/// <summary>
	/// The description id is the trophy id plus "_DESC"; a condition is added only when one is
	/// given, so the list may stay empty.
	/// </summary>
	static Trophy NewTrophy(string id, int target, TrophyTier tier, string condition = null, string value = null)
	{
		Trophy trophy = ScriptableObject.CreateInstance<Trophy>();
		trophy.Id = id;
		trophy.DescriptionId = id + "_DESC";
		trophy.TargetValueProgress = target;
		trophy.Tier = tier;
		trophy.Conditions = new List<TrophyCondition>();
		if (condition != null)
			trophy.Conditions.Add(new TrophyCondition { ConditionName = condition, ConditionValue = value });
		return trophy;
	}

	/// <summary>The trophies' config: the tutorial's trophy, two to collect things, one to kill bosses, one tier each for the last three.</summary>
	internal static PioneerTrophies Config()
	{
		PioneerTrophies trophies = ScriptableObject.CreateInstance<PioneerTrophies>();
		trophies.BronzeTier = Tier("TROPHY_BRONZE", 5);
		trophies.SilverTier = Tier("TROPHY_SILVER", 10);
		trophies.GoldTier = Tier("TROPHY_GOLD", 20);
		trophies.FinishTutorial = NewTrophy("FINISH_TUTORIAL", 1, trophies.BronzeTier);
		trophies.CollectSomethingTrophies = new List<Trophy> { NewTrophy("COLLECT_COINS", 100, trophies.BronzeTier, "ITEM", "COINS"), NewTrophy("COLLECT_GEMS", 50, trophies.SilverTier, "ITEM", "GEMS") };
		trophies.KillBossesTrophies = new List<Trophy> { NewTrophy("KILL_BOSSES", 3, trophies.GoldTier) };
		trophies.RewardsForCollection = new List<CollectionsReward>();
		// The private initialize is invoked by reflection, only after every tier and list above is
		// assigned.
		typeof(PioneerTrophies).GetMethod("initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trophies, null);
		return trophies;
	}

	/// <summary>The loading scene's managers with a new profile and the given trophies' config.</summary>
	internal static GameData StartGame(PioneerTrophies trophies)
	{
		// Clears the frame loop, saved data and both static trophy events that earlier tests may
		// have filled.
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		TrophiesManager.TrophyCompleted = null;
		TrophiesManager.TrophyClaimed = null;
		Scenes.Add<AudioManager>();
		Scenes.Add<SoundConfig>();
		Scenes.Add<RarityConfig>();
		GameData gameData = Scenes.Add<GameData>();
		// The config is set before the first frame, so GameData starts with it.
		Inspector.Set(gameData, "_pioneerTrophies", trophies);
		FrameLoop.Step();
		return gameData;
	}

	[Fact]
	public void AddedProgressIsSavedAndReachingTheTargetMakesTheTrophyReadyToClaim()
	{
		PioneerTrophies trophies = Config();
		GameData gameData = StartGame(trophies);
		Trophy coins = trophies.CollectSomethingTrophies[0];

		// 60 toward a target of 100 with a matching ITEM condition: counted, but neither complete
		// nor ready to claim.
		TrophiesManager.AddTrophyProgress(coins, 60, new Dictionary<string, string> { { "ITEM", "COINS" } });
		Assert.Equal(60, gameData.GetTrophyProgress(coins));
		Assert.False(coins.IsProgressCompleted() || coins.IsReadyToClaim());

		// With no conditions the next 60 also count, and progress stops at the target, 100 rather
		// than 120.
		TrophiesManager.AddTrophyProgress(coins, 60);
		// GameData is saved, destroyed and added anew, so the 100 read below comes from the saved
		// profile.
		gameData.savePlayerData();
		FrameLoop.Step();
		Object.Destroy(gameData.gameObject);
		FrameLoop.Step();
		gameData = Inspector.Set(Scenes.Add<GameData>(), "_pioneerTrophies", trophies);
		FrameLoop.Step();

		Assert.Equal(100, gameData.GetTrophyProgress(coins));
		Assert.True(coins.IsProgressCompleted());
		Assert.True(coins.IsReadyToClaim());
	}

	[Fact]
	public void ConditionsThatDoNotMatchOrAreMissingWhenMandatoryAddNothing()
	{
		PioneerTrophies trophies = Config();
		GameData gameData = StartGame(trophies);
		Trophy coins = trophies.CollectSomethingTrophies[0];

		// The list call with ITEM GEMS adds 30 to the gems trophy only, as the coins trophy asks
		// for COINS.
		TrophiesManager.AddListTrophyProgress(trophies.CollectSomethingTrophies, 30, new Dictionary<string, string> { { "ITEM", "GEMS" } });
		// With true and no conditions given, nothing is added to a trophy that has a condition.
		TrophiesManager.AddTrophyProgress(coins, 30, null, true);

		Assert.Equal(0, gameData.GetTrophyProgress(coins));
		Assert.Equal(30, gameData.GetTrophyProgress(trophies.CollectSomethingTrophies[1]));
	}

	[Fact]
	public void ACompletedTrophyIsCountedOnceOnTheServerAndTheCountComesBack()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		TrophiesManager.TrophyCompleted = null;
		SwimJobsTests.StartSwim();
		SwimJobsTests.Until(() => SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn);
		GameData gameData = GameData.Instance;
		PioneerTrophies trophies = Config();
		Inspector.Set(gameData, "_pioneerTrophies", trophies);
		((PlayerData)Inspector.Get(gameData, "_playerData")).fillTrophiesData();
		// The trophies data is filled and the amounts initialized for this config before any
		// progress, so the server counts apply to these trophies.
		gameData.InitTrophiesAmount();
		Trophy bosses = trophies.KillBossesTrophies[0];
		var completed = new List<Trophy>();
		TrophiesManager.TrophyCompleted += completed.Add;

		// 3 of 3 completes the bosses trophy; the extra 1 and setting it to 1 change nothing, so
		// the event fires once and progress stays 3.
		TrophiesManager.AddListTrophyProgress(trophies.KillBossesTrophies, 3);
		TrophiesManager.AddListTrophyProgress(trophies.KillBossesTrophies, 1);
		TrophiesManager.SetTrophyProgress(bosses, 1);
		FrameLoop.Run(3);
		// Zeroing the last request time lets the count request go out now.
		gameData.SetLastTrophiesRedisRequestTimestamp(0);
		TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts();
		FrameLoop.Run(3);

		Assert.Equal(new List<Trophy> { bosses }, completed);
		Assert.Equal(3, gameData.GetTrophyProgress(bosses));
		// The server counted this one player as having completed the trophy.
		Assert.Equal(1, gameData.GetTrophiesData()[bosses.Id].SuccessfulPlayersAmount);
	}

	/// <summary>A galactic card that the player owns, short of the given tokens to its last level.</summary>
	static Skill GalacticCard(GameData gameData, int tokensToMax)
	{
		// Replaces the rarity specs with the first spec plus a GALACTIC spec whose one level needs
		// tokensToMax tokens; the card uses it and becomes the only card, owned.
		RarityConfig rarity = (RarityConfig)RarityConfig.instance;
		rarity.specs = new[] { rarity.specs[0], new RaritySpecs { id = RarityIds.GALACTIC, CardsRequiredForLevel = new[] { tokensToMax }, UpgradePrices = new int[0], XpGainPercentage = new int[0] } };
		Skill card = ScriptableObject.CreateInstance<Skill>();
		card.Id = "LASER";
		card.Levels = 2;
		card.UpgradePrices = RarityIds.GALACTIC;
		gameData.getSkills().SkillsDictionary.Clear();
		gameData.getSkills().SkillsDictionary[card.Id] = card;
		gameData.AddBoughtSkillId(card.Id);
		return card;
	}

	/// <summary>The trophy room as the menu holds it: a tile for each trophy, the tiers' navigation, the reward panels.</summary>
	internal static TrophyRoomPanelHandler Room(PioneerTrophies trophies)
	{
		// The tile template is 200 by 200 and starts inactive; the room builds its tiles from it.
		TrophyTileHandler template = Scenes.Add<TrophyTileHandler>(new GameObject("TrophyTile", typeof(RectTransform)));
		template.ActiveColors = template.InactiveColors = new List<Color> { Color.white, Color.white, Color.white };
		template.Frames = new UnityEngine.UI.Image[0];
		template.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
		template.gameObject.SetActive(false);
		TrophyRoomPanelHandler room = Scenes.Add<TrophyRoomPanelHandler>();
		// The scroll visibility helper gets a viewport size and the tiles parent as both parent
		// and scroll content.
		DisableWhenInvisibleOnScroll visible = Scenes.Add<DisableWhenInvisibleOnScroll>(room.gameObject);
		visible.ElementsToDisable = new List<RectTransform>();
		visible.ElementsParent = visible.ScrollContent = (RectTransform)room.TrophyTilesParent;
		visible.Viewport.sizeDelta = new Vector2(1000, 600);
		room.TrophyTileTemplate = template;
		// Every trophy in the config is shown.
		room.DisplayedTrophies = new List<Trophy>(trophies.TrophiesDictionary.Values);
		room.scrollTo.gameObject.AddComponent<UnityEngine.UI.ScrollRect>().content = (RectTransform)room.TrophyTilesParent;
		room.scrollTo.gameObject.SetActive(true);
		room.navigationBar.NavigationButtons = new List<NavigationButton>();
		for (int i = 0; i < 3; i++)
			room.navigationBar.NavigationButtons.Add(new GameObject("Tier" + i).AddComponent<NavigationButton>());
		CardsGivingPanelHandler cards = room.trophyRewardPanel.cardsGivingPanel = Scenes.Add<CardsGivingPanelHandler>();
		cards.SkillCardPrefab = Scenes.Add<SkillCardHandler>().gameObject;
		cards.gameObject.SetActive(false);
		return room;
	}

	static TrophyTileHandler Tile(TrophyRoomPanelHandler room, Trophy trophy)
	{
		// Searches inactive tiles too; First throws when no tile holds the trophy.
		return room.TrophyTilesParent.GetComponentsInChildren<TrophyTileHandler>(true).First(x => x.Trophy == trophy);
	}

	[Fact]
	public void TheRoomShowsProgressAndPlayersShareAndClaimingGivesCardsAndGemsAndCountsTheTier()
	{
		PioneerTrophies trophies = Config();
		GameData gameData = StartGame(trophies);
		// The card needs just 2 tokens to its last level, so of the bronze tier's 5 reward tokens
		// 2 go to the card and the other 3 turn up as gems.
		Skill card = GalacticCard(gameData, 2);
		Trophy coins = trophies.CollectSomethingTrophies[0];
		TrophiesManager.SetTrophyProgressToCompleted(trophies.FinishTutorial);
		TrophiesManager.AddTrophyProgress(coins, 100);
		// 2 of the 3 boss kills, shown as "2/3".
		TrophiesManager.AddListTrophyProgress(trophies.KillBossesTrophies, 2);
		int gems = gameData.getGems();
		TrophyRoomPanelHandler room = Room(trophies);
		FrameLoop.Step();

		TrophyTileHandler bossesTile = Tile(room, trophies.KillBossesTrophies[0]);
		Assert.Equal("2/3", bossesTile.ProgressText.text);
		// No player completed the bosses trophy, so it reads 0%, while the completed coins trophy
		// reads 100% and can be claimed.
		Assert.Equal("0%", bossesTile.PercentageOfPlayersText.text);
		TrophyTileHandler coinsTile = Tile(room, coins);
		Assert.Equal("100%", coinsTile.PercentageOfPlayersText.text);
		Assert.True(coinsTile.ClaimParent.activeSelf);

		coinsTile.ClaimButtonPressed();
		FrameLoop.Step();

		CardsGivingPanelHandler cards = room.trophyRewardPanel.cardsGivingPanel;
		Assert.True(cards.gameObject.activeSelf);
		// The card got exactly the 2 tokens it lacked, gems rose by 3 and the bronze tier's
		// finished count is 1.
		Assert.Equal(2, gameData.getTokenCount(card.Id));
		Assert.Equal(gems + 3, gameData.getGems());
		Assert.Equal(1, gameData.FinishedTrophiesAmount[trophies.BronzeTier]);
		Assert.True(coins.IsFinished());
		Assert.False(coinsTile.ClaimParent.activeSelf);
		Assert.True(coinsTile.FinishParent.activeSelf);
	}

	[Fact]
	public void ACompletedCollectionGivesItsSkillThenTheTrophysCards()
	{
		PioneerTrophies trophies = Config();
		Skill shield = ScriptableObject.CreateInstance<Skill>();
		shield.Id = "SHIELD";
		// A collection reward that unlocks SHIELD after one bronze trophy is finished.
		trophies.RewardsForCollection.Add(new CollectionsReward { skillID = shield.Id, skill = shield, amount = 1, tier = trophies.BronzeTier });
		GameData gameData = StartGame(trophies);
		int gems = gameData.getGems();
		TrophiesManager.SetTrophyProgressToCompleted(trophies.FinishTutorial);
		TrophyRoomPanelHandler room = Room(trophies);
		RewardPanelHandler rewardPanel = room.trophyRewardPanel.rewardPanel;
		rewardPanel.Chest.AddComponent<SineMovement>();
		rewardPanel.Chest.AddComponent<Animation>().clip = new AnimationClip { length = 1 };
		Skills3DPreview preview = Scenes.Add<Skills3DPreview>();
		preview.Skill3dModels = new List<Skill3DModel>();
		preview.pioneer = new GameObject("Pioneer").AddComponent<Animator>();
		preview.pioneer.transform.SetParent(preview.transform);
		rewardPanel.Skills3DPrefab = preview.gameObject;
		FrameLoop.Step();
		Assert.True(shield.IsLocked());

		// Claiming opens the chest reward; 120 frames pass before the tap and 300 before continue,
		// so its animations can run.
		Tile(room, trophies.FinishTutorial).ClaimButtonPressed();
		FrameLoop.Run(120);
		rewardPanel.TapToOpenButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		FrameLoop.Run(300);
		rewardPanel.ContinueButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		FrameLoop.Step();

		Assert.False(shield.IsLocked());
		Assert.False(room.trophyRewardPanel.gameObject.activeSelf);
		Assert.True(room.trophyRewardPanel.cardsGivingPanel.gameObject.activeSelf);
		Assert.Equal(gems + 5, gameData.getGems());
		// The bronze tier's collection reward was given, so none is left unlocked for it.
		Assert.Null(gameData.GetRewardUnlockedByTrophies(trophies.BronzeTier));

		// The info popup then lists the collection item as done at tier level 1, and the silver
		// tier's multiplier reads x10, its token reward.
		TrophyInfoPopupHandler info = Scenes.Add<TrophyInfoPopupHandler>();
		info.Trophies = trophies;
		info.TrophyTiers = new[] { trophies.BronzeTier, trophies.SilverTier, trophies.GoldTier };
		info.RewardCardsMultiplierTexts = info.TrophyTiers.Select(x => new GameObject(x.NameId).AddComponent<UnityEngine.UI.Text>()).ToArray();
		FrameLoop.Run(2);
		TrophyInfoItemHandler item = info.UnlockItemsUIContainer.GetComponentInChildren<TrophyInfoItemHandler>();
		Assert.True(item.CheckMark.activeSelf);
		Assert.Equal("1", item.TierLevelText.text);
		Assert.Equal("x10", info.RewardCardsMultiplierTexts[1].text);
	}

	[Fact]
	public void TheBannerShowsACompletedTrophyThenHidesAndLeavesTheQueue()
	{
		PioneerTrophies trophies = Config();
		GameData gameData = StartGame(trophies);
		TrophyNotificationsManager banner = Scenes.Add<TrophyNotificationsManager>();
		FrameLoop.Step();
		Trophy bosses = trophies.KillBossesTrophies[0];

		TrophiesManager.SetTrophyProgressToCompleted(bosses);
		// 60 frames after completion the banner is shown at local y 510.
		FrameLoop.Run(60);

		Assert.True(banner.TileBackground.gameObject.activeSelf);
		Assert.Equal(510, banner.TileBackground.localPosition.y, 1);
		Assert.Equal("Trophy earned", banner.HeaderText.text);
		Assert.Equal(string.Format(Localizer.text(bosses.DescriptionId), bosses.TargetValueProgress), banner.TrophyDescriptionText.text);
		Assert.Equal(new List<string> { bosses.Id }, gameData.GetTrophiesNotificationsQueue());
		// After 60 × 6 more frames the banner hides and the queue is empty.
		FrameLoop.Run(60 * 6);
		Assert.False(banner.TileBackground.gameObject.activeSelf);
		Assert.Empty(gameData.GetTrophiesNotificationsQueue());
	}
}
