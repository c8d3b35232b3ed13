using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SwrveUnity;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Individual error reporting for clients that intend to use one custom report backend.
/// </summary>
[RequireComponent(typeof(PopupHandler))]
public class ErrorReporting : MonoBehaviour
{
    /// <summary>
    /// The popup this component changes while reporting.
    /// </summary>
    PopupHandler PopupHandlerRef;

    /// <summary>
    /// Original string as the player sees it in the popup, when first opened.
    /// </summary>
	private string OriginalPopupText = string.Empty;

    /// <summary>
    /// Original button text, as the player sees it in the popup, when first opened.
    /// </summary>
	private string OriginalOkButtonText = string.Empty;

    /// <summary>
    /// True once the report has been sent successfully.
    /// </summary>
    private bool HasBeenReported;

    /// <summary>
    /// The original button action, so when reverting back to default, the correct action will be set.
    /// </summary>
    private Action OriginalOkButtonAction;

    /// <summary>
    /// This is the error code that is being sent, as entered in the 'ReportIssue()' function.
    /// </summary>
    private string ErrorCodeToReport = string.Empty;


    private string AdditionalDataToReport = string.Empty;

    void OnEnable()
    {
        // Set here, so ReportIssue does nothing before this component has been enabled.
        PopupHandlerRef = GetComponent<PopupHandler>();
    }

    void OnDisable()
    {
        //If the report button has been resideced to 'copy to clipboard' view, and the player has already sent the report, re-enable the button's text.
        if (PopupHandlerRef.AdditionalButton != null && HasBeenReported == true)
        {
            PopupHandlerRef.AdditionalButton.interactable = true;
            PopupHandlerRef.AdditionalButtonText.GetComponent<DisableableButton>().SetState(true);
        }

        // Reset so the next opening of the popup can report again.
        HasBeenReported = false;


    }

    /// <summary>
    /// Sends the error report to the correct REST endpoint as defined in the game resource
    /// </summary>
    /// <param name="ErrorCode">The client should define their own ErrorCode</param>
    public void ReportIssue(string ErrorCode, string AdditionalData = "")
    {
        // An empty error code is ignored and nothing changes on the popup.
        if (PopupHandlerRef != null && ErrorCode != string.Empty)
        {
            ErrorCodeToReport = ErrorCode;
            AdditionalDataToReport = AdditionalData;

            string ErrorHandlingURL = SWRVE.GetResourceAttribute("ErrorHandling", "BlockReportURL", string.Empty);
            
            //If the error report has not been sent yet
            //and the player has an internet connection...
            //Send the report, wait for a succesful report.
            bool IsNetworkAvailable = InternetConnectionManager.Instance.isConnected();
            // An empty BlockReportURL from SWRVE goes to the copy-to-clipboard view, the same as
            // being offline.
            if (IsNetworkAvailable == true && ErrorHandlingURL != string.Empty)
            {
                // Blocked while the request is in flight; it is re-enabled on failure or through
                // ChangePopup.
                PopupHandlerRef.AdditionalButton.interactable = false;
                PopupHandlerRef.AdditionalButtonText.text = "PLEASE WAIT...";

                //Ensure UTF-8 encoding is used otherwise if we use .Default, error reports fall flat on their faces.
                StartCoroutine(DataPost(ErrorHandlingURL, BuildReportData()));
            }
            //Otherwise, loop the popup and offer the player the 'copy to clipboard' option.
            else
            {
                ChangePopup();
            }
        }
    }

    IEnumerator DataPost(string url, string ReportData)
    {
        Dictionary<string, string> requestHeaders = new Dictionary<string, string>() { { "Content-Type", "text/plain;charset=UTF-8" }, };
        UnityWebRequest www = CrossPlatformUtils.MakeRequest(url, "POST", Encoding.UTF8.GetBytes(ReportData), requestHeaders);
        
        yield return www.SendWebRequest();

        // A network or HTTP failure falls back to the copy-to-clipboard view.
        if (www.isNetworkError || www.isHttpError)
        {
            PopupHandlerRef.AdditionalButton.interactable = true;

            ChangePopup();
        }
        else
        {
            PopupHandlerRef.AdditionalButtonText.text = "REPORT SENT";
            // After success the button stays disabled until OnDisable restores it.
            PopupHandlerRef.AdditionalButtonText.GetComponent<DisableableButton>().SetState(false);
            HasBeenReported = true;
        }
    }

    private void HideAdditionalButton()
    {
        PopupHandlerRef.AdditionalButton.gameObject.SetActive(false);
    }

    private void ChangePopup()
    {
        //The button is interactable since the player will have to click again, the button shows a different message depending on the state.
        PopupHandlerRef.AdditionalButton.interactable = true;

        //Do not change these values prior, as OnEnable(s) have not happened, yet.
        OriginalOkButtonText = PopupHandlerRef.OkButtonText.text;
        // The OK action is saved here so ChangePopupBack can restore it.
        OriginalOkButtonAction = PopupHandlerRef.GetOnOkAction();
        OriginalPopupText = PopupHandlerRef.PopupText.text;

        //Change things
        PopupHandlerRef.AdditionalButtonText.text = Localizer.text("COPY_TO_CLIPBOARD").ToUpper();
        PopupHandlerRef.PopupText.text = Localizer.text("PLEASE_COPY_RECORD").ToUpper();
        PopupHandlerRef.OkButtonText.text = Localizer.text("BASE_BUILD_CANCEL").ToUpper();

        //Set the Actions...
        PopupHandlerRef.SetOnOkAction(ChangePopupBack);
        //Copy to clipboard functionality.
        PopupHandlerRef.SetOnAdditionalAction(() =>
        {
            CopyToClipBoard();
        });


    }

    private void ChangePopupBack()
    {
        PopupHandlerRef.OkButtonText.text = OriginalOkButtonText;
        PopupHandlerRef.SetOnOkAction(OriginalOkButtonAction);
        PopupHandlerRef.PopupText.text = OriginalPopupText.ToUpper();
        // Leaving clipboard mode hides the additional button; it is not switched back to
        // reporting.
        PopupHandlerRef.AdditionalButton.gameObject.SetActive(false);

    }

    private void CopyToClipBoard()
    {
        // TextEditor copies the text to the system clipboard. The clipboard gets the same Base64
        // data that DataPost would send.
        TextEditor TextEditorRef = new TextEditor();
        TextEditorRef.text = BuildReportData();
        TextEditorRef.SelectAll();
        TextEditorRef.Copy();
        TextEditorRef = null;
    }

    /// <summary>
    /// Builds "key=value" lines in a fixed order. The SDK lines are skipped when their instance is
    /// null, and det only appears if extra data was given.
    /// </summary>
    private string BuildReportData()
    {
        string reportData = string.Empty;

        if (Swim.Social.SocialSDK.Instance != null)
        {
            reportData += string.Format("appid={0}\n", Swim.Social.SocialSDK.Instance.AppID);
        }

        reportData += string.Format("gv={0}\n", Application.version);
        reportData += string.Format("ec={0}\n", ErrorCodeToReport);

        if (Swim.Social.SocialSDK.Instance != null)
        {
            reportData += string.Format("aid={0}\n", Swim.Social.SocialSDK.Instance.AccountID);
            reportData += string.Format("did={0}\n", Swim.Social.SocialSDK.Instance.DeviceID);
            reportData += string.Format("cc={0}\n", Swim.Social.SocialSDK.Instance.CountryCode);
        }

        if (SwrveComponent.Instance != null)
        {
            reportData += string.Format("sid={0}\n", SwrveComponent.Instance.SDK.UserId);
        }

        reportData += string.Format("dm={0}\n", WWW.EscapeURL(SystemInfo.deviceModel.Trim()));
        reportData += string.Format("osn={0}\n", "android");
        reportData += string.Format("osv={0}\n", SystemInfo.operatingSystem);
        if (AdditionalDataToReport != string.Empty)
        {
            reportData += string.Format("det={0}\n", AdditionalDataToReport);
        }

        // Base64 of the UTF-8 bytes turns every 3 bytes into 4 characters, so a 60-byte report
        // becomes 80 characters.
        var tosend = Convert.ToBase64String(Encoding.UTF8.GetBytes(reportData));
        return tosend;
    }
}
