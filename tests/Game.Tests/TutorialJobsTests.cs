using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

// The tutorials: the menu flows that highlight a button and advance on its press.
public class TutorialJobsTests
{
	/// <summary>The menu's tutorial overlay: the fade, the hint with its typewriter, the hand.</summary>
	static TutorialManager Overlay()
	{
		var hint = new GameObject("hint", typeof(RectTransform), typeof(Image));
		Add<Typewriter>("typewriter", "targetText", new GameObject("text").AddComponent<Text>()).transform.SetParent(hint.transform);
		var hand = Add<TutorialHandHandler>("hand", "uiCamera", new GameObject("ui").AddComponent<Camera>(), "handCam", new GameObject("handCam").AddComponent<Camera>(), "handRoot", new GameObject("handRoot"), "handModel", new GameObject("model"));
		return Add<TutorialManager>("TutorialManager", "TutorialHandHandler", hand, "BackgroundFade", new GameObject("fade").AddComponent<Image>(), "TutorialHint", hint.GetComponent<Image>());
	}

	[Fact]
	public void ChestTutorialHighlightsContinueAndEndsTheFadeOnItsPress()
	{
		FrameLoop.Reset();
		TutorialManager overlay = Overlay();
		var cont = new GameObject("continue", typeof(RectTransform), typeof(Button));
		Add<TutorialChestOpening>("TutorialChestOpening", "ContinueButton", cont);
		FrameLoop.Step();
		Assert.True(overlay.BackgroundFade.gameObject.activeSelf);
		Assert.True(cont.GetComponent<Canvas>().overrideSorting);

		cont.GetComponent<Button>().onClick.Invoke();
		Assert.False(overlay.BackgroundFade.gameObject.activeSelf);
	}
}
