/*
 * Keeps one scene-persistent controller that sends leaderboard and tournament requests to an
 * ILeaderboardData backend, which Awake picks from the static useFakeData flag. Each public method
 * writes a crash-report log line and forwards its call to Data, then passes the backend's callback
 * result on to the caller. GetTournaments also caches the converted tournaments in
 * currentTournaments when the call succeeds. Awake registers debug console commands that parse
 * their string arguments and call these methods. Data is null until Awake runs, so no request can
 * be made before then.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LeaderboardController : MonoBehaviour
{
    /// <summary>
    /// The one live controller: set in Awake, and cleared by the lbfake and lbreal commands so that
    /// a later instance can take its place.
    /// </summary>
    private static LeaderboardController _instance = null;
    
    /// <summary>
    /// Static so the choice outlives the destroyed controller; it is read only in Awake, so a
    /// change takes effect in the next instance.
    /// </summary>
    private static bool useFakeData = false;

    private ILeaderboardData Data { get; set; }

    /// <summary>
    /// Null until a GetTournaments call succeeds; a failed call leaves the previous list in place.
    /// </summary>
    public List<Tournament> currentTournaments { get; private set; }

    public static bool UseFakeData
    {
        get { return useFakeData;}
    }
    
    public static LeaderboardController Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // A Unity object tests false once destroyed, so a stale reference does not block a new
        // instance; a second live instance destroys itself here and never registers commands.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);

        // The backend is fixed for this instance's lifetime; switching needs a new instance, which
        // is what the switch commands arrange.
        if (useFakeData)
        {
            Data = new FakeLeaderboardData();
        }
        else
        {
            Data = new SWIMLeaderboardData();
        }
        

        ConsoleCommandManager.RegisterConsoleCommand("lbgetid",  consoleGetLeaderboardId,   "Get leaderboard id");
        ConsoleCommandManager.RegisterConsoleCommand("lblist",   consoleGetTournaments,     "Lists all tournaments");
        ConsoleCommandManager.RegisterConsoleCommand("lbget",    consoleGetLeaderboardRecords,    "Get leaderboard records (id, from, to)");
        ConsoleCommandManager.RegisterConsoleCommand("lbset", consoleSetLeaderboardScore,    "lbset [gametype] [score] - Sets given score for player in SWIM leaderboards for given game type");
        ConsoleCommandManager.RegisterConsoleCommand("lbme", consoleGetPlayerScore,    "Get your score for game type");
        ConsoleCommandManager.RegisterConsoleCommand("lbgetres", consoleGetMessages,    "Get messages/results about tournament end");
        ConsoleCommandManager.RegisterConsoleCommand("lbclres", consoleClearMessages,    "Clear messages/results about tournament end for given tournament id");
        ConsoleCommandManager.RegisterConsoleCommand("lbfake", consoleLeaderboardFake,    "Switch to use fake leaderboard data");
        ConsoleCommandManager.RegisterConsoleCommand("lbreal", consoleLeaderboardReal,    "Switch to use real/swim leaderboard data");

	}

    /// <summary>
    /// Sets the flag first, then destroys this object and clears _instance so that a later instance
    /// passes the Awake check and builds the fake backend.
    /// </summary>
    private void consoleLeaderboardFake(string obj)
    {
        useFakeData = true;
        Destroy(this.gameObject);
        _instance = null;
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    private void consoleLeaderboardReal(string obj)
    {
        useFakeData = false;
        Destroy(this.gameObject);
        _instance = null;
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    private void consoleClearMessages(string str)
    {
        // int.Parse throws on an empty or non-numeric argument, so "lbclres abc" fails before
        // GameData is touched.
        int tId = int.Parse(str);
        GameData.Instance.RemoveTournamentMessages(tId);
    }

    private void consoleGetMessages(string obj)
    {
        List<SWIMManager.TournamentEndMessage> messages = GameData.Instance.GetTournamentEndMessages();
        foreach (var msg in messages)
        {
            
        }

    }

    private void consoleGetPlayerScore(string str)
    {
        int lbId = int.Parse(str);
        getPlayerScore(lbId, (b, record) =>
        {

        });
    }

    private void consoleSetLeaderboardScore(string str)
    {
        // The argument is split on single spaces; "3 500" gives leaderboard 3 and score 500, a
        // missing second number throws IndexOutOfRangeException, and any non-numeric part throws
        // FormatException.
        string[] commandParts = str.Split(' ');
        int[] commandNumbers = commandParts.Select(int.Parse).ToArray();
        int lbId = commandNumbers[0];
        int score = commandNumbers[1];
        setScore(lbId, score, (ss) =>
        {
        });
    }

    private void consoleGetLeaderboardRecords(string obj)
    {
        // "7 1 10" requests board 7 from position 1 to 10; fewer than three numbers throw
        // IndexOutOfRangeException.
        string[] commandParts = obj.Split(' ');
        int[] commandNumbers = commandParts.Select(int.Parse).ToArray();
        
        int lbId = commandNumbers[0];
        int from = commandNumbers[1];
        int to = commandNumbers[2];
        getScores(lbId, from, to, (s, x) =>
        {
            for (int i = 0; i < x.Count; i++)
            {
                
            }
        });
    }

    private void consoleGetLeaderboardId(string str)
    {
        // TryParse writes 0 into id when parsing fails, replacing the -1, so a bad argument asks
        // about tournament 0.
        int id = -1;
        int.TryParse(str, out id);
        GetLeaderboardId(id, (s, x) =>
        {
        });
    }

    private void consoleGetTournaments(string str)
    {
        GetTournaments((success, td) =>
        {
            for (int i = 0; i < td.Count; i++)
            {
                
            }
        });
    }

    public void GetTournaments(System.Action<bool, List<TournamentData>> response)
    {
        CrashlyticsHelper.Log("LeaderboardController::GetTournaments()");
        Data.GetTournaments((success, td) =>
        {
            // The conversion runs only on success, because a failed backend call hands back a null
            // list; the caller still receives the raw list unchanged.
            currentTournaments = success ? Tournament.FromTournamentData(td) : currentTournaments;
            response.Invoke(success, td);
        });
    }
    
    public void GetLeaderboardId(int tournamentId, System.Action<bool,int> response)
    {
        CrashlyticsHelper.Log("LeaderboardController::GetLeaderboardId()");
        Data.GetLeaderboardId(tournamentId, response);
    }

    public void JoinTournament(int tournamentId, int leagueId, System.Action<bool, int> response)
    {
        // The crash-report key is set before the request is sent, so it records an attempt,
        // whatever the result.
        CrashlyticsHelper.SetKeyValue("PlayerJoinedTournament", true);
        CrashlyticsHelper.Log("LeaderboardController::JoinTournament()");
        Data.JoinTournament(tournamentId, leagueId, response);
    }
    
    public delegate void GeneralResponseDelegate(bool success);
    /// <summary>
    /// The lambda adapts the backend's Action&lt;bool&gt; to GeneralResponseDelegate and passes the
    /// success flag through unchanged.
    /// </summary>
    public void setScore(int leaderboardId, int score, GeneralResponseDelegate response)
    {
        CrashlyticsHelper.SetKeyValue("PlayerScoreSent", true);
        CrashlyticsHelper.Log("LeaderboardController::setScore()");
        Data.SetScore(leaderboardId, score, (s) =>
        {
            response.Invoke(s);
        });
    }
    
    public delegate void RecordListDelegate(bool success, List<PlayerRecord> recordList);
    public void getScores(int leaderboardId, int firstPosition, int lastPosition, RecordListDelegate response)
    {
        CrashlyticsHelper.Log("LeaderboardController::getScores()");
        Data.GetScores(leaderboardId, firstPosition, lastPosition,
            (s, list) =>
        {
            response.Invoke(s,list);
        });
    }

    public delegate void PlayerRecordDelegate(bool success, PlayerRecord playerRecord);
    public void getPlayerScore(int leaderboardId, PlayerRecordDelegate response)
    {
        CrashlyticsHelper.Log("LeaderboardController::getPlayerScore()");
        Data.GetPlayerScore(leaderboardId, (s, pos) =>
        {
            response.Invoke(s, pos);
        });
    }

    
    /// <summary>
    /// Passes straight through to the static LiveEventsController, which does not depend on the
    /// selected backend.
    /// </summary>
    public List<TournamentReward> getTournamentRewards(int leagueIndex, int eventLevel)
    {
        return LiveEventsController.getTournamentRewards(leagueIndex, eventLevel);
    }
}
