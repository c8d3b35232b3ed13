/// <summary>
/// One leaderboard entry: name, rank, score, account id and own-player flag.
/// </summary>
public class PlayerRecord
    {
        public string Name;
        public int Position;
        public int Score;
        public bool IsPlayer;
        public uint AccountId;
    }
