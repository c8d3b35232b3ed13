/*
 * Shared helper for in-game tutorials, reached through the lazily cached Instance. It darkens the
 * screen with a black BackgroundFade tweened by iTween, and it lifts chosen UI elements onto their
 * own override-sorted Canvas and GraphicRaycaster, recording them so they can be stripped again.
 * It also places the hint bubble and tutorial hand, writes hint text through a Typewriter and
 * mirrors the robot portrait between sides. Its static CanvasGroup fade coroutines must be run by
 * a calling MonoBehaviour.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour
{
	public TutorialHandHandler TutorialHandHandler;
	public UnityEngine.UI.Image BackgroundFade, TutorialHint, UpperHintArrow, LowerHintArrow, LeftHintArrow, RightHintArrow;
	public UnityEngine.UI.Text TextHint;
	public GameObject RobotFrameRoot, RobotImage;

	private float DefaultHintTextLeftValue, DefaultRobotFrameX, DefaultRobotImageScaleX;
	private Typewriter typewriter;
	private List<GameObject> highlightedGameObjects;

	public enum ETutorialHintPortraitSide
	{
		HINT_PORTRAIT_SIDE_LEFT,
		HINT_PORTRAIT_SIDE_RIGHT
	};

	private static TutorialManager _instance;

	public static TutorialManager Instance
	{
		get 
		{
			if( _instance == null )
			{
				// The scene is searched only while nothing is cached; FindObjectOfType gives null
				// when no TutorialManager exists.
				_instance = UnityEngine.Object.FindObjectOfType<TutorialManager>();
			}
			return _instance;
		}

	}

	protected virtual void Awake()
	{
		highlightedGameObjects = new List<GameObject>();
		typewriter = TutorialHint.GetComponentInChildren<Typewriter>();
		// Defaults are captured only when all three references are set; SetPortraitSide checks the
		// same condition before using them.
		if (TextHint != null && RobotFrameRoot != null && RobotImage != null)
		{
			DefaultHintTextLeftValue = TextHint.GetComponent<RectTransform>().anchoredPosition.x;
			DefaultRobotFrameX = RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition.x;
			DefaultRobotImageScaleX = RobotImage.GetComponent<RectTransform>().localScale.x;
		}
	}

	public void SetTutorialHand(GameObject TargetUIElement)
	{
		TutorialHandHandler.TweenUIPosition(TargetUIElement, Vector2.zero);
	}

	public void SetTutorialHand(GameObject TargetUIElement, Vector2 relativeOffset)
	{
		TutorialHandHandler.TweenUIPosition(TargetUIElement, relativeOffset);
	}

	public void HighlightUIElement(GameObject TargetUIElement)
	{
		Canvas tutorialCanvas = TargetUIElement.AddComponent<Canvas>();
		if(tutorialCanvas != null)
		{
			tutorialCanvas = TargetUIElement.GetComponent<Canvas>();
		}
		if(tutorialCanvas != null)
		{
			// overrideSorting lets this nested Canvas sort on the IngameTutorial layer instead of
			// inheriting its parent canvas's order.
			tutorialCanvas.overrideSorting = true;
			tutorialCanvas.sortingLayerID = SortingLayer.NameToID("IngameTutorial");
			// A nested Canvas needs its own GraphicRaycaster for its graphics to keep receiving
			// clicks.
			TargetUIElement.AddComponent<GraphicRaycaster>();

			highlightedGameObjects.Add(TargetUIElement);
		}
	}

	public void RemoveUIElementFromHightlight(GameObject TargetUIElement)
	{
		// The raycaster goes before the Canvas because GraphicRaycaster requires a Canvas on the
		// same object. These components are stripped whether or not HighlightUIElement added them.
		GraphicRaycaster raycaster = TargetUIElement.GetComponent<GraphicRaycaster>();
		if(raycaster)
		{
			Destroy(raycaster);
		}

		Canvas canvas = TargetUIElement.GetComponent<Canvas>();
		if(canvas)
		{
			Destroy(canvas);
		}

		highlightedGameObjects.Remove(TargetUIElement);
		
		// Marks the element's layout dirty so layout groups recompute once its Canvas is gone.
		LayoutRebuilder.MarkLayoutForRebuild(TargetUIElement.GetComponent<RectTransform>());


	}

	public void RemoveAllUIElementsFromHightlight()
	{
		// Each call removes one list entry, so the loop ends even when an element was added more
		// than once.
		while(highlightedGameObjects.Count>0)
		{
			RemoveUIElementFromHightlight(highlightedGameObjects[0]);
		}
	}

	private float maxFadeValue = 0.7f;
	private float minFadeValue =  0f;
	private float animLength = 2f;

	/// <summary>
	/// Last alpha written by updateBackgroundFade; each new tween starts from it, so one fade
	/// interrupting another doesn't jump.
	/// </summary>
	private float currentFadeValue = 0;
	public void FadeBackgroundIn()
	{
		// Stops any running tween on this object so that two value tweens don't write
		// BackgroundFade at the same time.
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject,iTween.Hash("from", currentFadeValue,
			"to", maxFadeValue,
			"time", animLength,
			"easeType", iTween.EaseType.easeOutCubic,
			"onupdate", "updateBackgroundFade"
			)
		);
	}

	/// <summary>
	/// Fades to 0, then iTween calls FadeBackgroundIn by name on completion, bringing the alpha
	/// back up to 0.7 over another 2 seconds.
	/// </summary>
	public void FadeBackgroundOutIn()
	{
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject,iTween.Hash("from", currentFadeValue,
			"to", minFadeValue,
			"time", animLength,
			"easeType", iTween.EaseType.easeOutCubic,
			"onupdate", "updateBackgroundFade",
			"oncomplete", "FadeBackgroundIn"
		     					)
		);
	}

	public void FadeBackgroundOut()
	{
		iTween.Stop(gameObject);
		iTween.ValueTo(gameObject,iTween.Hash("from", currentFadeValue,
			"to", minFadeValue,
			"time", animLength,
			"easeType", iTween.EaseType.easeOutCubic,
			"onupdate", "updateBackgroundFade"
			)
		);
	}

	/// <summary>
	/// iTween's onupdate target: receives each tweened value and applies it as the alpha of a black
	/// colour.
	/// </summary>
	private void updateBackgroundFade(float value)
	{
		BackgroundFade.color = new Color(0,0,0,value);
		currentFadeValue = value;
	}

	public void SetHintText(string text)
	{
		typewriter.setText(text);
	}

	private ETutorialHintPortraitSide CurrentPortraitSide;
	public void SetPortraitSide(ETutorialHintPortraitSide Side)
	{
		if (TextHint != null && RobotFrameRoot != null && RobotImage != null)
		{
			CurrentPortraitSide  = Side;
			// The right side mirrors the left-side defaults by negating x: a frame x of 200
			// becomes -200, and an image x scale of 1 becomes -1, which flips the robot
			// horizontally.
			switch(Side)
			{
			case ETutorialHintPortraitSide.HINT_PORTRAIT_SIDE_LEFT:
				TextHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultHintTextLeftValue,TextHint.GetComponent<RectTransform>().anchoredPosition.y);
				RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultRobotFrameX, RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition.y );
				RobotImage.GetComponent<RectTransform>().localScale = new Vector3(DefaultRobotImageScaleX, RobotImage.GetComponent<RectTransform>().localScale.y, RobotImage.GetComponent<RectTransform>().localScale.z);					
				break;
			case ETutorialHintPortraitSide.HINT_PORTRAIT_SIDE_RIGHT:
				TextHint.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultHintTextLeftValue*-1f, TextHint.GetComponent<RectTransform>().anchoredPosition.y);
				RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(DefaultRobotFrameX*-1f, RobotFrameRoot.GetComponent<RectTransform>().anchoredPosition.y );
				RobotImage.GetComponent<RectTransform>().localScale = new Vector3(DefaultRobotImageScaleX*-1f, RobotImage.GetComponent<RectTransform>().localScale.y, RobotImage.GetComponent<RectTransform>().localScale.z);					
				break;
			}
		}
	}

	/// <summary>
	/// relativeOffset is in multiples of the hint's own size and is applied around the target's
	/// rect centre in the target's local space: a 400×100 hint with offset (-0.3, -1.5) shifts by
	/// (-120, -150).
	/// </summary>
	public void SetTutorialHintRelativePosition(RectTransform targetObject, Vector2 relativeOffset)
	{
		Vector2 worldSpaceRectDimensions = TutorialHint.rectTransform.rect.size;
		Vector3 relativeShift = new Vector3(worldSpaceRectDimensions.x*relativeOffset.x , worldSpaceRectDimensions.y*relativeOffset.y , 0);
		Vector3 localTargetOffset = targetObject.rect.center;
		Vector3 finalPosition = targetObject.TransformPoint(localTargetOffset + relativeShift);
		Vector3 screenSpacePosition = CameraMain.main.WorldToViewportPoint(finalPosition);
		Vector3 worldSpacePosition = CameraMain.main.ViewportToWorldPoint(screenSpacePosition);
		TutorialHint.transform.position = worldSpacePosition;
	}

	public Action onFadeClicked;
	public void fadeClicked()
	{
		if (onFadeClicked != null)
			onFadeClicked();
	}

	/// <summary>
	/// Requires a CanvasGroup on target. It uses scaled Time.time and ends once Lerp clamps to
	/// exactly 1, which happens when the elapsed time reaches time; with time 0.5, alpha is 0.5
	/// after 0.25 s. Being static, it runs on whichever MonoBehaviour starts it.
	/// </summary>
	public static IEnumerator FadeIn(GameObject target, float time)
	{
		var canvasGroup = target.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0.0f;
		float timestamp = Time.time;
		while( canvasGroup.alpha != 1f )
		{
			canvasGroup.alpha  = Mathf.Lerp(0, 1, (Time.time-timestamp)/time);
			yield return null;
		}
	}

	/// <summary>
	/// Waits delay scaled seconds, fades the CanvasGroup from 1 to 0 the same way FadeIn fades up,
	/// then deactivates target.
	/// </summary>
	public static IEnumerator DelayedFadeOut(GameObject target, float time, float delay)
	{
		yield return new WaitForSeconds(delay);
		var canvasGroup = target.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 1.0f;
		float timestamp = Time.time;
		while( canvasGroup.alpha != 0 )
		{
			canvasGroup.alpha  = Mathf.Lerp(1,0, (Time.time-timestamp)/time);
			yield return null;
		}
		target.SetActive(false);
	}

}
