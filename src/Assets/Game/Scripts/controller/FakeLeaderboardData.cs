/*
 * Every ILeaderboardData call is answered at once and with success, except joining an unknown
 * tournament, from static in-memory data shared by all instances. GetTournaments builds the
 * tournaments on its first call, so GetLeaderboardId and JoinTournament find nothing before that.
 * Each leaderboard is filled with generated players the first time any method asks for it, and
 * SetScore adds the player's own record or raises its score.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// Tournaments and leaderboards kept in memory with generated players (console command lbfake): the live event screens without the SWIM server.
public class FakeLeaderboardData : ILeaderboardData
{
    private const int FakeTournamentsCount = 2;
    private const int FakeLeaguesCount = 5;
    private const int FakePlayersCount = 30;
    private const uint PlayerAccountId = 1;
    /// <summary>
    /// Three days in seconds: 3 × 86400 = 259200.
    /// </summary>
    private const long TournamentLength = 3 * 24 * 60 * 60;

    private static Dictionary<int, List<PlayerRecord>> leaderboards = new Dictionary<int, List<PlayerRecord>>();
    private static List<TournamentData> tournaments;

    public void GetTournaments(Action<bool, List<TournamentData>> response)
    {
        if (tournaments == null)
        {
            long now = Utils.getSystemTimestamp();
            tournaments = new List<TournamentData>();
            for (int id = 1; id <= FakeTournamentsCount; id++)
            {
                TournamentData tournament = new TournamentData();
                tournament.id = id;
                tournament.startDate = now;
                tournament.endDate = now + TournamentLength;
                // Stays -1 until JoinTournament picks a league's leaderboard.
                tournament.leaderboardId = -1;
                for (int league = 0; league < FakeLeaguesCount; league++)
                {
                    // League ids are tournament id × 100 + index, so tournament 2 has leagues 200
                    // to 204, and league 203 gets leaderboard 2 × 1000 + 203 = 2203.
                    tournament.data.Add(new TournamentLeague(id * 100 + league, getLeaderboardId(id, id * 100 + league)));
                }
                tournament.leagueId = tournament.data[0].id;
                tournaments.Add(tournament);
            }
        }
        response.Invoke(true, tournaments);
    }

    public void GetLeaderboardId(int tournamentId, Action<bool, int> response)
    {
        TournamentData tournament = tournaments == null ? null : tournaments.Find(x => x.id == tournamentId);
        response.Invoke(true, tournament != null ? tournament.leaderboardId : -1);
    }

    public void JoinTournament(int tournamentId, int leagueId, Action<bool, int> response)
    {
        TournamentData tournament = tournaments == null ? null : tournaments.Find(x => x.id == tournamentId);
        if (tournament == null)
        {
            response.Invoke(false, -1);
            return;
        }
        tournament.leaderboardId = getLeaderboardId(tournamentId, leagueId);
        response.Invoke(true, tournament.leaderboardId);
    }

    public void SetScore(int leaderboardId, int score, Action<bool> response)
    {
        List<PlayerRecord> records = getLeaderboard(leaderboardId);
        PlayerRecord player = records.Find(x => x.IsPlayer);
        if (player == null)
        {
            player = new PlayerRecord { Name = GameData.Instance.getPlayerName(), IsPlayer = true, AccountId = PlayerAccountId };
            records.Add(player);
        }
        // Keeps the best score: sending 500 after 800 leaves 800.
        player.Score = Math.Max(player.Score, score);
        sortLeaderboard(records);
        response.Invoke(true);
    }

    public void GetScores(int leaderboardId, int firstPosition, int lastPosition, Action<bool, List<PlayerRecord>> response)
    {
        // Positions are 0-based and lastPosition is excluded, so asking for 0 to 10 gives the top
        // ten.
        response.Invoke(true, getLeaderboard(leaderboardId).Where(x => x.Position >= firstPosition && x.Position < lastPosition).ToList());
    }

    public void GetPlayerScore(int leaderboardId, Action<bool, PlayerRecord> response)
    {
        // Null until SetScore has added the player to this leaderboard.
        response.Invoke(true, getLeaderboard(leaderboardId).Find(x => x.IsPlayer));
    }

    private static int getLeaderboardId(int tournamentId, int leagueId)
    {
        return tournamentId * 1000 + leagueId;
    }

    private static List<PlayerRecord> getLeaderboard(int leaderboardId)
    {
        List<PlayerRecord> records;
        if (!leaderboards.TryGetValue(leaderboardId, out records))
        {
            records = new List<PlayerRecord>();
            // Seeded by the leaderboard id, so the same id yields the same players each run; the
            // player is account 1 and the generated players are accounts 2 to 31.
            Random random = new Random(leaderboardId);
            for (int i = 0; i < FakePlayersCount; i++)
            {
                // Scores run from 1000 to 59999, since Next excludes its upper bound.
                records.Add(new PlayerRecord { Name = "PLAYER" + random.Next(100000, 999999), Score = random.Next(1000, 60000), AccountId = (uint)(PlayerAccountId + 1 + i) });
            }
            sortLeaderboard(records);
            leaderboards[leaderboardId] = records;
        }
        return records;
    }

    private static void sortLeaderboard(List<PlayerRecord> records)
    {
        // Highest score first, then the positions are renumbered from 0 to match the new order.
        records.Sort((a, b) => b.Score.CompareTo(a.Score));
        for (int i = 0; i < records.Count; i++)
        {
            records[i].Position = i;
        }
    }
}
