/*
 * Tests drive the menu's card panels, upgrade popup, locked-card view, upgrade badge, XP bar and
 * rank views against a GameData profile, then check both the shown text and the profile's values.
 * StartGame builds the loading managers and puts the given cards straight into the skills
 * dictionary. Card builds a cheap card whose one upgrade runs 10, 15, 25. Panel and UpgradePopup
 * give a panel the scroll list, stats row, 3D preview and popup objects it reads on its first
 * frame, and OpenUpgrade chains all of them to reach an open upgrade popup. Dispose clears the
 * frame loop, PlayerPrefs, the static ad fill flag and the Swrve resources file between tests.
 */
using System.Collections.Generic;
using System.IO;
using Game.Tests;
using GoogleMobileAds.Api;
using Play;
using SwrveUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The skill, equipment and progression jobs: unlocking and upgrading a card, equipping gear, the card views, XP and rank.
public class SkillJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		// MobileAds.Fill is static and the ad test turns it on; left on, every later StartGame
		// would run 200 frames instead of one.
		MobileAds.Fill = false;
		// The ad and rank tests write remote settings into this file, so deleting it keeps those
		// settings out of the next test.
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>The loading scene's managers that the jobs reach; a new profile past the tutorial that knows the given cards, unbought.</summary>
	internal static GameData StartGame(params Skill[] cards)
	{
		// The chest tests' setup is reused, and the current ad fill flag is passed along to it.
		GameData gameData = ChestJobsTests.StartGame(MobileAds.Fill);
		Scenes.Add<EquipmentConfig>();
		Scenes.Add<SwrveComponent>();
		// With ad fill on, 200 frames run before the cards are registered; otherwise one frame
		// runs the added managers' start-up.
		FrameLoop.Run(MobileAds.Fill ? 200 : 1);
		// Each card is stored under its id, replacing any card already there with that id; it
		// stays unbought until a test adds its id to the bought list.
		foreach (Skill card in cards)
			gameData.getSkills().SkillsDictionary[card.Id] = card;
		return gameData;
	}

	/// <summary>
	/// One category object shared by every card Card builds, so the badge test can match cards to
	/// it by reference and make one card differ by giving it a new instance.
	/// </summary>
	static readonly SkillCategory Passive = ScriptableObject.CreateInstance<SkillCategory>();

	/// <summary>
	/// Builds a card with the given id, level count and price; a price of 0 in the default SC
	/// currency suits tests that never buy it.
	/// </summary>
	internal static Skill Card(string id, int levels, int buyCost = 0, string currency = "SC")
	{
		Skill card = ScriptableObject.CreateInstance<Skill>();
		card.Id = id;
		card.Levels = levels;
		card.BuyCost = buyCost;
		card.BuyCurrency = currency;
		card.Category = Passive;
		// The single upgrade's values are indexed by card level: at level 1 the view shows
		// Values[1] = 15 and the bonus to the next value, 25 − 15 = 10, formatted by "{0}%" into
		// "15%" and "+10%".
		var damage = new SkillUpgrade { UpgradeType = ScriptableObject.CreateInstance<SkillUpgradeType>(), Values = new[] { 10f, 15f, 25f } };
		damage.UpgradeType.ValueDisplayFormat = "{0}%";
		// The upgrade list is written through Inspector.Set under the field name "upgrades" rather
		// than through a property.
		Inspector.Set(card, "upgrades", new List<SkillUpgrade> { damage });
		return card;
	}

	/// <summary>A card panel of the menu with its cards' scroll list, shown.</summary>
	internal static T Panel<T>(bool upgradePopup, params Skill[] cards) where T : SkillsPanelHandler
	{
		// Builds Viewport > Content under the panel and moves the button template into Content,
		// activated, so the panel finds a live template inside a scroll list when it first runs.
		var viewport = new GameObject("Viewport", typeof(RectTransform), typeof(ScrollRect));
		var content = new GameObject("Content", typeof(RectTransform), typeof(HorizontalLayoutGroup));
		content.transform.SetParent(viewport.transform, false);
		T panel = Scenes.Add<T>(new GameObject(typeof(T).Name, typeof(RectTransform), typeof(GraphicRaycaster)));
		viewport.transform.SetParent(panel.transform, false);
		panel.ButtonTemplate.transform.SetParent(content.transform, false);
		panel.ButtonTemplate.gameObject.SetActive(true);
		// A new list holding just the passed cards, in their order, is what the panel shows.
		panel.DisplayedSkills = new List<Skill>(cards);
		// One stats row; the card view test reads SkillUpgradeStats[0] for the upgrade's value and
		// bonus.
		panel.SkillUpgradeStats = new List<SkillUpgradeStatsHandler> { Scenes.Add<SkillUpgradeStatsHandler>() };
		panel.DisableableButtons = new List<DisableableButton>();
		// The 3D preview gets a prefab and an empty particle array, so showing a card's model has
		// no particle systems to play.
		panel.Skills3dManager.Skills3DPrefab = Scenes.Add<Skills3DPreview>().gameObject;
		panel.Skills3dManager.ParticleSystems = new ParticleSystem[0];
		// Only tests that open the upgrade popup pass true; the others leave SkillUpgradePopup as
		// it is.
		if (upgradePopup) UpgradePopup(panel);
		// The equipment panel also reads an equip button and the slot popup's buttons, so it gets
		// a Button and three slot buttons here.
		if (panel is EquipmentPanelHandler gear)
		{
			gear.EquipButton.gameObject.AddComponent<Button>();
			gear.PopupSelectEquipSlot.EquipSlotButtons = new List<EquipSlotButton>();
			for (int i = 0; i < 3; i++)
				gear.PopupSelectEquipSlot.EquipSlotButtons.Add(Scenes.Add<EquipSlotButton>(new GameObject("Slot" + i, typeof(Button))));
		}
		// Every field above has to be set before this step, since the panel's start-up runs during
		// it.
		FrameLoop.Step();
		return panel;
	}

	/// <summary>The panel's upgrade popup, and the menu's top bar that it carries the XP to.</summary>
	static void UpgradePopup(SkillsPanelHandler panel)
	{
		// A top bar with the XP transport on its object is added next to the popup; the upgrade
		// test's XP goes through here to the level-up reward.
		Scenes.Add<XpToTopbarTransportHandler>(Scenes.Add<TopBarHandler>(new GameObject("TopBar")).gameObject);
		panel.SkillUpgradePopup = Scenes.Add<SkillUpgradePopup>();
		// The popup starts inactive; UpgradeButtonClicked opens it, as OpenUpgrade and the upgrade
		// test do.
		panel.SkillUpgradePopup.gameObject.SetActive(false);
		panel.SkillUpgradePopup.SkillCardPrefab = Scenes.Add<SkillCardHandler>().gameObject;
		panel.SkillUpgradePopup.SkillUpgradeStats = new List<SkillUpgradeStatsHandler>();
		panel.SkillUpgradePopup.UpgradeButton.gameObject.AddComponent<DelayedButton>();
		panel.SkillUpgradePopup.Upgrade4AdButton.gameObject.AddComponent<DelayedButton>();
	}

	/// <summary>A bought card with tokens, and its upgrade popup open.</summary>
	static SkillUpgradePopup OpenUpgrade(Skill card, int tokens, int coins)
	{
		GameData gameData = StartGame(card);
		gameData.AddBoughtSkillId(card.Id);
		gameData.addTokens(card.Id, tokens);
		// addCoins is given the difference from the current balance, so the profile ends at
		// exactly coins: if the new profile held 150, then 40 − 150 = −110 is added and 40 remain.
		gameData.addCoins(coins - gameData.getCoins(), "Test", false);
		var panel = Panel<PassiveSkillsPanelHandler>(true, card);
		// Opens the popup for the panel's card; the step after it lets the popup set its buttons
		// and indicators before the caller reads them.
		panel.UpgradeButtonClicked();
		FrameLoop.Step();
		return panel.SkillUpgradePopup;
	}

	[Fact]
	public void UnlockingACardPaysItsPriceAndKeepsItBought()
	{
		// Price 300 in SC; with the balance set to 500, unlocking leaves 500 − 300 = 200, checked
		// on the reloaded profile.
		Skill card = Card("PASSIVE_A", 3, 300);
		GameData gameData = StartGame(card);
		gameData.addCoins(500 - gameData.getCoins(), "Test", false);
		var panel = Panel<PassiveSkillsPanelHandler>(false, card);
		Assert.True(panel.LockedSkillPanel.activeSelf);

		panel.UnlockSkillClicked();

		Assert.False(panel.LockedSkillPanel.activeSelf);
		gameData = ChestJobsTests.Reloaded(gameData);
		Assert.Equal(200, gameData.getCoins());
		Assert.Contains("PASSIVE_A", gameData.GetBoughtSkillsIds());
	}

	[Fact]
	public void TooLittleCurrencyOpensTheNotEnoughPopupAndKeepsTheCardLocked()
	{
		// Price 50 HC with the balance brought down to 20 gems, so the player is 30 short, the
		// amount the popup's text must hold.
		Skill card = Card("GRENADE", 3, 50, "HC");
		GameData gameData = StartGame(card);
		// Spends the current balance minus 20, so exactly 20 gems remain whatever the new profile
		// started with.
		gameData.spendGems(gameData.getGems() - 20);
		// The menu state manager shares one object with the panel manager and internet check it is
		// added next to; its not-enough-currency popup is where the shortfall shows.
		var menu = new GameObject("MenuStateManager");
		Scenes.Add<MenuPanelsManager>(menu);
		Scenes.Add<CheckInternetConnection>(menu);
		MenuStateManager menuState = Scenes.Add<MenuStateManager>(menu);
		var panel = Panel<EquipmentPanelHandler>(false, card);

		// Clicking twice checks that a repeated attempt still charges nothing: the gems stay at 20
		// and the card stays locked.
		panel.UnlockSkillClicked();
		panel.UnlockSkillClicked();

		Assert.True(menuState.NotEnoughCurrencyPopUp.gameObject.activeSelf);
		Assert.Contains("30", menuState.NotEnoughCurrencyPopUp.moneyLack.text);
		Assert.Equal(20, gameData.getGems());
		Assert.True(card.IsLocked());
	}

	[Fact]
	public void UpgradingACardSpendsCoinsAndTokensRaisesItsLevelAndShowsTheLevelUpReward()
	{
		Skill card = Card("PASSIVE_A", 3);
		GameData gameData = StartGame(card);
		gameData.AddBoughtSkillId(card.Id);
		// 3 tokens and 500 coins; the asserts show the upgrade to level 1 takes 2 tokens and 100
		// coins, leaving 1 and 400.
		gameData.addTokens(card.Id, 3);
		gameData.addCoins(500 - gameData.getCoins(), "Test", false);
		// Raises the player level until it is no longer below the level whose reward was last
		// given, so the level-up caused below is one whose reward panel still shows.
		while (gameData.getPlayerLevel() < gameData.getPlayerLevelRewardGiven())
			gameData.addXp(gameData.getRemainingXpToLevelUp());
		int level = gameData.getPlayerLevel(), xpToLevelUp = gameData.getRemainingXpToLevelUp();
		// Leaves the player 1 XP short of the next level, so the XP the upgrade grants crosses it.
		gameData.addXp(xpToLevelUp - 1);
		var panel = Panel<PassiveSkillsPanelHandler>(true, card);
		panel.UpgradeButtonClicked();
		FrameLoop.Step();

		panel.SkillUpgradePopup.UpgradeSkillClicked();
		FrameLoop.Step();

		Assert.True(panel.SkillUpgradePopup.LevelUpRewardPanel.gameObject.activeSelf);
		gameData = ChestJobsTests.Reloaded(gameData);
		Assert.Equal(1, gameData.getSkillLevel(card.Id));
		Assert.Equal(1, gameData.getTokenCount(card.Id));
		Assert.Equal(400, gameData.getCoins());
		Assert.Equal(level + 1, gameData.getPlayerLevel());
		// The leftover XP is the upgrade's XP minus the 1 that was missing: with 1000 XP needed,
		// the player held 999, and 1000 / 10 − 1 = 99 remains after the new level.
		Assert.Equal(xpToLevelUp / 10 - 1, gameData.getPlayerXp());
	}

	[Fact]
	public void AMaxedCardMissingTokensOrTooFewCoinsLeaveTheCardAsItIs()
	{
		// A card with one level is already at its last level, so the popup hides the upgrade
		// button and shows the max-level indicator.
		SkillUpgradePopup popup = OpenUpgrade(Card("PASSIVE_A", 1), 5, 500);
		Assert.False(popup.UpgradeButton.gameObject.activeSelf);
		Assert.True(popup.MaxLevelSkillIndicator.activeSelf);

		// One token is short of the two the first upgrade takes, so the button shows but its state
		// is off.
		popup = OpenUpgrade(Card("PASSIVE_A", 3), 1, 500);
		Assert.True(popup.UpgradeButton.gameObject.activeSelf);
		Assert.False(popup.UpgradeButton.GetState());

		// Two tokens suffice but 40 coins are 60 short of the 100 price; the NotEnoughCoins
		// handler receives that 60 and nothing is spent.
		popup = OpenUpgrade(Card("PASSIVE_A", 3), 2, 40);
		int lack = 0;
		// The handler is added after the popup is open and before the click, so it sees only this
		// attempt's shortfall.
		GameData.Instance.NotEnoughCoins += missing => lack = missing;
		popup.UpgradeSkillClicked();
		Assert.Equal(60, lack);
		Assert.Equal(0, GameData.Instance.getSkillLevel("PASSIVE_A"));
		Assert.Equal(2, GameData.Instance.getTokenCount("PASSIVE_A"));
		Assert.Equal(40, GameData.Instance.getCoins());
	}

	[Fact]
	public void AWatchedAdUpgradesForFreeUpToTheThresholdLevelAndCutsThePriceAfter()
	{
		// With ad fill on, StartGame runs 200 frames, and Dispose turns the flag off again.
		MobileAds.Fill = true;
		// Remote settings turn upgrade-for-ad on with threshold level 1 and 50 percent for the
		// COMMON rarity; they are written before StartGame adds the Swrve component.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile), "{ \"AdsRewardedVideos\": { \"Upgrade4AdEnabled\": \"true\", " +
			"\"Upgrade4AdTresholdLevel_COMMON\": \"1\", \"Upgrade4AdPercentage_COMMON\": \"50\" } }");
		SkillUpgradePopup popup = OpenUpgrade(Card("PASSIVE_A", 4), 10, 500);
		Assert.True(popup.Upgrade4AdButton.gameObject.activeSelf);

		// Below the threshold the watched ad upgrades the card from 0 to 1 and leaves the 500
		// coins untouched.
		popup.Upgrade4AdButtonClicked();
		FrameLoop.Run(5);
		Assert.Equal(1, GameData.Instance.getSkillLevel("PASSIVE_A"));
		Assert.Equal(500, GameData.Instance.getCoins());

		Assert.True(popup.Upgrade4AdButton.gameObject.activeSelf);
		// At the threshold level the ad button stays, but watching it leaves the level at 1; the
		// paid upgrade that follows takes 100 coins, 500 to 400, and raises the card to 2.
		popup.Upgrade4AdButtonClicked();
		FrameLoop.Run(5);
		Assert.Equal(1, GameData.Instance.getSkillLevel("PASSIVE_A"));
		popup.UpgradeSkillClicked();
		Assert.Equal(2, GameData.Instance.getSkillLevel("PASSIVE_A"));
		Assert.Equal(400, GameData.Instance.getCoins());
	}

	[Fact]
	public void TheCardViewsShowTheCardsLevelTokensAndValues()
	{
		Skill card = Card("PASSIVE_A", 3);
		GameData gameData = StartGame(card);
		gameData.AddBoughtSkillId(card.Id);
		// One level up puts the card at index 1, shown as level 2 and reading values 15 and 25 for
		// "15%" and "+10%".
		gameData.increaseSkillLevel(card.Id);
		// 3 of the 4 tokens the next level needs, so neither upgrade notification shows and the
		// button reads INFO; one more token below makes it "4 / 4" and turns both notifications
		// on.
		gameData.addTokens(card.Id, 3);
		var panel = Panel<PassiveSkillsPanelHandler>(false, card);
		SkillButtonHandler button = panel.GetSkillButton(card).GetComponent<SkillButtonHandler>();

		Assert.Equal("3 / 4", button.ProgressText.text);
		Assert.EndsWith(" 2", button.LevelText.text);
		Assert.False(button.UpgradeNotification.activeSelf);
		Assert.Equal(card.GetName(), panel.SkillsDescriptionHandler.HeaderText.text);
		Assert.Equal("15%", panel.SkillUpgradeStats[0].ValueText.text);
		Assert.Equal("+10%", panel.SkillUpgradeStats[0].UpgradeBonusText.text);
		Assert.Equal("INFO", panel.UpgradeButtonText.text);

		gameData.addTokens(card.Id, 1);
		panel.refresh();
		Assert.Equal("4 / 4", button.ProgressText.text);
		Assert.True(button.UpgradeNotification.activeSelf);
		Assert.True(panel.UpgradeNotification.activeSelf);
	}

	[Fact]
	public void TheUpgradeBadgeCountsTheCategorysUpgradableCardsUpToNinePlus()
	{
		GameData gameData = StartGame();
		var badge = Inspector.Set(Scenes.Add<SkillsNotificationHandler>(), "skillCategory", new List<SkillCategory> { Passive });
		// Of eleven cards, card 0 has one level and is maxed, card 1 gets another category and
		// card 2 gets one token; cards 3 to 10 each hold the 2 tokens they need, so the badge
		// counts 8.
		for (int i = 0; i < 11; i++)
		{
			Skill card = Card("PASSIVE_" + i, i == 0 ? 1 : 3);
			if (i == 1) card.Category = ScriptableObject.CreateInstance<SkillCategory>();
			gameData.getSkills().SkillsDictionary[card.Id] = card;
			gameData.addTokens(card.Id, i == 2 ? 1 : 2);
		}
		FrameLoop.Step();
		Assert.Equal("8", badge.SkillsCountText.text);

		// Two more cards with 2 tokens bring the count to 10, above nine, so the badge reads "9+".
		for (int i = 11; i < 13; i++)
		{
			gameData.getSkills().SkillsDictionary["PASSIVE_" + i] = Card("PASSIVE_" + i, 2);
			gameData.addTokens("PASSIVE_" + i, 2);
		}
		badge.UpdateNotificationStatus();
		Assert.Equal("9+", badge.SkillsCountText.text);
		Assert.True(badge.NotificationObject.activeSelf);

		// With no cards left nothing is upgradable and the badge object hides.
		gameData.getSkills().SkillsDictionary.Clear();
		badge.UpdateNotificationStatus();
		Assert.False(badge.NotificationObject.activeSelf);
	}

	[Fact]
	public void ALockedCardShowsHowItUnlocksAndItsPrice()
	{
		// A 120 HC card unlocked by reaching level 7; the view shows that rule, the price and the
		// gems sprite.
		Skill card = Card("PASSIVE_A", 3, 120, "HC");
		card.IsUnlockedByLevel = true;
		card.LevelRequirement = 7;
		StartGame(card);
		var locked = Scenes.Add<LockedSkillHandler>(new GameObject("LockedSkill", typeof(RectTransform)));
		// The gems sprite is loaded here so the icon can be compared with the same object by
		// reference.
		locked.HCSprite = Resources.Load<Sprite>("UI/Gems");
		FrameLoop.Step();

		locked.SetLockedSkill(card);
		Assert.Equal("Unlocks at level 7", locked.LockedSkillInfo.text);
		Assert.Equal("120", locked.AmountText.text);
		Assert.Same(locked.HCSprite, locked.Icon.sprite);
		Assert.True(locked.UnlockButton.gameObject.activeSelf);

		// With the price set to 0, the same call hides the unlock button.
		card.BuyCost = 0;
		locked.SetLockedSkill(card);
		Assert.False(locked.UnlockButton.gameObject.activeSelf);
	}

	[Fact]
	public void TheMissionsXpRaisesThePlayersLevelAtItsThresholdAndTheResultsBarCountsItUp()
	{
		GameData gameData = StartGame();
		int level = gameData.getPlayerLevel(), xpToLevelUp = gameData.getRemainingXpToLevelUp();
		// The asserts expect one level up with 5 XP left, so the XP the bar totals from this kill
		// record is xpToLevelUp + 5.
		gameData.recordGoblinKill(xpToLevelUp + 5);
		var bar = Scenes.Add<XpLevelProgressHandler>();
		// The bar stays inactive while its before-values are set and the XP is added, then is
		// activated so its count-up starts from the old level.
		bar.gameObject.SetActive(false);
		FrameLoop.Step();

		bar.SetLevelInformationBeforeAddXP(level, gameData.getPlayerXp());
		gameData.addXp(bar.GetTotalXp());
		bar.gameObject.SetActive(true);
		// 600 frames let the count-up finish before its texts are read.
		FrameLoop.Run(600);

		Assert.Equal(level + 1, gameData.getPlayerLevel());
		Assert.Equal(5, gameData.getPlayerXp());
		Assert.Equal((level + 1).ToString(), bar.currentLevelText.text);
		Assert.Equal((level + 2).ToString(), bar.nextLevelText.text);
		// The bar's goal is the XP to reach level + 2, the level after the new one.
		Assert.Equal("5 / " + gameData.GetExperienceToLevel(level + 2), bar.playerXpText.text);
	}

	[Fact]
	public void RankPointsRaiseTheRankAtItsThresholdsAndEachRanksRewardIsShown()
	{
		// Rank thresholds 50, 500 and 2500, with a reward for each of ranks 1 to 3: coins, gems,
		// then a skill.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile), "{ \"Ranks\": { \"RankPointsThresholds\": \"50, 500, 2500\", " +
			"\"RankReward_01\": \"100 COINS\", \"RankReward_02\": \"5 GEMS\", \"RankReward_03\": \"TURRET\" } }");
		GameData gameData = StartGame();
		// Four ranks, one per flag the panel builds below.
		var ranks = new GameData.PlayerRankConfig[4];
		for (int i = 0; i < ranks.Length; i++)
			ranks[i] = new GameData.PlayerRankConfig { rankName = "RANK_" + i, rankIconPath = "UI/Ranks/Rank" + i };
		Inspector.Set(gameData, "_ranks", ranks);
		// 60 points pass the first threshold of 50 and leave 10 toward 500, hence "10 / 500".
		gameData.addPlayerRankPoints(60);
		var hud = Scenes.Add<RankPointsHandler>();
		hud.RankUpPopup = Scenes.Add<RankUpRewardPanel>().gameObject;
		hud.RankUpPopup.SetActive(false);
		FrameLoop.Step();
		Assert.Equal("10 / 500", hud.rankPointsAmountText.text);

		// The HUD counts from rank 1 toward 10 + 500 = 510 while the profile gets the same 500:
		// 510 passes 500, giving rank 2 with 10 toward 2500.
		hud.setRankPoints(1, 10 + 500, 1f);
		gameData.addPlayerRankPoints(500);
		FrameLoop.Run(200);
		Assert.Equal(2, gameData.getPlayerRankLevel());
		Assert.Equal("10 / 2500", hud.rankPointsAmountText.text);
		Assert.Equal("PRIVATE", hud.currentRankTitle.text);
		// Crossing into rank 2 opened the rank-up popup.
		Assert.True(hud.RankUpPopup.activeSelf);

		var panel = Scenes.Add<RankPanelHandler>();
		// The flag prefab carries a Button, and its selected background gets an Image.
		RankFlagHandler flag = Scenes.Add<RankFlagHandler>(new GameObject("Flag", typeof(Button)));
		flag.selectedFlagBg.gameObject.AddComponent<Image>();
		panel.RankFlagPrefab = flag.gameObject;
		panel.RewardHandler.Groups3D = Scenes.Add<Groups3DObjects>();
		panel.RewardHandler.Groups3D.Skills.Skills3DPrefab = Scenes.Add<Skills3DPreview>().gameObject;
		panel.coin = Resources.Load<Sprite>("UI/Coin");
		panel.hc = Resources.Load<Sprite>("UI/Gems");
		FrameLoop.Step();
		RankFlagHandler[] flags = panel.RanksFlowParent.GetComponentsInChildren<RankFlagHandler>();
		Assert.Equal(4, flags.Length);
		// Flag 0 shows no reward; flags 1 and 2 show the coin and gem sprites for "100 COINS" and
		// "5 GEMS".
		Assert.False(flags[0].reward.gameObject.activeSelf);
		Assert.Same(panel.coin, flags[1].reward.sprite);
		Assert.Same(panel.hc, flags[2].reward.sprite);
		// Flags of the ranks passed are full; the last holds 10 of its 2500 points.
		Assert.Equal(new[] { 1f, 1f, 1f, 10f / 2500 }, System.Array.ConvertAll(flags, f => f.fillBar.fillAmount));
		// The panel and the reward handler start on rank 3's reward, the turret skill.
		Assert.Equal(gameData.getSkills().Turret.GetName(), panel.RewardName.text);
		Assert.Equal(panel.RewardName.text, panel.RewardHandler.nextRankReward.text);

		// Selecting flag 2 shows its gem reward, so the name ends in ": 5".
		flags[2].Select();
		Assert.EndsWith(": 5", panel.RewardName.text);
	}
}
