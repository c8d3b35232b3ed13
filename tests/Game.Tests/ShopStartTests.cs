/*
 * Drives the shop panel of a new player's menu through its buttons and checks the results in
 * GameData, in the visible texts and in the scroll position. Each test runs its body through Fresh
 * and usually opens the shop with Shop, then presses tiles with the local Press, which invokes a
 * Button's onClick and steps one frame. Effects that come later are given frames through
 * FrameLoop.Run or polled with Until. Currency is added with console commands typed through
 * Scenes.Type, and timer checks accept adjacent strings because the game reads the real clock.
 */
using System.Linq;
using Assets.SimpleAndroidNotifications;
using GoogleMobileAds.Api;
using Play;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.PlayTests;

// The shop and chests from the start: a new player (tutorial skipped) in the menu opens the shop and presses its tiles.
public class ShopStartTests
{
	/// <summary>The menu with the shop opened through the navigation bar.</summary>
	static MenuStateManager Shop()
	{
		MenuStateManager menu = Menu();
		Press("ShopButton");
		// Thirty frames give the panel time to open before it is checked.
		FrameLoop.Run(30);
		Assert.True(menu.ShopPanelHandler.gameObject.activeInHierarchy);
		return menu;
	}

	/// <summary>The player presses the button of the object of that name.</summary>
	static void Press(string name)
	{
		// GameObject.Find only sees active objects, so pressing a hidden button fails with a null
		// reference. onClick.Invoke calls the listeners directly, whether or not the Button is
		// interactable. The single Step lets the frame after the click run.
		GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
		FrameLoop.Step();
	}

	/// <summary>The text of the shop's open popup, if one is open.</summary>
	static string ShopPopupText()
	{
		// Instantiated popups carry the (Clone) suffix, and GetComponentsInChildren skips inactive
		// objects by default, so an inactive popup reads as null. SingleOrDefault throws if two
		// shop popups are active at once.
		PopupHandler popup = GameObject.Find("MainCanvas").GetComponentsInChildren<PopupHandler>().SingleOrDefault(p => p.name == "ShopPopup(Clone)");
		return popup == null ? null : popup.PopupText.text;
	}

	[Fact]
	public void AnUnpaidGemPackShowsTheFailurePopupAndGrantsNothingAtEachTry()
	{
		Fresh(() =>
		{
			Shop();
			// Two rounds show that a closed failure popup leaves the tile able to try again and
			// fail the same way.
			for (int attempt = 0; attempt < 2; attempt++)
			{
				Press("MediumHCTile");
				// The popup shows the localized failure message in upper case.
				Assert.Equal(Localizer.text("PURCHASE_FAILED_MESSAGE").ToUpper(), ShopPopupText());
				Assert.Equal(0, GameData.Instance.getGems());
				// Closes the popup through its OK button directly, with no frame stepped before
				// the next check.
				GameObject.Find("ShopPopup(Clone)").GetComponent<PopupHandler>().OkButton.onClick.Invoke();
				Assert.Null(ShopPopupText());
			}
		});
	}

	/// <summary>
	/// This is the first run of the saved-gems test. The store approves only the next purchase, so
	/// the press on the small pack adds 50 gems at once and opens no popup.
	/// </summary>
	static void BuyApprovedGemPack()
	{
		Shop();
		Assert.Equal("$0.99", GameObject.Find("SmallHCTile").transform.Find("priceText").GetComponent<Text>().text);
		UnityPurchasing.ApproveNextPurchase();
		Press("SmallHCTile");
		Assert.Equal(50, GameData.Instance.getGems());
		Assert.Null(ShopPopupText());
		// Further frames run after the purchase before this first run ends. The second run reads
		// whatever this run left in the shared folder.
		FrameLoop.Run(70);
	}

	static void SavedGems()
	{
		// After 300 frames the 50 gems must still be there, though nothing in this run bought
		// them.
		Scenes.Run(300);
		Assert.Equal(50, GameData.Instance.getGems());
	}

	[Fact]
	public void AGemPackThatTheStoreApprovesAddsItsGemsAndTheyAreSaved()
	{
		// Both runs share one folder, so the second starts from what the first left behind.
		string folder = Folder();
		Fresh(BuyApprovedGemPack, folder);
		Fresh(SavedGems, folder);
	}

	[Fact]
	public void GemsAreExchangedForCoinsAndTooFewGemsBringTheNotEnoughPopup()
	{
		Fresh(() =>
		{
			MenuStateManager menu = Shop();
			Scenes.Type("addGems 150");
			FrameLoop.Run(2);

			// The exchange takes 100 gems for 5000 coins, so 150 − 100 leaves 50 gems.
			Press("CoinsForGemsTile");
			Assert.Equal(50, GameData.Instance.getGems());
			Assert.Equal(5000, GameData.Instance.getCoins());

			Press("CoinsForGemsTile"); // the first lack shakes the top bar's gems, a second one soon after asks to buy more
			Assert.False(menu.NotEnoughCurrencyPopUp.gameObject.activeSelf);
			Press("CoinsForGemsTile");
			Assert.True(menu.NotEnoughCurrencyPopUp.gameObject.activeSelf);
			// The lack is the tile's 100-gem price less the 50 gems held, so the message is
			// formatted with 50.
			Assert.Equal(string.Format(Localizer.text("NO_GEMS_POP_UP"), 50), menu.NotEnoughCurrencyPopUp.moneyLack.text);
			Assert.Equal("Gems", menu.NotEnoughCurrencyPopUp.currencyImg.sprite.name);
			// Neither refused press changed a balance.
			Assert.Equal(50, GameData.Instance.getGems());
			Assert.Equal(5000, GameData.Instance.getCoins());
		});
	}

	[Fact]
	public void ASkillCardIsBoughtForCoinsAndARerollForGemsDealsNewCards()
	{
		Fresh(() =>
		{
			Shop();
			Scenes.Type("addCoins 1000");
			Scenes.Type("addGems 10");
			FrameLoop.Run(3);
			ShopCardHandler card = GameObject.Find("Card0").GetComponent<ShopCardHandler>();
			Skill skill = card.GetComponentInChildren<SkillCardHandler>().Skill;
			// The full price is read before the tokens are added, so it can be compared with the
			// reduced price the same text shows afterwards.
			int full = int.Parse(card.PriceText.text);
			GameData.Instance.addTokens(skill.Id, skill.GetAmountOfMissingTokens() - 1); // one card short of its max: the card offers one, for its share of the price
			int price = int.Parse(card.PriceText.text);
			Assert.True(price < full);

			Press("BuyCard0");
			Assert.Equal(1000 - price, GameData.Instance.getCoins());
			Assert.True(skill.AreAllTokensFound());
			Assert.False(card.BuyCardButton.activeSelf || card.PriceText.gameObject.activeInHierarchy); // a full card shows neither button nor price

			// Moving the timestamp back 600 seconds leaves 00:05:00 on the timer, which fits a
			// 15-minute cycle: 900 − 600 = 300 seconds.
			GameData.Instance.ShopTokenTimestamp -= 600;
			FrameLoop.Step();
			Text timer = GameObject.Find("CardsTile").GetComponent<ShopCardsTileHandler>().RerollTimeText;
			Assert.Contains(timer.text, new[] { "00:05:00", "00:04:59" }.Select(t => string.Format(Localizer.text("SHOP_NEXT_CARDS_IN"), t))); // the game's clock is the real one
			// The reroll spends the 10 gems added earlier and restarts the full 15 minutes. Card0
			// must be active again in the new deal.
			Press("RerollButton");
			FrameLoop.Run(10);
			Assert.Equal(0, GameData.Instance.getGems());
			Assert.Contains(timer.text, new[] { "00:15:00", "00:14:59" }.Select(t => string.Format(Localizer.text("SHOP_NEXT_CARDS_IN"), t)));
			Assert.True(card.gameObject.activeSelf);
		});
	}

	[Fact]
	public void FreeCoinsAreClaimedThenARewardedVideoGivesThemAgainThenTheTileWaitsForTheNextDay()
	{
		Fresh(() =>
		{
			// Ad fill is switched on so the rewarded video can load and be shown.
			MobileAds.Fill = true;
			Shop();
			ShopRewardedVideoTileHandler tile = GameObject.Find("FreeCoinsTile").GetComponent<ShopRewardedVideoTileHandler>();
			Assert.Equal(Localizer.text("SHOP_CLAIM"), tile.WatchAdText.text);

			// The first press is a free claim of 100 coins with no video. Afterwards the tile
			// switches to asking for an ad, which Until waits for.
			Press("FreeCoinsTile");
			Assert.Equal(100, GameData.Instance.getCoins());
			Until(() => tile.WatchAdText.text == Localizer.text("SHOP_WATCH_AD"));

			Press("FreeCoinsTile");
			// The video's reward comes after the press, so it is polled: 100 + 100 = 200.
			Until(() => GameData.Instance.getCoins() == 200);
			FrameLoop.Run(40);
			Assert.True(tile.TileFade.activeSelf);
			// With the tile faded, a third press grants nothing, and its timer shows a full day
			// with one second of slack.
			Press("FreeCoinsTile");
			FrameLoop.Run(40);
			Assert.Equal(200, GameData.Instance.getCoins());
			Assert.Contains(tile.NextFreeCurrencyTimerText.text, new[] { "24:00:00", "23:59:59" });
		});
	}

	/// <summary>The chest panel opened and shown to its continue button.</summary>
	static ChestOpeningPanelHandler OpenChest(MenuStateManager menu)
	{
		// The opening panel must already be active, so callers first buy or press a chest. The
		// helper then taps to open and waits until the continue button appears.
		ChestOpeningPanelHandler panel = menu.ShopPanelHandler.chestOpeningPanel;
		Assert.True(panel.gameObject.activeSelf);
		Press("TapToOpen");
		Until(() => panel.ContinueButton.activeSelf);
		return panel;
	}

	[Fact]
	public void ABoughtChestOpensAndItsCardsCoinsAndGemsLandInTheProfile()
	{
		Fresh(() =>
		{
			MenuStateManager menu = Shop();
			Scenes.Type("addGems 100");
			FrameLoop.Run(2);
			// The special chest's details list 12 cards, and buying it costs 60 gems: 100 − 60 =
			// 40.
			Press("SpecialChestTile");
			Assert.Equal("x12", menu.ShopPanelHandler.chestDetailsPanel.CardsAmountText.text);
			Press("ChestBuyButton");
			Assert.Equal(40, GameData.Instance.getGems());

			ChestOpeningPanelHandler panel = OpenChest(menu);
			Skill[] cards = panel.CardsGrid.GetComponentsInChildren<SkillCardHandler>().Select(card => card.Skill).ToArray();
			// The cards are checked in the profile before Continue is pressed, so opening the
			// chest is what grants them.
			Assert.All(cards, skill => Assert.True(GameData.Instance.getTokenCount(skill.Id) > 0));
			Assert.Equal("x 300", panel.CurrencyText.text);
			// Bonus gems are not always shown, so the expected gem total counts them only when
			// their panel is active.
			int bonusGems = panel.BonusGemsParent.activeSelf ? int.Parse(panel.BonusGemsAmountText.text) : 0;

			Press("ChestContinueButton");
			Assert.False(panel.gameObject.activeSelf);
			// The 300 coins shown in the panel are asserted only after Continue.
			Assert.Equal(300, GameData.Instance.getCoins());
			Assert.Equal(40 + bonusGems, GameData.Instance.getGems());
		});
	}

	[Fact]
	public void OnceSkillsOfEveryRarityAreUnlockedChestsDealCardsOfEachAndTheShopsCardsCostWhatTheirRarityAsks()
	{
		Fresh(() =>
		{
			// Starts from the menu rather than the shop, because the skills are unlocked on the
			// Gear and Skills panels first.
			MenuStateManager menu = Menu();
			Scenes.Type("addCoins 2800");
			Scenes.Type("addGems 1200");
			FrameLoop.Run(3);
			foreach (var (panel, skill) in new[] { ("Gear", "MINEFIELD"), ("Gear", "ORBITAL_STRIKE"), ("Skills", "PASSIVE_MELEE_DAMAGE_RETURN") }) // rare, epic, galactic
			{
				// Calls the PlayTests version explicitly, since an unqualified Press here resolves
				// to this class's own method.
				Game.Tests.PlayTests.Press(panel + "Button");
				Game.Tests.PlayTests.Press(skill);
				Game.Tests.PlayTests.Press(panel + "UnlockButton");
			}
			Game.Tests.PlayTests.Press("ShopButton");
			Press("RerollButton"); // the cards dealt anew among the unlocked skills
			FrameLoop.Run(10);
			ShopCardsTileHandler tile = GameObject.Find("CardsTile").GetComponent<ShopCardsTileHandler>();
			// Maps each rarity to the tile's configured card cost. Skill.UpgradePrices holds a
			// skill's rarity, so every active card's price text must equal the cost for that
			// rarity.
			var costs = new System.Collections.Generic.Dictionary<RarityIds, int> { { RarityIds.COMMON, tile.CommonCardCost }, { RarityIds.RARE, tile.RareCardCost }, { RarityIds.EPIC, tile.EpicCardCost }, { RarityIds.GALACTIC, tile.GalacticCardCost } };
			Assert.All(tile.ShopCardHandlers.Where(card => card.gameObject.activeSelf), card => Assert.Equal(costs[card.GetComponentInChildren<SkillCardHandler>().Skill.UpgradePrices], int.Parse(card.PriceText.text)));

			var dealt = new System.Collections.Generic.HashSet<RarityIds>();
			// Up to 20 chests are opened, stopping once all four rarities have been dealt. The set
			// collects the rarity of every card each chest shows.
			for (int chest = 0; chest < 20 && dealt.Count < 4; chest++) // the rare chest's frequencies: common 1, rare 1, epic 0.5, galactic 0.25
			{
				Press("SpecialChestTile");
				Press("ChestBuyButton");
				dealt.UnionWith(OpenChest(menu).CardsGrid.GetComponentsInChildren<SkillCardHandler>().Select(card => card.Skill.UpgradePrices));
				Press("ChestContinueButton");
			}
			Assert.Equal(4, dealt.Count);
		});
	}

	[Fact]
	public void FreeChestsOpenWhenReadyAndOneNotYetReadyRefuses()
	{
		Fresh(() =>
		{
			MenuStateManager menu = Shop();
			ChestOpeningPanelHandler panel = menu.ShopPanelHandler.chestOpeningPanel;
			// The second chest is kept so its timer can be checked after both have been opened.
			FreeChest second = GameObject.Find("FreeChest1").GetComponent<FreeChest>();
			foreach (string chest in new[] { "FreeChest0", "FreeChest1" })
			{
				// Both free chests start ready, and each is opened and dismissed in turn.
				Assert.Equal(Localizer.text("READY_!"), GameObject.Find(chest).GetComponent<FreeChest>().TopText.text);
				Press(chest);
				OpenChest(menu);
				Press("ChestContinueButton");
			}
			// Together the two chests give 100 coins, and opening them schedules the chest
			// notification.
			Assert.Equal(100, GameData.Instance.getCoins());
			Assert.Contains(NotificationManager.Scheduled, n => n.Id == (int)LocalPushNotificationIds.NOTIFY_CHEST);

			// After 70 more frames the second chest counts down from five minutes. The three
			// strings allow up to two seconds of real time.
			FrameLoop.Run(70);
			Assert.Equal(Localizer.text("AVAILABLE_IN"), second.TopText.text);
			Assert.Contains(second.BottomText.text, new[] { "00:05:00", "00:04:59", "00:04:58" });
			// Pressing a chest that is not ready opens no panel and grants nothing.
			Press("FreeChest1");
			Assert.False(panel.gameObject.activeSelf);
			Assert.Equal(100, GameData.Instance.getCoins());
		});
	}

	[Fact]
	public void TheShopShowsTheSpecialOfferAndTheOfferOfTheDayWithItsTimer()
	{
		Fresh(() =>
		{
			Shop();
			ShopSpecialOfferTileHandler special = GameObject.Find("SpecialOfferTile").GetComponent<ShopSpecialOfferTileHandler>();
			// The welcome offer is priced at $2.99, and its first item is the large gem pack.
			Assert.Equal(Localizer.text("WELCOME_OFFER"), special.HeaderText.text);
			Assert.Equal(string.Format(Localizer.text("BUY_NOW_FOR"), "$2.99"), special.BuyNowForText.text);
			Assert.Equal(Localizer.text("LARGE_HC"), special.ItemHandlers[0].NameText.text);

			ShopCustomOfferTileHandler offer = GameObject.Find("CustomOfferTile").GetComponent<ShopCustomOfferTileHandler>();
			// The offer of the day is one of four kinds. Its timer starts at a full day and may
			// have run a few seconds.
			Assert.Contains(offer.HeaderText.text, new[] { "GALACTIC_OFFER", "CARDS_BUNDLE_PASSIVE", "CARDS_BUNDLE_EQUIPMENT", "CARDS_BUNDLE_MIX" }.Select(Localizer.text));
			Assert.Matches("^" + string.Format(Localizer.text("ENDS_IN"), "(24:00:00|23:59:5.)") + "$", offer.TimeLeftText.text);
		});
	}

	/// <summary>Whether the tile (a free chest: its place in its tile) stands in the shop's view, as it is scrolled.</summary>
	static bool InView(string tile)
	{
		// Places the tile's pivot in the scroll view's coordinates: the content's offset, plus the
		// tile's position, plus its parent tile's position for a free chest. Only one level of
		// nesting is added, and only the pivot is tested, not the tile's width. For example,
		// content at −1000 and a tile at 1200 give x = 200, which is in view if the view is at
		// least 200 wide.
		Transform t = GameObject.Find(tile).transform, content = GameObject.Find("ShopContent").transform;
		float x = content.localPosition.x + t.localPosition.x + (t.parent == content ? 0 : t.parent.localPosition.x);
		return x >= 0 && x <= GameObject.Find("ShopScrollView").GetComponent<RectTransform>().rect.width;
	}

	[Fact]
	public void TheShopsCountersAndADragBringEachTileIntoViewAndTheDragStopsAtTheEnds()
	{
		Fresh(() =>
		{
			Shop();
			NotificationCounter counter = GameObject.Find("ShopScrollView").GetComponent<NotificationCounter>();
			Assert.Equal(6300, GameObject.Find("ShopContent").GetComponent<RectTransform>().sizeDelta.x); // the achievement offer's tile hidden, its room taken
			Assert.True(InView("SpecialOfferTile") && InView("CustomOfferTile") && InView("SmallHCTile") && !InView("FreeCoinsTile"));
			// The right counter counts the rewards waiting beyond the right edge of the view.
			Assert.Equal("4", counter.RightCounterText.text); // the free coins and gems, two free chests
			Press("RightNotificationCounter");
			FrameLoop.Run(60);
			Assert.True(InView("FreeCoinsTile") && InView("FreeGemsTile"));

			ScrollRect scroll = GameObject.Find("ShopScrollView").GetComponent<ScrollRect>();
			// The leftward delta of 10000 exceeds the 6300-wide content, so the scroll must stop
			// at its end.
			scroll.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(-10000, 0) });
			Assert.Equal(1, scroll.horizontalNormalizedPosition); // at the end, not past it
			Assert.True(InView("OfferwallTile") && InView("SpecialChestTile") && InView("FreeChest0") && InView("FreeChest1"));
			FrameLoop.Run(30);
			Assert.Equal("2", counter.LeftCounterText.text); // the free coins and gems, now on the left
			Press("LeftNotificationCounter");
			FrameLoop.Run(60);
			Assert.True(InView("FreeGemsTile"));
			// The opposite drag returns the scroll to the start, where the special offer is
			// visible again.
			scroll.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(10000, 0) });
			Assert.Equal(0, scroll.horizontalNormalizedPosition);
			Assert.True(InView("SpecialOfferTile"));
		});
	}
}
