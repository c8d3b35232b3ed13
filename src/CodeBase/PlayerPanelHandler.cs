/*
 * Player options panel covering a Facebook login button and hint, credits, terms of service,
 * purchase restore, a blood on/off slider and a language picker. Enabling the panel sends an
 * analytics event, refreshes the Facebook UI and shows an identifier line. The terms and restore
 * buttons share one offline path: without a connection they show a no-connection popup whose OK
 * button closes it and whose report button files issue code 0.100.0. Blood setting changes are
 * saved immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PlayerPanelHandler : MonoBehaviour
{
    public Image facebookHint;
    public Text facebookHintText;
    public GameObject creditsPanel;

    public Button RestoreButton;
    public Button LoginToFacebookButton;
    public Text LoginToFacebookButtonText;
    public Slider BloodSlider;

    public LanguageSelectPopupHandler LanguageSelectPopupHandlerRef;
    public PopupHandler noConnectionPopup;
    public ShopPurchaser RestoreButtonShopPurchaser;
    public Text userDeviceSwrveIdTextRef;

    private string IdPrefix = "PLAYER_STATS_QUOTE_";

    void Start()
    {
        ShowRestoreButton();
        UpdateLoginToFacebookButtonText();
        // Applies the stored blood setting to the slider and writes it back.
        ToggleBloodSetting(GameData.Instance.GetPlayerBloodVisible());
    }

    void OnEnable()
    {
        SWRVE.SendEvent("menu.enterOptions", null);

        UpdateLoginToFacebookButtonText();
        UpdateFacebookHint();
        UpdateFacebookButton();

        // The visited flag is set only for players whose highest completed level is 4 or more.
        if (GameData.Instance.getHighestCompletedLevel() >= 4)
        {
            GameData.Instance.SetOptionsPanelVisited();
        }

        if (userDeviceSwrveIdTextRef != null)
        {
            // Shows the account, device and app identifiers, separated by slashes.
            userDeviceSwrveIdTextRef.text = string.Format("UID: {0}/{1}/{2}", SWIMManager.Instance.GetAccountId(), Swim.Social.SocialSDK.Instance.DeviceID, SwrveComponent.Instance.SDK.AppId);
        }
    }

    private void UpdateFacebookButton()
    {
        // The button is shown only when the manager exists and profile-sync features are enabled.
        bool isFaceBookEnabled = SWIMManager.Instance != null && SWIMManager.Instance.IsProfileSyncFeaturesEnabled == true;
        LoginToFacebookButton.gameObject.SetActive(isFaceBookEnabled);
    }

    public void UpdateFacebookHint(bool allowShow = true)
    {
        // Without a localizer instance the hint text is left as it was, but visibility is still
        // computed.
        if (Localizer.Instance != null)
        {
            facebookHintText.text = Localizer.text("LOGIN_TO_FACEBOOK_HINT_2");
        }

        // Hidden for logged-in players, when allowShow is false, or when profile sync is off or
        // unavailable.
        bool isVisible = allowShow && !FBManager.IsLoggedIn && SWIMManager.Instance != null && SWIMManager.Instance.IsProfileSyncFeaturesEnabled == true;
        facebookHint.gameObject.SetActive(isVisible);
    }

    public void UpdateLoginToFacebookButtonText()
    {
        // The same button acts as logout when the player is already logged in.
        if (FBManager.IsLoggedIn)
        {
            LoginToFacebookButtonText.text = Localizer.text("LOGOUT_FROM_FACEBOOK");
        }
        else
        {
            LoginToFacebookButtonText.text = Localizer.text("LOGIN_TO_FACEBOOK");
        }
    }

    public void creditsPressed()
    {
        creditsPanel.SetActive(true);
    }

    public void termsOfServicePressed()
    {
        if (InternetConnectionManager.Instance.isConnected())
        {
            Application.OpenURL("http://support.fennoren.com/policies");
        }
        else
        {
            // Fetched before showing the popup so the report callback can use it.
            ErrorReporting ErrorReportingRef = noConnectionPopup.GetComponent<ErrorReporting>();
            // Android back is disabled and the back button is hidden after showing, so the popup's
            // own buttons are the way out.
            noConnectionPopup.DisableAndroidBackButton();
            noConnectionPopup.ShowPopup(Localizer.text("SYS_NO_CONNECTION_TITLE").ToUpper(), Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper() + "\n(error: 0.100.0)",
                "InternetConnectionCheckPopup",
                Localizer.text("OK").ToUpper(),
                string.Empty,
                Localizer.text("REPORT_ISSUE"),
                string.Empty,
                false,
                true,
				false,
                 () =>
                 {
                     noConnectionPopup.ClosePopup();
                 }, null, () =>
                 {
                     ErrorReportingRef.ReportIssue("0.100.0", string.Empty);
                 });
            // With auto-close off, the OK callback closes the popup itself.
            noConnectionPopup.AutoCloseOnButtonClick = false;
            noConnectionPopup.BackButton.gameObject.SetActive(false);
        }
    }

    public void RestorePressed()
    {
        if (InternetConnectionManager.Instance.isConnected())
        {
            // A restore is only attempted online; offline, the same popup as the terms button
            // appears.
            RestoreButtonShopPurchaser.RestorePurchases();
        }
        else
        {
            ErrorReporting ErrorReportingRef = noConnectionPopup.GetComponent<ErrorReporting>();
            noConnectionPopup.DisableAndroidBackButton();
            noConnectionPopup.ShowPopup(Localizer.text("SYS_NO_CONNECTION_TITLE").ToUpper(), Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper() + "\n(error: 0.100.0)",
                "InternetConnectionCheckPopup",
                Localizer.text("OK").ToUpper(),
                string.Empty,
                Localizer.text("REPORT_ISSUE"),
                string.Empty,
                false,
                true,
				false,
                () =>
                {
                    noConnectionPopup.ClosePopup();
                }, null, () =>
                {
                    ErrorReportingRef.ReportIssue("0.100.0", string.Empty);
                });
            noConnectionPopup.AutoCloseOnButtonClick = false;
            noConnectionPopup.BackButton.gameObject.SetActive(false);
        }
    }

    public void BloodSettingValueChanged(float value)
    {
        // Any value above 0 counts as blood visible.
        GameData.Instance.SetPlayerBloodVisible(value > 0f ? true : false);
        GameData.Instance.savePlayerData();
    }

    /// <summary>
    /// Moves the slider to match the setting and saves the setting immediately.
    /// </summary>
    public void ToggleBloodSetting(bool setting)
    {
        if (setting)
        {
            BloodSlider.value = 1f;
        }
        else
        {
            BloodSlider.value = 0f;
        }

        GameData.Instance.SetPlayerBloodVisible(setting);
        GameData.Instance.savePlayerData();
    }

    public void ShowLanguagesPopup()
    {
        // Activated before generating, so the list is built on an active object.
        LanguageSelectPopupHandlerRef.gameObject.SetActive(true);

        LanguageSelectPopupHandlerRef.GenerateLanguages();
        // Android back now closes the language popup; HideLanguagesPopup clears that action again.
        AndroidBackButtonManager.Instance.SetAndroidBackButton(HideLanguagesPopup);
    }

    private void HideLanguagesPopup()
    {
        LanguageSelectPopupHandlerRef.gameObject.SetActive(false);
        AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
    }

    void ShowRestoreButton()
    {
    }
}
