// Stand-in for the SWIM SDK: the native SocialSDKWrapper library's functions, run in process against SwimServer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Swim.Social.Internal
{
    public static class NativeCoreFunctions
    {
        public delegate void ConnectionStateChangedDelegate(int ConnectionState, string Message, int Code);
        public delegate void SocialEventDelegate(int SocialEvent);
        public delegate void ErrorVersionTooOldDelegate(string RequiredVersion);
        public delegate void ErrorMaintenanceModeDelegate(string Message, long EndTime, long ActualTime);
        public delegate void ErrorCheckInFromAnotherDeviceDelegate(int DeviceID);
        public delegate void ErrorPlayerBanned(string ReasonName, string ReasonText, string ReasonOther, int AccountId);

        /// <summary>
        /// After a lost connection, up to Reconnects automatic tries follow, each ReconnectDelay
        /// seconds later; with 3, the fourth loss in a row waits for ManuallyReconnect. A
        /// successful Connect resets the count. The quick-reconnect states of EConnectionState are
        /// never entered here.
        /// </summary>
        private const float ReconnectDelay = 5f;
        private const int Reconnects = 3;
        private static readonly Dictionary<string, IntPtr> strings = new Dictionary<string, IntPtr>();
        private static ConnectionStateChangedDelegate onState;
        private static SocialEventDelegate onEvent;
        private static ErrorVersionTooOldDelegate onVersionTooOld;
        private static ErrorMaintenanceModeDelegate onMaintenance;
        private static ErrorPlayerBanned onBanned;
        private static SDKSettingsData settings;
        private static EConnectionState state;
        private static EErrorType criticalError;
        private static bool started, checkInAfterConnection, checkInPending;
        private static byte checkInType;
        private static string checkInId, checkInName, udid;
        private static float reconnectIn, connectingTime;
        private static int deviceId, reconnectsLeft;
        internal static bool TimeActual;
        internal static SwimServer.Account Account;
        internal static byte AutoCheckInType;
        internal static string AutoCheckInId;
        internal static NativeMessageFunctions.OnGetMessagesListenerCompleteDelegate OnMessage;

        // The native side hands strings over as ANSI pointers; each text is allocated once.
        internal static IntPtr Str(string text)
        {
            IntPtr ptr;
            // Each distinct text is allocated once and never freed, so a returned pointer stays
            // valid for the process and equal texts share one pointer.
            if (!strings.TryGetValue(text, out ptr)) strings[text] = ptr = Marshal.StringToHGlobalAnsi(text);
            return ptr;
        }

        public static void Setup(SDKSettingsData Settings, ConnectionStateChangedDelegate OnStateChanged, SocialEventDelegate OnSocialEvent)
        {
            settings = Settings;
            onState = OnStateChanged;
            onEvent = OnSocialEvent;
            AutoCheckInType = Settings.NetworkTypeUsedForAutoCheckin;
            AutoCheckInId = Settings.NetworkIdUsedForAutoCheckin;
        }

        // There is one device per process here, so no check-in comes from another device.
        public static void SetCriticalErrorsDelegates(ErrorVersionTooOldDelegate VersionTooOld, ErrorMaintenanceModeDelegate MaintenanceMode,
            ErrorCheckInFromAnotherDeviceDelegate CheckInFromAnotherDevice, ErrorPlayerBanned PlayerBanned)
        {
            onVersionTooOld = VersionTooOld;
            onMaintenance = MaintenanceMode;
            onBanned = PlayerBanned;
        }

        public static bool ChangeSDKSettings(SDKSettingsData Settings)
        {
            settings = Settings;
            return true;
        }

        public static void Start(bool CheckInAfterConnection)
        {
            if (settings == null) return;
            started = true;
            checkInAfterConnection = CheckInAfterConnection;
            connectingTime = 0;
            reconnectsLeft = Reconnects;
            SetState(EConnectionState.Connecting);
        }

        public static void Stop()
        {
            started = false;
            Account = null;
            SetState(EConnectionState.Disconnected);
        }

        public static void ManuallyReconnect()
        {
            if (started && (state == EConnectionState.WaitingForReconnect || state == EConnectionState.WaitingForManualReconnect))
                SetState(EConnectionState.Reconnecting);
        }

        public static void ResetCriticalErrorState() { criticalError = EErrorType.None; }

        public static void OnInternetConnectionLost()
        {
            if (started && state != EConnectionState.WaitingForManualReconnect) LoseConnection();
        }

        // The server runs in process and there is no Java activity: nothing to hand over or pause.
        public static void OnApplicationWillEnterBackground() { }

        public static void OnApplicationResume() { }

        public static void SetJavaActivity(IntPtr Activity) { }

        internal static void RequestCheckIn(byte networkType, string networkId, string name)
        {
            checkInPending = true;
            checkInType = networkType;
            checkInId = networkId;
            checkInName = name;
        }

        internal static void CheckOut()
        {
            if (Account == null) return;
            Account = null;
            SetState(EConnectionState.Connected);
        }

        // One step of the connection a frame, then the answers to the asks and the messages pushed to the player.
        public static void Tick(float DeltaTime)
        {
            // With no server to dial, Start then one tick reaches Connected; a pending check-in
            // completes on the next tick, where asks are already answered with the account;
            // CheckInComplete fires on the tick after that.
            switch (state)
            {
                case EConnectionState.Connecting:
                case EConnectionState.Reconnecting:
                    connectingTime += DeltaTime;
                    Connect();
                    break;
                case EConnectionState.WaitingForReconnect:
                    reconnectIn -= DeltaTime;
                    if (reconnectIn <= 0) SetState(EConnectionState.Reconnecting);
                    break;
                case EConnectionState.Connected:
                    if (checkInPending) CheckIn();
                    break;
                case EConnectionState.CheckedIn:
                    SetState(EConnectionState.FinishedInitialization);
                    if (onEvent != null) onEvent((int)ESocialEvent.CheckInComplete);
                    break;
            }
            // Asks queued before check-in are answered with no account, so they fail at once
            // instead of waiting.
            if (AskManager.Current != null) AskManager.Current.Answer(state >= EConnectionState.CheckedIn ? Account : null);
            if (Account != null && OnMessage != null && Account.Live.Count > 0)
            {
                SCMessage[] live = Account.Live.ToArray();
                Account.Live.Clear();
                foreach (SCMessage message in live) OnMessage(string.Empty, SCData.ToPtr(message), true);
            }
        }

        private static void Connect()
        {
            // No socket is opened and ServerAddress and ServerPort are never read; the host's
            // reachability and the in-process server's checks alone decide the result.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                LoseConnection();
                return;
            }
            udid = string.IsNullOrEmpty(settings.UDID) ? SystemInfo.deviceUniqueIdentifier : settings.UDID;
            deviceId = SwimServer.DeviceId(udid);
            EErrorType error = SwimServer.CheckConnection(settings.GameVersion);
            if (error != EErrorType.None)
            {
                Fail(error, null);
                return;
            }
            TimeActual = true;
            reconnectsLeft = Reconnects;
            if (checkInAfterConnection) RequestCheckIn(AutoCheckInType, AutoCheckInId, string.Empty);
            SetState(EConnectionState.Connected);
        }

        private static void CheckIn()
        {
            checkInPending = false;
            SwimServer.Account account = SwimServer.CheckIn(udid, checkInType, checkInId, checkInName);
            if (account.Ban != null)
            {
                Fail(EErrorType.PlayerBanned, account);
                return;
            }
            Account = account;
            SetState(EConnectionState.CheckedIn);
        }

        // The state changes first, then the error's own delegate tells what it was.
        private static void Fail(EErrorType error, SwimServer.Account banned)
        {
            criticalError = error;
            SetState(EConnectionState.WaitingForManualReconnect);
            if (error == EErrorType.Maintenance && onMaintenance != null)
                onMaintenance(SwimServer.MaintenanceMessage, SwimServer.MaintenanceEndTime, SwimServer.Now);
            if (error == EErrorType.VersionTooOld && onVersionTooOld != null) onVersionTooOld(SwimServer.RequiredVersion);
            if (error == EErrorType.PlayerBanned && onBanned != null) onBanned(banned.Ban[0], banned.Ban[1], banned.Ban[2], banned.Id);
        }

        // A few tries on their own, then the player has to ask for the next one.
        private static void LoseConnection()
        {
            Account = null;
            reconnectIn = ReconnectDelay;
            SetState(reconnectsLeft-- > 0 ? EConnectionState.WaitingForReconnect : EConnectionState.WaitingForManualReconnect);
        }

        private static void SetState(EConnectionState newState)
        {
            state = newState;
            NativeLogFunctions.Log(ESCLogLevel.Info, "SWIM connection state: " + newState);
            if (onState != null) onState((int)newState, string.Empty, 0);
        }

        public static void CleanUp()
        {
            settings = null;
            onState = null;
            onEvent = null;
            onVersionTooOld = null;
            onMaintenance = null;
            onBanned = null;
            OnMessage = null;
            state = EConnectionState.Disconnected;
            criticalError = EErrorType.None;
            started = checkInPending = TimeActual = false;
            Account = null;
            AskManager.Current = null;
            NativeLogFunctions.CleanUp();
        }

        public static void ClearPendingAsks()
        {
            if (AskManager.Current != null) AskManager.Current.Clear();
        }

        public static void ClearListeners() { OnMessage = null; }

        public static int GetCurrentConnectionState() { return (int)state; }
        public static bool IsSDKSetup() { return settings != null; }
        public static int GetDeviceId() { return deviceId; }
        public static int GetAccountId() { return Account == null ? 0 : Account.Id; }
        public static IntPtr GetUserName() { return Str(Account == null ? string.Empty : Account.Name); }
        public static IntPtr GetCountryCode() { return Str(RegionInfo.CurrentRegion.TwoLetterISORegionName); }
        public static IntPtr GetLanguageCode() { return Str(CultureInfo.CurrentCulture.TwoLetterISOLanguageName); }
        public static float GetTimeToNextReconnect() { return state == EConnectionState.WaitingForReconnect ? reconnectIn : 0f; }
        public static float GetCurrentConnectingTime() { return connectingTime; }
        public static float GetGlobalTimeLockLeft() { return 0f; }
        public static int GetQuickReconnectionsLeft() { return Math.Max(reconnectsLeft, 0); }
        public static bool GetHasCriticalError() { return criticalError != EErrorType.None; }
        public static int GetCurrentCriticalError() { return (int)criticalError; }
        public static IntPtr GetSDKVersion() { return Str("SWIM SDK stand-in"); }
    }

    public static class NativeCheckInFunctions
    {
        public static void CheckIn(string WithUserName) { NativeCoreFunctions.RequestCheckIn(0, string.Empty, WithUserName); }

        public static void CheckInWithNetwork(byte NetworkType, string NetworkId, string WithUserName)
        {
            NativeCoreFunctions.RequestCheckIn(NetworkType, NetworkId, WithUserName);
        }

        public static void SetupAutoCheckIn(byte NetworkType, string NetworkId)
        {
            NativeCoreFunctions.AutoCheckInType = NetworkType;
            NativeCoreFunctions.AutoCheckInId = NetworkId;
        }

        public static void DisableAutoCheckIn() { SetupAutoCheckIn(0, string.Empty); }

        public static void CheckOut() { NativeCoreFunctions.CheckOut(); }

        public static IntPtr GetNetworks()
        {
            var account = NativeCoreFunctions.Account;
            return SCData.ToPtr(account == null ? new List<SCNetworkData>() : account.Networks.ToList());
        }
    }

    public static class NativeTimeFunctions
    {
        // The clock is synchronised with the server at the first connection.
        public static bool IsTimeActual() { return NativeCoreFunctions.TimeActual; }
        /// <summary>
        /// EnsureTimeIsActual is ignored: the in-process server clock is read at once.
        /// </summary>
        public static ulong GetServerTime(bool EnsureTimeIsActual) { return (ulong)SwimServer.Now; }
        public static ulong GetLocalTime() { return (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    public static class NativePlayerProfileFunctions
    {
        // This server keeps no custom data for a player.
        public static IntPtr GetCustomData() { return NativeCoreFunctions.Str(string.Empty); }
    }

    public static class NativeMessageFunctions
    {
        public delegate void OnGetMessagesListenerCompleteDelegate(string Label, IntPtr MessagePtr, bool Succeded);

        public static void RegisterGetMessagesListener(string Label, OnGetMessagesListenerCompleteDelegate Listener)
        {
            NativeCoreFunctions.OnMessage = Listener;
        }
    }

    // This server has no friends lists, so no friend event ever comes.
    public static class NativeFriendsFunctions
    {
        public delegate void OnFriendBecameOnlineCompleteDelegate(string Label, int AccountID, bool Succeded);
        public delegate void OnFriendBecameOfflineCompleteDelegate(string Label, int AccountID, bool Succeded);
        public delegate void OnFriendStateModifiedCompleteDelegate(string Label, int AccountID, string NewState, bool Succeded);

        public static void RegisterFriendBecameOnline(string Label, OnFriendBecameOnlineCompleteDelegate Listener) { }
        public static void RegisterFriendBecameOffline(string Label, OnFriendBecameOfflineCompleteDelegate Listener) { }
        public static void RegisterFriendStateModified(string Label, OnFriendStateModifiedCompleteDelegate Listener) { }
    }

    public static class NativeLogFunctions
    {
        public delegate void LogDelegate(string Line);

        private static LogDelegate onLog;
        private static int level;
        private static readonly List<string> lines = new List<string>();

        public static void SetLogDelegate(int LogLevel, LogDelegate OnLog)
        {
            level = LogLevel;
            onLog = OnLog;
        }

        public static void ChangeLogLevel(int LogLevel) { level = LogLevel; }

        internal static void Log(ESCLogLevel lineLevel, string line)
        {
            // Levels are compared as numbers: at level 0, which CleanUp restores, Info lines (1)
            // are dropped; kept lines wait until CheckLogs passes them on.
            if ((int)lineLevel <= level) lines.Add(line);
        }

        public static void CheckLogs()
        {
            string[] pending = lines.ToArray();
            lines.Clear();
            if (onLog != null) foreach (string line in pending) onLog(line);
        }

        internal static void CleanUp()
        {
            onLog = null;
            level = 0;
            lines.Clear();
        }
    }
}
