/**
 * Class holding Google Play Games IDs
 */
public static class GPGSIds
{
    /// <summary>
    /// Const strings, so callers compile the values in, and a change needs those callers
    /// recompiled.
    /// </summary>
    public const string achievement_veteran = "ACHIEVEMENT_VETERAN_ID";
    public const string achievement_soldier = "ACHIEVEMENT_SOLDIER_ID";
    public const string achievement_learner = "ACHIEVEMENT_LEARNER_ID";
    public const string achievement_champion = "ACHIEVEMENT_CHAMPION_ID";
    public const string achievement_rookie = "ACHIEVEMENT_ROOKIE_ID";
	/// <summary>
	/// Leaderboard ids follow the same const rules as the achievement ids above.
	/// </summary>
	public const string leaderboard_player_level = "LEADERBOARD_PLAYER_LEVEL_ID";
	public const string leaderboard_score = "LEADERBOARD_SCORE_ID";
}
