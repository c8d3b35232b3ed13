using System;
using System.Collections.Generic;

// Where the tournaments and their leaderboards come from (the SWIM server, or fake data for tests of the screens).
public interface ILeaderboardData
{
    void GetTournaments(Action<bool, List<TournamentData>> response);
    void GetLeaderboardId(int tournamentId, Action<bool, int> response);
    void JoinTournament(int tournamentId, int leagueId, Action<bool, int> response);
    void SetScore(int leaderboardId, int score, Action<bool> response);
    void GetScores(int leaderboardId, int firstPosition, int lastPosition, Action<bool, List<PlayerRecord>> response);
    void GetPlayerScore(int leaderboardId, Action<bool, PlayerRecord> response);
}
