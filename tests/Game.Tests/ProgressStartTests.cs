/*
 * Runs the game from its real start inside PlayTests.Fresh, one isolated load per test, and checks
 * the progression features through the menu as a player meets them. Buttons are pressed by name
 * with Press, console commands are typed with Type and given two frames, and Until steps frames
 * until a condition holds. Several tests wrap the run in Exceptions and compare the result with
 * SignatureCheck, so any other logged exception fails them. Rewards that depend on time are
 * reached by shifting the game's clock with `changediftime` instead of waiting. Each test gets a
 * fresh saved-data folder, except the daily tasks test, which hands one folder to two starts.
 */
using System;
using System.Linq;
using Game.Tests;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.PlayTests;
using Object = UnityEngine.Object;

// The progression jobs from the start, on the shipped data: daily rewards and tasks, skills and gear, trophies.
public class ProgressStartTests
{
	/// <summary>A console command, run at the next frame.</summary>
	static void Type(string line)
	{
		Scenes.Type(line);
		FrameLoop.Run(2);
	}

	/// <summary>The reward panel that a daily skill, gear or weapon card shows, continued: the card's skill is unlocked.</summary>
	static void ContinueTheCard(Skill skill)
	{
		// The panel's header must name the expected skill, which catches a card for the wrong
		// skill before it is continued.
		Assert.Equal(skill.GetName(), Object.FindObjectOfType<RewardPanelHandler>().RewardHeaderText.text);
		Press("RewardContinueButton");
		// GameObject.Find returns null when no active object has the name, and a null
		// UnityEngine.Object converts to false, so this asserts that the panel closed.
		Assert.False(GameObject.Find("RewardPanel"));
		Assert.False(skill.IsLocked());
		// Exactly one token: the card counts once, even though it also unlocked the skill.
		Assert.Equal(1, GameData.Instance.getTokenCount(skill.Id));
	}

	[Fact]
	public void TodaysLoginRewardIsClaimedOnceAndTomorrowsWhenTheDayTurnsWithTheCardsCrystalsAndGearOfTheNextDays()
	{
		Assert.Equal(PlayTests.SignatureCheck, PlayTests.Exceptions(PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			// Balances are read before anything is claimed, and later checks are deltas from them,
			// so they hold whatever the new profile starts with.
			int coins = GameData.Instance.getCoins(), gems = GameData.Instance.getGems();
			DailyLoginNotifications badge = GameObject.Find("DailyButton").GetComponent<DailyLoginNotifications>();
			Assert.Equal("1", badge.notificationCount.text); // today's reward, on the top bar's daily button
			Press("DailyButton");
			// Collect is pressed twice, and the single +100 below shows that the second press pays
			// nothing more.
			Press("DailyCollectButton");
			Press("DailyCollectButton");
			Assert.Equal(coins + 100, GameData.Instance.getCoins());
			Assert.Equal("1", badge.notificationCount.text); // the coins task, which those 100 coins completed
			Press("DailyTasksTabButton");
			Press("DailyTaskClaim_0");
			// Claiming the task clears the first hint on the daily button's badge.
			Assert.False(badge.notificationHint[0].activeSelf);
			Press("DailyRewardsTabButton");

			// The offset is in seconds from the real clock and is absolute, not added to the
			// previous one: 86400 is one day, 172800 two days, and so on up to 345600 for four.
			Type("changediftime 86400");
			Press("LoginDay1");
			Press("DailyCollectButton");
			Press("DailyCollectButton");
			Assert.Equal(gems + 5, GameData.Instance.getGems());
			// Reward days count from zero: the first claim was day 0, so after LoginDay1 the last
			// reward is 1, and after LoginDay4 it is 4.
			Assert.Equal(1, GameData.Instance.GetLastDailyReward());

			Type("changediftime 172800");
			Press("LoginDay2");
			// Cards are counted as the sum of token counts over every skill id, so the five are
			// found whichever skills the chest picked.
			int cards = GameData.Instance.getSkills().SkillsDictionary.Keys.Sum(GameData.Instance.getTokenCount);
			Press("DailyCollectButton"); // five cards, shown by the chest opening panel
			ChestOpeningPanelHandler chest = ShopManager.Instance.ChestOpeningPanel;
			// The chest panel shows its continue button only after a while, so the test waits for
			// it before pressing.
			PlayTests.Until(() => chest.ContinueButton.activeInHierarchy);
			Press("ChestContinueButton");
			Assert.Equal(cards + 5, GameData.Instance.getSkills().SkillsDictionary.Keys.Sum(GameData.Instance.getTokenCount));
			Type("changediftime 259200");
			Press("LoginDay3");
			Press("DailyCollectButton");
			Assert.Equal(10, GameData.Instance.getCrystals());
			Type("changediftime 345600");
			Press("LoginDay4");
			Press("DailyCollectButton");
			// Day 4 gives a gear card, continued through the reward panel and expected to be the
			// Minefield skill.
			ContinueTheCard(GameData.Instance.getSkills().Minefield);
			Assert.Equal(4, GameData.Instance.GetLastDailyReward());
		})));
	}

	[Fact]
	public void TheSpringCalendarsDaysAreClaimedOnTheirDaysTheSkillAndWeaponCardsThroughTheRewardPanel()
	{
		Assert.Equal(PlayTests.SignatureCheck, PlayTests.Exceptions(PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			DateTime now = DateTime.UtcNow;
			// Moves the clock to noon UTC on 2 April of the current year; the offset is that
			// moment minus now, truncated to whole seconds.
			Type("changediftime " + (long)(new DateTime(now.Year, 4, 2, 12, 0, 0, DateTimeKind.Utc) - now).TotalSeconds);
			int gems = GameData.Instance.getGems();
			Press("DailyButton");
			DailyLoginNotifications badge = GameObject.Find("DailyCalendarTabButton").GetComponent<DailyLoginNotifications>();
			Assert.Equal("1", badge.notificationCount.text); // the calendar's day, on its tab
			Assert.Equal("SPRING", GameObject.Find("CalendarTabName").GetComponent<Text>().text); // the calendar's name on its tab
			Press("DailyCalendarTabButton");
			// Pressed twice, as with the login rewards; the gem count below rises by 5 only once.
			Press("CalendarCollectButton");
			Press("CalendarCollectButton");
			Assert.False(badge.notificationHint[0].activeSelf);

			Assert.Equal(gems + 5, GameData.Instance.getGems());
			// Calendar days are keyed by their number as a string.
			Assert.True(GameData.Instance.IsCalendarCollected("1"));
			// Calendar day n falls on 1 + n April: day 2 is 3 April and gives
			// PassiveHealthRegeneration, and day 3 is 4 April and gives HandCannon.
			foreach (var (day, skill) in new[] { (2, GameData.Instance.getSkills().PassiveHealthRegeneration), (3, GameData.Instance.getSkills().HandCannon) })
			{
				// The offset is measured again from the same captured now, so each shift is
				// absolute.
				Type("changediftime " + (long)(new DateTime(now.Year, 4, 1 + day, 12, 0, 0, DateTimeKind.Utc) - now).TotalSeconds);
				Press("CalendarDay" + day);
				Press("CalendarCollectButton");
				ContinueTheCard(skill);
			}
		})));
	}

	[Fact]
	public void DailyTasksProgressFromCoinsCollectedAndGemsSpentAndTheirPointsFillTheChestThatIsClaimed()
	{
		// One folder for both starts, so the second start reads the data the first one saved;
		// without it, Fresh would make a new folder for each.
		string folder = PlayTests.Folder();
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Press("DailyButton");
			Press("DailyTasksTabButton");
			// The 100 coins and 20 gems match the 100/100 and 20/20 targets checked below; the
			// test expects the skill unlock that follows to count as the gems spent.
			Type("addCoins 100");
			Type("addGems 20");
			Press("SkillsButton");
			Press("SkillsUnlockButton");
			Assert.False(GameData.Instance.getSkills().PassiveIncreasedHealth.IsLocked());
			// Read after the unlock, so the task rewards are measured on their own.
			int coins = GameData.Instance.getCoins(), gems = GameData.Instance.getGems();

			Press("DailyButton");
			Press("DailyTasksTabButton");
			// Tiles are sorted by slot, so the order of the texts does not depend on
			// FindObjectsOfType.
			Assert.Equal(new[] { "100/100", "20/20" }, Object.FindObjectsOfType<DailyTaskTile>().OrderBy(t => t.slot).Select(t => t.progressText.text));
			Press("DailyTaskClaim_0");
			Press("DailyTaskClaim_1");

			// The task rewards: 50 coins for the first task and 10 gems for the second.
			Assert.Equal(coins + 50, GameData.Instance.getCoins());
			Assert.Equal(gems + 10, GameData.Instance.getGems());
			DailyTaskChestTile chest = Object.FindObjectOfType<DailyTaskChestTile>();
			// The two claimed tasks fill the chest's points to 4 of 4.
			Assert.Equal("4/4", chest.progressText.text);
			Press("DailyTaskChestClaimButton");
			// Claiming the chest opens the chest opening panel, and Single requires it to hold
			// exactly one chest config.
			Assert.True(ShopManager.Instance.ChestOpeningPanel.gameObject.activeInHierarchy);
			Assert.Equal("COMMON_CHEST", ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Single().ChestName);
			Assert.Equal(0, GameData.Instance.FinishedTrophiesAmount[GameData.Instance.getTrophies().BronzeTier]); // the daily tasks are no trophies to collect
		}, folder);
		PlayTests.Fresh(() => // the bronze count found again on the next start
		{
			// This start is made without `skiptut`, relies on the saved folder, and waits up to
			// 900 frames for the menu.
			Scenes.Start();
			PlayTests.Until(() => Object.FindObjectOfType<MenuStateManager>() != null, 900);
			Assert.Equal(0, GameData.Instance.FinishedTrophiesAmount[GameData.Instance.getTrophies().BronzeTier]);
		}, folder);
	}

	[Fact]
	public void AGearCardIsUpgradedWithCardsAndCoinsOnlyWhenTheCoinsSuffice()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			// One card for the gear shown first, and no coins yet, so the first upgrade press must
			// be refused and the level stays 0.
			Type("tokens 1");
			Press("GearButton");
			Press("GearUpgradeButton");
			Press("SkillUpgradeButton");
			Assert.Equal(0, GameData.Instance.getSkillLevel("GRENADE"));

			// 100 coins is exactly the expected cost: after the upgrade the coins are 0, the card
			// is used up and the player gains experience.
			Type("addCoins 100");
			int xp = GameData.Instance.getPlayerXp();
			Press("SkillUpgradeButton");

			Assert.Equal(1, GameData.Instance.getSkillLevel("GRENADE"));
			Assert.Equal(0, GameData.Instance.getTokenCount("GRENADE"));
			Assert.Equal(0, GameData.Instance.getCoins());
			Assert.True(GameData.Instance.getPlayerXp() > xp);
		});
	}

	[Fact]
	public void BoughtGearCardsAreEquippedIntoTheChosenSlotsNotUpgradedWithoutTheirCardAndTheOrbitalStrikeFiredFromItsSlotHurtsTheEnemies()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Type("addCoins 900");
			Press("GearButton");
			Press("MINEFIELD");
			SkillsDescriptionHandler description = GameObject.Find("GearDescription").GetComponent<SkillsDescriptionHandler>();
			CurrencyDisplay price = GameObject.Find("GearUnlockCost").GetComponent<CurrencyDisplay>(); // in the locked card's panel
			Assert.Equal(("MINEFIELD", "Lays mines that blow up under the enemies"), (description.HeaderText.text, description.DescriptionText.text));
			Assert.Equal("Rarity: <color=#3380FFFF>RARE</color>", description.StatsText.text);
			// The locked card's price text, and the name of its currency icon's sprite.
			Assert.Equal(("300", "Coins"), (price.AmountText.text, price.Icon.sprite.name));
			Press("GearUnlockButton");
			Assert.Null(GameObject.Find("GearUnlockButton")); // gone with the locked card's panel: no second tap, no second charge
			// 900 less Minefield's price of 300.
			Assert.Equal(600, GameData.Instance.getCoins());
			// Equipping goes through the equip button and then the chosen slot's button: Minefield
			// into slot 2, and later Orbital Strike into slot 0.
			Press("GearEquipButton");
			Press("EquipSlot2");
			Press("ORBITAL_STRIKE");
			Press("GearUnlockButton");
			Press("GearEquipButton");
			Press("EquipSlot0");
			Press("GearUpgradeButton");
			// The upgrade popup's card shows the Orbital Strike's rarity.
			Assert.Equal("EPIC", Object.FindObjectOfType<SkillUpgradePopup>().CardHolder.GetComponentInChildren<SkillCardHandler>().RarityText.text);
			Press("SkillUpgradeButton"); // without its card, with the coins
			Press("SkillUpgradeCloseButton");

			// Active skills are listed by slot, and slot 1 keeps TURRET, which this test never
			// equips.
			Assert.Equal(new[] { EquipmentIds.ORBITAL_STRIKE, EquipmentIds.TURRET, EquipmentIds.MINEFIELD }, GameData.Instance.getActiveSkills());
			Assert.Equal((0, 100), (GameData.Instance.getSkillLevel("ORBITAL_STRIKE"), GameData.Instance.getCoins()));

			Scenes.Type("unLvl 1");
			// `unLvl 1` is queued before CampaignJobsTests.Play enters the mission, and god mode
			// is typed once it runs, so the player survives the wait for enemies.
			LevelController level = CampaignJobsTests.Play(CampaignJobsTests.Map(), 2);
			Type("god 1");
			Func<HealthHandler[]> enemies = () => Object.FindObjectsOfType<HealthHandler>().Where(h => h.type == HealthType.TYPE_HOSTILE).ToArray();
			PlayTests.Until(() => enemies().Length > 0, 1200); // the mission's first wave
			// The enemies present when the first wave appears are kept, and only their damage from
			// gear is checked.
			HealthHandler[] near = enemies();
			// Slot 0 holds the Orbital Strike equipped above, so this click fires it.
			level.skillSlots[0].GetComponent<Button>().onClick.Invoke();
			PlayTests.Until(() => near.Any(h => h.getTotalDamageFromGear() > 0), 900); // the gun held back, only the strike hurts
			Assert.True(level.skillSlots[0].isInCooldown());
		});
	}

	[Fact]
	public void ATrophyProgressesFromCoinsCollectedAndOnlyAFinishedOneIsClaimed()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Type("addCoins 200");
			Press("TrophyRoomButton");
			TrophyTileHandler[] tiles = Object.FindObjectsOfType<TrophyTileHandler>();
			// Single throws unless exactly one tile has each trophy id.
			TrophyTileHandler coinsTile = tiles.Single(t => t.Trophy.Id == "COLLECT_COINS"), gemsTile = tiles.Single(t => t.Trophy.Id == "COLLECT_GEMS");
			// 200 coins of the 500 that the coins trophy needs; another 300 finish it.
			Assert.Equal("200/500", coinsTile.ProgressText.text);
			Type("addCoins 300");
			int gems = GameData.Instance.getGems();

			// The unfinished gems tile is tapped first. The true argument finds its claim button
			// even while hidden, and the checks below expect only the coins trophy to pay out.
			gemsTile.ClaimParent.GetComponentInChildren<Button>(true).OnPointerClick(null);
			coinsTile.ClaimParent.GetComponentInChildren<Button>(true).OnPointerClick(null);
			FrameLoop.Run(10);

			// The +5 gems are the coins trophy's reward; any payout from the unfinished gems
			// trophy would make this fail.
			Assert.Equal(gems + 5, GameData.Instance.getGems());
			Assert.True(coinsTile.FinishParent.activeSelf);
			Assert.Equal(0, GameData.Instance.FinishedTrophiesAmount[GameData.Instance.getTrophies().SilverTier]);
			Assert.Equal(1, GameData.Instance.FinishedTrophiesAmount[GameData.Instance.getTrophies().BronzeTier]);
		});
	}

	[Fact]
	public void ATrophyWithoutATierCompletesAsAnyOther()
	{
		PlayTests.Fresh(() =>
		{
			Scenes.Start();
			FrameLoop.Step();
			// A trophy made in code has no Tier set, and its save entry is added by hand before
			// any progress is recorded.
			Trophy trophy = ScriptableObject.CreateInstance<Trophy>();
			trophy.Id = "UNTIERED";
			trophy.TargetValueProgress = 2;
			GameData.Instance.GetTrophiesData()[trophy.Id] = new SavedTrophyData();

			// Progress of 2 meets the target of 2 exactly.
			TrophiesManager.AddTrophyProgress(trophy, 2);

			Assert.True(trophy.IsReadyToClaim());
			// Completing the trophy queues its id for a notification.
			Assert.Contains(trophy.Id, GameData.Instance.GetTrophiesNotificationsQueue());
		});
	}

	[Fact]
	public void LevelsWonShowTheLevelUpPanelInTheMenuWhoseChestsGiveTheLevelsCoinsAndThenTheSkillUnlockedAtTheNext()
	{
		PlayTests.Fresh(() =>
		{
			Scenes.Type("skiptut");
			Scenes.Start();
			FrameLoop.Step();
			// Adds the experience to reach level 5 before the menu exists, so the panels for level
			// 4 and then level 5 appear once the menu loads.
			Scenes.Type("addXp " + GameData.Instance.GetExperienceToLevel(5, false, 1)); // levels 4 and 5 rewarded (the first three are not)
			PlayTests.Until(() => Object.FindObjectOfType<MenuStateManager>() != null, 900);
			PlayTests.OpenTheReward();
			Assert.Equal(100, GameData.Instance.getCoins());
			// The second reward, level 5's, unlocks the Shotgun skill and adds no coins.
			PlayTests.OpenTheReward();
			Assert.False(GameData.Instance.getSkills().Shotgun.IsLocked());
			Assert.Equal(100, GameData.Instance.getCoins());
			// Rewards given up to level 5, with the level-up popup closed afterwards.
			Assert.Equal(5, GameData.Instance.getPlayerLevelRewardGiven());
			Assert.False(Object.FindObjectOfType<MenuStateManager>().LevelUpPopup.gameObject.activeInHierarchy);
		});
	}

	/// <summary>The console's `addXp` that brings the player one point short of the level.</summary>
	static void ShortOf(int level)
	{
		// GetExperienceToLevel(level, false, 1) minus one, so the next experience gained crosses
		// into that level.
		Type("addXp " + (GameData.Instance.GetExperienceToLevel(level, false, 1) - 1));
	}

	[Fact]
	public void ASkillUpgradeThatLevelsUpShowsTheLevelUpPanelWhoseChestGivesTheLevelsCoins()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			// One point short of level 4, so the experience from the upgrade below brings level 4.
			ShortOf(4);
			Type("tokens 1");
			Type("addCoins 100");
			Press("GearButton");
			Press("GearUpgradeButton");
			Press("SkillUpgradeButton");
			Assert.Equal(4, GameData.Instance.getPlayerLevel());
			PlayTests.OpenTheReward();
			// The 100 coins spent on the upgrade come back as level 4's chest reward, leaving 100.
			Assert.Equal(100, GameData.Instance.getCoins());
		});
	}

	[Fact]
	public void AMissionWonThatLevelsUpShowsTheLevelUpPanelAfterItsResults()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Type("unLvl 1");
			// Waits for the menu to reload after `unLvl 1` and for the transition to end, then
			// steps 60 more frames.
			PlayTests.Until(() => Object.FindObjectOfType<MenuStateManager>() != null && !TransitionManager.Instance.isTransitioning(), 900);
			FrameLoop.Run(60);
			ShortOf(4);
			// The second argument picks the planet's button by its parent's name.
			Press("PlanetSelectButton", "Planet 2");
			Press("MissionPlayButton");
			PlayTests.Until(() => LevelController.Instance != null && !TransitionManager.Instance.isTransitioning(), 900);
			Type("god"); // the level's enemies may not end it first
			Objective defend = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
			// The player is moved onto the first objective's position, so the objective progresses
			// without walking there.
			LevelController.Instance.player.transform.position = defend.transform.position;
			ResultsScreenHandler results = LevelController.Instance.resultsScreen;
			// Allows up to 2400 frames for the victory panel to appear.
			PlayTests.Until(() => results.victoryPanel.activeInHierarchy, 2400);
			results.victoryPanel.GetComponent<Button>().onClick.Invoke();
			PlayTests.Until(() => GameObject.Find("RewardTapToOpenButton") != null, 600);
			// Coins are read just before the reward, so the assertion isolates level 4's 100.
			int coins = GameData.Instance.getCoins();
			PlayTests.OpenTheReward();
			Assert.Equal((4, coins + 100), (GameData.Instance.getPlayerLevelRewardGiven(), GameData.Instance.getCoins()));
		});
	}

	[Fact]
	public void TheTrophyRoomOpenedWithTrophiesCompletedOffersTheWeaponsThatABuyUnlocksAndItsTierButtonsScrollToTheirTiers()
	{
		Assert.Equal(PlayTests.SignatureCheck, PlayTests.Exceptions(PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Type("addCoins 2000");
			Press("SkillsButton");
			Press("PASSIVE_MELEE_DAMAGE_RETURN");
			Press("SkillsUnlockButton"); // a galactic skill, whose cards a trophy gives
			// `tropall 1000` is expected to complete trophies, and the room then opens with the
			// weapons offer.
			Type("tropall 1000");
			Press("TrophyRoomButton");
			ShopOfferPopupHandler offer = Object.FindObjectOfType<ShopOfferPopupHandler>();
			Assert.Equal("WEAPONS OFFER", offer.Shop3DOfferUIHandler.HeaderText.text);
			FrameLoop.Run(60); // its model shown
			// The purchasing stub approves the next purchase, so the buy button completes it.
			UnityEngine.Purchasing.UnityPurchasing.ApproveNextPurchase();
			Press("ShopOfferBuyButton");
			FrameLoop.Run(120);
			Assert.False(GameData.Instance.getSkills().HandCannon.IsLocked() || GameData.Instance.getSkills().MachineGun.IsLocked());
			// Entry 17 of the offers list is expected to be the weapons offer; a potential
			// purchase built from its suffix and store id must resolve to the same items.
			ShopOffer weapons = ShopOffersManager.Instance.ShopOffersList[17]; // its own store product, by which a restored purchase finds it again
			ShopManager.Instance.GeneratePotencialPurchaseOffer(weapons.TransactionIdSuffix, "com.fennoren.modernpioneer." + weapons.TransactionIdSuffix);
			Assert.Equal(weapons.ShopItems, ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems);

			ScrollRect scroll = GameObject.Find("TrophyScroll").GetComponent<ScrollRect>();
			Assert.Equal(0, scroll.horizontalNormalizedPosition); // at the first trophy to claim
			Press("GoldTierButton");
			FrameLoop.Run(60);
			Assert.Equal(0.8f, scroll.horizontalNormalizedPosition, 3); // the gold tier's first tile (10th of 13, three a column) in view
			PioneerTrophies trophies = GameData.Instance.getTrophies();
			// Resources.FindObjectsOfTypeAll also returns inactive tiles, and the null check skips
			// any tile without a trophy.
			TrophyTileHandler[] gold = Resources.FindObjectsOfTypeAll<TrophyTileHandler>().Where(t => t.Trophy != null && t.Trophy.Tier == trophies.GoldTier).ToArray();
			Assert.All(gold, t => Assert.True(t.gameObject.activeSelf));
			// Claiming the first gold tile counts one finished gold trophy.
			gold[0].ClaimParent.GetComponentInChildren<Button>().OnPointerClick(null);
			Assert.Equal(1, GameData.Instance.FinishedTrophiesAmount[trophies.GoldTier]);
			scroll.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(800, 0) }); // a drag back to the start
			FrameLoop.Run(2);
			Assert.Equal(0, scroll.horizontalNormalizedPosition);
			// Once scrolled back to the start, the fourth gold tile is expected to be inactive.
			Assert.False(gold[3].gameObject.activeSelf);
			// Leaving for play and coming back must reopen the trophy room panel.
			Press("PlayButton");
			Press("TrophyRoomButton");
			Assert.True(GameObject.Find("TrophyRoomPanel").activeSelf);
		})));
	}

	[Fact]
	public void TheFifthBronzeTrophyClaimedShowsTheCollectionRewardWhoseChestGivesItsSkill()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Type("addCoins 2000");
			Press("SkillsButton");
			Press("PASSIVE_MELEE_DAMAGE_RETURN");
			Press("SkillsUnlockButton"); // a galactic skill, whose cards a trophy gives
			Press("PASSIVE_HEALTH_REGENERATION");
			Assert.True(GameObject.Find("SkillsLockedInfo") != null && GameObject.Find("SkillsUnlockCost") == null); // trophies unlock it: no price (on the unlock button, hidden)
			Type("tropall 1000");
			Press("TrophyRoomButton");
			FrameLoop.Run(60);
			Press("ShopOfferCloseButton"); // the weapons offer that three trophies completed bring
			PioneerTrophies trophies = GameData.Instance.getTrophies();
			// Every bronze tile's claim button is tapped, hidden buttons included.
			foreach (TrophyTileHandler tile in Object.FindObjectsOfType<TrophyTileHandler>().Where(t => t.Trophy.Tier == trophies.BronzeTier))
				tile.ClaimParent.GetComponentInChildren<Button>(true).OnPointerClick(null);
			Assert.Equal(5, GameData.Instance.FinishedTrophiesAmount[trophies.BronzeTier]);
			// Five bronze claims do not unlock the skill by themselves; it stays locked until the
			// collection reward is opened.
			Assert.True(GameData.Instance.getSkills().PassiveHealthRegeneration.IsLocked());
			PlayTests.OpenTheReward();
			Assert.False(GameData.Instance.getSkills().PassiveHealthRegeneration.IsLocked());
			Assert.True(GameObject.Find("TrophyCardsPanel").activeSelf); // then the trophy's cards
			// The trophy's cards include tokens for the galactic skill unlocked before `tropall`.
			Assert.True(GameData.Instance.getTokenCount("PASSIVE_MELEE_DAMAGE_RETURN") > 0);
		});
	}

	[Fact]
	public void ATrophyCompletedInTheMenuShowsItsNotificationUntilItSlidesAway()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			// Found before the coins are added, so it is the manager already in the menu.
			TrophyNotificationsManager notice = Object.FindObjectOfType<TrophyNotificationsManager>();
			Type("addCoins 500");
			Trophy coins = GameData.Instance.getTrophies().TrophiesDictionary["COLLECT_COINS"];
			// The description is the localized text formatted with 500, the coins collected.
			Assert.Equal(string.Format(Localizer.text(coins.DescriptionId), 500), notice.TrophyDescriptionText.text);
			Assert.Equal("Trophy earned", notice.HeaderText.text);
			PlayTests.Until(() => notice.HeaderText.text == "Task completed", 600); // then the daily coins task, drawn for the daily button's badge
			// Waits until the tile background hides, then expects the notification queue to be
			// empty.
			PlayTests.Until(() => !notice.TileBackground.gameObject.activeSelf, 600);
			Assert.Empty(GameData.Instance.GetTrophiesNotificationsQueue());
		});
	}

	[Fact]
	public void ARankUpBringsItsAchievementOfferWhoseTileTheShopShowsWithItsTimeLeft()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Type("addRp 50"); // the second rank
			// Reloading the main menu lets it pick the offer for the new rank.
			Type("loadscene MainMenu");
			PlayTests.Until(() => Object.FindObjectOfType<MenuStateManager>() != null && !TransitionManager.Instance.isTransitioning(), 900);
			FrameLoop.Run(60);
			Press("ShopButton");
			ShopAchievementOfferTileHandler tile = Object.FindObjectOfType<ShopAchievementOfferTileHandler>();
			// The offer shown is the rank 2 achievement offer, and its tile sits in the shop
			// content.
			Assert.Equal("AchievementOfferEventRank2", GameData.Instance.CurrentlyDisplayedAchievementOffer);
			Assert.Equal("ShopContent", tile.transform.parent.name);
			Assert.Equal(new[] { "SPECIAL OFFER" }, tile.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t.Contains("OFFER"))); // one header, its name
			// Either 24:00 or 23:59, depending on whether a minute has passed since the offer
			// started.
			Assert.Matches("^Ends in (24:00|23:59):", tile.TimeLeftText.text); // a day
		});
	}
}
