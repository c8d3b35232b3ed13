/*
 * Walks a new player through claiming a free chest and finishing the tutorial as a chain of seven
 * steps built in Start. Each step's execute action highlights a UI target, moves the tutorial hand
 * and registers the button or popup callback that runs the next step, sometimes after a coroutine
 * delay. Two private events carry analytics sends; Start subscribes them and OnDisable removes
 * them. The last step marks the tutorial completed, saves player data and re-enables the internet
 * check.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TutorialDailyReward : MonoBehaviour
{
	public GameObject StoreNavigationButton;
	public GameObject FreeChestButton;
	public GameObject TapToOpenButton;
	public GameObject PlayNavigationButton;
	public GameObject ContinueButton;
    public Button ClosePopupFadeButton;
    public PopupHandler PopupHandler;
    public ScrollToObjectHandler ScrollHandler;
    public RectTransform FreeChestsTile;

	/// <summary>
	/// Only step 1 is a field; the other steps are locals captured by the lambdas that chain them.
	/// </summary>
	private TutorialStep step1_clickStore;
	/// <summary>
	/// Raised from step 4 and step 7, with a null check, because Start's += is the only
	/// subscription.
	/// </summary>
	private event System.Action tutorialEventRewardChest;
	private event System.Action tutorialEventFinish;

	protected virtual void Start()
	{
		// step 1
		step1_clickStore = new TutorialStep();
		// step 2
		TutorialStep step2_tapFreeChestTile = new TutorialStep();
		// step 3
		TutorialStep step3_tapOpenChest = new TutorialStep();
		// step 4
		TutorialStep step4_waitForAnimation = new TutorialStep();
		// step 5
		TutorialStep step5_pressContinue = new TutorialStep();
		// step 6
		TutorialStep step6_popupPersonalDataProtection = new TutorialStep();
		// step 7
		TutorialStep step7_popupDailyRewardsPushes = new TutorialStep();

		tutorialEventRewardChest    += SendEventTutorialRewardChest;
		tutorialEventFinish         += SendEventTutorialFinish;

		// Step 1
		step1_clickStore.AddOnExecuteAction(
			() =>
			{
				step1_clickStore.SetEndButton(
					StoreNavigationButton.GetComponent<Button>(),
					() =>
					{
						// Players who already own a free chest skip steps 2 to 4: the hand and
						// hint are hidden and the flow jumps to step 5. With zero chests the flow
						// goes through the store tile.
						if(GameData.Instance.GetTotalFreeChests() > 0)
						{
							TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive( false );
							TutorialManager.Instance.TutorialHint.gameObject.SetActive( false );
							step5_pressContinue.Execute();
						}
						else
						{
							step2_tapFreeChestTile.Execute();
						}
					} );

                TutorialManager.Instance.TutorialHint.gameObject.SetActive(true);
                TutorialManager.Instance.SetPortraitSide(TutorialManager.ETutorialHintPortraitSide.HINT_PORTRAIT_SIDE_RIGHT);
                StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, .5f));
                // Hint placement waits until end of frame through delayedTextHint, after the hint
                // has been activated.
                StartCoroutine(delayedTextHint(StoreNavigationButton, new Vector2(.6f, -1.8f)));
                
				TutorialManager.Instance.SetHintText( Localizer.text( "CLAIM_YOUR_REWARD" ) );

				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive( true );

				StartCoroutine( delayedHandMovement( StoreNavigationButton ) );

				TutorialManager.Instance.HighlightUIElement(StoreNavigationButton);
			} );

		// Step 2 
		step2_tapFreeChestTile.AddOnExecuteAction(
			() =>
			{
                step2_tapFreeChestTile.SetEndButton(
                    FreeChestButton.GetComponent<Button>(),
                    () =>
                    {
                        TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
                        TutorialManager.Instance.FadeBackgroundOut();
                        TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
                        step3_tapOpenChest.Execute();
                    } );
                TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
                TutorialManager.Instance.HighlightUIElement(FreeChestButton);
				TutorialManager.Instance.TutorialHint.gameObject.SetActive( false );
				// The tile is scrolled into view and then scrolling is disabled so it stays under
				// the hand; step 5 turns scrolling back on, which is harmless on the path that
				// skipped this step.
				ScrollHandler.ScrollHorizontally( FreeChestsTile );
				ScrollHandler.GetComponent<ScrollRect>().enabled = false;
				StartCoroutine( delayedHandMovement( FreeChestButton, 1f ) );
			} );
		
		// Step 3
		step3_tapOpenChest.AddOnExecuteAction(
			() =>
			{
				// Tapping to open does not end the flow at once: step 4 starts 4 seconds later
				// through delayedTutorialStep.
				step3_tapOpenChest.SetEndButton(
					TapToOpenButton.GetComponent<Button>(),
					() => { StartCoroutine( delayedTutorialStep( step4_waitForAnimation, 4f ) ); } );
                // Disabled so the chest popup cannot be closed through this button while the
                // reward steps run.
                ClosePopupFadeButton.enabled = false;
                TutorialManager.Instance.HighlightUIElement( TapToOpenButton );
			} );

		// Step 4
		step4_waitForAnimation.AddOnExecuteAction(
			() =>
			{
				if(tutorialEventRewardChest != null)
				tutorialEventRewardChest();

				step4_waitForAnimation.SetEndButton(
					ContinueButton.GetComponent<Button>(),
				() => { step5_pressContinue.Execute();
					        TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive( false ); } );

				TutorialManager.Instance.FadeBackgroundIn();
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive( true );

				TutorialManager.Instance.HighlightUIElement( ContinueButton );

				StartCoroutine( delayedHandMovement( ContinueButton ) );
			} );

		// Step 5
		step5_pressContinue.AddOnExecuteAction(
			() =>
			{
				ScrollHandler.GetComponent<ScrollRect>().enabled = true;

				// The popup gets two callbacks: the first leads to step 6, which registers push
				// notifications and then runs step 7; the second goes straight to step 7. Both
				// paths end at step 7, each after a 0.05 second delay.
				PopupHandler.ShowPopupBasedOnLocalisationIDs("PERSONAL_DATA_PROTECTION", "SWRVE_POP_UP_RODO_NEW", "DailyRewardsNotificationsPopup", "OK", "NO",
                    string.Empty, string.Empty, true, false, false,
					() =>{
						StartCoroutine(delayedTutorialStep(step6_popupPersonalDataProtection, 0.05f));
					},
					() =>{
							StartCoroutine(delayedTutorialStep(step7_popupDailyRewardsPushes, 0.05f));
					},
					null);
			} );

        // Step 6
        step6_popupPersonalDataProtection.AddOnExecuteAction(
            () => {

                PushNotificationsManager.Instance.Register();
                // Written to player data by the completion save in step 7.
                GameData.Instance.allowedNotifications = true;

                StartCoroutine(delayedTutorialStep(step7_popupDailyRewardsPushes, 0.05f));
            });

        // Step 7
        step7_popupDailyRewardsPushes.AddOnExecuteAction(
            () =>
            {
                step7_popupDailyRewardsPushes.SetEndButton(PlayNavigationButton.GetComponent<Button>(),
                    () => { TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
                        TutorialManager.Instance.BackgroundFade.gameObject.SetActive(false);
                        TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
                        // Completion order: trophy completed, tutorial flag set and player data
                        // saved before the finish analytics are sent.
                        Trophy trophy = GameData.Instance.getTrophies().FinishTutorial;
                        TrophiesManager.SetTrophyProgressToCompleted(trophy);
                        GameData.Instance.completeTutorial();
                        GameData.Instance.savePlayerData();
                        if (tutorialEventFinish != null)
                            tutorialEventFinish();
                        FindObjectOfType<CheckInternetConnection>().enabled = true;
                    });

                this.PopupHandler.BackgroundImage.enabled = true;
                TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
                TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
                StartCoroutine(delayedHandMovement(PlayNavigationButton));
                TutorialManager.Instance.HighlightUIElement(PlayNavigationButton);
            });

        // The fade is activated and faded in before step 1 runs, so step 1 starts over a dimmed
        // background.
        TutorialManager.Instance.BackgroundFade.gameObject.SetActive( true );
		TutorialManager.Instance.FadeBackgroundIn();

		step1_clickStore.Execute();
	}

    /// <summary>
    /// Start runs once per component, so re-enabling this component does not subscribe the handlers
    /// again.
    /// </summary>
    private void OnDisable()
    {
        tutorialEventRewardChest -= SendEventTutorialRewardChest;
        tutorialEventFinish -= SendEventTutorialFinish;
    }

	/// <summary>
	/// Waits the given seconds before pointing the hand; the other overload waits only until end of
	/// frame.
	/// </summary>
	private IEnumerator delayedHandMovement( GameObject target, float seconds )
	{
		yield return new WaitForSeconds( seconds );
		TutorialManager.Instance.SetTutorialHand( target );
	}

	/// <summary>
	/// Waiting until end of frame places the hand after this frame's UI changes.
	/// </summary>
	private IEnumerator delayedHandMovement( GameObject target )
	{
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		TutorialManager.Instance.SetTutorialHand( target );
	}

	/// <summary>
	/// Used for the 4 second chest wait and the 0.05 second popup transitions.
	/// </summary>
	private IEnumerator delayedTutorialStep( TutorialStep step, float delay )
	{
		yield return new WaitForSeconds( delay );
		step.Execute();
	}

	private void SendEventTutorialRewardChest()
	{
		SWRVE.SendEvent("tutorial.openRewardChest", null);
		SWRVE.SendUserAttributes(false);
	}

	/// <summary>
	/// Finish analytics go out as an event with user attributes plus a separate tutorial-completion
	/// tracking event.
	/// </summary>
	private void SendEventTutorialFinish()
	{
		SWRVE.SendEvent("tutorial.finish", null);
		SWRVE.SendUserAttributes(false);

		VGAppsFlyer.AppsFlyerIntegration.TrackEvent("af_tutorial_completion", null);
	}

    private IEnumerator delayedTextHint(GameObject target, Vector2 relativeOffset)
    {
        yield return CoroutineUtils.General.WaitForEndOfFrame;
        TutorialManager.Instance.SetTutorialHintRelativePosition(target.GetComponent<RectTransform>(), relativeOffset);
    }

}
