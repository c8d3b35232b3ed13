/*
 * Mission failure screen offering decline, retry and revives. showFailureScreen picks the revive
 * option and then counts the failure, so the video revive appears only on the first failure in a
 * mission. ReviveNow records the revive and hides this screen and its parent. It then respawns the
 * player in place with three seconds of god mode and sets the game running again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FailureScreenHandler : MonoBehaviour
{
    public Button ReviveForVideoButton;

    public DisableableButton ReviveForHCButton;
    public Text ReviveForHCAmountText;
    /// <summary>
    /// Gem price of a revive, shown on the button and checked against the player's gems.
    /// </summary>
    public int ReviveForHCAmount = 5;

    public GameObject Hint;

    public void continuePressed()
    {
        GameData.Instance.disableAndroidBackButton();
        LevelController.Instance.endGameEvents();

        gameObject.SetActive(false);
        // Restores normal time before leaving for the main menu.
        Time.timeScale = 1.0f;
        TransitionManager.Instance.transitionTo("MainMenu");

        var retryEvent = new SWRVE.EventBuilder();
        retryEvent.AddParam("tappedDecline", true);
        retryEvent.AddParam("missionId", GameData.Instance.getTotalMissionNo());
        SWRVE.SWRVE.SendEvent("mission.retryPopup", retryEvent);
        SWRVE.SWRVE.SendUserAttributes(false);
    }

    public void restartMission()
    {
        LevelController.Instance.endGameEvents();
        gameObject.SetActive(false);
        TransitionManager.Instance.transitionTo("Game");

        var retryEvent = new SWRVE.EventBuilder();
        retryEvent.AddParam("tappedRetry", true);
        retryEvent.AddParam("missionId", GameData.Instance.getTotalMissionNo());
        SWRVE.SWRVE.SendEvent("mission.retryPopup", retryEvent);
        SWRVE.SWRVE.SendUserAttributes(false);
    }

    public void reviveForVideo()
    {
        // Does nothing without an ad manager or a ready video. The callback reports the ad on
        // every result but revives only on success.
        if (AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo())
        {
            AdvertisementManager.Instance.ShowRewardedVideo(delegate (bool success)
            {
                var specificEvent = new SWRVE.EventBuilder();
                specificEvent.AddParam("placement", "reward");
                specificEvent.AddParam("type", "revive");
                specificEvent.AddParam("success",success ? 1 : 0);
                SWRVE.SWRVE.SendEvent("ads.watch", specificEvent);

                var trackInfo = new System.Collections.Generic.Dictionary<string, string>();
                trackInfo.Add("where", "revive");
                VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_reward", trackInfo);
                VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_show", trackInfo);

                if (success)
                {
                    ReviveNow();
                }
            });
        }
    }

    public void reviveForHC()
    {
        // Equal gems are enough. Player data is saved right after spending, before the revive
        // runs.
        if (GameData.Instance.getGems() >= ReviveForHCAmount)
        {
            GameData.Instance.spendGems(ReviveForHCAmount);
            GameData.Instance.savePlayerData();
            SWRVE.SWRVE.SendPurchase("Revive_Planet", "HC", ReviveForHCAmount, 1);

            //Handle revive
            ReviveNow();
        }
        else
        {
            // Passes the shortfall, so 3 gems against a price of 5 passes 2, and prompts the
            // currency counter.
            GameData.Instance.notEnoughGemsForPurchase(ReviveForHCAmount - GameData.Instance.getGems());
            LevelController.Instance.hcCounter.ShowLackOfCurrency();
        }
    }

    private void ReviveNow()
    {
        GameData.Instance.recordRevive();

        // From the second recorded revive onward, the revive trophy is set to completed.
        if (GameData.Instance.getRevives() >= 2)
        {
            TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().ReviveTwice);
        }

        gameObject.SetActive(false);
        this.transform.parent.gameObject.SetActive(false);

        LevelController.Instance.hcCounter.HideCounter();

        GameObject player = LevelController.Instance.player;

        player.GetComponent<PlayerController>().respawnPlayer(player.transform.position);
        LevelController.Instance.setPlayerGodMode(true, 3.0f);

        // A results handler on the parent, if present, restores the objects it hid.
        ResultsScreenHandler resultHandler = this.transform.parent.GetComponent<ResultsScreenHandler>();

        if (resultHandler)
        {
            resultHandler.showHiddenObjects();
        }

        LevelController.Instance.gameRunning = true;
    }

    public void showFailureScreen()
    {
        // The Android back button acts like declining.
        GameData.Instance.setAndroidBackButtonAction(continuePressed);
        GameData.Instance.setRootWindowOnStack(this.gameObject);
        gameObject.SetActive(true);

        //Reset to state when it is visible not for the first time
        if (GameData.Instance.GetFailureCountInCurrentMission() == 0 && AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo())
        {
            ReviveForHCButton.gameObject.SetActive(false);
            ReviveForVideoButton.gameObject.SetActive(true);
        }
        else
        {
            ReviveForHCButton.gameObject.SetActive(true);
            ReviveForHCAmountText.text = ReviveForHCAmount.ToString();

            if (GameData.Instance.getGems() < ReviveForHCAmount)
            {
                ReviveForHCButton.SetState(false);
            }
            else
            {
                ReviveForHCButton.SetState(true);
            }

            LevelController.Instance.hcCounter.ShowCurrencyCounter();
            ReviveForVideoButton.gameObject.SetActive(false);
        }

        //First mission no revive
        if (GameData.Instance.isTutorialCompleted() == false || LevelController.Instance.player.GetComponent<HealthHandler>().isDead() == false)
        {
            ReviveForHCButton.gameObject.SetActive(false);
            ReviveForVideoButton.gameObject.SetActive(false);
        }

        // Counted after the choice, so the first showing still sees zero.
        GameData.Instance.IncrementFailureCountInCurrentMission();
    }

    public void hideReviveButtons()
    {
        ReviveForVideoButton.gameObject.SetActive(false);
        ReviveForHCButton.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the hint still appears three seconds
        // after enabling when time is stopped.
        StartCoroutine(ShowHint());
    }

    private IEnumerator ShowHint()
    {
        yield return new WaitForSecondsRealtime(3);
        Hint.SetActive(true);
    }
}
