/*
 * Exercises small menu components on their own. Each test builds bare GameObjects, fills private
 * fields through Inspector's Add and Set, and drives Unity's update cycle by hand with
 * FrameLoop.Step and FrameLoop.Run. The constructor resets the frame loop and wipes PlayerPrefs,
 * so each test starts with no saved profile. Only the credits test needs a GameData instance,
 * because the back-button action it checks lives there.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// Menu pieces that no screen job covers: the credits panel, the cinema stripes, the offer label, the pulsing glow, the daily login ship.
	public class MenuWidgetsTests
	{
		/// <summary>
		/// xUnit builds a fresh instance of the class for each test, so this reset runs before
		/// every test.
		/// </summary>
		public MenuWidgetsTests() { FrameLoop.Reset(); PlayerPrefs.DeleteAll(); }

		static GameData StartGameData()
		{
			// GameData gets empty trophy and skill assets in its private fields, and the following
			// Step lets one frame run before the instance is handed back.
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
			// The object starts inactive and is activated only after CreditsPanel is added, so the
			// panel goes through an inactive-to-active switch with its component already in place.
			credits.SetActive(false);
			credits.AddComponent<CreditsPanel>();

			credits.SetActive(true);
			FrameLoop.Step();
			// The first back press is taken by the action the open panel registered and
			// deactivates it. The second press returns false because no action is left to run.
			Assert.True(gameData.executeAndroidBackButtonAction());
			Assert.False(credits.activeSelf);
			Assert.False(gameData.executeAndroidBackButtonAction());
		}

		[Fact]
		public void DailyLoginShipWarpsInOnceThenOpensTheRewardsPanel()
		{
			Transform mesh = new GameObject("Ship").transform, glow = new GameObject("Glow").transform;
			GameObject text = new GameObject("Text"), notification = new GameObject("Badge"), panel = new GameObject("DailyRewards");
			panel.SetActive(false);
			var spinner = new GameObject("Spinner");
			var button = new GameObject("DailyLogin");
			button.SetActive(false);
			var login = Set(button.AddComponent<DailyLoginButton>(), "mesh", mesh, "glow", glow, "textObj", text, "notificationOBJ", notification,
				"ratatorObject", spinner, "ratator", spinner.AddComponent<CFX2_AutoRotate>(), "dailyRewardPanel", panel);

			button.SetActive(true);
			FrameLoop.Step();
			Assert.False(mesh.gameObject.activeSelf);
			Assert.False(text.activeSelf);
			// 120 steps let the warp-in finish. Afterwards the mesh is back at the origin at scale
			// 0.6, the text is shown and the glow is hidden.
			FrameLoop.Run(120);
			Assert.True(mesh.gameObject.activeSelf);
			Assert.False(glow.gameObject.activeSelf);
			Assert.True(text.activeSelf);
			Assert.Equal(Vector3.zero, mesh.localPosition);
			Assert.Equal(0.6f, mesh.localScale.x, 3);

			// The ship is settled by now, and a press opens the rewards panel that was inactive
			// until this point.
			login.ButtonPressed();
			Assert.True(panel.activeSelf);
		}

		[Fact]
		public void CinemaStripesSlideInOnCloseAndOutOnOpen()
		{
			var top = new GameObject("Top").AddComponent<RectTransform>();
			var bottom = new GameObject("Bottom").AddComponent<RectTransform>();
			var stripes = Add<CinemaStripes>("Stripes", "TopStripe", top, "BottonStripe", bottom);
			FrameLoop.Step();
			// Right after start the top stripe sits at y = 45. Close moves it to -45 and the
			// bottom stripe to 45 within 61 steps, and Open brings the top stripe back to 45.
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
			// The label prints CoinsAmount as plain digits, so 1500 becomes "1500" with no
			// separators.
			offer.CoinsAmount = 1500;
			var amount = new GameObject("Amount").AddComponent<Text>();
			Set(amount.gameObject.AddComponent<ShopOfferCurrencyAmount>(), "ShopItem", offer);
			FrameLoop.Step();
			Assert.Equal("1500", amount.text);
		}

		[Fact]
		public void AlphaAnimatorPulsesBetweenItsAlphasAndFadesAway()
		{
			var group = new GameObject("Glow").AddComponent<CanvasGroup>();
			var glow = group.gameObject.AddComponent<AlphaAnimator>();
			var seen = new System.Collections.Generic.List<float>();
			// Sampling alpha on each of 40 frames catches both ends of the pulse, roughly 0.1 at
			// the bottom and 0.2 at the top.
			for (int i = 0; i < 40; i++) { FrameLoop.Step(); seen.Add(group.alpha); }
			Assert.InRange(seen.Min(), 0.099f, 0.12f);
			Assert.InRange(seen.Max(), 0.18f, 0.201f);

			// After FadeIn(0.5) the test expects alpha to settle at 0 within 40 steps, which ends
			// the pulse.
			glow.FadeIn(0.5f);
			FrameLoop.Run(40);
			Assert.Equal(0f, group.alpha);
		}
	}
}
