/*
 * Runs the trophy room tutorial as a chain of TutorialSteps whose actions are built in Awake and
 * drive the shared TutorialManager. Each step shows hints, the hand and highlights, then uses
 * SetEndButton so that one click runs the next step: a background tap, then claim, TapToOpen,
 * Continue, CardsContinue, a tap on Fade, and finally the end step. StartTutorial begins the chain
 * after Awake. Most steps begin with StopAllCoroutines to cancel the delayed work of the step
 * before.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class TutorialTrophyRoom : MonoBehaviour {

	public GameObject Fade;

	[HideInInspector]
	public GameObject FirstTrophy;
	[HideInInspector]
	public GameObject ClaimReward;
	public GameObject TapToOpen, Continue, CardsContinue;
	public RectMask2D mask;
	private System.Action OnTutorialEnd;
	/// <summary>
	/// This step is a field because StartTutorial runs it; the later steps are locals captured by
	/// these closures.
	/// </summary>
	TutorialStep step0_clickAnywhere = new TutorialStep();

	public void Awake()
	{
		// Installs an empty back-button action for the tutorial's duration; the end step and
		// DeactivateTutorial pass null instead.
		AndroidBackButtonManager.Instance.SetAndroidBackButton(() => {});
		TutorialStep step1_clickClaim = new TutorialStep();
		TutorialStep step2_ClickedClaimed = new TutorialStep();
		TutorialStep step3_Continue = new TutorialStep();
		TutorialStep step_4_CardsContinue= new TutorialStep();
		TutorialStep step5_clickAnywhere = new TutorialStep();
		TutorialStep step6_tutorialEnd = new TutorialStep();

		step0_clickAnywhere.AddOnExecuteAction(
			() => 
			{
                SWRVE.SendEvent("trophyTutorial", new SWRVE.EventBuilder().AddParam("action", "start"));
				// Tapping the background fade's Button advances to the claim step.
				step0_clickAnywhere.SetEndButton(TutorialManager.Instance.BackgroundFade.GetComponent<Button>(),() => 
				{ 
					step1_clickClaim.Execute(); 
				});

				// activate elements
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
				// Waiting for the end of the frame makes the hand move to the hint after the hint
				// has been placed further down in this action.
				StartCoroutine(delayedHandMovement(TutorialManager.Instance.TutorialHint.gameObject,new Vector2(0.5f,0)));

				TutorialManager.Instance.TutorialHint.gameObject.SetActive(true);

				StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));

				//display hint text
				TutorialManager.Instance.SetHintText(Localizer.text("TROPHY_TUTORIAL_1"));
				
				TutorialManager.Instance.SetTutorialHintRelativePosition(Fade.GetComponent<RectTransform>() , new Vector2(-0.3f,-1.5f));

			}
		);

		step1_clickClaim.AddOnExecuteAction(
			() => 
			{
				// Cancels step 0's pending hand move, along with a hint FadeIn still running on
				// this component.
				StopAllCoroutines();
				// FirstTrophy gets its own sorting Canvas so it shows and takes clicks while the
				// background is darkened.
				TutorialManager.Instance.HighlightUIElement(FirstTrophy);
				step1_clickClaim.SetEndButton(ClaimReward.GetComponent<Button>(),() => { step2_ClickedClaimed.Execute(); });

				TutorialManager.Instance.SetHintText(Localizer.text("TROPHY_TUTORIAL_2"));

				//set tutorialHand positions
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
				StartCoroutine(delayedHandMovement(ClaimReward,new Vector2(0.5f,0)));
				ClaimReward.GetComponent<Button>().interactable = true;
			}
		);

		step2_ClickedClaimed.AddOnExecuteAction(
			() => 
			{
				StopAllCoroutines();
				TutorialManager.Instance.RemoveUIElementFromHightlight(FirstTrophy);
				// When no reward comes back for the bronze tier there is nothing to open, so step
				// 3 is skipped and step 4 runs at once; otherwise a click on TapToOpen leads to
				// step 3.
				if(GameData.Instance.GetRewardUnlockedByTrophies(GameData.Instance.getTrophies().BronzeTier) == null)
				{
					step_4_CardsContinue.Execute();
				}
				else 
				{
					TutorialManager.Instance.FadeBackgroundOut();
					step2_ClickedClaimed.SetEndButton(TapToOpen.GetComponentInChildren<Button>(),() => { step3_Continue.Execute(); });

					TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);
					TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
				}
			}
		);

		step3_Continue.AddOnExecuteAction(
			() => 
			{
				TutorialManager.Instance.FadeBackgroundOut();
				step3_Continue.SetEndButton(Continue.GetComponentInChildren<Button>(), () => { step_4_CardsContinue.Execute(); });

				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
				// Both helpers wait in scaled seconds: the hint comes back after 5 s plus a frame,
				// and the hand after 6 s.
				StartCoroutine(delayedHandMovement(Continue,6f,new Vector2(0.5f,0)));
				StartCoroutine(delayedHint(5,"TROPHY_TUTORIAL_3"));
			}
		);

		step_4_CardsContinue.AddOnExecuteAction(
			() => 
			{
				StopAllCoroutines();
				AndroidBackButtonManager.Instance.ClearAndroidBackButton();
				AndroidBackButtonManager.Instance.SetAndroidBackButton(() => {});
				TutorialManager.Instance.FadeBackgroundOut();
				step_4_CardsContinue.SetEndButton(CardsContinue.GetComponentInChildren<Button>(), () => { step5_clickAnywhere.Execute(); });

				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
				// Here the hint appears after 2 s plus a frame, and the hand after 3 s.
				StartCoroutine(delayedHandMovement(CardsContinue,3f,new Vector2(0.5f,0)));
				StartCoroutine(delayedHint(2,"TROPHY_TUTORIAL_4"));
			}
		);

		step5_clickAnywhere.AddOnExecuteAction(
			() => 
			{
				StopAllCoroutines();
				AndroidBackButtonManager.Instance.ClearAndroidBackButton();
				AndroidBackButtonManager.Instance.SetAndroidBackButton(() => {});
				step5_clickAnywhere.SetEndButton(Fade.GetComponentInChildren<Button>(),() => 
					{ 
						step6_tutorialEnd.Execute(); 
					}
				);

				// activate elements
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
				// Re-darkens the background, which steps 2 to 4 faded out.
				TutorialManager.Instance.FadeBackgroundIn();
				StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));

				//display hint text
				TutorialManager.Instance.SetHintText(Localizer.text("TROPHY_TUTORIAL_5"));

				TutorialManager.Instance.SetTutorialHintRelativePosition(Fade.GetComponent<RectTransform>() , new Vector2(-0.3f,-1.5f));
				StartCoroutine(delayedHandMovement(TutorialManager.Instance.TutorialHint.gameObject,new Vector2(0.5f,0)));

			}
		);
		step6_tutorialEnd.AddOnExecuteAction(
			() => 
			{
				StopAllCoroutines();
				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
				TutorialManager.Instance.FadeBackgroundOut();
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
				TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);

				// BackgroundFade is deactivated one scaled second after its fade out starts.
				StartCoroutine(delayedFadeOutActive(TutorialManager.Instance.BackgroundFade.gameObject,1f));
				// Completion is flagged and saved before the end event and the end callback.
				GameData.Instance.tutorialTrophyRoomCompleted = true;
				GameData.Instance.savePlayerData();
				StartCoroutine(refreshMask());
				AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
                SWRVE.SendEvent("trophyTutorial", new SWRVE.EventBuilder().AddParam("action", "end"));
				// OnTutorialEnd is set by StartTutorial and re-enables the trophy scroll view.
				if(OnTutorialEnd != null)
				OnTutorialEnd();

				
			}
		);
	}

	public void StartTutorial(TrophyRoomPanelHandler trophyHandler)
	{
		TutorialManager.Instance.BackgroundFade.gameObject.SetActive(true);

		TutorialManager.Instance.FadeBackgroundIn();

		// When the FinishTutorial trophy isn't ready to claim, or its progress is negative, it is
		// forced to progress 1 and made claimable so step 1 has a reward; its tile and the trophy
		// totals are then refreshed.
		SavedTrophyData trophyData = GameData.Instance.GetTrophiesData()[GameData.Instance.getTrophies().FinishTutorial.Id];
		if(!trophyData.ReadyToClaim || trophyData.Progress < 0)
		{
			trophyData.Progress = 1; 
			trophyData.ReadyToClaim = true;
			FirstTrophy.GetComponent<TrophyTileHandler>().Refresh();
			GameData.Instance.InitTrophiesAmount();

		}

		// Scrolling stays off for the whole tutorial until OnTutorialEnd turns it back on.
		trophyHandler.scrollTo.GetComponent<ScrollRect>().enabled = false;

		OnTutorialEnd = 
		() =>
		{
			trophyHandler.scrollTo.GetComponent<ScrollRect>().enabled = true;
		};
		step0_clickAnywhere.Execute();
	}

	/// <summary>
	/// Clears all highlights, waits for the frame end plus delay scaled seconds, then shows,
	/// highlights and types the hint. The hint is always placed relative to CardsContinue,
	/// whichever step calls this.
	/// </summary>
	private IEnumerator delayedHint(float delay,string hint)
	{
		TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		yield return new WaitForSeconds(delay);
		TutorialManager.Instance.TutorialHint.gameObject.SetActive(true);
				TutorialManager.Instance.HighlightUIElement(TutorialManager.Instance.TutorialHint.gameObject);
		
		StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));

		//display hint text
		TutorialManager.Instance.SetHintText(Localizer.text(hint));

				TutorialManager.Instance.SetTutorialHintRelativePosition(CardsContinue.GetComponent<RectTransform>() , new Vector2(-1f,0.5f));
	}

	private IEnumerator delayedTextHint(GameObject target , Vector2 relativeOffset)
	{
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		TutorialManager.Instance.SetTutorialHintRelativePosition(target.GetComponent<RectTransform>() , relativeOffset);
	}

	private IEnumerator delayedHandMovement(GameObject target, Vector2 offset)
	{
		// Waiting for the end of the frame lets positions set this frame apply before the hand
		// tweens to target.
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		TutorialManager.Instance.SetTutorialHand(target, offset);
	}

	private IEnumerator delayedHandMovement(GameObject target , float seconds,  Vector2 offset)
	{
		// This overload also reactivates the hand, which the calling steps hide until the delay
		// ends.
		yield return new WaitForSeconds(seconds);
		TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
		TutorialManager.Instance.SetTutorialHand(target, offset);
	}

	private IEnumerator delayedFadeOutActive(GameObject target,float seconds)
	{
		yield return new WaitForSeconds(seconds);
		target.SetActive(false);
	}

	private IEnumerator refreshMask(bool withDeactivateTutorial = false)
	{
		// Disabling the RectMask2D for a frame and then enabling it makes it re-apply clipping;
		// with withDeactivateTutorial set, this object is deactivated afterwards.
		mask.enabled = false;
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		mask.enabled = true;
        if (withDeactivateTutorial)
        {
            gameObject.SetActive(false);
        }
	}

    public void DeactivateTutorial()
    {
		// Immediate teardown: unlike step 6, it doesn't set the completion flag, save, send the
		// end event or run OnTutorialEnd.
		StopAllCoroutines();
		TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
		TutorialManager.Instance.BackgroundFade.gameObject.SetActive(false);
		TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
		TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);

        StartCoroutine(delayedFadeOutActive(TutorialManager.Instance.BackgroundFade.gameObject, 1f));
        
		AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
		StartCoroutine(refreshMask(true));
    }
}
