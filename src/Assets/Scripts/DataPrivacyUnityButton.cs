/*
 * Routes a click either to the linked privacy button when the device is online, or to a
 * no-connection popup with OK and report actions when it is offline.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class DataPrivacyUnityButton : MonoBehaviour
{
    public PopupHandler noConnectionPopup;

    public DataPrivacyButton dataPrivacyButton;

    public void DataPrivacyUnityButtonClicked()
    {
        if (InternetConnectionManager.Instance.isConnected())
        {
            // Invoking onClick directly bypasses the Button's own interactable check, so this
            // guard stops a disabled button from firing.
            if (dataPrivacyButton.interactable)
            {
                dataPrivacyButton.onClick.Invoke();
            }
        }
        else
        {
            ErrorReporting errorReporting = noConnectionPopup.GetComponent<ErrorReporting>();
            noConnectionPopup.DisableAndroidBackButton();
            // The error code shown in the message text and the one passed to ReportIssue are the
            // same literal, so they are kept equal by hand.
            noConnectionPopup.ShowPopup(Localizer.text("SYS_NO_CONNECTION_TITLE").ToUpper(), Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper() + "\n(error: 0.100.0)", "InternetConnectionCheckPopup", Localizer.text("OK").ToUpper(), string.Empty, Localizer.text("REPORT_ISSUE"), string.Empty, false, true, false, delegate
            {
                noConnectionPopup.ClosePopup();
            }, null, delegate
            {
                errorReporting.ReportIssue("0.100.0", string.Empty);
            });
            // This is set after ShowPopup so that only the OK delegate closes the popup, which
            // lets the report button leave it open.
            noConnectionPopup.AutoCloseOnButtonClick = false;
            noConnectionPopup.BackButton.gameObject.SetActive(false);
        }
    }
}
