using System;
using System.Reflection;
using Game.Tests;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

// The shop's jobs as the main menu joins them: buying with real money through the store stand-in, offers, cards, free currency, the panel.
public class ShopJobsTests
{
	/// <summary>The component on a new object with its inspector values, and a blank part for each Text, Button or GameObject that it points at.</summary>
	static T Tile<T>(string name, params object[] fieldValues) where T : Component
	{
		T tile = new GameObject(name).AddComponent<T>();
		for (Type t = typeof(T); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(tile) == null && (f.FieldType == typeof(GameObject) || f.FieldType == typeof(Text) || f.FieldType == typeof(Button)))
				{
					var part = new GameObject(f.Name);
					part.transform.SetParent(tile.transform, false);
					if (f.Name.EndsWith("Button")) part.AddComponent<Button>();
					f.SetValue(tile, f.FieldType == typeof(GameObject) ? part : (object)(part.GetComponent(f.FieldType) ?? part.AddComponent(f.FieldType)));
				}
		return Set(tile, fieldValues);
	}

	/// <summary>The loading scene's managers that the shop reaches, and the shop, for a player past the first mission.</summary>
	static GameData StartShop()
	{
		FrameLoop.Reset();
		Add<SwrveComponent>("Swrve");
		GameData gameData = Add<GameData>("GameData", "_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(), "_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>());
		Add<SWIMManager>("SWIMManager");
		Add<InternetConnectionManager>("InternetConnectionManager");
		Add<AndroidBackButtonManager>("AndroidBackButtonManager");
		Tile<FadeManager>("FadeManager");
		new GameObject("MainCanvas").AddComponent<Canvas>();
		FrameLoop.Run(70); // the connection is checked a second after the start
		gameData.tutorialFirstGameplayCompleted = true;
		ShopItem mediumHC = ScriptableObject.CreateInstance<ShopItem>();
		mediumHC.ValueInCents = 499;
		Add<ShopManager>("ShopManager", "popupHandlerRef", Tile<PopupHandler>("PopupPrefab"), "MediumHCPack", mediumHC, "sceneAssignedToTheShop", new[] { Application.loadedLevelName });
		FrameLoop.Step();
		return gameData;
	}

	/// <summary>The text of the shop's open popup, if one is open.</summary>
	static string PopupText()
	{
		PopupHandler popup = GameObject.Find("MainCanvas").GetComponentInChildren<PopupHandler>();
		return popup == null ? null : popup.PopupText.text;
	}

	/// <summary>The shop's small gems tile: its purchaser shows the price and, paid, calls the tile's PurchaseComplete as the inspector wires it.</summary>
	static ShopPurchaser GemsTile(int gemsAmount, out ShopGemsTileHandler tile)
	{
		ShopItem gems = ScriptableObject.CreateInstance<ShopItem>();
		gems.GemsAmount = gemsAmount;
		tile = Tile<ShopGemsTileHandler>("SmallGemsTile", "ShopItem", gems);
		var purchaser = tile.gameObject.AddComponent<ShopPurchaser>();
		Set(purchaser, "package", Enum.Parse(typeof(ShopPurchaser).GetNestedType("ProductList", BindingFlags.NonPublic), "SMALL_HC"), "priceText", tile.CurrencyAmountText);
		purchaser.OnPurchaseComplete.AddPersistentListener(tile, "PurchaseComplete");
		FrameLoop.Step();
		return purchaser;
	}

	[Fact]
	public void GemsBoughtWithRealMoneyAreGrantedWhenTheStoreTakesThePayment()
	{
		GameData gameData = StartShop();
		ShopGemsTileHandler tile;
		ShopPurchaser purchaser = GemsTile(50, out tile);
		Assert.Equal("$0.99", tile.CurrencyAmountText.text);
		int before = gameData.getGems();

		UnityPurchasing.ApproveNextPurchase();
		tile.ButtonBuyClicked();
		purchaser.BuyProduct();
		FrameLoop.Step();

		Assert.Equal(before + 50, gameData.getGems());
		Assert.Contains("small_hc", gameData.GetVerifiedPurchasesIds());
		Assert.Null(PopupText());
	}

	[Fact]
	public void AnUnpaidPurchaseOrOneThatSwimRefusesShowsTheFailurePopupAndGrantsNothing()
	{
		GameData gameData = StartShop();
		ShopGemsTileHandler tile;
		ShopPurchaser purchaser = GemsTile(50, out tile);
		int before = gameData.getGems(), verified = gameData.GetVerifiedPurchasesIds().Count;
		string failed = Localizer.text("PURCHASE_FAILED_MESSAGE").ToUpper();

		tile.ButtonBuyClicked();
		purchaser.BuyProduct();
		Assert.Equal(failed, PopupText());
		Assert.True(purchaser.IsPurchaserReady);
		GameObject.Find("MainCanvas").GetComponentInChildren<PopupHandler>().OkButton.onClick.Invoke();
		Assert.Null(PopupText());

		SWIMManager.Instance.CallSWIMIAPVerification = SWIMManager.Instance.UseSwimIAPVerificationResults = true;
		UnityPurchasing.ApproveNextPurchase();
		tile.ButtonBuyClicked();
		purchaser.BuyProduct();
		FrameLoop.Step();
		Assert.Equal(failed, PopupText());
		purchaser.RestorePurchases();

		Assert.Equal(before, gameData.getGems());
		Assert.Equal(verified, gameData.GetVerifiedPurchasesIds().Count);
	}
}
