// Stand-in for the SWIM SDK: the data that its asks and callbacks hand over (plain managed copies).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Swim.Social
{
    public class SCData : IDisposable
    {
        // What the native side hands over by pointer is a handle to a managed object, taken once.
        internal static IntPtr ToPtr(object value) { return GCHandle.ToIntPtr(GCHandle.Alloc(value)); }

        internal static object FromPtr(IntPtr ptr)
        {
            GCHandle handle = GCHandle.FromIntPtr(ptr);
            object value = handle.Target;
            handle.Free();
            return value;
        }

        public void Dispose() { }
    }

    public class DataArray<T> : SCData where T : SCData
    {
        private readonly T[] items;

        public DataArray(IntPtr ptr) : this((IEnumerable<T>)FromPtr(ptr)) { }

        internal DataArray(IEnumerable<T> items) { this.items = items.ToArray(); }

        public int Length { get { return items.Length; } }

        public T GetArrayElementCopy(int index) { return items[index]; }
    }

    public class SCMessage : SCData
    {
        public string Title, Body;
        public bool IsDurable;

        internal SCMessage() { }

        public SCMessage(IntPtr ptr)
        {
            var message = (SCMessage)FromPtr(ptr);
            Title = message.Title;
            Body = message.Body;
            IsDurable = message.IsDurable;
        }
    }

    public class SCNetworkData : SCData
    {
        public byte NetworkType;
        public string NetworkId;
    }

    public class SCPackageData : SCData
    {
        public int AccountId;
        public string Package;
    }

    public class SCPlayerData : SCData
    {
        public int AccountId;
        public string PlayerName;
    }

    public class SCPlayersMap : SCData
    {
        internal readonly Dictionary<int, SCPlayerData> Players = new Dictionary<int, SCPlayerData>();

        public SCPlayerData SearchForAccountId(int accountId)
        {
            SCPlayerData player;
            return Players.TryGetValue(accountId, out player) ? player : null;
        }
    }

    public class SCLeagueData : SCData
    {
        public int Id;
    }

    public class SCTournamentData : SCData
    {
        public int Id, BoardId = -1;
        public string Name;
        public long StartTime, EndTime;
        internal int[] Leagues;

        public int LeaguesCount { get { return Leagues.Length; } }

        public SCLeagueData GetLeagueAtIndex(int index) { return new SCLeagueData { Id = Leagues[index] }; }
    }

    public class SCBoardPlayer : SCData
    {
        public uint AccountId, Position, ScoreValue;
    }

    public class SCBoardData : SCData
    {
        public uint BoardKey;
        internal List<SCBoardPlayer> Players = new List<SCBoardPlayer>();

        public DataArray<SCBoardPlayer> GetPlayerDataCopy() { return new DataArray<SCBoardPlayer>(Players); }
    }

    public class SCGetScoresResponse : SCData
    {
        internal List<SCBoardData> Boards = new List<SCBoardData>();

        public DataArray<SCBoardData> GetBoardsCopy() { return new DataArray<SCBoardData>(Boards); }
    }
}
