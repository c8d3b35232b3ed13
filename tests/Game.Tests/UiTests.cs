/*
 * Unit tests for single UI components, each built on bare GameObjects whose private fields are
 * filled through Inspector. The constructor resets FrameLoop, and xUnit runs each test on a new
 * instance, so every test starts from a clean loop. Drag builds the PointerEventData used both for
 * drags and for clicks. Rect makes a GameObject that carries a RectTransform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class UiTests
	{
		public UiTests() { FrameLoop.Reset(); }

		/// <summary>
		/// Only delta is set; the click test passes a zero delta, since a click needs no movement.
		/// </summary>
		static PointerEventData Drag(float x, float y) { return new PointerEventData(EventSystem.current) { delta = new Vector2(x, y) }; }
		static RectTransform Rect(string name) { return new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>(); }

		[Fact]
		public void DisabledButtonIsGreyedOutUntilEnabledAgain()
		{
			var icon = new GameObject("icon").AddComponent<Image>();
			icon.color = Color.red;
			var go = new GameObject("button", typeof(CanvasGroup), typeof(Button));
			var disableable = Set(go.AddComponent<DisableableButton>(), "isDisableOnStart", true, "Images", new[] { icon });
			FrameLoop.Step();
			// isDisableOnStart turns the button off on its first step: its state reads false, the
			// group fades to alpha 0.6 and the icon loses its red.
			Assert.False(disableable.GetState());
			Assert.Equal(0.6f, go.GetComponent<CanvasGroup>().alpha);
			Assert.NotEqual(Color.red, icon.color);
			// SetState(true) undoes all of this at once, with no frame step, and the icon gets its
			// own red back.
			disableable.SetState(true);
			Assert.True(go.GetComponent<Button>().enabled);
			Assert.Equal(1f, go.GetComponent<CanvasGroup>().alpha);
			Assert.Equal(Color.red, icon.color);
		}

		[Fact]
		public void TutorialEndButtonEndsTheStepOnce()
		{
			var button = new GameObject("end").AddComponent<Button>();
			int ended = 0;
			new TutorialStep().SetEndButton(button, () => ended++);
			FrameLoop.Step();
			// Two clicks still end the step only once.
			button.OnPointerClick(Drag(0, 0));
			button.OnPointerClick(Drag(0, 0));
			Assert.Equal(1, ended);
		}

		[Fact]
		public void DisplayHandlersShowTheirValues()
		{
			Sprite hc = new Sprite(), sc = new Sprite();
			var currency = Add<CurrencyDisplay>("currency", "HCSprite", hc, "SCSprite", sc,
				"AmountText", new GameObject("amount").AddComponent<Text>(), "Icon", new GameObject("icon").AddComponent<Image>());
			// The HC code picks HCSprite, and the amount is written as its plain number, 250.
			currency.SetDisplayedCurrency("HC", 250);
			Assert.Same(hc, currency.Icon.sprite);
			Assert.Equal("250", currency.AmountText.text);
			currency.SetDisplayedCurrency("SC", 7);
			Assert.Same(sc, currency.Icon.sprite);

			var header = Add<LeaderboardHeaderHandler>("header", "background", new GameObject("bg").AddComponent<Image>(), "inActiveEffect", new GameObject("fx"));
			// For an inactive header, the background takes the passed color and the inactive
			// effect shows.
			header.SetActive(false, Color.blue);
			Assert.Equal(Color.blue, header.background.color);
			Assert.True(header.inActiveEffect.activeSelf);

			var line = Add<MPMissionPlanelPlayerLineHandler>("line", "PlayerName", new GameObject("n").AddComponent<Text>(), "PlayerLevel", new GameObject("l").AddComponent<Text>(),
				"CheckmarkIcon", new GameObject("check"), "LoadingIcon", new GameObject("loading"));
			line.SetName("Ace");
			line.SetLevel(12);
			// The level is written with a "LVL. " prefix; the loading icon hides both the
			// checkmark and the level text.
			line.SetIcon(MPMissionPlanelPlayerLineHandler.EIconType.ICON_LOADING);
			Assert.Equal("Ace", line.PlayerName.text);
			Assert.Equal("LVL. 12", line.PlayerLevel.text);
			Assert.True(line.LoadingIcon.activeSelf);
			Assert.False(line.CheckmarkIcon.activeSelf || line.PlayerLevel.gameObject.activeSelf);
		}

		[Fact]
		public void MaskFadesOutThenHidesItsPanel()
		{
			var menu = new GameObject("menu");
			var mask = Add<ImageMaskAnimationHandler>("mask", "MaskImage", new GameObject("m").AddComponent<Image>(), "fadeSpeed", 0.25f, "ObjectToHide", menu, "hidetime", 0.5f);
			FrameLoop.Step();
			// The panel named in ObjectToHide is off after 31 frames.
			mask.hideMenu();
			FrameLoop.Run(31);
			Assert.False(menu.activeSelf);
			// With fadeSpeed 0.25, fill reads 0.25 from the left after 3 frames; after 3 more it
			// reaches 0 and the mask turns itself off.
			mask.FadeMaskOut();
			FrameLoop.Run(3);
			Assert.Equal(0.25f, mask.MaskImage.fillAmount);
			Assert.Equal((int)Image.OriginHorizontal.Left, mask.MaskImage.fillOrigin);
			FrameLoop.Run(3);
			Assert.False(mask.gameObject.activeSelf);
			Assert.Equal(0f, mask.MaskImage.fillAmount);
		}

		[Fact]
		public void GridCellsStretchToFillTheRect()
		{
			RectTransform rect = Rect("grid");
			rect.sizeDelta = new Vector2(400, 200);
			var grid = rect.gameObject.AddComponent<GridLayoutGroup>();
			grid.padding = new RectOffset { left = 10, right = 10 };
			grid.spacing = Vector2.one;
			Set(rect.gameObject.AddComponent<GridLayoutSizeAdjustor>(), "adjustableX", true, "columns", 4, "dynamic", true);
			FrameLoop.Step();
			// Cell width is the width less the left and right padding, split over the columns:
			// (400 − 20) / 4 = 95.
			Assert.Equal(new Vector2(95, 100), grid.cellSize);
			// Because dynamic is set, a resize is picked up on the next step: (820 − 20) / 4 =
			// 200.
			rect.sizeDelta = new Vector2(820, 200);
			FrameLoop.Step();
			Assert.Equal(200f, grid.cellSize.x);
		}

		[Fact]
		public void AutoScrollRunsDownToTheEndAndRestartsAtTheTop()
		{
			var scroll = new GameObject("credits").AddComponent<ScrollRect>();
			// At scrollSpeed 0.5, 61 frames bring the position from the top, 1, to about 0.5; 120
			// more bring it to just above 0, the end.
			Set(scroll.gameObject.AddComponent<ScrollRectAutoScroll>(), "scrollSpeed", 0.5f);
			FrameLoop.Run(61);
			Assert.InRange(scroll.verticalNormalizedPosition, 0.49f, 0.51f);
			FrameLoop.Run(120);
			Assert.True(scroll.verticalNormalizedPosition > 0f && scroll.verticalNormalizedPosition < 0.01f);
			// Turning the object off and on again restarts at the top, 1.
			scroll.gameObject.SetActive(false);
			scroll.gameObject.SetActive(true);
			Assert.Equal(1f, scroll.verticalNormalizedPosition);
		}

		[Fact]
		public void NestedScrollPassesSidewaysDragsToTheOuterList()
		{
			var outer = new GameObject("outer").AddComponent<ScrollRect>();
			outer.content = Rect("outer content");
			var inner = new GameObject("inner").AddComponent<ScrollRectExtended>();
			inner.content = Rect("inner content");
			// With horizontal scrolling blocked, a mostly sideways drag of (20, 2) goes whole to
			// the outer list's content, and the inner content stays put.
			inner.PreventHorizontalScrolling = true;
			inner.SetHorizontalScrollingSrollRectReference(outer);
			inner.OnBeginDrag(Drag(20, 2));
			inner.OnDrag(Drag(20, 2));
			inner.OnEndDrag(Drag(20, 2));
			Assert.Equal(new Vector2(20, 2), outer.content.anchoredPosition);
			Assert.Equal(Vector2.zero, inner.content.anchoredPosition);
			// A mostly vertical drag of (2, 20) stays with the inner list, which takes the full
			// delta, x included.
			inner.OnBeginDrag(Drag(2, 20));
			inner.OnDrag(Drag(2, 20));
			Assert.Equal(new Vector2(2, 20), inner.content.anchoredPosition);
		}

		[Fact]
		public void TutorialHandPointsAtTheUiItem()
		{
			Camera ui = new GameObject("ui camera").AddComponent<Camera>(), hand = new GameObject("hand camera").AddComponent<Camera>();
			// The hand camera sits 100 right of the UI camera. The button at (1, 2, 10) plus
			// handOffset up lands the hand at (101, 3, 10), rounded to three decimals before
			// comparing.
			hand.transform.position = new Vector3(100, 0, 0);
			var handRoot = new GameObject("hand", typeof(Animator));
			var handler = Add<TutorialHandHandler>("tutorial", "uiCamera", ui, "handCam", hand, "handRoot", handRoot, "handModel", new GameObject("model"), "handOffset", Vector3.up);
			RectTransform button = Rect("button");
			button.position = new Vector3(1, 2, 10);
			handler.setUIPosition(button.gameObject, false);
			Assert.True(handRoot.activeSelf);
			Vector3 p = handRoot.transform.position;
			Assert.Equal(new Vector3(101, 3, 10), new Vector3(Mathf.Round(p.x * 1000) / 1000, Mathf.Round(p.y * 1000) / 1000, Mathf.Round(p.z * 1000) / 1000));
			// playDoubleTap puts the hand's Animator in the IDLE_DOUBLE_TAP state on layer 0.
			handler.playDoubleTap();
			Assert.True(handRoot.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("IDLE_DOUBLE_TAP"));
			// Passing true hides the hand instead of moving it.
			handler.setUIPosition(button.gameObject, true);
			Assert.False(handRoot.activeSelf);
		}
	}
}
