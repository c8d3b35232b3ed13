/*
 * Merges a server list, in which the same tournament may appear several times, into one Tournament
 * per id, keeping each league once. Times come from the first entry seen for an id. leagues[k]
 * pairs with tournamentDataPerLeague[k], which is a copy of the tournament narrowed to that
 * league.
 */
using System.Collections.Generic;

// A tournament with all its leagues, gathered from the tournament data that the SWIM server lists.
public class Tournament
    {
        public int id;
        public long start_date;
        public long end_date;
        public List<TournamentLeague> leagues = new List<TournamentLeague>();
        public List<TournamentData> tournamentDataPerLeague = new List<TournamentData>();

        public static List<Tournament> FromTournamentData(List<TournamentData> tournamentDataList)
        {
            List<Tournament> tournaments = new List<Tournament>();
            foreach (TournamentData tournamentData in tournamentDataList)
            {
                Tournament tournament = tournaments.Find(x => x.id == tournamentData.id);
                if (tournament == null)
                {
                    tournament = new Tournament();
                    tournament.id = tournamentData.id;
                    tournament.start_date = tournamentData.startDate;
                    tournament.end_date = tournamentData.endDate;
                    tournaments.Add(tournament);
                }

                foreach (TournamentLeague league in tournamentData.data)
                {
                    // Leagues already seen by id are skipped: entries for tournament 7 with
                    // leagues 70, 71 and 71, 72 give the leagues 70, 71 and 72.
                    if (!tournament.leagues.Exists(x => x.id == league.id))
                    {
                        tournament.leagues.Add(league);
                        tournament.tournamentDataPerLeague.Add(tournamentData.ForLeague(league));
                    }
                }
            }
            return tournaments;
        }
    }
