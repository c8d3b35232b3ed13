// What the players up to a position of a tournament's league win.
public class TournamentReward
    {
        public int lastPosition;
        public CustomReward reward;
        public int rankPoints;
    }
