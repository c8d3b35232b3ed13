/*
 * Toggles Google Play Games login and logout, and shows the achievements and leaderboard buttons
 * only while the player is authenticated. ChangeStatus starts a login behind a full-screen fade
 * and blocks the Android back button. Update refreshes the button state and clears the fade once
 * the player is authenticated; after ten seconds without that, it logs out and shows a failure
 * popup. When the app regains focus while authenticated, a 0.2 s countdown re-checks and logs out
 * if authentication was lost, unless GameData turns off automatic sign-in.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;

public class GooglePlayGamesButton : MonoBehaviour
{
    private float timeStamp;
    private float timeStampLogIn;
    private const float UpdateFrequency = 1f;
    private const float TimeToLogIn = 10f;
    private bool shouldCancelFade;

    [SerializeField] private Button achievementsButton;
    [SerializeField] private Button leaderboardsButton;
    [SerializeField] private Text ButtonText;

    private float timeToCheckGoogleConnection = -1;

    private void OnEnable()
    {
        timeStamp = Time.time;
        ButtonText.text = Localizer.text("LOGIN_TO_GOOGLE");
    }

    void Start()
    {
        // Start hides the object, so it shows only when something else activates it; OnEnable then
        // resets the text and the refresh delay.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (shouldCancelFade)
        {
            // Login timeout: 10 s after ChangeStatus, if RefreshButtonState has not yet seen
            // authentication, the attempt is abandoned.
            if (Time.time - timeStampLogIn > TimeToLogIn)
            {
                shouldCancelFade = false;
                EmergencyLogInBreak();
            }

        }
        // timeStamp is set only in OnEnable, so this check passes on every frame from one second
        // after enabling.
        if (Time.time - timeStamp > UpdateFrequency)
        {
            RefreshButtonState();
        }

        if (timeToCheckGoogleConnection > 0)
        {
            timeToCheckGoogleConnection -= Time.deltaTime;
            if (timeToCheckGoogleConnection <= 0)
            {
                if (!PlayGamesPlatform.Instance.IsAuthenticated() && !GameData.Instance.GetDoNotAutomaticallyAuthGooglePlay())
                {
                    SocialManager.Instance.LogoutPlayGameServices();
                }
            }
        }
    }


    private void RefreshButtonState()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            ButtonText.text = Localizer.text("LOGOUT_FROM_GOOGLE");
            achievementsButton.gameObject.SetActive(true);
            leaderboardsButton.gameObject.SetActive(true);

            if (shouldCancelFade)
                TurnOffFade();
        }
        else
        {
            ButtonText.text = Localizer.text("LOGIN_TO_GOOGLE");
            achievementsButton.gameObject.SetActive(false);
            leaderboardsButton.gameObject.SetActive(false);
        }
    }

    public void ChangeStatus()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            SocialManager.Instance.LogoutPlayGameServices();
        }
        else
        {
            // An empty back-button action stops Android back from navigating while the fade covers
            // the login.
            GameData.Instance.setAndroidBackButtonAction(() =>
            {
                //do nothing
            });
            FadeManager.Instance.Fade.SetActive(true);
            timeStampLogIn = Time.time;
            shouldCancelFade = true;
            SocialManager.Instance.LogInGooglePlayGames();
        }
    }

    private void EmergencyLogInBreak()
    {
        SocialManager.Instance.LogoutPlayGameServices();
        MenuStateManager msm = FindObjectOfType<MenuStateManager>();
        GameData.Instance.setAndroidBackButtonAction(() =>
        {
            TurnOffFade();
            msm.PopupScreen.ClosePopup();
        });
        // The popup's close callback turns off the fade after the window has closed, so the fade
        // does not cover it; the back-button action does the same and also closes the popup.
        msm.PopupScreen.ShowPopup(Localizer.text("GOOGLE_PLAY_FAIL_CAPTION"), Localizer.text("GOOGLE_PLAY_FAIL_MSG"), "GOOGLE_FAIL", Localizer.text("OK"), null, null, null, true, false, false, () =>
        {
            //let the window close itself, then turn off the fade so that it is not covered
            TurnOffFade();
        }, null, null);
    }

    private void TurnOffFade()
    {
        shouldCancelFade = false;
        FadeManager.Instance.Fade.SetActive(false);
        GameData.Instance.setAndroidBackButtonAction(null);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
			timeToCheckGoogleConnection = 0.2f;
        }
    }
}
