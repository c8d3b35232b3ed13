/*
 * Shows, hides and counts down a shop tile for a timed achievement offer. Show and Hide move the
 * tile between two parents and shift the listed sibling elements and the scroll content by one
 * tile width. The isHidden flag keeps either shift from being applied twice in a row, and since it
 * starts false, the tile begins laid out as visible. Showing an offer builds it, points the
 * purchaser at its product, loads its 3D model and polls for a localized price. Update hides the
 * tile once the offer's time runs out, and a matching completed purchase does the same: both
 * record the offer as seen, clear it and save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopAchievementOfferTileHandler : MonoBehaviour
{
	public Text HeaderText;
	public Text TimeLeftText;
	public RectTransform ScrollContent;
	public List<RectTransform> ElementsToMove;
	public NotificationCounter NotificationCounter;
	public RenderedToTextureObjectHandler RenderedToTextureObjectHandler;
	public Shop3DOfferUIHandler Shop3DOfferUIHandler;
	public long AchievementOfferDuration = 24 * 60 * 60;
	public Text BuyNowForText;
	public Transform ParentForActiveState;
	public Transform ParentForInactiveState;

	public GameObject LoadingIndicator;
	
	[SerializeField]
	private ShopPurchaser activePurchaser;

	private ShopOffer displayedOffer = null;
	private bool isHidden = false;

	public void Show(string offerName)
	{
		if (isHidden)
		{
			// The width includes spacing, so neighbours close the gap left by the tile as well as
			// its body.
			float tileWidth = getTileWidth();

			transform.SetParent(ParentForActiveState, false);
			for (int i = 0; i < ElementsToMove.Count; ++i)
			{
				var element = ElementsToMove[i];
				element.localPosition = element.localPosition + new Vector3(tileWidth, 0);
			}
			ScrollContent.sizeDelta += new Vector2(tileWidth, 0);

			// Notification badges are positioned against the moved elements, so their offsets are
			// recomputed after each shift.
			NotificationCounter.RefreshNotificationOffsets();

			isHidden = false;
		}

		gameObject.SetActive(true);
		UpdateDisplayedOffer(offerName);
		StartCoroutine(updateOfferCost());
	}

	public void Hide()
	{
		if (!isHidden)
		{
			float tileWidth = getTileWidth();

			transform.SetParent(ParentForInactiveState, false);
			for (int i = 0; i < ElementsToMove.Count; ++i)
			{
				var element = ElementsToMove[i];
				element.localPosition = element.localPosition - new Vector3(tileWidth, 0);
			}
			ScrollContent.sizeDelta -= new Vector2(tileWidth, 0);

			NotificationCounter.RefreshNotificationOffsets();

			isHidden = true;
		}
	}

	float getTileWidth()
	{
		float spacing = 50;
		// A tile 300 wide yields a shift of 350.
		return GetComponent<RectTransform>().rect.width + spacing;
	}

	long getOfferSecondsRemaining()
	{
		// The timestamp difference is read in the same units as AchievementOfferDuration. With the
		// default of 86400, an offer started 86000 ago has 400 left, and the result goes negative
		// once it is past.
		long timeFlowSinceOfferStarted = Utils.getSystemTimestamp() - GameData.Instance.AchievementOfferTimestamp;
		long timeLeft = AchievementOfferDuration - timeFlowSinceOfferStarted;
		return timeLeft;
	}

	protected virtual void Start()
	{
		activePurchaser.OnPurchaseStarted.AddListener(activateFade);
		activePurchaser.OnPurchaseComplete.AddListener((product) => { deactivateFade(); });
		activePurchaser.OnPurchaseFailed.AddListener((product, reason) => { deactivateFade(); });
		// The remote value replaces the inspector value, which stays as the fallback. Update reads
		// the field from then on.
		AchievementOfferDuration = SWRVE.GetResourceAttribute("AchievementOffers", "AchievementOfferDurationSeconds", AchievementOfferDuration);
	}

	void ShowLoadingIndicator()
	{
		if (LoadingIndicator != null)
		{
			LoadingIndicator.SetActive(true);
		}
	}

	void OnLoading3DObjectCompleted(GameObject loadedObject)
	{
		var prefabInitializer = loadedObject.GetComponent<Shop3dOfferPrefabsInitializer>();
		if (prefabInitializer != null)
		{
			prefabInitializer.SetOffer(displayedOffer);
		}

		if (LoadingIndicator != null)
		{
			// The unsubscribe is under the same LoadingIndicator check as the subscription in
			// UpdateDisplayedOffer. Each subscription is therefore removed after one completed
			// load.
			RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted -= OnLoading3DObjectCompleted;
			LoadingIndicator.SetActive(false);
		}
	}

	void activateFade()
	{
		FadeManager.Instance.Fade.SetActive(true);
	}

	void deactivateFade()
	{
		FadeManager.Instance.Fade.SetActive(false);
	}

	public void Update()
	{
		if (!isHidden)
		{
			long secondsLeft = getOfferSecondsRemaining();
			if (secondsLeft > 0)
			{
				TimeLeftText.text = string.Format(Localizer.text("ENDS_IN"), Utils.timeInSecondsToHMS(secondsLeft, false));
			}
			else
			{
				// On expiry the offer is added to the seen list, so ShopAchievementTileEnabler
				// will not show it again. Hide runs after deactivation but still reparents and
				// shifts the layout.
				GameData.Instance.AchievementOfferTimestamp = 0;
				GameData.Instance.AddSeenSpecialOfferId(GameData.Instance.CurrentlyDisplayedAchievementOffer);
				GameData.Instance.CurrentlyDisplayedAchievementOffer = string.Empty;
				gameObject.SetActive(false);
				Hide();
				GameData.Instance.savePlayerData();  
			}
		}
	}

	IEnumerator updateOfferCost()
	{
		if (displayedOffer == null)
			yield break;
		
		// The price is polled up to 6 times, 500 ms of real time apart, so about 3 seconds in all.
		// While the price string is "0", empty or equal to the BUY_BUTTON text, the button shows
		// BUY_BUTTON. If every attempt fails, it stays that way.
		int TOTAL_RETRIES = 6;
		for (int counter = 0; counter < TOTAL_RETRIES; ++counter) { 
			string offerCost = ShopManager.Instance.GetLocalizedPriceString(displayedOffer.TransactionIdSuffix, activePurchaser);
			if (offerCost == "0" || offerCost == string.Empty || offerCost == Localizer.text("BUY_BUTTON"))
			{
				BuyNowForText.text = string.Format(Localizer.text("BUY_BUTTON"));
				yield return CoroutineUtils.Realtime.WaitFor500Ms;
			}
			else
			{
				BuyNowForText.text = string.Format(Localizer.text("BUY_NOW_FOR"), offerCost);
				break;
			}
		} 
	}

	public void UpdateDisplayedOffer(string offerName)
	{
		ShowLoadingIndicator();
		var offer = ShopOffersManager.Instance.GenerateAchievementOffer(offerName);
		displayedOffer = offer;
		StartCoroutine(updateOfferCost());

		activePurchaser.GenerateListOfProducts();
		// The store product id is the shop prefix followed by the offer's suffix.
		activePurchaser.ChangeProductID(ShopManager.GetProductIdPrefix() + displayedOffer.TransactionIdSuffix);
		bool isOfferNonConsumable = ShopOffersManager.Instance.IsOfferNonConsumable(displayedOffer);
		activePurchaser.TypeOfProduct = isOfferNonConsumable ? ProductType.NonConsumable : ProductType.Consumable;
		bool hasPrefab = !string.IsNullOrEmpty(displayedOffer.Rendered3DPrefabName);
		if (hasPrefab)
		{
			if (LoadingIndicator != null)
			{
				// Only subscribed when there is an indicator to turn off; without one,
				// OnLoading3DObjectCompleted never runs for this tile.
				RenderedToTextureObjectHandler.OnOfferObjectAsyncLoadingCompleted += OnLoading3DObjectCompleted;
			}
			RenderedToTextureObjectHandler.ShowOfferObject(displayedOffer.Rendered3DPrefabName);
		}
		Shop3DOfferUIHandler.SetDisplayedOffer(displayedOffer);
		HeaderText.text = displayedOffer.Name;
	}

	public void AchievementOfferPurchaseCompleted()
	{
		// The purchase counts only if the bought product's id equals the potential offer recorded
		// by ButtonBuyClicked. Only then are its items granted and the tile retired.
		if (ShopManager.Instance.GetPurchaseArgs() != null && ShopManager.Instance.GetPurchaseArgs().purchasedProduct.definition.id == ShopManager.Instance.GetPotencialPurchaseOffer().Id)
		{
			ShopManager.Instance.ConsumeItems(ShopManager.Instance.GetPurchaseArgs().purchasedProduct, ShopManager.Instance.GetPotencialPurchaseOffer().Offer.ShopItems, string.Empty);
			GameData.Instance.AddSeenSpecialOfferId(GameData.Instance.CurrentlyDisplayedAchievementOffer);
			GameData.Instance.CurrentlyDisplayedAchievementOffer = string.Empty;
			gameObject.SetActive(false);
			Hide();
			GameData.Instance.savePlayerData();
		}
		else
		{
			// On a mismatch, a connection check runs with InformAboutAccountIssue and the
			// purchaser's BreakBuying as its callbacks.
			StartCoroutine(InternetConnectionManager.Instance.checkConnection(InformAboutAccountIssue, activePurchaser.BreakBuying));
		}

		// The back button action is cleared on both outcomes.
		GameData.Instance.setAndroidBackButtonAction(null);
	}

	private void InformAboutAccountIssue()
	{
		ShopManager.Instance.ShowPopupShopIsNotInitialized();
	}


	public void ButtonBuyClicked()
	{
		// Records the offer that AchievementOfferPurchaseCompleted later compares against the
		// purchased product.
		ShopManager.Instance.IsPurchase = true;
		ShopManager.Instance.GeneratePotencialPurchaseOffer(displayedOffer.TransactionIdSuffix, activePurchaser.ProductID, displayedOffer);
	}
}
