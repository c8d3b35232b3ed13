/*
 * Holds two cooperating pieces built on the Swim.Social SDK. DefaultConnectionService configures
 * and starts the SDK connection, subscribes to its error events and turns them into public state
 * fields, SWIMManager's maintenance flag and caller-supplied callbacks. SWIMLeaderboardData
 * implements ILeaderboardData: each method creates an SDK ask, sets its inputs, attaches an
 * OnFinished handler and then starts it, so results arrive asynchronously through the response
 * callback. Native result arrays are read one element copy at a time inside using blocks, which
 * dispose each copy once it has been converted into managed TournamentData or PlayerRecord
 * objects. Initialize must run before the Connect(ConfigurableSDKSettings) overload, because that
 * overload uses the stored SDK instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Swim.Social;
using UnityEngine;

namespace Swim.Social
{
public class DefaultConnectionService : ISwimConnectionService, ISwimService
{
    /// <summary>
    /// Passed as ServerCAPath by Connect(int, string, int) only.
    /// </summary>
    private const string CertPath = "ca.pem";
    /// <summary>
    /// Passed with blowfishPWD into the connection settings by Connect(int, string, int); the
    /// ConfigurableSDKSettings overload does not use either constant.
    /// </summary>
    private const string blowfishIV = "BLOWFISH_IV_PLACEHOLDER";
    private const string blowfishPWD = "BLOWFISH_PASSWORD_PLACEHOLDER";
    public const string SWIMEnvironmentType = "PRODUCTION";
    
    /// <summary>
    /// These delegates start as empty lambdas so the event handlers can call Invoke without a null
    /// check; callers replace them to react.
    /// </summary>
    public System.Action LoginFromAnotherDevice = () => { };
    public System.Action IncorrectGameVersion = () => { };
    public System.Action<string, string, string, int> PlayerBanned = (a,b,c,d) => { };
    /// <summary>
    /// Cast to byte and used only when DefaultNetworkIdToCheckin is non-empty.
    /// </summary>
    public int DefaultNetworkTypeToCheckin = 4;
    public string DefaultNetworkIdToCheckin = string.Empty;

    /// <summary>
    /// True only for maintenance with a nonzero end time; both the generic server message and the
    /// manual-reconnect state set it to false.
    /// </summary>
    public bool ErrorIsMaitananceMessage = false;
    public int ServerErrorCode = -1;
    public string ServerErrorMessage = null;
    /// <summary>
    /// Set once a login from another device is detected, so that a later WaitingForManualReconnect
    /// state does not overwrite the message shown to the player.
    /// </summary>
    public bool SuspendErrorMessage = false;
    public bool SwimPlayerIsBanned = false;
    public string SwimPlayerBannedReport = string.Empty;
    private int reconnections = 0;
    private const int minReconnectionsUntilError = 2;
    private DateTime lastReconnect = DateTime.MinValue;
    private readonly TimeSpan reconnectOftenInterval = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Null until Initialize; used by GetSDKInstance and by the ConfigurableSDKSettings Connect
    /// overload.
    /// </summary>
    private Swim.Social.SocialSDK SDKInstance = null;
    
    public DefaultConnectionService()
    {
    }
    
    /// <summary>
    /// Each call adds another subscription to every event, so calling it twice would run each
    /// handler twice for one event.
    /// </summary>
    public void Initialize(SocialSDK SDK)
    {
        SDKInstance = SDK;
        SDK.OnCheckInFromAnotherDeviceError += SDK_OnCheckInFromAnotherDeviceError;
        SDK.OnVersionTooOldError += SDK_OnVersionTooOldError;
        SDK.OnConnectionStateChanged += SDK_OnConnectionStateChanged;
        SDK.OnMessageReceived += SdkOnOnMessageReceived;
        SDK.OnMaintananceModeError += SdkOnOnMaintananceModeError;
        SDK.OnPlayerBannedError += SdkOnOnPlayerBannedError;
        
        ConsoleCommandManager.RegisterConsoleCommand("maswim", FakeSwimMaitanance, "Raises fake swim maitanance");
        ConsoleCommandManager.RegisterConsoleCommand("erswim", FakeSwimError, "Raises fake swim maitanance");
    }

    public SocialSDK GetSDKInstance()
    {
        return SDKInstance;
    }
    
    /// <summary>
    /// Passes a null message and an end time 100000 past the current timestamp; the nonzero end
    /// time takes the planned-maintenance branch with the localized template.
    /// </summary>
    private void FakeSwimMaitanance()
    {
        SdkOnOnMaintananceModeError(null ,Utils.getSystemTimestamp()+100000,Utils.getSystemTimestamp());
    }

    /// <summary>
    /// An end time of 0 takes the generic server-message branch of the maintenance handler.
    /// </summary>
    private void FakeSwimError()
    {
        SdkOnOnMaintananceModeError(null ,0,Utils.getSystemTimestamp());
    }

    /// <summary>
    /// Sets the ban state before notifying subscribers, so a handler can already read both fields;
    /// account 42 with reasons "A", "B", "C" gives "Player 42 Banned! (Reason: A B C) ".
    /// </summary>
    private void SdkOnOnPlayerBannedError(string ReasonName, string ReasonText, string ReasonOther, int AccountId)
    {
        SwimPlayerIsBanned = true;
        SwimPlayerBannedReport = string.Format("Player {0} Banned! (Reason: {1} {2} {3}) ", AccountId, ReasonName, ReasonText, ReasonOther);
        PlayerBanned.Invoke(ReasonName, ReasonText, ReasonOther, AccountId);
    }

    /// <summary>
    /// An endTime of 0 means no known end, so the generic localized text is used; otherwise the
    /// timestamp becomes a DateTime for the text. Both branches end by putting SWIMManager into
    /// maintenance mode.
    /// </summary>
    private void SdkOnOnMaintananceModeError(string message, long endTime, long actualTime)
    {
        if (endTime == 0)
        {
            ServerErrorMessage = Localizer.text("MAINTENANCE_SERVER");
            ErrorIsMaitananceMessage = false;
        }
        else
        {
            DateTime end = Utils.getDateTimeFromTimestamp(endTime);
            // A null or whitespace-only server message is replaced by the localized
            // planned-maintenance template filled with the end time.
            if (message == null || message.Trim() == string.Empty)
            {
                message = string.Format(Localizer.text("MAINTENANCE_PLANNED"), end);
            }

            // A server message that carries its own placeholder gets the end time too, so "Back at
            // {0}" becomes "Back at " followed by the formatted end DateTime.
            if (message.Contains("{0}"))
            {
                message = string.Format(message, end);
            }
            ServerErrorMessage = message;
            ErrorIsMaitananceMessage = true;
        }        
        
        SWIMManager.Instance.IsSwimInMaintenanceMode = true;
    }

    private static void EmptyAction()
    {
    }

    /// <summary>
    /// Only non-durable messages whose body is exactly "LoginFromAnotherDevice" act; this path
    /// checks out of the SDK before suppressing errors and notifying subscribers.
    /// </summary>
    private void SdkOnOnMessageReceived(SCMessage scMessage)
    {
        if (!scMessage.IsDurable)
        {
            if (scMessage.Body == @"LoginFromAnotherDevice")
            {
                Swim.Social.SocialSDK.Instance.CheckOut();
                SuspendErrorMessage = true;
                LoginFromAnotherDevice.Invoke();
            }
        }
    }

    /// <summary>
    /// The required version is ignored; subscribers get only the notification.
    /// </summary>
    private void SDK_OnVersionTooOldError(string RequiredVersion)
    {
        IncorrectGameVersion.Invoke();
    }

    /// <summary>
    /// Only WaitingForManualReconnect replaces the error text, and only while it is not suppressed;
    /// every state change is logged for crash reports.
    /// </summary>
    private void SDK_OnConnectionStateChanged(EConnectionState NewConnectionState)
    {
        if (NewConnectionState.Equals(EConnectionState.WaitingForManualReconnect) && !SuspendErrorMessage)
        {
            ServerErrorMessage = Localizer.text("MAINTENANCE_SERVER");
            ErrorIsMaitananceMessage = false;
        }

        CrashlyticsHelper.SetKeyValue("SWIM_Connection_State", NewConnectionState);
        CrashlyticsHelper.Log("SWIM changed connection state to " + NewConnectionState);
    }

    /// <summary>
    /// Same result as the durable-message path, but without calling CheckOut.
    /// </summary>
    private void SDK_OnCheckInFromAnotherDeviceError(int AccountID)
    {
        SuspendErrorMessage = true;
        LoginFromAnotherDevice.Invoke();
    }

    /// <summary>
    /// A do-while loop, so the coroutine always waits at least one frame, then checks reachability
    /// once per frame and reconnects as soon as the internet is reachable.
    /// </summary>
    public static IEnumerator ReconnectWhenReady()
    {
        do
        {
            yield return null;
        } while (!InternetConnectionManager.Instance.getInternetReachability());
        Swim.Social.SocialSDK.Instance.ManuallyReconnect();
    }

    /// <summary>
    /// The settings object is disposed when the using block ends, right after Setup, and SwimStart
    /// runs only after that.
    /// </summary>
    public void Connect(int appId, string swimServerAddres, int swimServerPort)
    {
        using (SDKSettingsData data = SDKSettingsData.Construct())
        {
            // The UDID is set to empty rather than left unset.
            data.UDID = string.Empty;
            data.ServerAddress = swimServerAddres;
            data.AppId = appId;
            data.GameVersion = Application.version;
            data.ServerPort = swimServerPort;
            data.BlowFishKey = blowfishIV;
            data.BlowFishPassword = blowfishPWD;
            data.ServerCAPath = CertPath;
            // Automatic check-in is configured only when a network id has been supplied; otherwise
            // neither check-in field is set.
            if (!string.IsNullOrEmpty(DefaultNetworkIdToCheckin))
            {
                data.NetworkIdUsedForAutoCheckin = DefaultNetworkIdToCheckin;
                data.NetworkTypeUsedForAutoCheckin = (byte) DefaultNetworkTypeToCheckin;
            }

            
            SocialSDK.Instance.Setup(data);
        }

        SocialSDK.Instance.SwimStart(true);
    }

    /// <summary>
    /// Uses SDKInstance, which stays null until Initialize has run, unlike the other overload,
    /// which uses SocialSDK.Instance.
    /// </summary>
    public void Connect(ConfigurableSDKSettings Settings)
    {
        using (SDKSettingsData data = SDKSettingsData.Construct())
        {
            Settings.FillSDKSettingsData(data);
            SDKInstance.Setup(data);
        }
        SDKInstance.SwimStart(true);
    }
}
}

/// <summary>
/// Implements the leaderboard backend through SDK asks; every response callback runs from the ask's
/// OnFinished handler, never before StartExecution, and a failed ask sets the LiveEventAsksProblems
/// crash key.
/// </summary>
public class SWIMLeaderboardData : ILeaderboardData
    {
        public void GetTournaments(Action<bool, List<TournamentData>> response)
        {
            // Converts each native tournament into a TournamentData while its element copy is
            // still alive; the callback runs inside the using block, so the result array is
            // disposed only after the callback returns. A failure passes a null list.
            ListTournamentsAsk ask = SocialSDK.Instance.CreateAsk<ListTournamentsAsk>();
            ask.OnFinished += delegate(Ask finished)
            {
                if (ask.Result_Succeded)
                {
                    using (ask.Result_Tournaments)
                    {
                        List<TournamentData> tournaments = new List<TournamentData>();
                        for (int i = 0; i < ask.Result_Tournaments.Length; i++)
                        {
                            using (SCTournamentData scTournamentData = ask.Result_Tournaments.GetArrayElementCopy(i))
                            {
                                tournaments.Add(new TournamentData(scTournamentData));
                            }
                        }

                        response.Invoke(true, tournaments);
                    }
                }
                else
                {
                    CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                    CrashlyticsHelper.Log("SWIMLeaderboardData - GetTournamentsAsk failure");
                    response.Invoke(false, null);
                }
            };
            ask.StartExecution();
        }

        public void GetLeaderboardId(int tournamentId, Action<bool, int> response)
        {
            // Searches the player's own tournaments for the first one with this id and a
            // non-negative board id. A successful search with no match returns (true, -1), a
            // failed ask returns (false, -1), so callers need the bool to tell "not found" from
            // "failed".
            GetPlayerTournamentsAsk ask = SocialSDK.Instance.CreateAsk<GetPlayerTournamentsAsk>();
            ask.OnFinished += delegate(Ask finished)
            {
                if (ask.Result_Succeded)
                {
                    using (ask.Result_Tournaments)
                    {
                        for (int i = 0; i < ask.Result_Tournaments.Length; i++)
                        {
                            using (SCTournamentData scTournamentData = ask.Result_Tournaments.GetArrayElementCopy(i))
                            {
                                if (scTournamentData.Id == tournamentId && scTournamentData.BoardId >= 0)
                                {
                                    int leagueId = scTournamentData.LeaguesCount > 0 ? scTournamentData.GetLeagueAtIndex(0).Id : -1;
                                    response.Invoke(true, scTournamentData.BoardId);
                                    // Returning from inside the using blocks still disposes both
                                    // the current element copy and the result array.
                                    return;
                                }
                            }
                        }
                        response.Invoke(true, -1);
                    }
                }
                else
                {
                    CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                    CrashlyticsHelper.Log("SWIMLeaderboardData - GetPlayerTournnamentAsk failure");
                    response.Invoke(false, -1);
                }
            };
            ask.StartExecution();
        }

        public void JoinTournament(int tournamentId, int leagueId, Action<bool, int> response)
        {
            var joinAsk = SocialSDK.Instance.CreateAsk<JoinTournamentAsk>();
            joinAsk.TournamentID = tournamentId;
            joinAsk.LeagueID = leagueId;
            joinAsk.OnFinished += delegate(Ask askFinished)
            {
                // On success the caller receives the board id of the tournament just joined, for
                // use with SetScore and GetScores.
                if (joinAsk.Result_Succeded)
                {
                    response.Invoke(true, joinAsk.Result_Tournament.BoardId);
                }
                else
                {
                    CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                    CrashlyticsHelper.Log("SWIMLeaderboardData - JoinTournamentAsk failure");
                    response.Invoke(false, -1);
                }
            };
            joinAsk.StartExecution();
        }

        public void SetScore(int leaderboardId, int score, System.Action<bool> response)
        {
            SetSingleScoreAsk ask = SocialSDK.Instance.CreateAsk<SetSingleScoreAsk>();
            // Both values are cast to uint without a check, so a negative score such as -1 is sent
            // as 4294967295.
            ask.Score = (uint) score;
            ask.BoardKey = (uint) leaderboardId;
            ask.OnFinished += delegate(Ask finished)
            {
                // Only the success flag reaches the caller; no other result is read from this ask.
                response.Invoke(ask.Result_Succeded);
            };
            ask.StartExecution();
        }

        public void GetScores(int leaderboardId, int firstPosition, int lastPosition, System.Action<bool, List<PlayerRecord>> response)
        {
            GetScoresAsk ask = SocialSDK.Instance.CreateAsk<GetScoresAsk>();
            // The range is sent as a start and a count in strings: first 1 and last 10 give "1"
            // and "9".
            ask.RequestCollection.RequestRange(1, firstPosition.ToString(),
                (lastPosition - firstPosition).ToString(),
                new int[] {leaderboardId});
            ask.OnFinished += delegate(Ask finished)
            {
                // Tracks whether any matching board has answered, so that no match at all still
                // ends in one successful empty-list response.
                bool responseSent = false;
                if (ask.Result_Status)
                {
                    using (ask.Result_ScoreResponses)
                    {
                        for (int i = 0; i < ask.Result_ScoreResponses.Length; i++)
                        {
                            using (SCGetScoresResponse scGetScoresResponse = ask.Result_ScoreResponses.GetArrayElementCopy(i))
                            {
                                using (DataArray<SCBoardData> boards = scGetScoresResponse.GetBoardsCopy())
                                {
                                    for (int j = 0; j < boards.Length; j++)
                                    {
                                        using (SCBoardData board = boards.GetArrayElementCopy(j))
                                        {
                                            // Responses can contain other boards; only the one
                                            // whose key equals the requested leaderboard is read.
                                            if (board.BoardKey != leaderboardId)
                                                continue;
                                            using (DataArray<SCBoardPlayer> players = board.GetPlayerDataCopy())
                                            {
                                                List<PlayerRecord> records = new List<PlayerRecord>();
                                                for (int index = 0; index < players.Length; index++)
                                                {
                                                    using (var player = players.GetArrayElementCopy(index))
                                                    {
                                                        PlayerRecord playerRecord = new PlayerRecord();
                                                        // Names come from the separate players map, looked
                                                        // up by account id cast to int; IsPlayer marks the
                                                        // local account by comparing with the SDK's
                                                        // AccountID.
                                                        using (SCPlayerData scPlayerData = ask.Result_PlayersMap.SearchForAccountId((int)player.AccountId))
                                                        {
                                                            playerRecord.Name = scPlayerData.PlayerName;
                                                        }
                                                        playerRecord.IsPlayer = player.AccountId == SocialSDK.Instance.AccountID;
                                                        playerRecord.Position = (int) player.Position;
                                                        playerRecord.Score = (int) player.ScoreValue;
                                                        playerRecord.AccountId = player.AccountId;
                                                        records.Add(playerRecord);
                                                    }
                                                }
                                                // OrderBy is a stable sort, so entries with equal
                                                // positions keep the order in which the server sent
                                                // them.
                                                records = records.OrderBy(x => x.Position).ToList();
                                                responseSent = true;
                                                response.Invoke(true, records);
                                            }
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }
                    // The players map sits outside the using blocks and is disposed explicitly
                    // here, after every lookup into it is done.
                    ask.Result_PlayersMap.Dispose();
                    
                    if (!responseSent)
                        response.Invoke(true, new List<PlayerRecord>());
                }
                else
                {
                    CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                    CrashlyticsHelper.Log("SWIMLeaderboardData - GetScoresAsk failure");
                    response.Invoke(false, null);
                }
                
            };
            ask.StartExecution();
        }
        
        public void GetPlayerScore(int leaderboardId, Action<bool, PlayerRecord> response)
        {

            GetScoresAsk ask = SocialSDK.Instance.CreateAsk<GetScoresAsk>();
            // Requests only the local player's entry for this board, then scans the returned
            // boards for the own account id.
            ask.RequestCollection.RequestPlayer(1,new int[] {leaderboardId});
            ask.OnFinished += delegate(Ask finished)
            {
                PlayerRecord playerRecord = null;
                if (ask.Result_Status)
                {
                    using (ask.Result_ScoreResponses)
                    {
                        for (int i = 0; i < ask.Result_ScoreResponses.Length; i++)
                        {
                            using (SCGetScoresResponse scGetScoresResponse =
                                ask.Result_ScoreResponses.GetArrayElementCopy(i))
                            {
                                using (DataArray<SCBoardData> boards = scGetScoresResponse.GetBoardsCopy())
                                {
                                    for (int j = 0; j < boards.Length; j++)
                                    {
                                        using (SCBoardData board = boards.GetArrayElementCopy(j))
                                        {
                                            if (board.BoardKey != leaderboardId)
                                                continue;
                                            using (DataArray<SCBoardPlayer> players = board.GetPlayerDataCopy())
                                            {
                                                for (int index = 0; index < players.Length; index++)
                                                {
                                                    using (var player = players.GetArrayElementCopy(index))
                                                    {
                                                        if (player.AccountId ==
                                                            SocialSDK.Instance.AccountID)
                                                        {
                                                            playerRecord = new PlayerRecord();
                                                            using (SCPlayerData scPlayerData =
                                                                ask.Result_PlayersMap.SearchForAccountId((int)
                                                                    player.AccountId))
                                                            {
                                                                playerRecord.Name = scPlayerData.PlayerName;
                                                            }

                                                            playerRecord.IsPlayer = true;
                                                            playerRecord.Position = (int) player.Position;
                                                            playerRecord.Score = (int) player.ScoreValue;
                                                            playerRecord.AccountId = player.AccountId;
                                                            // The break leaves only the player loop, so later
                                                            // responses and boards are still scanned and a later
                                                            // match would replace this record.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    ask.Result_PlayersMap.Dispose();
                    // Success with a null record means the request worked but the local player has
                    // no entry on this board.
                    response.Invoke(true, playerRecord);
                    
                }
                else
                {
                    CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                    CrashlyticsHelper.Log("SWIMLeaderboardData - GetScoresAsk (PP) failure");
                    response.Invoke(false, null);
                }
            };
            ask.StartExecution();
        }
    }
