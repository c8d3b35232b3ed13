/*
 * Guides the player through upgrading one configured skill and then starting a mission from the
 * galaxy map, as eight chained tutorial steps built in Start. Each step highlights its target,
 * places the tutorial hand and registers the button whose press runs the next step; several steps
 * lock scrolling or popup buttons meanwhile. At the end of Start the saved skill level picks the
 * entry point: a non-zero level jumps to planet selection, otherwise the token count is set to one
 * and the flow starts at the gear button. The final press flags this tutorial completed and saves.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;

public class TutorialGearUpgrade : MonoBehaviour
{
    public GameObject GearSectionButton;
	public SkillsPanelHandler GearPanelHandler;
    public GameObject GearUpgradeButton;
    public GameObject UpgradeConfirmButton;
    public GameObject ClosePopupButton;
    public GameObject PopupBgButton;
    public GameObject PlaySectionButton;
	public ChapterMapUIHandler ChapterMap;
	public GameObject CloseMissionPopupButton;
	public ScrollRect GalaxyMapScroll;
    public GameObject PlayButton;

    /// <summary>
    /// Its Id drives the level and token checks in Start, and its UpgradePrices select the price
    /// specs in step 1.
    /// </summary>
    public Skill UpgradedSkill;

    public void Start()
    {
        TutorialStep step1_ClickGear = new TutorialStep();
		TutorialStep step2_SelectUpgrade = new TutorialStep();
        TutorialStep step3_UpgradeToken = new TutorialStep();
        TutorialStep step4_ConfirmUpgrade = new TutorialStep();
        TutorialStep step5_ClosePopup = new TutorialStep();
		TutorialStep step6_ClickPlaySection = new TutorialStep();
		TutorialStep step7_SelectPlanet = new TutorialStep();
        TutorialStep step8_ClickPlay = new TutorialStep();

        TutorialManager.Instance.BackgroundFade.gameObject.SetActive(true);
        TutorialManager.Instance.FadeBackgroundIn();

        step1_ClickGear.AddOnExecuteAction( () => { step1_ClickGear.SetEndButton(
		    GearSectionButton.GetComponent<Button>(),
            () => { step2_SelectUpgrade.Execute(); 
			});

			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive( true );
			StartCoroutine( delayedHandMovement( GearSectionButton ) );

			TutorialManager.Instance.HighlightUIElement( GearSectionButton );

            // set player enough coins to upgrade first
            RaritySpecs rarity = ListConfig<RaritySpecs, RarityIds>.getSpecs(UpgradedSkill.UpgradePrices);
            // The price at level 0 is compared with the player's coins. If coins fall short the
            // full price is added, not the difference: 40 coins and a price of 100 leave the
            // player with 140.
            int price = rarity.getPriceAtLevel(0);
            int coins = GameData.Instance.getCoins();
            if (coins < price)
                GameData.Instance.addCoins(price, "Tutorial", true);

            Destroy(PopupBgButton.GetComponentInChildren<ScaleAnimOnEnable>());
		} );

		step2_SelectUpgrade.AddOnExecuteAction( () =>
        {
            SWRVE.SendEvent("tutorial.gearMenuOpen", null);

            // The skill's button is looked up from the panel at run time, and the panel's scroll
            // rect is disabled so the button stays where the hand points.
            GameObject _gameObject = GearPanelHandler.GetSkillButton(this.UpgradedSkill);
            GearPanelHandler.GetComponentInChildren<ScrollRect>().enabled = false;
            step2_SelectUpgrade.SetEndButton(
                _gameObject.GetComponentInChildren<Button>(),
			    () => { step3_UpgradeToken.Execute(); });

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();

			StartCoroutine( delayedHandMovement( _gameObject ) );

            TutorialManager.Instance.HighlightUIElement(_gameObject);
			TutorialManager.Instance.FadeBackgroundOutIn();
        } );

        step3_UpgradeToken.AddOnExecuteAction( () => 
        { step3_UpgradeToken.SetEndButton(
				GearUpgradeButton.GetComponent<Button>(),
            () => { step4_ConfirmUpgrade.Execute(); });

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            // Here the hand moves at once instead of through a coroutine.
            TutorialManager.Instance.SetTutorialHand(GearUpgradeButton);
            TutorialManager.Instance.HighlightUIElement(GearUpgradeButton);
            // Stays disabled through the confirm step; step 5 enables it again right before making
            // it the next target.
            ClosePopupButton.GetComponent<Button>().enabled = false;
        } );

        step4_ConfirmUpgrade.AddOnExecuteAction( () =>
        {
			SWRVE.SendEvent("tutorial.gearUpgrade", null);

			TutorialManager.Instance.TutorialHint.gameObject.SetActive( true );
			StartCoroutine( TutorialManager.FadeIn( TutorialManager.Instance.TutorialHint.gameObject, .5f ) );
			TutorialManager.Instance.SetHintText( Localizer.text( "UPGRADE_HEALTHPACK" ) );

			// The hint is placed relative to the confirm button, and both the upgrade popup and
			// the hint are highlighted.
			TutorialManager.Instance.SetTutorialHintRelativePosition( UpgradeConfirmButton.GetComponent<RectTransform>(), new Vector2( -.3f, -1.5f ) );
			step4_ConfirmUpgrade.SetEndButton(
                UpgradeConfirmButton.GetComponent<Button>(),
				() => { step5_ClosePopup.Execute(); });

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            TutorialManager.Instance.SetTutorialHand(UpgradeConfirmButton);
            TutorialManager.Instance.HighlightUIElement( GearPanelHandler.SkillUpgradePopup.gameObject );
            TutorialManager.Instance.HighlightUIElement( TutorialManager.Instance.TutorialHint.gameObject );
            // With the background button disabled, taps on the popup background do nothing during
            // the upgrade.
            PopupBgButton.GetComponent<Button>().enabled = false;
        } );

        step5_ClosePopup.AddOnExecuteAction( () =>  {step5_ClosePopup.SetEndButton(
                ClosePopupButton.GetComponent<Button>(),
                () => { step6_ClickPlaySection.Execute(); });

			TutorialManager.Instance.SetHintText( Localizer.text( "HEALTHPACK_UPGRADED" ) );
			
			TutorialManager.Instance.SetTutorialHand(ClosePopupButton);
			TutorialManager.Instance.HighlightUIElement(ClosePopupButton);
            ClosePopupButton.GetComponent<Button>().enabled = true;
		} );

		step6_ClickPlaySection.AddOnExecuteAction( () => {
			// Map scrolling is locked in step 6 and again in step 7, since step 7 can also be the
			// entry point.
			GalaxyMapScroll.enabled = false;
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive( true );
            step6_ClickPlaySection.SetEndButton(
				PlaySectionButton.GetComponent<Button>(),
				() => { step7_SelectPlanet.Execute(); });
			
			TutorialManager.Instance.RemoveAllUIElementsFromHightlight();

			StartCoroutine( delayedHandMovement( PlaySectionButton ) );
            
			TutorialManager.Instance.HighlightUIElement( PlaySectionButton );
			TutorialManager.Instance.FadeBackgroundOutIn();
			TutorialManager.Instance.TutorialHint.gameObject.SetActive( false );
		} );
      
        step7_SelectPlanet.AddOnExecuteAction(
            () => { 
				GalaxyMapScroll.enabled = false; 
				TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive( true );
				// The planet handler at index 3 supplies the select button for the hand, while the
				// whole planet object is highlighted.
				PlanetUIHandler planet = ChapterMap.GetPlanetHandler( 3 );
                GameObject go = planet.PlanetSelectButton.gameObject;
				step7_SelectPlanet.SetEndButton(
						go.GetComponent<Button>(),
						() => { step8_ClickPlay.Execute(); });

				TutorialManager.Instance.RemoveAllUIElementsFromHightlight();

				StartCoroutine( delayedHandMovement( go ) );

				TutorialManager.Instance.HighlightUIElement(planet.gameObject);
				TutorialManager.Instance.FadeBackgroundOutIn();
				TutorialManager.Instance.TutorialHint.gameObject.SetActive( false );
				CloseMissionPopupButton.SetActive( false );
			} );

        step8_ClickPlay.AddOnExecuteAction(
            () => {
				SWRVE.SendEvent( "tutorial.gearPlay", null );
                step8_ClickPlay.SetEndButton(
					PlayButton.GetComponent<Button>(),
					() => { SWRVE.SendEvent( "tutorial.thirdMissionStart", null );
						// Completion is flagged and saved only when the play button ends step 8.
						GameData.Instance.tutorialGearUpgradeCompleted = true;
						GameData.Instance.savePlayerData(); });

                TutorialManager.Instance.RemoveAllUIElementsFromHightlight();

				StartCoroutine( delayedHandMovement( PlayButton, 0.3f ) );

				TutorialManager.Instance.HighlightUIElement( PlayButton );
				TutorialManager.Instance.FadeBackgroundOutIn();
            } );

        string skillId = UpgradedSkill.Id;
        int skillLevel = GameData.Instance.getSkillLevel(skillId);

        // A non-zero level skips steps 1 to 6 and resumes at planet selection.
        if (skillLevel != 0)
        {
            step7_SelectPlanet.Execute();
        }
        else
        {
            int token = GameData.Instance.getTokenCount(skillId);
            // Tokens are forced to exactly one by adding 1 minus the current count: 3 tokens add
            // -2, 0 tokens add 1, and 1 token is left as is.
            if (token != 1)
            {
                GameData.Instance.addTokens(skillId, -(token - 1));
            }

            // The changed token state is reported and saved before step 1 begins.
            GameData.Instance.SendSkillStatusEvent();
            GameData.Instance.savePlayerData();
            step1_ClickGear.Execute();
        }
    }

	private IEnumerator delayedTextHint( GameObject target, Vector2 relativeOffset )
	{
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		TutorialManager.Instance.SetTutorialHintRelativePosition( target.GetComponent<RectTransform>(), relativeOffset );
	}

	/// <summary>
	/// Places the hand at end of frame, after this frame's UI changes.
	/// </summary>
	private IEnumerator delayedHandMovement( GameObject target )
	{
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		TutorialManager.Instance.SetTutorialHand( target );
	}

	/// <summary>
	/// Places the hand after a fixed delay; step 8 uses 0.3 seconds.
	/// </summary>
	private IEnumerator delayedHandMovement( GameObject target, float delay )
	{
		yield return new WaitForSeconds( delay );
		TutorialManager.Instance.SetTutorialHand( target );
	}
}
