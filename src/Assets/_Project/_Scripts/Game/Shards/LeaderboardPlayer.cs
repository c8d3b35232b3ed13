using System;

// A player's line on a leaderboard as the leaderboard screens show it.
public struct LeaderboardPlayer {
	public string name;
	public int localPosition;
	public TimeSpan time;
	public bool isLocalPlayer;
	public LeaderboardStatus status;
}
