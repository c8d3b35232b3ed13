/*
 * Lazily creates one shared SocialManager that forwards sign-in, sign-out, achievement and
 * leaderboard calls to a PlayGamesServicesManager.
 */
using GooglePlayGames;

// The game's social services: Google Play Games sign-in, achievements and leaderboards.
public class SocialManager
{
    private static SocialManager instance;

    private PlayGamesServicesManager playGamesServices = new PlayGamesServicesManager();

    public static SocialManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SocialManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Sets up the Play Games platform first, then signs in automatically unless the profile asks
    /// not to; LogInGooglePlayGames signs in on request instead.
    /// </summary>
    public void Init()
    {
        playGamesServices.InitPlayGamesPlatform();
        if (!GameData.Instance.GetDoNotAutomaticallyAuthGooglePlay())
        {
            playGamesServices.LogIn();
        }
    }

    public void LogInGooglePlayGames()
    {
        playGamesServices.LogIn();
    }

    public void LogoutPlayGameServices()
    {
        playGamesServices.LogoutFromPlayGamesPlatform();
    }

    public void ShowAchievements()
    {
        playGamesServices.ShowGoogleGamesPlatformAchievements();
    }

    public void ShowLeaderboard(string leaderboardId)
    {
        playGamesServices.ShowLeaderboard(leaderboardId);
    }

    /// <summary>
    /// When the player isn't signed in, the unlock is dropped, because nothing here keeps it for
    /// later.
    /// </summary>
    public void UnlockAchievement(string achievementId)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            playGamesServices.UnlockAchievementOnPlayGamesPlatform(achievementId);
        }
    }

    /// <summary>
    /// Posts the level itself as the player-level leaderboard score, and only while the player is
    /// signed in.
    /// </summary>
    public void PlayerLevelUp(int level)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            playGamesServices.SetLeaderboardsScore(level, GPGSIds.leaderboard_player_level);
        }
    }
}
