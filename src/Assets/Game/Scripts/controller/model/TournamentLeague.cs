// A league of a tournament: players of one rank level compete on its leaderboard.
public class TournamentLeague
    {
        public int id;
        public int leaderboard_id;

        public TournamentLeague(int id, int leaderboard_id)
        {
            this.id = id;
            this.leaderboard_id = leaderboard_id;
        }
    }
