using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// Menu pieces that no screen job covers: the credits panel, the cinema stripes, the offer label.
	public class MenuWidgetsTests
	{
		public MenuWidgetsTests() { FrameLoop.Reset(); }

		static GameData StartGameData()
		{
			GameData gameData = Add<GameData>("GameData",
				"_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(),
				"_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>());
			FrameLoop.Step();
			return gameData;
		}

		[Fact]
		public void CreditsPanelClosesOnTheBackButton()
		{
			GameData gameData = StartGameData();
			var credits = new GameObject("Credits");
			credits.SetActive(false);
			credits.AddComponent<CreditsPanel>();

			credits.SetActive(true);
			FrameLoop.Step();
			Assert.True(gameData.executeAndroidBackButtonAction());
			Assert.False(credits.activeSelf);
			Assert.False(gameData.executeAndroidBackButtonAction());
		}

		[Fact]
		public void CinemaStripesSlideInOnCloseAndOutOnOpen()
		{
			var top = new GameObject("Top").AddComponent<RectTransform>();
			var bottom = new GameObject("Bottom").AddComponent<RectTransform>();
			var stripes = Add<CinemaStripes>("Stripes", "TopStripe", top, "BottonStripe", bottom);
			FrameLoop.Step();
			Assert.Equal(45f, top.anchoredPosition.y, 3);

			stripes.Close();
			FrameLoop.Run(61);
			Assert.Equal(-45f, top.anchoredPosition.y, 3);
			Assert.Equal(45f, bottom.anchoredPosition.y, 3);

			stripes.Open();
			FrameLoop.Run(61);
			Assert.Equal(45f, top.anchoredPosition.y, 3);
		}

		[Fact]
		public void OfferLabelShowsItsCoinsAmount()
		{
			ShopItem offer = ScriptableObject.CreateInstance<ShopItem>();
			offer.CoinsAmount = 1500;
			var amount = new GameObject("Amount").AddComponent<Text>();
			Set(amount.gameObject.AddComponent<ShopOfferCurrencyAmount>(), "ShopItem", offer);
			FrameLoop.Step();
			Assert.Equal("1500", amount.text);
		}
	}
}
