/*
 * Wraps Google Play Games sign-in, sign-out, leaderboards and achievements. The outcome of a
 * sign-in or sign-out is stored as a do-not-auto-authenticate flag in GameData, saved at once, and
 * reported to Crashlytics as GPGS_Logged_In. Only InitPlayGamesPlatform and
 * LogoutFromPlayGamesPlatform check for Android; the other methods call PlayGamesPlatform.Instance
 * directly.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using UnityEngine;

public class PlayGamesServicesManager
{
    public void InitPlayGamesPlatform()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        // Default configuration with plugin debug logging, registered and then activated as the
        // social platform.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }

    public void LogIn()
    {
        // Authentication starts only when no user is signed in yet.
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            FullLoginToPlayGamesPlatform();
        }
        else
        {
        }
    }

    public void LogoutFromPlayGamesPlatform()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }

        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            // Sign out of play games
            PlayGamesPlatform.Instance.SignOut();
        }

        // An explicit logout turns automatic sign-in off and saves that at once, whether or not a
        // user was signed in.
        GameData.Instance.SetDoNotAutomaticallyAuthGooglePlay(true);
        GameData.Instance.savePlayerData();

        CrashlyticsHelper.SetKeyValue("GPGS_Logged_In", false);
        CrashlyticsHelper.Log("User logged out from Google PLay Games");
    }

    private void FullLoginToPlayGamesPlatform()
    {
        // Success clears the do-not-auto-authenticate flag and failure sets it; both results are
        // saved.
        PlayGamesPlatform.Instance.Authenticate((success) => {
            if (success)
            {
                GameData.Instance.SetDoNotAutomaticallyAuthGooglePlay(false);
                CrashlyticsHelper.SetKeyValue("GPGS_Logged_In", true);
                CrashlyticsHelper.Log("User logged to Google Play Games");
            }
            else
            {
                GameData.Instance.SetDoNotAutomaticallyAuthGooglePlay(true);
                CrashlyticsHelper.SetKeyValue("GPGS_Logged_In", false);
                CrashlyticsHelper.Log("User failed to login to Google Play Games");
            }
            GameData.Instance.savePlayerData();
        }, false
        );
    }

    public void SetLeaderboardsScore(long score, string leaderboardsId)
    {
        PlayGamesPlatform.Instance.ReportScore(score, leaderboardsId,
            (bool callback) => {
                if (callback)
                {
                }
                else
                {
                }
            });
    }

    public void ShowLeaderboard(string leaderboardsId)
    {
        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardsId);
    }

    public void UnlockAchievementOnPlayGamesPlatform(string achID)
    {
        // Only failure is logged.
        PlayGamesPlatform.Instance.UnlockAchievement(achID, (bool callback) =>
        {
            if (callback)
            {
            }
            else
            {
                Debug.LogError("GooglePlayGames: Achievement Error: " + callback);
            }
        });
    }

    public void ShowGoogleGamesPlatformAchievements()
    {
        // NotAuthorized means the user signed out from inside the achievements screen. Both
        // branches run the same logout, which sets the flag and saves.
        PlayGamesPlatform.Instance.ShowAchievementsUI(callback => {
            if (callback == UIStatus.NotAuthorized)
            {
                Debug.LogWarning("GooglePlayGames: Player logout in Achievements window!!");

                var googlePlayButton = UnityEngine.Object.FindObjectOfType<GooglePlayGamesButton>();
                if (googlePlayButton != null)
                {
                    LogoutFromPlayGamesPlatform();
                }
                else
                {
                    LogoutFromPlayGamesPlatform();
                }
            }
        }
        );
    }
}
