using System;
using UnityEngine;

// Shows the no-connection popup: when asked before an online action, and on its own while the menu is offline.
public class CheckInternetConnection : MonoBehaviour
{
    public PopupHandler noConnectionPopup;
    public bool checkConnectionInTheBackground = true;
    public bool showNoConnectionPopup = true;

    private bool wasConnected = true;

    void Update()
    {
        if (!checkConnectionInTheBackground || InternetConnectionManager.Instance == null || !InternetConnectionManager.Instance.wasConnectionChecked())
        {
            return;
        }

        bool connected = InternetConnectionManager.Instance.isConnected();
        if (wasConnected && !connected)
        {
            showPopup(null);
        }
        wasConnected = connected;
    }

    // Returns true when the popup was shown: the caller then waits for the retry.
    public bool showPopup(Action retryAction)
    {
        PopupHandler popup = getPopup();
        if (!showNoConnectionPopup || popup == null || popup.IsOpened())
        {
            return false;
        }

        ErrorReporting errorReporting = popup.GetComponent<ErrorReporting>();
        popup.DisableAndroidBackButton();
        popup.ShowPopup(Localizer.text("SYS_NO_CONNECTION_TITLE").ToUpper(), Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper() + "\n(error: 0.100.0)",
            "InternetConnectionCheckPopup", Localizer.text("SYS_NO_CONNECTION_RETRY").ToUpper(), string.Empty, Localizer.text("REPORT_ISSUE"), string.Empty,
            false, errorReporting != null, false, () =>
            {
                popup.ClosePopup();
                if (retryAction != null)
                {
                    retryAction();
                }
            }, null, () =>
            {
                errorReporting.ReportIssue("0.100.0", string.Empty);
            });
        popup.AutoCloseOnButtonClick = false;
        popup.BackButton.gameObject.SetActive(false);
        return true;
    }

    private PopupHandler getPopup()
    {
        if (noConnectionPopup == null)
        {
            MenuStateManager menu = GetComponent<MenuStateManager>();
            if (menu != null)
            {
                noConnectionPopup = menu.PopupScreen;
            }
        }
        return noConnectionPopup;
    }
}
