/*
 * Tests build GameData with empty trophy and skill assets and drive its profile saving,
 * gems-for-coins exchange and deeplink commands. Only the profile test clears PlayerPrefs, so the
 * others compare against values read at their start.
 */
using System.Collections.Generic;
using Game.Tests;
using UnityEngine;
using Xunit;

// The core's jobs through GameData as the loading scene creates it: the profile, the currencies, the deeplinks.
public class CoreJobsTests
{
	static GameData StartGameData()
	{
		GameData gameData = Inspector.Add<GameData>("GameData",
			"_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(),
			"_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>());
		FrameLoop.Step();
		return gameData;
	}

	[Fact]
	public void NewProfileIsSavedAtTheEndOfTheFrameAndLoadedBySecondGameData()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		GameData first = StartGameData();
		// Starting alone already writes a non-empty profile.
		Assert.NotEqual(string.Empty, PlayerPrefs.GetString("profile", string.Empty));

		first.addCoins(250, "Test");
		first.addGems(7, "Test");
		// Adding exactly the XP still missing reaches the next level, which the second instance
		// reads back as 2.
		first.addXp(first.getRemainingXpToLevelUp());
		first.savePlayerData();
		FrameLoop.Step();
		int coins = first.getCoins();
		int gems = first.getGems();
		// PlayerPrefs are kept, so the second GameData loads what the first saved.
		FrameLoop.Reset();
		GameData second = StartGameData();

		Assert.NotSame(first, second);
		Assert.Equal(coins, second.getCoins());
		Assert.Equal(gems, second.getGems());
		Assert.Equal(2, second.getPlayerLevel());
	}

	[Fact]
	public void ExchangingGemsForCoinsSpendsAndAddsOrReportsTheLackAndChangesNothing()
	{
		FrameLoop.Reset();
		GameData gameData = StartGameData();
		gameData.getTrophies().ExchangeGemsForCoins = ScriptableObject.CreateInstance<Trophy>();
		var coinChanges = new List<int>();
		var gemChanges = new List<int>();
		int lackOfGems = 0;
		gameData.CoinsAmountChanged += coinChanges.Add;
		gameData.GemsAmountChanged += gemChanges.Add;
		gameData.NotEnoughGems += lack => lackOfGems = lack;
		// Gems are set to exactly 10 and their change list is cleared, so only the exchange's
		// events count.
		gameData.addGems(10 - gameData.getGems(), "Test");
		int coins = gameData.getCoins();
		gemChanges.Clear();

		ShopItem offer = ScriptableObject.CreateInstance<ShopItem>();
		offer.GemsCost = 8;
		offer.CoinsAmount = 500;
		var tile = Inspector.Add<ShopCoinsForGemsTileHandler>("ExchangeTile", "ShopItem", offer);

		// 8 of the 10 gems buy 500 coins: 2 gems are left, with one event each for -8 and +500.
		tile.ExchangeCurrency();
		FrameLoop.Step();
		Assert.Equal(2, gameData.getGems());
		Assert.Equal(coins + 500, gameData.getCoins());
		Assert.Equal(new List<int> { -8 }, gemChanges);
		Assert.Equal(new List<int> { 500 }, coinChanges);

		// 2 gems against a cost of 8: the 6 missing are reported, and nothing changes.
		tile.ExchangeCurrency();
		Assert.Equal(6, lackOfGems);
		Assert.Equal(2, gameData.getGems());
		Assert.Equal(coins + 500, gameData.getCoins());
		Assert.Single(gemChanges);
	}

	[Fact]
	public void DeeplinkAddsCoinsAndGemsAndRunsOtherWordsAsConsoleCommands()
	{
		FrameLoop.Reset();
		GameData gameData = StartGameData();
		Inspector.Add<Deeplink>("Deeplink");
		FrameLoop.Step();
		int coins = gameData.getCoins();
		int gems = gameData.getGems();
		string received = null;
		ConsoleCommandManager.RegisterConsoleCommand("grantbadge", new System.Action<string>(args => received = args), "test command");

		// Commands split on ';', and the space before the third is tolerated; grantbadge gets
		// "gold" as its arguments.
		Deeplink.Instance.execute("addcoins 100;addgems 5; grantbadge gold");

		Assert.Equal(coins + 100, gameData.getCoins());
		Assert.Equal(gems + 5, gameData.getGems());
		Assert.Equal("gold", received);
		// Unregistered so that later tests find no leftover command.
		ConsoleCommandManager.UnregisterConsoleCommand("grantbadge");
	}
}
