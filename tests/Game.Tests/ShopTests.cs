/*
 * Builds a shop by hand and checks that purchases without a valid verification grant nothing. One
 * test feeds local receipt verification a receipt whose signature no store key made, and expects a
 * refusal with no AppsFlyer event tracked. The other starts Swim with IAP verification switched on
 * and registers a welcome offer of 100 gems. It lets the store approve that purchase, then expects
 * a single Unknown failure and unchanged gems.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using VGAppsFlyer;
using Xunit;
using static Game.Tests.Inspector;

// Billing through the Unity IAP stand-in, which answers unpaid: the game's purchase and receipt checks stay in force.
public class ShopTests
{
	/// <summary>
	/// Builds an inactive popup holding the PopupHandler fields the shop uses, with one Button
	/// serving as both OK and Back. Because the object is inactive, its components' Awake waits
	/// until it is activated.
	/// </summary>
	static PopupHandler PopupPrefab()
	{
		var popup = new GameObject("Popup");
		popup.SetActive(false);
		Text Child(string name) { var go = new GameObject(name); go.transform.SetParent(popup.transform); return go.AddComponent<Text>(); }
		var ok = new GameObject("Ok");
		ok.transform.SetParent(popup.transform);
		return Set(popup.AddComponent<PopupHandler>(), "PopupText", Child("Text"), "OkButtonText", Child("OkText"),
			"OkButton", ok.AddComponent<Button>(), "BackButton", ok.GetComponent<Button>(), "BackButtonText", Child("BackText"));
	}

	[Fact]
	public void LocalVerificationRefusesAReceiptThatNoStoreKeySigned()
	{
		FrameLoop.Reset();
		var product = new Product(new ProductDefinition("com.fennoren.modernpioneer.medium_hc", ProductType.Consumable))
		{
			transactionID = "T1",
			receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"T1\",\"Payload\":\"{\\\"json\\\":\\\"{\\\\\\\"orderId\\\\\\\":\\\\\\\"T1\\\\\\\"}\\\",\\\"signature\\\":\\\"forged\\\"}\"}"
		};
		// The event count is taken first, so the last assertion shows that verification tracked
		// nothing.
		int tracked = AppsFlyerIntegration.Events.Count;

		bool verified = ShopLocalVerification.VerifyPurchase(new PurchaseEventArgs(product), new List<ShopItem> { ScriptableObject.CreateInstance<ShopItem>() });

		Assert.False(verified);
		Assert.Equal(tracked, AppsFlyerIntegration.Events.Count);
	}

	[Fact]
	public void PurchaseTheStoreApprovesIsStillRefusedBySwimsVerificationAndGivesNothing()
	{
		// Swim's config enables both calling its Android IAP verification and using the results,
		// so the store's approval alone cannot complete a purchase.
		SwimJobsTests.StartSwim("{ \"SWIM\": { \"ProfileSyncEnabled\": \"true\", \"ServerAddress\": \"localhost\", \"ServerPort\": \"7000\", "
			+ "\"CallSWIMIAPVerification_ANDROID\": \"true\", \"UseSwimIAPVerificationResults_ANDROID\": \"true\" } }");
		SwimJobsTests.Until(() => Swim.Social.SocialSDK.Instance != null && Swim.Social.SocialSDK.Instance.IsCheckedIn);
		GameData.Instance.tutorialFirstGameplayCompleted = true;
		Add<AndroidBackButtonManager>("AndroidBackButtonManager");
		new GameObject("MainCanvas").AddComponent<Canvas>();
		// The shop is assigned to the scene now loaded, with the popup built above and an empty
		// medium gem pack.
		var shop = Add<ShopManager>("ShopManager", "sceneAssignedToTheShop", new[] { Application.loadedLevelName }, "popupHandlerRef", PopupPrefab(),
			"MediumHCPack", ScriptableObject.CreateInstance<ShopItem>());
		FrameLoop.Run(70);
		var purchaser = shop.GetComponent<ShopPurchaser>();
		// New events replace the purchaser's own, and the failures list records each reason
		// reported.
		purchaser.OnPurchaseStarted = new UnityEvent();
		purchaser.OnPurchaseFailed = new ShopPurchaser.OnPurchaseFailedEvent();
		var failures = new List<PurchaseFailureReason>();
		purchaser.OnPurchaseFailed.AddListener((product, reason) => failures.Add(reason));
		string id = ShopManager.GetProductIdPrefix() + "welcome_offer";
		ShopItem gems = ScriptableObject.CreateInstance<ShopItem>();
		gems.GemsAmount = 100;
		shop.GeneratePotencialPurchaseOffer("welcome_offer", id, new ShopOffer { Name = "WELCOME_OFFER", TransactionIdSuffix = "welcome_offer", ShopItems = new List<ShopItem> { gems } });
		purchaser.ChangeProductID(id);
		int before = GameData.Instance.getGems();

		// The store approves only the next purchase, and 30 frames give verification time to
		// answer.
		UnityPurchasing.ApproveNextPurchase();
		purchaser.BuyProduct();
		FrameLoop.Run(30);

		Assert.Equal(new List<PurchaseFailureReason> { PurchaseFailureReason.Unknown }, failures);
		Assert.Equal(before, GameData.Instance.getGems());
		Assert.Empty(GameData.Instance.GetVerifiedPurchasesIds());
	}
}
