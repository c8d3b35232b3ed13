/*
 * Drives menu widgets frame by frame and checks their tweened alpha, scale, rotation, scroll
 * position and counter text at chosen moments. Each test resets the loop, builds bare objects
 * holding only the references the widget reads, steps once before acting, and then advances mostly
 * by seconds turned into frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Menu widgets that animate through iTween on the frame loop.
public class MenuAnimationTests
{
	/// <summary>
	/// Runs the loop for ceil(s × 60) frames, so 0.1 s gives 6 frames and 0.14 s gives 9; rounding
	/// up means the wait is never shorter than asked.
	/// </summary>
	static float Seconds(float s) { FrameLoop.Run((int)Math.Ceiling(s * 60f)); return s; }

	/// <summary>
	/// The RectTransform is added before the UI component, so the widget code can read sizes and
	/// anchored positions.
	/// </summary>
	static T Ui<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		return go.AddComponent<T>();
	}

	[Fact]
	public void MenuPanelFadesInOnShowAndIsHiddenOnHide()
	{
		FrameLoop.Reset();
		var go = new GameObject("Panel");
		var group = go.AddComponent<CanvasGroup>();
		var panel = go.AddComponent<MenuPanel>();
		panel.ObjectsVisibleWithThisPanel = new List<GameObject>();
		FrameLoop.Step();

		panel.Show();
		Seconds(0.1f);
		// After 6 frames the fade is only partway, so a Show that jumped straight to 1 would fail
		// here.
		Assert.InRange(group.alpha, 0.05f, 0.95f);
		Seconds(0.3f);
		Assert.Equal(1f, group.alpha);

		// Hide takes effect at once, with no frames stepped, for both active state and alpha.
		panel.Hide();
		Assert.False(go.activeSelf);
		Assert.Equal(0f, group.alpha);
	}

	[Fact]
	public void TalkingPortraitStripesFadeInThenOutAndHide()
	{
		FrameLoop.Reset();
		var portraits = new GameObject("Portraits").AddComponent<TalkingPortraits>();
		portraits.BottomStripe = new GameObject("Bottom").AddComponent<CanvasGroup>();
		portraits.TopStripe = new GameObject("Top").AddComponent<CanvasGroup>();
		FrameLoop.Step();

		portraits.ShowTalkingHead();
		Seconds(0.6f);
		Assert.Equal(1f, portraits.TopStripe.alpha);

		// At 0.3 s the top stripe is still fully shown, so the 0.5 argument is waited out before
		// the fade starts; by 1.1 s both stripes are faded and hidden.
		portraits.HideTalkingHead(0.5f);
		Seconds(0.3f);
		Assert.Equal(1f, portraits.TopStripe.alpha);
		Seconds(0.8f);
		Assert.Equal(0f, portraits.BottomStripe.alpha);
		Assert.False(portraits.TopStripe.gameObject.activeSelf);
	}

	[Fact]
	public void NavigationDotGrowsAndLightsUpWhenActive()
	{
		FrameLoop.Reset();
		var dot = new GameObject("Dot").AddComponent<NavigationDot>();
		dot.CircleIcon = Ui<Image>("Circle");
		FrameLoop.Step();

		dot.SetActive(true);
		Seconds(0.3f);
		Assert.Equal(1f, dot.CircleIcon.color.a);
		Assert.Equal(1f, dot.transform.localScale.x);

		dot.SetActive(false);
		Seconds(0.3f);
		// An inactive dot settles at half alpha and 0.7 scale rather than vanishing.
		Assert.Equal(0.5f, dot.CircleIcon.color.a, 3);
		Assert.Equal(0.7f, dot.transform.localScale.x, 3);
	}

	[Fact]
	public void NavigationButtonJumpsAndColoursItsIconThenFadesItOut()
	{
		FrameLoop.Reset();
		var button = new GameObject("Button").AddComponent<NavigationButton>();
		button.ColoredIconImage = Ui<Image>("Icon");
		button.ColoredIconImage.color = new Color(1f, 1f, 1f, 0f);
		FrameLoop.Step();

		button.Colorize(true);
		Seconds(0.14f);
		// Nine frames in, the scale is above 1, the jump's overshoot, before it settles back to
		// exactly 1.
		Assert.True(button.transform.localScale.x > 1f);
		Seconds(0.3f);
		Assert.Equal(1f, button.transform.localScale.x, 3);
		Assert.Equal(1f, button.ColoredIconImage.color.a);
		Assert.True(button.ColoredIconImage.enabled);

		button.Colorize(false);
		Seconds(0.4f);
		Assert.False(button.ColoredIconImage.enabled);
	}

	[Fact]
	public void SelectionCircleShrinksFadesAndHidesOnDeselect()
	{
		FrameLoop.Reset();
		var circle = Ui<Image>("Circle").gameObject.AddComponent<SelectionCircle>();
		FrameLoop.Step();

		circle.Select();
		// Select sets full scale at once; only Deselect is tweened.
		Assert.Equal(Vector3.one, circle.transform.localScale);
		circle.Deselect();
		Seconds(0.5f);
		Assert.False(circle.gameObject.activeSelf);
		Assert.Equal(0f, circle.GetComponent<Image>().color.a);
		Assert.Equal(0.7f, circle.transform.localScale.x, 3);
	}

	[Fact]
	public void ScaleAnimOnEnablePopsFromItsEndScaleBackToOne()
	{
		FrameLoop.Reset();
		var pop = new GameObject("Pop").AddComponent<ScaleAnimOnEnable>();
		FrameLoop.Step();
		// One step is enough for the enable handler to set the 1.5 start scale, which then tweens
		// down to 1 within 24 frames.
		Assert.Equal(1.5f, pop.transform.localScale.x, 3);
		Seconds(0.4f);
		Assert.Equal(1f, pop.transform.localScale.x, 3);
	}

	[Fact]
	public void ButtonTweenPressesTheButtonDownAndSpringsItBack()
	{
		FrameLoop.Reset();
		var button = new GameObject("Button").AddComponent<ButtonTween>();
		button.tweenTarget = new GameObject("Target");
		FrameLoop.Step();

		button.tweenButton();
		Seconds(0.1f);
		// The press shows as a scale below 1 after 6 frames, and the spring-back restores 1 by 36
		// frames in total.
		Assert.True(button.tweenTarget.transform.localScale.x < 1f);
		Seconds(0.5f);
		Assert.Equal(1f, button.tweenTarget.transform.localScale.x, 3);
	}

	[Fact]
	public void ChestAndCurrencyModelsShowTheAskedOneAndPopItIn()
	{
		FrameLoop.Reset();
		var chests = new GameObject("Chests").AddComponent<Chests3DHandler>();
		chests.chests = new List<GameObject> { new GameObject("Wooden"), new GameObject("Golden") };
		var currency = new GameObject("Currency").AddComponent<Currency3DHandler>();
		currency.coin = new GameObject("Coin");
		currency.hc = new GameObject("Gem");
		FrameLoop.Step();

		chests.Show("Golden");
		currency.ShowCurrencyModel(GameCurrency.GEMS);
		// Only the asked model stays active; the others are turned off, and the shown one starts
		// at half scale.
		Assert.False(chests.chests[0].activeSelf);
		Assert.False(currency.coin.activeSelf);
		Assert.Equal(0.5f, chests.chests[1].transform.localScale.x, 3);
		Assert.Equal(0.5f, currency.hc.transform.localScale.x, 3);
		Seconds(0.35f);
		Assert.Equal(1f, chests.chests[1].transform.localScale.x, 3);
		Assert.Equal(1f, currency.hc.transform.localScale.x, 3);
	}

	[Fact]
	public void NotificationBadgeWobblesBackAndForth()
	{
		FrameLoop.Reset();
		var badge = new GameObject("Badge").AddComponent<NotificationHandler>();
		badge.NotificationImage = new GameObject("Image");
		FrameLoop.Step();

		Seconds(0.5f);
		// Euler angles read back in the range 0 to 360, so the swing to −10° shows as 350.
		Assert.Equal(10f, badge.NotificationImage.transform.localEulerAngles.z, 0);
		Seconds(0.5f);
		Assert.Equal(350f, badge.NotificationImage.transform.localEulerAngles.z, 0);
		Assert.True(badge.NotificationImage.activeSelf);
	}

	[Fact]
	public void NotificationCounterShowsHowManyNotificationsAreScrolledOffToTheRight()
	{
		FrameLoop.Reset();
		var counter = new GameObject("Counter").AddComponent<NotificationCounter>();
		counter.Viewport = Ui<RectTransform>("Viewport");
		counter.Viewport.sizeDelta = new Vector2(500f, 300f);
		counter.ScrollContent = Ui<RectTransform>("Content");
		var offScreen = new GameObject("Far").AddComponent<NotificationHandler>();
		offScreen.NotificationImage = new GameObject("Image");
		offScreen.transform.SetParent(counter.ScrollContent);
		// At x 900 the item lies past the right edge of the 500-wide viewport, so it is counted on
		// the right, giving "1", while the left counter is scaled to zero.
		offScreen.transform.localPosition = new Vector3(900f, 0f, 0f);
		counter.Notifications = new[] { offScreen };
		counter.ShopTiles = new RectTransform[0];
		counter.LeftCounter = new GameObject("Left");
		counter.RightCounter = new GameObject("Right");
		counter.LeftCounterText = Ui<Text>("LeftText");
		counter.RightCounterText = Ui<Text>("RightText");
		FrameLoop.Step();

		Seconds(0.5f);
		Assert.Equal("1", counter.RightCounterText.text);
		Assert.Equal(Vector3.one, counter.RightCounter.transform.localScale);
		Assert.Equal(Vector3.zero, counter.LeftCounter.transform.localScale);
	}

	[Fact]
	public void ScrollViewNotificationRaisesTheArrowOfTheSideItIsScrolledTo()
	{
		FrameLoop.Reset();
		var view = Ui<RectTransform>("ScrollView");
		view.sizeDelta = new Vector2(600f, 200f);
		var content = Ui<RectTransform>("Content");
		content.SetParent(view);
		var go = new GameObject("Notification");
		go.AddComponent<RectTransform>();
		var notification = go.AddComponent<ScrollViewNotification>();
		notification.ScrollViewContent = content;
		notification.LeftArrow = new GameObject("Left");
		notification.RightArrow = new GameObject("Right");
		FrameLoop.Step();

		// Shifting the content 200 units left should, after 66 frames, leave the left arrow at
		// full height and the right one flat.
		content.localPosition = new Vector3(-200f, 0f, 0f);
		Seconds(1.1f);
		Assert.Equal(1f, notification.LeftArrow.transform.localScale.y, 3);
		Assert.Equal(0f, notification.RightArrow.transform.localScale.y);
	}

	[Fact]
	public void ScrollToObjectScrollsTheViewToTheItemThenReports()
	{
		FrameLoop.Reset();
		var scroll = Ui<ScrollRect>("ShopScrollView");
		((RectTransform)scroll.transform).sizeDelta = new Vector2(400f, 100f);
		scroll.content = Ui<RectTransform>("Content");
		scroll.content.sizeDelta = new Vector2(1400f, 100f);
		var handler = scroll.gameObject.AddComponent<ScrollToObjectHandler>();
		var item = Ui<RectTransform>("Item");
		item.anchoredPosition = new Vector2(700f, 0f);
		bool done = false;
		handler.onCompleteScrolling = () => done = true;
		FrameLoop.Step();

		handler.ScrollHorizontally(item);
		Seconds(0.6f);
		// With 1400-wide content in a 400-wide view there are 1000 units of travel, and the scroll
		// ends halfway along them before the completion callback has run.
		Assert.Equal(0.5f, scroll.horizontalNormalizedPosition, 3);
		Assert.True(done);
	}

	[Fact]
	public void CountDownShrinksItsTextInThenFadesItOut()
	{
		FrameLoop.Reset();
		var countDown = new GameObject("CountDown").AddComponent<FullScreenCountDownHandler>();
		countDown.CanvasGroupForAlphaAndScaleChange = new GameObject("Group").AddComponent<CanvasGroup>();
		countDown.TextElement = Ui<Text>("Text");
		countDown.TextElementOutline = Ui<Text>("Outline");
		FrameLoop.Step();

		countDown.AnimateCounter("3");
		Assert.Equal("3", countDown.TextElement.text);
		Seconds(0.55f);
		// After 33 frames the text has shrunk in to scale 1, and after 33 more the group has faded
		// to zero alpha.
		Assert.Equal(1f, countDown.CanvasGroupForAlphaAndScaleChange.transform.localScale.x, 3);
		Seconds(0.55f);
		Assert.Equal(0f, countDown.CanvasGroupForAlphaAndScaleChange.alpha, 3);
	}

	[Fact]
	public void CoinCounterCountsDownToWhatIsLeftAfterSpending()
	{
		FrameLoop.Reset();
		GameData gameData = SignInTests.StartGameData();
		gameData.addCoins(500, "Test");
		var counter = new GameObject("Coins").AddComponent<CurrencyDisplayHandler>();
		counter.CurrencyText = new GameObject("Text").AddComponent<Text>();
		counter.CurrencySpentParticles = new GameObject("Spent").AddComponent<ParticleSystem>();
		FrameLoop.Step();
		int before = gameData.getCoins();
		Assert.Equal(before.ToString(), counter.CurrencyText.text);

		// Spending from the 500 added coins: 30 frames later the text is strictly between the old
		// and new totals, so the counter steps down over time, and after 65 frames it reads
		// exactly 200 fewer.
		gameData.spendCoins(200);
		FrameLoop.Run(30);
		int shown = int.Parse(counter.CurrencyText.text);
		Assert.InRange(shown, before - 199, before - 1);
		FrameLoop.Run(35);
		Assert.Equal((before - 200).ToString(), counter.CurrencyText.text);
	}
}
