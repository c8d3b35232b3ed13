/*
 * Holds the loading screen until the network, the Swrve resources, the SWIM manager and the device
 * memory check are all ready, then starts the first level or loads the main menu. Update runs each
 * frame. When a service fails or times out, an error popup is shown and the static holdOnLoading
 * flag freezes progress until a retry callback clears it. Interstitial ads are switched off while
 * an error is shown, and the saved state is restored once loading proceeds. Static flags outlive
 * scene reloads, so the social init call and the saved interstitial state persist across loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Swim;
using Swim.Logging;
using Swim.Social;
using UnityEngine.Serialization;

public class LoadSceneChange : MonoBehaviour {

	[SerializeField]
	private PopupHandler popupHandler;
	/// <summary>
	/// Stays false until connectionCheckDelay has forced a connectivity check and waited 200 ms, so
	/// isOnline can't report a stale result.
	/// </summary>
	private bool connectionCheckDelayComplete;
	private static bool socialManagerInitCalled = false;

	/// <summary>
	/// Set when an error popup appears; it stops both error checks and progress until a retry
	/// button clears it.
	/// </summary>
	private static bool holdOnLoading = false;

	private static bool interstitialStateToSetAfterLoad;
	private static bool interstitialStateSet = false;

	/// <summary>
	/// Seconds spent waiting for Swrve, counted only in frames where the game is online and not
	/// held.
	/// </summary>
	private float swrveResponseTime;
	private const float swrveResponseTimeOut = 50f;

	/// <summary>
	/// Seconds spent waiting for a SWIM connection service; after 40 the no-connection popup
	/// appears.
	/// </summary>
	private float swimResponseTime;
	private const float swimResponseTimeOut = 40f;

	private bool requirementsCheckComplete = false;

	protected virtual void Start ()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		FBManager.InitFaceBookManager();

		StartCoroutine(connectionCheckDelay());

		// Saved so it can be restored when loading completes, after an error popup may have
		// switched interstitials off.
		interstitialStateToSetAfterLoad = AdvertisementManager.InterstitialSystemActive;

		swrveResponseTime = 0f;
	}

	protected virtual void Update () {

		bool isTrue = true;

		bool online = isOnline();

		if (!holdOnLoading)
		{
			CheckSWIMErrors();

		}

		if (online && !holdOnLoading)
		{
			bool isSWRVEConnectionReached = checkSWRVEConnection();

			bool isSWIMConnectionChecked = true;

			// Requires the profile sync flag to have a value, not just the manager to exist.
			bool isSWIMMANAGERInit = SWIMManager.Instance != null && SWIMManager.IsInitialized && SWIMManager.Instance.IsProfileSyncFeaturesEnabled != null;

			if (isSWIMMANAGERInit)
			{
				// Server time only has to be current when profile sync is enabled; otherwise the
				// check stays true.
				if (SWIMManager.Instance.IsProfileSyncFeaturesEnabled == isTrue)
				{
					isSWIMConnectionChecked = isSWIMMANAGERInit && SWIMManager.Instance.IsCurrentServerTimeActual();
				}
			}

			int defaultRequirementMemoryAmount = 1600;
			// Getting the values of the memory requirement from the new SWRVE client
			int memoryRequirementAmount = SWRVE.GetResourceAttribute("Requirements", "Memory", defaultRequirementMemoryAmount);

			// Verification of the user's device memory amount
			DeviceMemoryVerification.Instance.CheckMemoryRequirementsForUserDevice(memoryRequirementAmount);
			// If the user's device does not meet the minimum necessary memory requirements to run the game => an error message pops up
			if (DeviceMemoryVerification.Instance.IsRequirementsMet == false)
			{
				// While memory is too low, the method returns every frame, so loading never
				// proceeds.
				if(requirementsCheckComplete == false)
				{
					requirementsCheckComplete = true;
				}
				return;
			}

			// Static flag, so the social manager is initialized once per process even if this
			// scene loads again.
			if(!socialManagerInitCalled)
			{
				socialManagerInitCalled = true;
				SocialManager.Instance.Init();
			}

			// Every readiness check must pass in the same frame; the component then disables
			// itself so this block runs once.
			if (isSWRVEConnectionReached && isSWIMMANAGERInit && isSWIMConnectionChecked)
			{
				Utils.initializeSystemTime(false);
				SWRVE.SendEvent("general.sessionStart");

				AdvertisementManager.InterstitialSystemActive = interstitialStateToSetAfterLoad;

				// A player with no completed level and no finished tutorial goes straight into the
				// first level instead of the main menu.
				if (GameData.Instance.getHighestCompletedLevel() < 0 && !GameData.Instance.isTutorialCompleted())
				{
					GameData.Instance.startFirstLevel();
				}
				else
				{
					TransitionManager.Instance.activeScene = "MainMenu";
					SceneManager.LoadSceneAsync("MainMenu");
				}
				TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts();

				enabled = false;
			}
		}
	}

	private void CheckSWIMErrors()
	{
		// Manager exists but has no connection service yet: the timeout clock runs.
		if (SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService == null)
		{
			swimResponseTime += Time.deltaTime;
			
			// The timer resets when the popup opens, and the popup check stops a second one from
			// stacking.
			if (swimResponseTime > swimResponseTimeOut && !popupHandler.gameObject.activeInHierarchy) {
                
				// Getting the reference to the error reporting 
            	ErrorReporting ErrorReportingRef = popupHandler.GetComponent<ErrorReporting>();

				swimResponseTime = 0f;

				popupHandler.DisableAndroidBackButton();
                popupHandler.ShowPopup(Localizer.text("INFO"),
										Localizer.text("SYS_NO_CONNECTION_MESSAGE").ToUpper()
                                        + "\n(error: 2.100.0)",
                                            "SWRVE_MAITANANCE",
											Localizer.text("EXIT"),
                                            string.Empty,
                                            Localizer.text("REPORT_ISSUE"),
                                            null, false, true, false, () => {Utils.ForceQuit();}, null, () => {ErrorReportingRef.ReportIssue("2.100.0", string.Empty); }
                                        );
				
                popupHandler.AutoCloseOnButtonClick = false;

                popupHandler.BackButton.gameObject.SetActive(false);
                
			}
		}

		if (SWIMManager.Instance != null && SWIMManager.Instance.ConnectionService != null) {
			if ((!string.IsNullOrEmpty (SWIMManager.Instance.ConnectionService.ServerErrorMessage))
				|| SWIMManager.Instance.ConnectionService.ErrorIsMaitananceMessage) {
				// Server errors only block players who have finished the tutorial, and only when
				// no popup is already open.
				if (GameData.Instance.isTutorialCompleted () && !popupHandler.gameObject.activeInHierarchy) {
					holdOnLoading = true;

					// Captures the interstitial state once, before switching it off, so the first
					// value is the one restored.
					if(!interstitialStateSet)
					{
						interstitialStateSet = true;

						interstitialStateToSetAfterLoad = AdvertisementManager.InterstitialSystemActive;
						AdvertisementManager.InterstitialSystemActive = false;
					}

                    // Getting the reference to the error reporting 
                    ErrorReporting ErrorReportingRef = popupHandler.GetComponent<ErrorReporting>();

					if (SWIMManager.Instance.ConnectionService.ErrorIsMaitananceMessage) {
						string message = Localizer.text ("SWRVE_MAINTENANCE");

						// A server-supplied message takes precedence over the localized
						// maintenance text.
						if (!string.IsNullOrEmpty (SWIMManager.Instance.ConnectionService.ServerErrorMessage)) {
							message = SWIMManager.Instance.ConnectionService.ServerErrorMessage;
						}

						popupHandler.DisableAndroidBackButton ();
						popupHandler.ShowPopup (Localizer.text ("INFO"),
										message
										+ "\n(error: 2.510.0)",
                                        "SWIM_MAITANANCE",
                                        Localizer.text("EXIT"),
                                        string.Empty,
										Localizer.text("REPORT_ISSUE"),
                                        null, false, true, false, () => { Utils.ForceQuit(); }, null, () => { ErrorReportingRef.ReportIssue("2.510.0", string.Empty); }
                                        );

						popupHandler.AutoCloseOnButtonClick = false;

						popupHandler.BackButton.gameObject.SetActive (false);
					} else {
						// Critical SDK errors map to codes: a banned player gives "\n(error:
						// 2.403.90)", and a connection state below 10 gives 100.0. With no code,
						// the suffix is dropped.
						string ErrorCodeNumber = string.Empty;
						string errorCodeString = "\n(error: 2.{0})";
                        if (SWIMManager.Instance.ConnectionService.GetSDKInstance ().HasCriticalError) {
                            if (SWIMManager.Instance.ConnectionService.GetSDKInstance ().CurrentCriticalError == EErrorType.VersionTooOld) {
                                ErrorCodeNumber = "403.110";
                            } else if (SWIMManager.Instance.ConnectionService.GetSDKInstance ().CurrentCriticalError == EErrorType.PlayerBanned) {
                                ErrorCodeNumber = "403.90";
                            } else if (SWIMManager.Instance.ConnectionService.GetSDKInstance ().CurrentCriticalError == EErrorType.Maintenance) {
                                ErrorCodeNumber = "503.0";
                            } else if ((int) SWIMManager.Instance.ConnectionService.GetSDKInstance ().ConnectionState < 10) {
                                ErrorCodeNumber = "100.0";
                            }
                        } else if ((int) SWIMManager.Instance.ConnectionService.GetSDKInstance ().ConnectionState < 10) {
                            ErrorCodeNumber = "100.0";
                        }

						if(ErrorCodeNumber == string.Empty)
						{
							errorCodeString = string.Empty;
						}

                        popupHandler.DisableAndroidBackButton ();
                        popupHandler.ShowPopup (Localizer.text ("INFO"),
										SWIMManager.Instance.ConnectionService.ServerErrorMessage
										+ string.Format(errorCodeString, ErrorCodeNumber),
                                        "SWIM_MAITANANCE",
                                        Localizer.text ("SYS_NO_CONNECTION_RETRY"),
                                        Localizer.text("EXIT"),
										Localizer.text("REPORT_ISSUE"),
                                        null, false, true, false, () => {
                                            // Retry releases the hold so loading checks resume,
                                            // then asks the manager to reconnect.
                                            holdOnLoading = false;
                                            SWIMManager.Instance.StartReconnect ();
                                        }, () => { Utils.ForceQuit(); }, () => { ErrorReportingRef.ReportIssue("2." + ErrorCodeNumber, string.Empty); }
                        );

						popupHandler.AutoCloseOnButtonClick = false;

						popupHandler.BackButton.gameObject.SetActive (false);
					}

					// Cleared so a later frame reacts only to a new message or to the maintenance
					// flag.
					SWIMManager.Instance.ConnectionService.ServerErrorMessage = null;
				}
			}
		}
	}

	/// <summary>
	/// Returns whether Swrve is ready. Time accumulates only while it isn't, and once past 50
	/// seconds the result is forced false and loading is held.
	/// </summary>
	private bool checkSWRVEConnection()
	{
		bool isSwrveInitializedAndDownloadedResources = Utils.isSwrveInitializedAndDownloadedResources();

		if (!isSwrveInitializedAndDownloadedResources)
		{
			swrveResponseTime += Time.deltaTime;
		}

		if(swrveResponseTime > swrveResponseTimeOut)
		{
			isSwrveInitializedAndDownloadedResources = false;

			holdOnLoading = true;

			if (!popupHandler.gameObject.activeInHierarchy)
			{
                
                // Getting the reference to the error reporting 
            	ErrorReporting ErrorReportingRef = popupHandler.GetComponent<ErrorReporting>();

				popupHandler.DisableAndroidBackButton();

				// A known Swrve error code is shown and reported, e.g. code 404 gives "1.404.0";
				// with no code, 1.503.0 is used.
				if (SwrveComponent.Instance.SDK.LastSwrveErrorCode != -1) {
                    popupHandler.ShowPopup(Localizer.text("INFO"), Localizer.text("SWRVE_MAINTENANCE").ToUpper()
						+ "\n(error: 1." + SwrveComponent.Instance.SDK.LastSwrveErrorCode + ".0)",
						"SWRVE_MAITANANCE", Localizer.text("EXIT"), string.Empty, Localizer.text("REPORT_ISSUE"), null, false, true, false, Utils.ForceQuit, null, () => { ErrorReportingRef.ReportIssue("1." + SwrveComponent.Instance.SDK.LastSwrveErrorCode + ".0", SwrveComponent.Instance.SDK.LastSwrveErrorMessage); });
				}else {
                    popupHandler.ShowPopup(Localizer.text("INFO"), Localizer.text("SWRVE_MAINTENANCE").ToUpper()
                        + "\n(error: 1.503.0)",
						"SWRVE_MAITANANCE", Localizer.text("EXIT"), string.Empty, Localizer.text("REPORT_ISSUE"), null, false, true, false, Utils.ForceQuit, null, () => { ErrorReportingRef.ReportIssue("1.503.0", string.Empty); });
				}

				popupHandler.AutoCloseOnButtonClick = false;

				popupHandler.BackButton.gameObject.SetActive(false);
			}
		}

		return isSwrveInitializedAndDownloadedResources;
	}

	private IEnumerator connectionCheckDelay()
	{
		// Forces a fresh connectivity check, then waits 200 ms of real time before isOnline may
		// return true.
		InternetConnectionManager.Instance.forceCheckConnection();

		yield return CoroutineUtils.Realtime.WaitFor200Ms;

		connectionCheckDelayComplete = true;
	}

	private bool isOnline()
	{
		return InternetConnectionManager.Instance.isConnected() && connectionCheckDelayComplete;
	}

	/// <summary>
	/// Shows the low-memory popup, whose only button closes the application.
	/// </summary>
	public void ShowLowMemoryPopup()
	{
		// Showing the local device low memory  popup
		popupHandler.ShowPopup(Localizer.text("DEVICE_CONFIGURATION_TITLE").ToUpper(), Localizer.text("DEVICE_CONFIGURATION_MESSAGE").ToUpper(),
								"DeviceConfiguractionPopup", Localizer.text("DEVICE_CONFIGURATION_POPUP_QUIT").ToUpper(), string.Empty, string.Empty, string.Empty,
								true, false, false, DeviceMemoryVerification.Instance.CloseApplication);
	}
}
