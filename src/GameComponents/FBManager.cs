/*
 * Wraps the Facebook SDK for startup, login, logout and fetching the player's Facebook id.
 * InitFaceBookManager initializes the SDK, which then tries an automatic login: if an id is
 * stored, the device is online and the SDK reports a session, the token is refreshed and the id
 * re-fetched; otherwise it logs out. Either path raises OnFBSDKInitialized, at most once per run.
 * A successful interactive login also fetches and stores the id.
 */
using System;
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;

public static class FBManager
{
	public static bool IsFirstLogIn;
	public static bool IsInLoginState;
	/// <summary>
	/// Starts as an empty delegate so it can be invoked without a null check.
	/// </summary>
	public static Action OnFBSDKInitialized = () => { };
	private static bool fbSDKInitializedEventRaised = false;
	public static bool AutoLoginDebugBool = false;

	private static InitDelegate initDelegate;
	private static HideUnityDelegate hideUnityDelegate;
	private static FacebookDelegate<IAccessTokenRefreshResult> refreshDelegate;
	private static FacebookDelegate<ILoginResult> loginDelegate;
	private static FacebookDelegate<IGraphResult> graphDelegate;

	public static bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	public static bool IsInitialized
	{
		get { return FB.IsInitialized; }
	}

	public static void InitFaceBookManager()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			FB.Init(SetInit, OnHideHG, null);
		}
	}

	private static void SetInit()
	{
		FB.ActivateApp();
		CheckAutoLogin();
	}

	private static void OnHideHG(bool isGameShow)
	{
	}

	public static void CheckAutoLogin()
	{
		if (GameData.Instance.GetPlayerFaceBookID() != string.Empty &&
			InternetConnectionManager.Instance.isConnected() &&
			FB.IsLoggedIn)
		{
			FB.Mobile.RefreshCurrentAccessToken(RefreshCallback);
		}
		else
		{
			// When the SDK still holds a session, logging out also clears the stored id.
			FBlogout();
			RaiseInitializationEvent();
		}
	}

	private static void RaiseInitializationEvent()
	{
		if (!fbSDKInitializedEventRaised)
		{
			fbSDKInitializedEventRaised = true;
			OnFBSDKInitialized();
		}
	}


	public static void FBlogin()
	{
		if (InternetConnectionManager.Instance.isConnected())
		{
			// Global volume is faded out for the login dialog and faded back in by
			// ReadAuthCallback whatever the outcome.
			GameData.Instance.FadeOutGlobalVolume();
			IsInLoginState = true;
			var perms = new List<string>() { "public_profile", "email", "user_friends" };
			FB.LogInWithReadPermissions(perms, ReadAuthCallback);
			// Crash-reporting keys record that a login is in progress; the callback sets this back
			// to false.
			CrashlyticsHelper.SetKeyValue("Facebook_Login_Now", true);
		}
	}

	public static void FBlogout()
	{
		try
		{
			if (FB.IsLoggedIn)
			{
				FB.LogOut();
				GameData.Instance.SetPlayerFaceBookID(string.Empty);
			}
		}
		catch (Exception e)
		{
			Debug.LogError("FaceBook: Logout error: " + e.Data);
		}
	}

	private static void ReadAuthCallback(IResult result)
	{
		GameData.Instance.FadeInGlobalVolume();

		if (!result.Cancelled)
		{
			if (result.Error == null)
			{
				GetProfile();
				if (!IsFirstLogIn)
				{
					IsFirstLogIn = true;
				}
				CrashlyticsHelper.SetKeyValue("Logged_To_Facebook", true);
				CrashlyticsHelper.Log("User logged to Facebook");
			}
			else
			{
				CrashlyticsHelper.SetKeyValue("Logged_To_Facebook", false);
				CrashlyticsHelper.Log("User logging to Facebook error");
			}
		}
		else
		{
			CrashlyticsHelper.SetKeyValue("Logged_To_Facebook", false);
			CrashlyticsHelper.Log("User cancelled login to Facebook");
		}
		IsInLoginState = false;

		CrashlyticsHelper.SetKeyValue("Facebook_Login_Now", false);
	}

	private static void RefreshCallback(IAccessTokenRefreshResult result)
	{
		if (FB.IsLoggedIn)
		{
			GetProfile();
		}

		RaiseInitializationEvent();
	}

	private static void GetProfile()
	{
		// Requests only the id field; GetID stores it when the reply arrives.
		FB.API("/me?fields=id", HttpMethod.GET, GetID);
	}

	private static void GetID(IResult result)
	{
		try
		{
			if (result.Error == null)
			{
				// Missing keys or other failures are logged instead of thrown.
				GameData.Instance.SetPlayerFaceBookID(result.ResultDictionary["id"].ToString());
			}
		}
		catch (Exception e)
		{
			Debug.LogError("FaceBook: GetID error " + e.Data);
		}
	}
}
