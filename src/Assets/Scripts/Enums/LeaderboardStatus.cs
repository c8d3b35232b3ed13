/// <summary>
/// Direction of a leaderboard change: none, up or down.
/// </summary>
public enum LeaderboardStatus
{
    None,
    Increase,
    Decrease
}
