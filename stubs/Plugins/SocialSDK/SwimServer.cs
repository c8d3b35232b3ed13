// Stand-in for the SWIM server: accounts, profile packages, messages, tournaments, leaderboards and Redis hashes, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Swim.Social
{
    // Nothing is dialled: the SDK stand-in calls it directly. Tests (the host) seed it through its public members.
    public static class SwimServer
    {
        internal class Account
        {
            public int Id;
            public string Udid, Name = string.Empty, Package;
            public string[] Ban;
            public int ReadMessages;
            public readonly List<SCNetworkData> Networks = new List<SCNetworkData>();
            public readonly List<SCMessage> Inbox = new List<SCMessage>(), Live = new List<SCMessage>();
        }

        private class Tournament
        {
            public int Id;
            public string Name, Config;
            public long Start, End;
            public int[] Leagues;
            public uint[] Boards;
            public uint GlobalBoard;
            public bool LowerIsBetter;
            public readonly Dictionary<int, uint> Members = new Dictionary<int, uint>();
        }

        private class Score
        {
            public int AccountId;
            public uint Value;
            public long Order;
        }

        private static readonly List<Account> accounts = new List<Account>();
        private static readonly List<string> devices = new List<string>();
        private static readonly List<Tournament> tournaments = new List<Tournament>();
        private static readonly Dictionary<uint, List<Score>> boards = new Dictionary<uint, List<Score>>();
        private static readonly Dictionary<string, Dictionary<string, long>> redis = new Dictionary<string, Dictionary<string, long>>();
        private static long scoreOrder;

        // Server-wide errors: maintenance (EndTime 0: no planned end) and the oldest game version allowed.
        public static bool Maintenance;
        public static string MaintenanceMessage;
        public static long MaintenanceEndTime;
        public static string RequiredVersion;

        private static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "SocialSDK", "SwimServer.json");

        static SwimServer() { Reset(); }

        public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        // Forgets everything and loads the tournaments of the settings file (times in seconds from now; a tournament's global board,
        // its order, where the lower score is the better, and the custom config that its end message carries).
        public static void Reset()
        {
            accounts.Clear();
            devices.Clear();
            tournaments.Clear();
            boards.Clear();
            redis.Clear();
            Maintenance = false;
            MaintenanceMessage = RequiredVersion = null;
            MaintenanceEndTime = 0;
            if (!File.Exists(SettingsPath)) return;
            using (var settings = JsonDocument.Parse(File.ReadAllText(SettingsPath)))
            {
                var listed = settings.RootElement.GetProperty("tournaments").EnumerateArray().ToList();
                foreach (var t in listed)
                    AddTournament(t.GetProperty("id").GetInt32(), t.GetProperty("name").GetString(),
                        Now + t.GetProperty("startsIn").GetInt64(), Now + t.GetProperty("endsIn").GetInt64(),
                        t.GetProperty("leagues").EnumerateArray().Select(l => l.GetInt32()).ToArray());
                // The global boards once every league has its board, numbered from 1.
                foreach (var t in listed)
                {
                    var added = tournaments.First(a => a.Id == t.GetProperty("id").GetInt32());
                    added.GlobalBoard = t.GetProperty("globalBoard").GetUInt32();
                    added.LowerIsBetter = t.GetProperty("lowerIsBetter").GetBoolean();
                    added.Config = t.GetProperty("config").GetRawText();
                }
            }
        }

        // Each league of a tournament gets its own leaderboard, numbered after every board in use (the global boards too); a tournament
        // posted again under its id takes the place of the one before, with its global board, order and config.
        public static void AddTournament(int id, string name, long startTime, long endTime, params int[] leagueIds)
        {
            var before = tournaments.FirstOrDefault(t => t.Id == id) ?? new Tournament();
            tournaments.Remove(before);
            uint lastBoard = boards.Keys.Concat(tournaments.SelectMany(t => t.Boards.Append(t.GlobalBoard))).Append(before.GlobalBoard).Max();
            tournaments.Add(new Tournament
            {
                Id = id, Name = name, Start = startTime, End = endTime, Leagues = leagueIds,
                Boards = leagueIds.Select((l, i) => lastBoard + 1 + (uint)i).ToArray(),
                GlobalBoard = before.GlobalBoard, LowerIsBetter = before.LowerIsBetter, Config = before.Config
            });
        }

        // The tournament ends now: each member gets SWIM's control:tournament-end message with its league, best score and position (from 0).
        public static void EndTournament(int id)
        {
            var tournament = tournaments.First(t => t.Id == id);
            tournament.End = Now;
            foreach (var member in tournament.Members)
            {
                var player = Ranking(member.Value).FirstOrDefault(p => p.AccountId == member.Key);
                if (player != null)
                    SendMessage(member.Key, "control:tournament-end", string.Format("{{\"tid\":{0},\"n\":\"{1}\",\"lid\":{2},\"sv\":{3},\"bp\":{4},\"tcfg\":{5}}}",
                        id, tournament.Name, tournament.Leagues[Array.IndexOf(tournament.Boards, member.Value)], player.ScoreValue, player.Position, tournament.Config ?? "{}"));
            }
        }

        public static int CreateAccount(string name)
        {
            var account = new Account { Id = accounts.Count + 1, Name = name ?? string.Empty };
            accounts.Add(account);
            return account.Id;
        }

        public static void Ban(int accountId, string reasonName, string reasonText, string reasonOther)
        {
            Find(accountId).Ban = new[] { reasonName, reasonText, reasonOther };
        }

        // A durable message waits in the account's inbox; another one is pushed to the account's client if it is there.
        public static void SendMessage(int accountId, string title, string body, bool durable = true)
        {
            var account = Find(accountId);
            (durable ? account.Inbox : account.Live).Add(new SCMessage { Title = title, Body = body, IsDurable = durable });
        }

        // Keeps the player's best score on the board: the higher, or the lower where its tournament says so.
        public static void SetScore(uint boardKey, int accountId, uint score)
        {
            List<Score> board;
            if (!boards.TryGetValue(boardKey, out board)) boards[boardKey] = board = new List<Score>();
            var entry = board.FirstOrDefault(s => s.AccountId == accountId);
            if (entry == null) board.Add(entry = new Score { AccountId = accountId });
            else if (LowerIsBetter(boardKey) ? entry.Value <= score : entry.Value >= score) return;
            entry.Value = score;
            entry.Order = ++scoreOrder;
        }

        private static bool LowerIsBetter(uint boardKey)
        {
            return tournaments.Any(t => t.LowerIsBetter && (t.GlobalBoard == boardKey || t.Boards.Contains(boardKey)));
        }

        internal static Account Find(int accountId) { return accounts.FirstOrDefault(a => a.Id == accountId); }

        internal static int DeviceId(string udid)
        {
            if (!devices.Contains(udid)) devices.Add(udid);
            return devices.IndexOf(udid) + 1;
        }

        internal static EErrorType CheckConnection(string gameVersion)
        {
            Version required, game;
            if (Maintenance) return EErrorType.Maintenance;
            if (Version.TryParse(RequiredVersion, out required) && (!Version.TryParse(gameVersion, out game) || game < required))
                return EErrorType.VersionTooOld;
            return EErrorType.None;
        }

        // A network id finds the account that holds it; else the device's own account, made at its first check-in.
        internal static Account CheckIn(string udid, byte networkType, string networkId, string name)
        {
            bool withNetwork = !string.IsNullOrEmpty(networkId);
            var account = withNetwork ? accounts.FirstOrDefault(a => a.Networks.Any(n => n.NetworkType == networkType && n.NetworkId == networkId)) : null;
            account = account ?? accounts.FirstOrDefault(a => a.Udid == udid) ?? Find(CreateAccount(null));
            account.Udid = account.Udid ?? udid;
            if (withNetwork && !account.Networks.Any(n => n.NetworkType == networkType && n.NetworkId == networkId))
                account.Networks.Add(new SCNetworkData { NetworkType = networkType, NetworkId = networkId });
            if (!string.IsNullOrEmpty(name)) account.Name = name;
            return account;
        }

        internal static IEnumerable<SCTournamentData> Tournaments(Account account, bool joinedOnly)
        {
            return tournaments.Where(t => t.End > Now && (!joinedOnly || t.Members.ContainsKey(account.Id))).Select(t => Data(t, account));
        }

        internal static SCTournamentData Join(Account account, int tournamentId, int leagueId)
        {
            var tournament = tournaments.FirstOrDefault(t => t.Id == tournamentId && t.Start <= Now && t.End > Now);
            int league = tournament == null ? -1 : Array.IndexOf(tournament.Leagues, leagueId);
            if (league < 0) return null;
            if (!tournament.Members.ContainsKey(account.Id)) tournament.Members[account.Id] = tournament.Boards[league];
            return Data(tournament, account);
        }

        private static SCTournamentData Data(Tournament t, Account account)
        {
            uint board;
            return new SCTournamentData
            {
                Id = t.Id, Name = t.Name, StartTime = t.Start, EndTime = t.End, Leagues = t.Leagues,
                BoardId = t.Members.TryGetValue(account.Id, out board) ? (int)board : -1
            };
        }

        // The board's players from the best, positions counted from 0.
        internal static List<SCBoardPlayer> Ranking(uint boardKey)
        {
            List<Score> board;
            if (!boards.TryGetValue(boardKey, out board)) return new List<SCBoardPlayer>();
            return (LowerIsBetter(boardKey) ? board.OrderBy(s => s.Value) : board.OrderByDescending(s => s.Value)).ThenBy(s => s.Order)
                .Select((s, i) => new SCBoardPlayer { AccountId = (uint)s.AccountId, Position = (uint)i, ScoreValue = s.Value }).ToList();
        }

        // The Redis commands the game sends to its hashes; null for any other.
        internal static string[] Redis(int redisId, string command, string key, string[] arguments)
        {
            string name = redisId + ":" + key;
            Dictionary<string, long> hash;
            redis.TryGetValue(name, out hash);
            switch (command.ToUpperInvariant())
            {
                case "HGETALL":
                    return new[] { "{" + string.Join(", ", (hash ?? new Dictionary<string, long>()).Select(p => p.Key + "=" + p.Value)) + "}" };
                case "HINCRBY":
                    if (hash == null) redis[name] = hash = new Dictionary<string, long>();
                    long value;
                    hash.TryGetValue(arguments[0], out value);
                    hash[arguments[0]] = value += long.Parse(arguments[1]);
                    return new[] { value.ToString() };
                case "DEL":
                    return new[] { redis.Remove(name) ? "1" : "0" };
                default:
                    return null;
            }
        }
    }
}
