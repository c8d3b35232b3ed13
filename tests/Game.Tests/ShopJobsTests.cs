/*
 * Builds the shop the way the loading scene and main menu put it together, with UI parts made on
 * the fly by reflection. It then checks the shop's jobs from the player's side: coin and gem
 * costs, daily free currency and the rewarded video that repeats it, and badges and scrolling in
 * the panel. It also covers the cards, welcome and achievement offers with their prices, timers
 * and expiry. Each test calls StartShop first, since it resets the frame loop and saved
 * preferences and adds the managers the shop needs; the other helpers then add cards, offers and
 * tiles on top. Dispose wipes PlayerPrefs after each test so no profile carries into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Game.Tests;
using SwrveUnity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

// The shop's jobs as the main menu joins them: buying with real money through the store stand-in, offers, cards, free currency, the panel.
public class ShopJobsTests : IDisposable
{
	/// <summary>Each test starts a new player without remote settings, and leaves no saved profile to the tests after it.</summary>
	public void Dispose()
	{
		// Save writes the wipe out straight away rather than waiting for the application to quit.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	/// <summary>The component on a new UI object with its inspector values, and a blank part for each Text, Image, Button, RectTransform or GameObject that it points at.</summary>
	static T Tile<T>(string name, params object[] fieldValues) where T : Component
	{
		// A RectTransform from the start makes it a UI object.
		T tile = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
		// Walks from T up through its base classes and stops at the first type in Unity's own
		// assembly. Fields declared by game base classes get parts, but Unity's own fields don't.
		for (Type t = typeof(T); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(tile) == null && (f.FieldType == typeof(GameObject) || f.FieldType == typeof(Text) || f.FieldType == typeof(Button) || f.FieldType == typeof(Image) || f.FieldType == typeof(RectTransform)))
				{
					var part = new GameObject(f.Name, typeof(RectTransform));
					part.transform.SetParent(tile.transform, false);
					// A field whose name ends in Button gets a Button on its part, whatever the
					// field's type.
					if (f.Name.EndsWith("Button")) part.AddComponent<Button>();
					// A GameObject field takes the part itself. Other types reuse a component
					// already on the part, such as its RectTransform or the Button just added, or
					// else add one.
					f.SetValue(tile, f.FieldType == typeof(GameObject) ? part : (object)(part.GetComponent(f.FieldType) ?? part.AddComponent(f.FieldType)));
				}
		// Set runs after the loop, so a value given in fieldValues replaces the blank part made
		// for that field; the blank part stays behind as a child.
		return Set(tile, fieldValues);
	}

	/// <summary>The loading scene's managers that the shop reaches, and the shop, for a new player past the first mission.</summary>
	static GameData StartShop()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
		Add<SwrveComponent>("Swrve");
		GameData gameData = Add<GameData>("GameData", "_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(), "_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>());
		Add<SWIMManager>("SWIMManager");
		Add<InternetConnectionManager>("InternetConnectionManager");
		Add<AndroidBackButtonManager>("AndroidBackButtonManager");
		// Built with Tile so that its Fade object gets a blank part.
		Tile<FadeManager>("FadeManager");
		new GameObject("MainCanvas").AddComponent<Canvas>();
		// Common cards need 10, then 20 cards per level, and cost 10, then 20 to upgrade.
		Add<RarityConfig>("Rarities", "specs", new[] { new RaritySpecs { id = RarityIds.COMMON, UpgradePrices = new[] { 10, 20 }, CardsRequiredForLevel = new[] { 10, 20 }, XpGainPercentage = new[] { 1, 1 } } });
		FrameLoop.Run(70); // the connection is checked a second after the start
		// Set after the managers have started, which marks the first mission as played.
		gameData.tutorialFirstGameplayCompleted = true;
		ShopItem mediumHC = ScriptableObject.CreateInstance<ShopItem>();
		mediumHC.ValueInCents = 499;
		// Tells the shop it belongs to the scene that is loaded now.
		Add<ShopManager>("ShopManager", "popupHandlerRef", Tile<PopupHandler>("PopupPrefab"), "MediumHCPack", mediumHC, "sceneAssignedToTheShop", new[] { Application.loadedLevelName });
		FrameLoop.Step();
		return gameData;
	}

	/// <summary>A bought common card of three levels (10, then 20 cards to the next level) among the player's skills.</summary>
	static Skill Card(GameData gameData, string id, SkillCategory category = null)
	{
		Skill card = ScriptableObject.CreateInstance<Skill>();
		card.Id = id;
		card.Levels = 3;
		card.Category = category;
		// Keyed by id, so a second card with the same id replaces the first.
		gameData.getSkills().SkillsDictionary[id] = card;
		gameData.AddBoughtSkillId(id);
		return card;
	}

	/// <summary>The shop's cards tile offering one card at 100 coins for 2 cards; a reroll costs 5 gems.</summary>
	static ShopCardsTileHandler CardsTile(GameData gameData)
	{
		Card(gameData, "GRENADE");
		var handler = Tile<ShopCardHandler>("Card0", "SkillCardPrefab", Tile<SkillCardHandler>("SkillCardPrefab").gameObject, "CommonCardFrequency", 1f);
		var tile = Tile<ShopCardsTileHandler>("CardsTile", "ShopCardHandlers", new[] { handler }, "CommonCardCost", 100, "CommonCardAmount", 2, "RerollCost", 5);
		FrameLoop.Step();
		return tile;
	}

	[Fact]
	public void CardsCostCoinsAndRerollsCostGemsAndTooLittleOfEitherReportsTheLackAndChangesNothing()
	{
		GameData gameData = StartShop();
		ShopCardsTileHandler tile = CardsTile(gameData);
		int lackOfCoins = 0, lackOfGems = 0;
		gameData.NotEnoughCoins += lack => lackOfCoins = lack;
		gameData.NotEnoughGems += lack => lackOfGems = lack;
		// addCoins and addGems take a change, so subtracting the current amount sets the balances
		// to exactly 30 coins and 7 gems.
		gameData.addCoins(30 - gameData.getCoins(), "Test");
		gameData.addGems(7 - gameData.getGems(), "Test");

		tile.ShopCardHandlers[0].BuyCardClicked();
		// The card asks for 100 coins and the player holds 30, so the lack reported is 100 - 30 =
		// 70. No coins or cards change.
		Assert.Equal(70, lackOfCoins);
		Assert.Equal(30, gameData.getCoins());
		Assert.Equal(0, gameData.getTokenCount("GRENADE"));

		tile.RerollButtonClicked();
		FrameLoop.Run(10);
		// A reroll at 5 gems leaves 7 - 5 = 2. GRENADE is the only bought card, so the offer stays
		// the same.
		Assert.Equal(2, gameData.getGems());
		Assert.Equal(new[] { "GRENADE" }, gameData.ShopAvailableTokens);
		tile.RerollButtonClicked();
		// The second reroll lacks 5 - 2 = 3 gems and is refused.
		Assert.Equal(3, lackOfGems);
		Assert.Equal(2, gameData.getGems());
	}

	static ShopRewardedVideoTileHandler FreeGemsTile(int gems)
	{
		ShopItem item = ScriptableObject.CreateInstance<ShopItem>();
		item.GemsAmount = gems;
		// IsFreeGems marks this as the free gems tile; the amount comes from its ShopItem.
		return Tile<ShopRewardedVideoTileHandler>("FreeGemsTile", "ShopItem", item, "IsFreeGems", true);
	}

	[Fact]
	public void FreeCoinsAndGemsAreClaimedOnceADayAndTheClaimIsSaved()
	{
		GameData gameData = StartShop();
		// A single scaling step from pioneer level 0, so this player's free coins come to 100.
		var scaling = new List<FreeCoinsRewardScalling> { new FreeCoinsRewardScalling { PioneerLevel = 0, CoinsAmount = 100 } };
		var coinsTile = Tile<ShopOfferwallTileHandler>("FreeCoinsTile", "RewardsScalling", scaling);
		var gemsTile = FreeGemsTile(5);
		FrameLoop.Step();
		int coins = gameData.getCoins(), gems = gameData.getGems();
		// Nothing has been claimed yet today, so the gems tile offers a claim rather than an ad.
		Assert.Equal(Localizer.text("SHOP_CLAIM"), gemsTile.WatchAdText.text);

		coinsTile.ClaimButtonClicked();
		gemsTile.ClaimButtonClicked();
		FrameLoop.Step();

		Assert.Equal(coins + 100, gameData.getCoins());
		Assert.Equal(gems + 5, gameData.getGems());
		// Both claim times are stamped with the current system time, allowing two seconds for the
		// frames in between.
		Assert.InRange(gameData.ShopFreeCoinsClaimTimestamp, Utils.getSystemTimestamp() - 2, Utils.getSystemTimestamp());
		Assert.InRange(gameData.ShopFreeGemsClaimTimestamp, Utils.getSystemTimestamp() - 2, Utils.getSystemTimestamp());
		// The claim is expected to be saved to the profile preference.
		Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("profile")));
	}

	[Fact]
	public void WithinADayOnlyARewardedVideoThatTheAdServiceFillsGivesTheFreeGemsAgain()
	{
		GameData gameData = StartShop();
		Add<AdvertisementManager>("AdvertisementManager");
		Add<MainThreadExecManager>("MainThreadExecManager");
		Tile<AdFadeManager>("AdFadeManager");
		var gemsTile = FreeGemsTile(5);
		// A claim an hour ago means today's free gems are already used up.
		gameData.ShopFreeGemsClaimTimestamp = Utils.getSystemTimestamp() - 3600;
		FrameLoop.Run(40);
		int gems = gameData.getGems();

		gemsTile.ClaimButtonClicked();
		FrameLoop.Run(40);
		// Without an ad fill, the click gives nothing and the tile is faded out.
		Assert.Equal(gems, gameData.getGems());
		Assert.True(gemsTile.TileFade.activeSelf);

		GoogleMobileAds.Api.MobileAds.Fill = true;
		try
		{
			FrameLoop.Run(150); // the ad service retries its load two seconds after no fill
			Assert.Equal(Localizer.text("SHOP_WATCH_AD"), gemsTile.WatchAdText.text);
			gemsTile.ClaimButtonClicked();
			FrameLoop.Run(40);
		}
		finally
		{
			GoogleMobileAds.Api.MobileAds.Fill = false;
		}
		Assert.Equal(gems + 5, gameData.getGems());
		// The video's reward time is stamped with the same value as the free claim time.
		Assert.Equal(gameData.ShopFreeGemsClaimTimestamp, gameData.ShopRewardedVideoGemsTimestamp);
	}

	static RectTransform Rect(string name, float x, float width)
	{
		var rect = new GameObject(name).AddComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(x, 0);
		rect.sizeDelta = new Vector2(width, 100);
		return rect;
	}

	[Fact]
	public void ShopPanelOpensTheChestDetailsScrollsToTheAskedTileAndCountsTheBadges()
	{
		GameData gameData = StartShop();
		TokenCurrencyChest chest = ScriptableObject.CreateInstance<TokenCurrencyChest>();
		chest.ChestName = "EPIC_CHEST";
		chest.GemsCost = 90;
		// One reward step of 12 cards, shown below as x12 next to the price of 90 gems.
		chest.RewardsScalling = new List<TokenCurrencyChest.RewardScalling> { new TokenCurrencyChest.RewardScalling { TotalTokenAmount = 12 } };
		var details = Tile<ChestDetailsPanelHandler>("ChestDetails", "ChestImage", new GameObject("ChestImage").AddComponent<RawImage>());
		details.gameObject.SetActive(false);
		var chestTile = Tile<ShopSpecialChestTileHandler>("ChestTile", "ChestDetailsPanel", details, "ChestConfig", chest);
		var scroll = Rect("ShopScroll", 0, 400).gameObject.AddComponent<ScrollToObjectHandler>();
		scroll.gameObject.AddComponent<ScrollRect>().content = Rect("Content", 0, 2000);
		var panel = Tile<ShopPanelHandler>("ShopPanel", "scrollHandler", scroll, "coinsTile", Rect("CoinsTile", 200, 300), "hcTile", Rect("GemsTile", 1000, 300), "chestDetailsPanel", details);
		var badges = Tile<ShopNotificationHandler>("ShopBadge", "NotificationHandlers", new List<NotificationHandler> { Tile<FreeCoinsNotificationHandler>("FreeCoinsBadge"), Tile<FreeGemsNotificationHandler>("FreeGemsBadge") });
		FrameLoop.Step();
		// Both free rewards are unclaimed for this new player, so the badge counts 2.
		Assert.Equal("2", badges.NotificationsAmountText.text);

		chestTile.ShowDetailsButtonClicked();
		Assert.True(details.gameObject.activeSelf);
		Assert.Equal("x12", details.CardsAmountText.text);
		Assert.Equal("90", details.GemCostText.text);

		panel.OpenShop(GameCurrency.GEMS);
		FrameLoop.Run(40);
		Assert.False(details.gameObject.activeSelf);
		// The expected 0.5 matches centring the gems tile. Its x of 1000 minus half of the
		// 400-wide view is 800, and 800 of the 2000 - 400 = 1600 scrollable width is 0.5.
		Assert.Equal(0.5f, scroll.GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);

		// Claiming free coins now removes one badge. Claiming the gems too leaves none, and the
		// badge is then hidden rather than showing 0.
		gameData.ShopFreeCoinsClaimTimestamp = Utils.getSystemTimestamp();
		FrameLoop.Step();
		Assert.Equal("1", badges.NotificationsAmountText.text);
		gameData.ShopFreeGemsClaimTimestamp = Utils.getSystemTimestamp();
		FrameLoop.Step();
		Assert.False(badges.NotificationObject.activeSelf);
	}

	/// <summary>The offers manager with the inspector's offers, for a player whose weapon, three gear and three passive cards can all be offered.</summary>
	static void OffersManager(GameData gameData, params ShopOffer[] offers)
	{
		PioneerSkills skills = gameData.getSkills();
		skills.ActiveSkill = ScriptableObject.CreateInstance<SkillCategory>();
		skills.PassiveSkill = ScriptableObject.CreateInstance<SkillCategory>();
		skills.WeaponSkill = ScriptableObject.CreateInstance<SkillCategory>();
		// The weapon card's id matches the WeaponSpecs added below.
		Card(gameData, "ASSAULT_RIFLE", skills.WeaponSkill);
		var gear = new[] { EquipmentIds.GRENADE, EquipmentIds.TURRET, EquipmentIds.HEALTH_PACK };
		for (int i = 0; i < gear.Length; i++)
		{
			Card(gameData, gear[i].ToString(), skills.ActiveSkill);
			// Each gear card also fills active slot i, which gives three equipped gear cards.
			gameData.setActiveSkill(i, gear[i]);
		}
		foreach (string passive in new[] { "PASSIVE_A", "PASSIVE_B", "PASSIVE_C" })
			Card(gameData, passive, skills.PassiveSkill);
		Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE } });
		Add<ShopOffersManager>("ShopOffersManager", "ShopOffersList", offers);
	}

	/// <summary>The shop's custom offer tile, which shows the cards bundle offers.</summary>
	static ShopCustomOfferTileHandler CustomOfferTile(GameData gameData)
	{
		OffersManager(gameData, new ShopOffer { ProductSuffix = suffix.welcome_offer });
		var cardParents = new List<Transform> { new GameObject("Card0").transform, new GameObject("Card1").transform, new GameObject("Card2").transform };
		return Tile<ShopCustomOfferTileHandler>("CustomOfferTile", "activePurchaser", new GameObject("OfferPurchaser").AddComponent<ShopPurchaser>(),
			"CardsParents", cardParents, "CardPrefab", Tile<SkillCardHandler>("SkillCardPrefab").gameObject);
	}

	[Fact]
	public void TheCardsOfferShowsItsPriceAndTimerAndWhenItsTimeIsOverIsSavedAsSeenAndAnotherTakesItsPlace()
	{
		GameData gameData = StartShop();
		ShopCustomOfferTileHandler tile = CustomOfferTile(gameData);
		FrameLoop.Step();
		string first = gameData.LastDisplayedCardsBundleOffer;
		Assert.StartsWith("CARDS_BUNDLE_", first);
		Assert.Equal(string.Format(Localizer.text("BUY_NOW_FOR"), "$1.99"), tile.BuyNowForText.text);
		Assert.StartsWith(string.Format(Localizer.text("ENDS_IN"), "2"), tile.TimeLeftText.text);
		Assert.Equal("+1000", tile.CardsOfferCoinsAmount.text);

		// Moving the start time back by the whole duration makes the offer expire on the next
		// frame.
		gameData.CustomOfferTimestamp -= tile.CustomOfferDuration;
		FrameLoop.Step();

		Assert.Contains("spe_off_s", gameData.GetSeenSpecialOfferIds());
		// Expiry moves on to the offer at index 1 and picks a different bundle.
		Assert.Equal(1, gameData.DisplayedCustomOfferIndex);
		Assert.StartsWith("CARDS_BUNDLE_", gameData.LastDisplayedCardsBundleOffer);
		Assert.NotEqual(first, gameData.LastDisplayedCardsBundleOffer);
	}

	[Fact]
	public void TheBoughtCardsOfferGrantsItsCardsAndCoinsAndIsSavedAsSeen()
	{
		GameData gameData = StartShop();
		ShopCustomOfferTileHandler tile = CustomOfferTile(gameData);
		ShopPurchaser purchaser = (ShopPurchaser)Get(tile, "activePurchaser");
		// Purchase completion reaches the tile through a persistent listener, the same way a
		// UnityEvent call set in the inspector would.
		purchaser.OnPurchaseComplete.AddPersistentListener(tile, "CustomOfferPurchaseCompleted");
		FrameLoop.Step();
		// Each saved bundle entry holds the card id before its first space.
		var cards = gameData.SavedCardsBundleOfferCards.ConvertAll(card => card.Split(' ')[0]);
		int coins = gameData.getCoins();

		// The next store purchase is approved, so BuyProduct completes within the frame that
		// follows.
		UnityPurchasing.ApproveNextPurchase();
		tile.ButtonBuyClicked();
		purchaser.BuyProduct();
		FrameLoop.Step();

		Assert.Equal(coins + 1000, gameData.getCoins());
		// Every card in the bundle is expected to end with 5 tokens, on top of the 1000 coins.
		Assert.All(cards, card => Assert.Equal(5, gameData.getTokenCount(card)));
		Assert.Contains("spe_off_s", gameData.GetVerifiedPurchasesIds());
		Assert.Contains("spe_off_s", gameData.GetSeenSpecialOfferIds());
		Assert.Equal(1, gameData.DisplayedCustomOfferIndex);
	}

	/// <summary>An offer's item description: a text with its currency icon, sized to fit.</summary>
	static Text OfferDescription()
	{
		var description = new GameObject("Description", typeof(RectTransform)).AddComponent<Text>();
		description.gameObject.AddComponent<ContentSizeFitter>();
		new GameObject("Icon").AddComponent<Image>().transform.SetParent(description.transform, false);
		return description;
	}

	[Fact]
	public void TheWelcomeOfferComesFirstItsPopupShowsItsItemsAndPriceAndADayLaterItIsSeenAndGone()
	{
		GameData gameData = StartShop();
		ShopItem gems = ScriptableObject.CreateInstance<ShopItem>();
		gems.GemsAmount = 100;
		// The only offer given: a welcome offer with one item of 100 gems.
		var welcome = new ShopOffer { ProductSuffix = suffix.welcome_offer, Name = "WELCOME_OFFER", Rendered3DPrefabName = "3dAchievementOffer", ShopItems = { gems } };
		OffersManager(gameData, welcome);
		Text description = OfferDescription();
		var popup = Tile<ShopOfferPopupHandler>("OfferPopup", "ActivePurchaser", new GameObject("OfferPurchaser").AddComponent<ShopPurchaser>(),
			"RenderedToTextureObjectHandler", Tile<RenderedToTextureObjectHandler>("OfferModel", "TargetRawImage", new GameObject("OfferImage").AddComponent<RawImage>()),
			"Shop3DOfferUIHandler", Tile<Shop3DOfferUIHandler>("OfferTexts", "DescriptionTexts", new[] { description }));
		// The popup's main object is itself, so showing and hiding it toggles this object.
		popup.MainObject = popup.gameObject;
		popup.gameObject.SetActive(false);
		FrameLoop.Step();

		ShopOffer offer = ShopOffersManager.Instance.GenerateSpecialOffer();
		popup.SetDisplayedOffer(offer);
		popup.MainObject.SetActive(true);
		// Five frames let the popup lay out its texts and price.
		FrameLoop.Run(5);

		Assert.Same(welcome, offer);
		Assert.Equal("100", description.text);
		Assert.Equal(string.Format(Localizer.text("BUY_NOW_FOR"), "$2.99"), popup.BuyNowForText.text);
		Assert.Contains("welcome_offer", gameData.GetSeenOfferPopups());

		// Starting the offer a day (86400 seconds) ago makes DiscardOldShopOffers retire it as
		// seen. With no other offers left, none is generated.
		gameData.SpecialOfferTimestamp = Utils.getSystemTimestamp() - 86400;
		ShopOffersManager.Instance.DiscardOldShopOffers();
		Assert.Contains("welcome_offer", gameData.GetSeenSpecialOfferIds());
		Assert.Null(ShopOffersManager.Instance.GenerateSpecialOffer());
	}

	[Fact]
	public void TheAchievementOfferShowsItsItemsPriceAndTimerAndWhenItsTimeIsOverIsSavedAsSeenAndHidden()
	{
		GameData gameData = StartShop();
		OffersManager(gameData, new ShopOffer { ProductSuffix = suffix.welcome_offer });
		Text description = OfferDescription();
		Transform hidden = new GameObject("InactiveOffers").transform;
		var tile = Tile<ShopAchievementOfferTileHandler>("AchievementOfferTile", "activePurchaser", new GameObject("OfferPurchaser").AddComponent<ShopPurchaser>(),
			"Shop3DOfferUIHandler", Tile<Shop3DOfferUIHandler>("OfferTexts", "DescriptionTexts", new[] { description }), "ElementsToMove", new List<RectTransform>(),
			"NotificationCounter", Tile<NotificationCounter>("Badges", "Notifications", new NotificationHandler[0], "ShopTiles", new RectTransform[0]), "ParentForInactiveState", hidden);
		// An achievement offer that is already displayed and started now, set before the tile's
		// first frame.
		gameData.CurrentlyDisplayedAchievementOffer = "ACHIEVEMENT_OFFER_1";
		gameData.AchievementOfferTimestamp = Utils.getSystemTimestamp();
		FrameLoop.Step();

		tile.Show("ACHIEVEMENT_OFFER_1");
		FrameLoop.Step();
		Assert.Equal("5000", description.text);
		Assert.Equal(string.Format(Localizer.text("BUY_NOW_FOR"), "$1.99"), tile.BuyNowForText.text);
		Assert.StartsWith(string.Format(Localizer.text("ENDS_IN"), "2"), tile.TimeLeftText.text);

		// Going back a whole duration expires the offer: it is saved as seen, hidden, and moved
		// under ParentForInactiveState.
		gameData.AchievementOfferTimestamp -= tile.AchievementOfferDuration;
		FrameLoop.Step();
		Assert.Contains("ACHIEVEMENT_OFFER_1", gameData.GetSeenSpecialOfferIds());
		Assert.False(tile.gameObject.activeSelf);
		Assert.Same(hidden, tile.transform.parent);
	}
}
