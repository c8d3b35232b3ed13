/*
 * Holds one tournament entry, either built from the server's SCTournamentData or copied down to a
 * single league by ForLeague; Tournament then merges these entries by id.
 */
using System.Collections.Generic;
using Swim.Social;

// A tournament as the SWIM server lists it: its time, its leagues, and the player's leaderboard in it.
public class TournamentData
    {
        public int id;
        public long startDate;
        public long endDate;
        public int leagueId = -1;
        public int leaderboardId = -1;
        public List<TournamentLeague> data = new List<TournamentLeague>();

        public TournamentData()
        {
        }

        public TournamentData(SCTournamentData scTournamentData)
        {
            id = scTournamentData.Id;
            startDate = scTournamentData.StartTime;
            endDate = scTournamentData.EndTime;
            // The server gives one board for the whole entry, so the leagues below get leaderboard
            // -1, and leagueId defaults to the first league, or to -1 when there is none.
            leaderboardId = scTournamentData.BoardId;
            for (int i = 0; i < scTournamentData.LeaguesCount; i++)
            {
                data.Add(new TournamentLeague(scTournamentData.GetLeagueAtIndex(i).Id, -1));
            }
            leagueId = data.Count > 0 ? data[0].id : -1;
        }

        // The same tournament, for one of its leagues
        public TournamentData ForLeague(TournamentLeague league)
        {
            TournamentData leagueData = new TournamentData();
            leagueData.id = id;
            leagueData.startDate = startDate;
            leagueData.endDate = endDate;
            leagueData.leagueId = league.id;
            // A league built from server data carries -1 here, so the copy's leaderboardId is -1
            // as well.
            leagueData.leaderboardId = league.leaderboard_id;
            leagueData.data.Add(league);
            return leagueData;
        }
    }
