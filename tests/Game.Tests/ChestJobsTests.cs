using System.Collections.Generic;
using Game.Tests;
using GoogleMobileAds.Api;
using Play;
using UnityEngine;
using Xunit;

// The chest and reward jobs: opening a chest, the free timed chests, the campaign's star chest, the tournament's reward, the reward panels.
public class ChestJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	/// <summary>The loading scene's managers that the jobs reach; a profile past the tutorial that owns the given cards.</summary>
	internal static GameData StartGame(bool adsFill, params Skill[] cards)
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		MobileAds.Fill = adsFill;
		Scenes.Add<InternetConnectionManager>();
		GameData gameData = Scenes.Add<GameData>();
		Scenes.Add<AudioManager>();
		Scenes.Add<SoundConfig>();
		Scenes.Add<RarityConfig>();
		Scenes.Add<AdvertisementManager>();
		Scenes.Add<TransitionManager>();
		FrameLoop.Step();
		gameData.tutorialFirstGameplayCompleted = gameData.tutorialSecondGameplayCompleted = gameData.tutorialMedkitGameplayCompleted = true;
		gameData.tutorialAbilityUpgradeCompleted = gameData.tutorialGearUpgradeCompleted = gameData.tutorialDailyRewardsCompleted = true;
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
		FrameLoop.Step();
		Object.Destroy(gameData.gameObject);
		FrameLoop.Step();
		GameData loaded = Scenes.Add<GameData>();
		FrameLoop.Step();
		return loaded;
	}

	static Skill Card(string id, int levels)
	{
		Skill card = ScriptableObject.CreateInstance<Skill>();
		card.Id = id;
		card.Levels = levels;
		return card;
	}

	static TokenCurrencyChest Chest(int cards, int tokens, int coins, int gemsCost, int coinsCost = 0)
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
	static ChestOpeningPanelHandler ChestPanel(TokenCurrencyChest chest)
	{
		var panel = Scenes.Add<ChestOpeningPanelHandler>();
		panel.gameObject.SetActive(false);
		panel.SkillCardPrefab = Scenes.Add<SkillCardHandler>().gameObject;
		panel.ChestsConfigs = new List<TokenCurrencyChest> { chest };
		return panel;
	}

	[Fact]
	public void OpeningAChestAddsDrawnTokensAndCoinsAndSavesThem()
	{
		GameData gameData = StartGame(false, Card("A", 3), Card("B", 3));
		int coins = gameData.getCoins();
		ChestOpeningPanelHandler panel = ChestPanel(Chest(2, 5, 100, 10));

		panel.gameObject.SetActive(true);
		FrameLoop.Step();
		panel.TapToOpenClicked();
		FrameLoop.Run(300);
		Assert.True(panel.ContinueButton.activeSelf);
		panel.OnContinueClicked();
		FrameLoop.Step();

		Assert.False(panel.gameObject.activeSelf);
		gameData = Reloaded(gameData);
		Assert.Equal(5, gameData.getTokenCount("A") + gameData.getTokenCount("B"));
		Assert.True(gameData.getTokenCount("A") >= 1 && gameData.getTokenCount("B") >= 1);
		Assert.Equal(coins + 100, gameData.getCoins());
	}

	/// <summary>Opens the chest through its panel up to the continue button.</summary>
	static ChestOpeningPanelHandler Open(TokenCurrencyChest chest)
	{
		ChestOpeningPanelHandler panel = ChestPanel(chest);
		panel.gameObject.SetActive(true);
		FrameLoop.Step();
		panel.TapToOpenClicked();
		FrameLoop.Run(300);
		return panel;
	}

	[Fact]
	public void TokensPastTheLastLevelAreRefundedInGemsOrInCoinsForACoinsChest()
	{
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
	public void AnotherChestOpensAfterARewardedAdOnly()
	{
		foreach (bool adsFill in new[] { true, false })
		{
			GameData gameData = StartGame(adsFill, Card("A", 9));
			ChestOpeningPanelHandler panel = Open(Chest(1, 3, 0, 10));
			Assert.Equal(adsFill, panel.DoubleChestButton.activeSelf);

			panel.AnotherChestClicked();
			FrameLoop.Step();
			Assert.Equal(adsFill ? 6 : 3, gameData.getTokenCount("A"));
			Assert.Equal(adsFill, panel.TapToOpen.activeSelf);
		}
	}
}
