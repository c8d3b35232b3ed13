/*
 * Runs a two-step chest tutorial: Start shows the background fade and sends analytics, step 1
 * highlights the continue button and chains into step 2 through that button, and step 2 hides the
 * fade.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialChestOpening : MonoBehaviour
{
	public GameObject ContinueButton;

	private static Action actionManager;

	protected virtual void Start ()
	{
		TutorialStep step1_clickContinue = new TutorialStep();
		TutorialStep step2_selectCard = new TutorialStep();

		TutorialManager.Instance.BackgroundFade.gameObject.SetActive( true );
		SWRVE.SendEvent( "tutorial.chestLottery", null );
		SWRVE.SendUserAttributes( false );

		// Step 1
		step1_clickContinue.AddOnExecuteAction( () => { step1_clickContinue.SetEndButton(
				ContinueButton.GetComponent<Button>(),
				() => { step2_selectCard.Execute(); });
				TutorialManager.Instance.HighlightUIElement( ContinueButton ); } );

		// Step 2 
		step2_selectCard.AddOnExecuteAction( () => {
			TutorialManager.Instance.BackgroundFade.gameObject.SetActive( false );
		} );

		// Runs last, so both steps are already wired before the chain starts.
		step1_clickContinue.Execute();
	}
}
