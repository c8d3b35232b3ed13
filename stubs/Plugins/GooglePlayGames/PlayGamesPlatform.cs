// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi): it initialises, nobody is signed in and sign-in fails.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public enum UIStatus { Valid, NotAuthorized }

	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled;
		public static PlayGamesPlatform Instance { get; private set; } = new PlayGamesPlatform();

		public static void InitializeInstance(PlayGamesClientConfiguration config) { Instance = new PlayGamesPlatform(); }
		public static PlayGamesPlatform Activate() { return Instance; }

		public bool IsAuthenticated() { return false; }
		/// <summary>
		/// Sign-in fails here even when silent is false, whereas the real platform signs the player
		/// in through Google Play.
		/// </summary>
		public void Authenticate(Action<bool> callback, bool silent) { callback(false); }
		public void SignOut() { }
		public void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
		public void UnlockAchievement(string achievementId, Action<bool> callback) { callback(false); }
		public void ShowLeaderboardUI(string leaderboardId) { }
		public void ShowAchievementsUI(Action<UIStatus> callback) { callback(UIStatus.NotAuthorized); }
	}
}
