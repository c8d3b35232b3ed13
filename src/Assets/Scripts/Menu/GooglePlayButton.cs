/*
 * Menu handlers that open the Play Games achievements or leaderboard screens through
 * SocialManager, and do nothing while the player is not authenticated.
 */
using System;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GooglePlayButton : MonoBehaviour
{
    [SerializeField] private string leaderboardID;

    public void ShowAchievements()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            SocialManager.Instance.ShowAchievements();
        }
    }

    public void ShowLeaderboard()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            // When the inspector field is left empty, the score leaderboard ID from GPGSIds is
            // used instead.
            if (leaderboardID == String.Empty)
            {
                SocialManager.Instance.ShowLeaderboard(GPGSIds.leaderboard_score);
            }
            else
            {
                SocialManager.Instance.ShowLeaderboard(leaderboardID);
            }
        }
    }
}
