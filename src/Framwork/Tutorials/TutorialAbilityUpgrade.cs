/*
 * Runs a seven-step guided tutorial for upgrading a skill and starting the next mission. Start
 * builds the steps; each registers an action that highlights a target, moves the tutorial hand
 * there and sets an end button whose click executes the following step. If the skill already has a
 * level, the flow resumes at planet selection. Otherwise, the player's tokens for the skill are
 * set to exactly one and the setup is saved before the first step. The final click marks the
 * tutorial completed and saves.
 */
using System.Collections;
using UnityEngine;

public class TutorialAbilityUpgrade : MonoBehaviour
{
    public GameObject SkillsSectionButton;
    public SkillsPanelHandler SkillsPanelHandler;
    public GameObject AbilityUpgradeButton;
    public GameObject UpgradeConfirmButton;
    public GameObject ClosePopupButton;
    public GameObject PopupBgButton;
    public GameObject PlaySectionButton;
    public ChapterMapUIHandler ChapterMap;
    public GameObject CloseMissionPopupButton;
    public UnityEngine.UI.ScrollRect GalaxyMapScroll;
    public GameObject PlayButton;
    public Skill UpgradedSkill;
    
    public void Start()
    {
        // All steps are created up front so each action can refer to the next step in its
        // end-button callback.
        TutorialStep step1_ClickSkills = new TutorialStep();
        TutorialStep step2_UpgradeToken = new TutorialStep();
        TutorialStep step3_ConfirmUpgrade = new TutorialStep();
        TutorialStep step4_ClosePopup = new TutorialStep();
        TutorialStep step5_ClickPlaySection = new TutorialStep();
        TutorialStep step6_SelectPlanet = new TutorialStep();
        TutorialStep step7_ClickPlay = new TutorialStep();

        TutorialManager.Instance.BackgroundFade.gameObject.SetActive(true);
        TutorialManager.Instance.FadeBackgroundIn();

        step1_ClickSkills.AddOnExecuteAction(() =>
        {
            // Each step wires its end button only when it executes, pointing it at the next step.
            step1_ClickSkills.SetEndButton(SkillsSectionButton.GetComponent<UnityEngine.UI.Button>(), ()=> step2_UpgradeToken.Execute());
            TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);

            StartCoroutine(delayedHandMovement(SkillsSectionButton));
            TutorialManager.Instance.HighlightUIElement(SkillsSectionButton);
            
            var unlockPrice = ListConfig<RaritySpecs,RarityIds>.getSpecs(UpgradedSkill.UpgradePrices);
            var upgradePrice =  unlockPrice.getPriceAtLevel(0);

            // If the player cannot afford the level 0 upgrade price, the full price is granted
            // rather than the shortfall: a price of 100 with 40 coins adds 100, leaving 140.
            var playerCoins = GameData.Instance.getCoins();
            if (playerCoins < upgradePrice)
            {
                GameData.Instance.addCoins(upgradePrice, "Tutorial", true);
            }
            
            // Destroys the scale animation component on the popup background rather than disabling
            // it, so the component is gone for the rest of that object's lifetime.
            Destroy(PopupBgButton.GetComponentInChildren<ScaleAnimOnEnable>());
        });

        step2_UpgradeToken.AddOnExecuteAction(() =>
        {
            // Skills list scrolling is turned off so the highlighted upgrade button stays where
            // the hand points.
            SkillsPanelHandler.GetComponentInChildren<UnityEngine.UI.ScrollRect>().enabled = false;
            SWRVE.SendEvent("tutorial.skillMenuOpen");
            
            TutorialManager.Instance.FadeBackgroundOutIn();
            step2_UpgradeToken.SetEndButton(AbilityUpgradeButton.GetComponent<UnityEngine.UI.Button>(), () =>  step3_ConfirmUpgrade.Execute());
                                
            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();

            TutorialManager.Instance.SetTutorialHand(AbilityUpgradeButton);
            TutorialManager.Instance.HighlightUIElement(AbilityUpgradeButton);

            // Disables the popup's close button so the player cannot leave before confirming; step
            // 4 turns it back on.
            ClosePopupButton.GetComponent<UnityEngine.UI.Button>().enabled = false;

        });

        step3_ConfirmUpgrade.AddOnExecuteAction(() =>
        {
            
            SWRVE.SendEvent("tutorial.skillUpgrade");
            TutorialManager.Instance.TutorialHint.gameObject.SetActive(true);
            StartCoroutine(TutorialManager.FadeIn(TutorialManager.Instance.TutorialHint.gameObject, 0.5f));
            TutorialManager.Instance.SetHintText(Localizer.text("UPGRADE_HEALTH"));
            TutorialManager.Instance.SetTutorialHintRelativePosition(UpgradeConfirmButton.GetComponent<RectTransform>(), new Vector2(-0.3f, -1.5f));
            
             step3_ConfirmUpgrade.SetEndButton(UpgradeConfirmButton.GetComponent<UnityEngine.UI.Button>(), () => step4_ClosePopup.Execute());

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            TutorialManager.Instance.HighlightUIElement(SkillsPanelHandler.SkillUpgradePopup.gameObject);
            TutorialManager.Instance.SetTutorialHand(UpgradeConfirmButton);
            TutorialManager.Instance.HighlightUIElement(TutorialManager.Instance.TutorialHint.gameObject);

            // Disabling the background button keeps taps outside the popup from closing it during
            // this step.
            PopupBgButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
        });

        step4_ClosePopup.AddOnExecuteAction(() =>
        {
            step4_ClosePopup.SetEndButton(ClosePopupButton.GetComponent<UnityEngine.UI.Button>(), () => step5_ClickPlaySection.Execute());
            
            TutorialManager.Instance.SetHintText(Localizer.text("HEALTH_UPGRADED"));
            
            TutorialManager.Instance.SetTutorialHand(ClosePopupButton);
            TutorialManager.Instance.HighlightUIElement(ClosePopupButton);

            ClosePopupButton.GetComponent<UnityEngine.UI.Button>().enabled = true;
        });

        step5_ClickPlaySection.AddOnExecuteAction(() =>
        {
            // The galaxy map scroll is locked in steps 5 and 6 so the highlighted targets do not
            // move.
            GalaxyMapScroll.enabled = false;
            TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
            step5_ClickPlaySection.SetEndButton(PlaySectionButton.GetComponent<UnityEngine.UI.Button>(), () => step6_SelectPlanet.Execute());
            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();

            StartCoroutine(delayedHandMovement(PlaySectionButton));
            TutorialManager.Instance.HighlightUIElement(PlaySectionButton);

            TutorialManager.Instance.FadeBackgroundOutIn();
            TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);
        });

        step6_SelectPlanet.AddOnExecuteAction(() =>
        {
            GalaxyMapScroll.enabled = false;
            TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
            // The planet at index 2 of the chapter map is the one the player must select.
            PlanetUIHandler planetHandler = ChapterMap.GetPlanetHandler(2);
            var selectButton = planetHandler.PlanetSelectButton.gameObject;
            step6_SelectPlanet.SetEndButton(selectButton.GetComponent<UnityEngine.UI.Button>(), () => step7_ClickPlay.Execute());

            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            StartCoroutine(delayedHandMovement(selectButton));
            TutorialManager.Instance.HighlightUIElement(planetHandler.gameObject);

            TutorialManager.Instance.FadeBackgroundOutIn();
            TutorialManager.Instance.TutorialHint.gameObject.SetActive(false);
            // The mission popup's close button is hidden during planet selection.
            CloseMissionPopupButton.SetActive(false);
        });

        step7_ClickPlay.AddOnExecuteAction(() =>
        {
            SWRVE.SendEvent("tutorial.skillPlay");
            // Completion is stored only on this last click.
            step7_ClickPlay.SetEndButton(PlayButton.GetComponent<UnityEngine.UI.Button>(), () =>
            {
                SWRVE.SendEvent("tutorial.secondMissionStart");
                GameData.Instance.tutorialAbilityUpgradeCompleted = true;
                GameData.Instance.savePlayerData();
            });
            
            TutorialManager.Instance.RemoveAllUIElementsFromHightlight();
            StartCoroutine(delayedHandMovement(PlayButton, 0.3f));
            TutorialManager.Instance.HighlightUIElement(PlayButton);

            TutorialManager.Instance.FadeBackgroundOutIn();
        
        });

        var skillId = UpgradedSkill.Id;
        var skillLevel = GameData.Instance.getSkillLevel(skillId);
        
        // A skill above level 0 means the upgrade was already done, so the flow resumes at planet
        // selection.
        if (skillLevel != 0)
        {
            step6_SelectPlanet.Execute();
        }
        else
        {
          //so player can upgrade to level 1
            var tokens = GameData.Instance.getTokenCount(skillId);
            if(tokens != 1)
            {
                // Brings the token count to exactly one: 3 tokens adds −2, and 0 tokens adds +1.
                GameData.Instance.addTokens(skillId, -(tokens - 1));
            }

            GameData.Instance.SendSkillStatusEvent();
            GameData.Instance.setActiveSkill(2, EquipmentIds.HEALTH_PACK);
            GameData.Instance.savePlayerData();

            step1_ClickSkills.Execute();
        }
    }

    private IEnumerator delayedTextHint(GameObject target, Vector2 relativeOffset)
    {
        yield return CoroutineUtils.General.WaitForEndOfFrame;
        TutorialManager.Instance.SetTutorialHintRelativePosition(target.GetComponent<RectTransform>(), relativeOffset);

    }

    /// <summary>
    /// Moving the hand is deferred to the end of the current frame, after the step's other UI
    /// changes for that frame have been made.
    /// </summary>
    private IEnumerator delayedHandMovement(GameObject target)
    {
        yield return CoroutineUtils.General.WaitForEndOfFrame;
        TutorialManager.Instance.SetTutorialHand(target);
    }

    /// <summary>
    /// This overload waits a fixed number of seconds instead; the Play button step uses 0.3.
    /// </summary>
    private IEnumerator delayedHandMovement(GameObject target, float delay)
    {
        yield return new WaitForSeconds(delay);
        TutorialManager.Instance.SetTutorialHand(target);
    }
}
