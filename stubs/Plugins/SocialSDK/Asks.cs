// Stand-in for the SWIM SDK: asks to the server; each is answered from SwimServer's state on a later SDK tick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Swim.Social
{
    public class AskManager
    {
        internal static AskManager Current;
        private readonly List<Ask> pending = new List<Ask>();

        public AskManager() { Current = this; }

        public T CreateAsk<T>() where T : Ask, new()
        {
            T ask = new T();
            AddAsk(ask);
            return ask;
        }

        public void AddAsk(Ask ask) { ask.Manager = this; }

        internal void Start(Ask ask) { pending.Add(ask); }

        internal void Clear() { pending.Clear(); }

        // Answers the asks started so far; those started by the answers wait for the next tick.
        internal void Answer(SwimServer.Account checkedIn)
        {
            Ask[] asks = pending.ToArray();
            pending.Clear();
            foreach (Ask ask in asks) ask.Finish(checkedIn);
        }
    }

    // A coroutine may yield an ask: it waits until the answer came.
    public abstract class Ask : IEnumerator
    {
        internal AskManager Manager;
        private bool finished;

        public event Action<Ask> OnFinished;
        public bool Result_Succeded { get; private set; }

        /// <summary>
        /// Nothing is sent over a network here: the ask is only queued, and the next tick answers
        /// it at the earliest.
        /// </summary>
        public void StartExecution() { Manager.Start(this); }

        // Every ask needs a checked-in account.
        internal void Finish(SwimServer.Account account)
        {
            Result_Succeded = account != null && Run(account);
            finished = true;
            if (OnFinished != null) OnFinished(this);
        }

        internal abstract bool Run(SwimServer.Account account);

        public object Current { get { return null; } }
        public bool MoveNext() { return !finished; }
        public void Reset() { }
    }

    public class SetNameAsk : Ask
    {
        public string NewName;

        internal override bool Run(SwimServer.Account account)
        {
            if (string.IsNullOrEmpty(NewName)) return false;
            account.Name = NewName;
            return true;
        }
    }

    public class SendPackageStringAsk : Ask
    {
        public string PackageContents;

        internal override bool Run(SwimServer.Account account)
        {
            if (PackageContents == null) return false;
            account.Package = PackageContents;
            return true;
        }
    }

    public class GetPackagesAsk : Ask
    {
        public List<int> AccountIDs = new List<int>();
        public DataArray<SCPackageData> Result_Packages { get; private set; }

        internal override bool Run(SwimServer.Account account)
        {
            Result_Packages = new DataArray<SCPackageData>(AccountIDs.Select(SwimServer.Find).Where(a => a != null && a.Package != null)
                .Select(a => new SCPackageData { AccountId = a.Id, Package = a.Package }));
            return true;
        }
    }

    // The messages handed out here are the read ones that DeleteMessagesAsk deletes.
    public class GetMessagesAsk : Ask
    {
        public DataArray<SCMessage> Result_Messages { get; private set; }

        internal override bool Run(SwimServer.Account account)
        {
            Result_Messages = new DataArray<SCMessage>(account.Inbox);
            account.ReadMessages = account.Inbox.Count;
            return true;
        }
    }

    public class DeleteMessagesAsk : Ask
    {
        internal override bool Run(SwimServer.Account account)
        {
            account.Inbox.RemoveRange(0, account.ReadMessages);
            account.ReadMessages = 0;
            return true;
        }
    }

    public class ListTournamentsAsk : Ask
    {
        public DataArray<SCTournamentData> Result_Tournaments { get; private set; }

        internal override bool Run(SwimServer.Account account)
        {
            Result_Tournaments = new DataArray<SCTournamentData>(SwimServer.Tournaments(account, false));
            return true;
        }
    }

    public class GetPlayerTournamentsAsk : Ask
    {
        public DataArray<SCTournamentData> Result_Tournaments { get; private set; }

        internal override bool Run(SwimServer.Account account)
        {
            Result_Tournaments = new DataArray<SCTournamentData>(SwimServer.Tournaments(account, true));
            return true;
        }
    }

    public class JoinTournamentAsk : Ask
    {
        public int TournamentID, LeagueID;
        public SCTournamentData Result_Tournament { get; private set; }

        internal override bool Run(SwimServer.Account account)
        {
            Result_Tournament = SwimServer.Join(account, TournamentID, LeagueID);
            return Result_Tournament != null;
        }
    }

    public class SetSingleScoreAsk : Ask
    {
        public uint Score, BoardKey;

        internal override bool Run(SwimServer.Account account)
        {
            SwimServer.SetScore(BoardKey, account.Id, Score);
            return true;
        }
    }

    public class ScoresRequestCollection
    {
        internal readonly List<Func<int, SCBoardPlayer, bool>> Requests = new List<Func<int, SCBoardPlayer, bool>>();
        internal readonly List<int[]> Boards = new List<int[]>();

        // Count players from the position First (from 0) on each board.
        public void RequestRange(int ScoreIndex, string First, string Count, int[] BoardKeys)
        {
            int first = int.Parse(First), count = int.Parse(Count);
            // ScoreIndex is ignored here; with First "10" and Count "5", the players at positions
            // 10 to 14 are kept.
            Requests.Add((me, p) => p.Position >= first && p.Position < first + count);
            Boards.Add(BoardKeys);
        }

        // The asking player's own record on each board.
        public void RequestPlayer(int ScoreIndex, int[] BoardKeys)
        {
            Requests.Add((me, p) => p.AccountId == me);
            Boards.Add(BoardKeys);
        }
    }

    public class GetScoresAsk : Ask
    {
        public ScoresRequestCollection RequestCollection = new ScoresRequestCollection();
        public DataArray<SCGetScoresResponse> Result_ScoreResponses { get; private set; }
        public SCPlayersMap Result_PlayersMap { get; private set; }
        public bool Result_Status { get { return Result_Succeded; } }

        internal override bool Run(SwimServer.Account account)
        {
            var map = new SCPlayersMap();
            var responses = new List<SCGetScoresResponse>();
            for (int r = 0; r < RequestCollection.Requests.Count; r++)
            {
                var response = new SCGetScoresResponse();
                foreach (int key in RequestCollection.Boards[r])
                {
                    var board = new SCBoardData { BoardKey = (uint)key };
                    // Each board is ranked in process at answer time, and a player found on
                    // several requested boards gets one map entry.
                    board.Players.AddRange(SwimServer.Ranking((uint)key).Where(p => RequestCollection.Requests[r](account.Id, p)));
                    foreach (var player in board.Players)
                        map.Players[(int)player.AccountId] = new SCPlayerData { AccountId = (int)player.AccountId, PlayerName = SwimServer.Find((int)player.AccountId).Name };
                    response.Boards.Add(board);
                }
                responses.Add(response);
            }
            Result_ScoreResponses = new DataArray<SCGetScoresResponse>(responses);
            Result_PlayersMap = map;
            return true;
        }
    }

    // Receipt validation refuses: the purchase check stays in force.
    public class IAPVerificationAsk : Ask
    {
        public EAppStore AppStore;
        public string Receipt, Signature, TransactionId, ProductID, Currency;
        public int Quantity;
        public double Price;

        internal override bool Run(SwimServer.Account account) { return false; }
    }

    // No purchase was ever verified, so there is nothing to consume.
    public class IAPConsumeAsk : Ask
    {
        public EAppStore AppStore;
        public string TransactionId;

        internal override bool Run(SwimServer.Account account) { return false; }
    }

    public class RedisCommandInvokeAsk : Ask
    {
        private readonly int redisId;
        private readonly string command, key;
        private readonly string[] arguments;
        public string[] Result_Strings { get; private set; }

        public RedisCommandInvokeAsk(int RedisID, string Command, string Key, string[] Arguments)
        {
            redisId = RedisID;
            command = Command;
            key = Key;
            arguments = Arguments;
        }

        internal override bool Run(SwimServer.Account account)
        {
            // The command runs against the in-process store, so no server round trip takes place.
            Result_Strings = SwimServer.Redis(redisId, command, key, arguments);
            return Result_Strings != null;
        }
    }
}
