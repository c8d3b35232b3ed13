/*
 * Runs the persistent singleton that connects the game to the SWIM social backend and carries
 * profile sync, server time and server messages. Once the Facebook SDK reports it is initialized,
 * a coroutine waits for Swrve resources, reads the SWIM switches and address, then creates the
 * SocialSDK object and connects. IsProfileSyncFeaturesEnabled becomes true only when the
 * connection reports Connected, and most public calls return early or fall back to local data
 * until then. Update polls the server for messages when a fetch is requested, at most once per 60
 * seconds. Log lines are buffered and copied into a registered debug panel.
 */
using Facebook.Unity;
using Swim.Social;
using Swim.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using JetBrains.Annotations;
using UnityEngine.Purchasing;

public class SWIMManager : MonoBehaviour
{
    public delegate void ConflictDelegate(bool isConflicted, bool withMyself);

    private int Port;
    /// <summary>
    /// Request flag for a message fetch; it starts true so the first check-in triggers a fetch, and
    /// it is cleared only after a fetch succeeds.
    /// </summary>
    private static bool needGetMessages = true;

    private static readonly TimeSpan minTimeBetweenProfileSend = TimeSpan.FromMinutes(1);
    private static DateTime lastProfileSentDateTime = DateTime.MinValue;

    public const int SpacePioneerAppID = 13;   

    private string SWIMSeverAddress = string.Empty;

    private const string ControlTournamentEndTitle = "control:tournament-end";

    private List<string> tempLog = new List<string>();

    private System.Action onCheckinCompleteAction;
    private System.Action onCheckinFailedAction;

    private static double currentTimeActualityTimout = 0;
    private static DateTime SWIMManagerSpawnTime = DateTime.MaxValue;
    private static readonly TimeSpan swimManagerMaxWaitForFB = TimeSpan.FromSeconds(3);
    public bool ShouldUserLogoutFromFacebook = false;
    public string UDID { get; private set; }
    public static bool IsInitialized { get; private set; }
    private static SWIMManager instance;
    private static readonly TimeSpan minTimeBetweenGetMessages = TimeSpan.FromMinutes(1);
    private static DateTime lastGetMessages = DateTime.MinValue;

    /// <summary>
    /// Seconds until the next fetch is allowed; Update fetches only while it is below zero and
    /// GetMessages resets it to 60.
    /// </summary>
    private static float getMessagesAntiFloodCounter = 0.0f;
    private static DateTime swimManagerLoadingSceneLeftTime = DateTime.MinValue;

    #region debug_panel_swim

    private SWIMDebugInfo debugInfo;

    #endregion debug_panel_swim

    public static SWIMManager Instance { get { return SWIMManager.instance; } }
    public DefaultConnectionService ConnectionService { get; private set; }
    public DefaultLoginService LoginService { get; private set; }

    /// <summary>
    /// Three states: null while not yet decided or when SWIM is misconfigured, false when Swrve
    /// disables it, true once the connection reaches Connected.
    /// </summary>
    public bool? IsProfileSyncFeaturesEnabled { get; private set; }

    public bool CallSWIMIAPVerification { get; set; }

    public bool UseSwimIAPVerificationResults { get; set; }

    public bool IsSwimInMaintenanceMode;

    /// <summary>
    /// Keeps the first instance and destroys later ones, so only the surviving instance subscribes
    /// to the Facebook initialization event and drives SDK setup.
    /// </summary>
    void Awake()
    {
        SWIMLog("SWIMManager instance " + GetInstanceID() + " is spawning");

        if (instance != null && instance != this)
        {
            SWIMLog("SWIMManager instance " + GetInstanceID() + " is considered as redundant on scene " + SceneManager.GetActiveScene().name + " so it's going to be deleted");
            Destroy(gameObject);
        }
        else
        {
            instance = this;

            DontDestroyOnLoad(gameObject);

            SWIMManagerSpawnTime = System.DateTime.Now;
            // SDK setup is deferred until Facebook is initialized, so the check-in can use the
            // Facebook id when the player is logged in.
            FBManager.OnFBSDKInitialized += FBSDKInitializedHandler;

            SWIMLog("SWIMManager instance " + GetInstanceID() + " is going to be persistent one and singleton (DontDestroyOnLoad)");
        }
    }
    private void FBSDKInitializedHandler()
    {
        StartCoroutine(DeferredInitialization());
    }

    /// <summary>
    /// Waits a random 0.5 to 1.5 seconds of real time, then picks the recovery path: clearing a
    /// critical error and restarting, restarting a disconnected SDK, or asking a live connection to
    /// reconnect.
    /// </summary>
    private IEnumerator StartReconnectCoroutine()
    {
        yield return new WaitForSecondsRealtime(Random.Range(0.5f, 1.5f));

        if (SocialSDK.Instance.HasCriticalError)
        {
            SocialSDK.Instance.ResetCriticalErrorState();
            SocialSDK.Instance.SwimStart(true);
        }
        else if (SocialSDK.Instance.ConnectionState == EConnectionState.Disconnected)
        {
            SocialSDK.Instance.SwimStart(true);
        }
        else
        {
            SocialSDK.Instance.ManuallyReconnect();
        }

    }

    public void StartReconnect()
    {
        StartCoroutine(StartReconnectCoroutine());
    }

    /// <summary>
    /// Polls every 50 ms until Swrve has initialized and downloaded resources, then runs the
    /// configuration branch exactly once and leaves the loop.
    /// </summary>
    private IEnumerator DeferredInitialization()
    {
        while (true)
        {
            currentTimeActualityTimout = (System.DateTime.Now - SWIMManagerSpawnTime).TotalSeconds;
            if (!Utils.isSwrveInitializedAndDownloadedResources())
            {
                //Waiting while SWRVE initialized
                yield return CoroutineUtils.Realtime.WaitFor50Ms;
                continue;
            }
            else
            {
                bool profileEnabled = SWRVE.GetResourceAttribute<bool>("SWIM", "ProfileSyncEnabled", false);
                CallSWIMIAPVerification = SWRVE.GetResourceAttribute<bool>("SWIM", "CallSWIMIAPVerification_ANDROID", false);
                UseSwimIAPVerificationResults = SWRVE.GetResourceAttribute<bool>("SWIM", "UseSwimIAPVerificationResults_ANDROID", false);

                if (profileEnabled)
                {
                    string serverAddress = SWRVE.GetResourceAttribute<string>("SWIM", "ServerAddress", string.Empty);
                    int port = SWRVE.GetResourceAttribute<int>("SWIM", "ServerPort", 0);

                    // An empty address or a port of zero or less leaves the SDK uninitialized and
                    // the sync flag null, so gated calls keep failing.
                    if (!string.IsNullOrEmpty(serverAddress) && port > 0)
                    {
                        SWIMSeverAddress = serverAddress;
                        Port = port;
                        SWIMLog("SWIMManager target of connect will be " + serverAddress + ":" + port + ", the SDK now will be initialized");
                        InitializeSDK();
                    }
                    else
                    {
                        SWIMLog("SWIM Not configured properly in SWRVE");
                    }
                }
                else
                {
                    SWIMLog("Profile Sync Features Disabled by SWRVE");
                    IsProfileSyncFeaturesEnabled = false;
                }
                break;
            }
        }
    }

    /// <summary>
    /// The static IsInitialized guard makes repeated calls harmless. The SocialSDK prefab is
    /// instantiated, its events are hooked before Initialize and Connect so that events from those
    /// calls reach the handlers, and then the connection and login services are attached.
    /// </summary>
    private void InitializeSDK()
    {
        if (IsInitialized)
            return;

        GameObject socialSDKInstance = Instantiate(Resources.Load<GameObject>("Prefabs/Managers/SocialSDK"));
        SWIMLog("SocialSDK gameobject was instantiated with id " + socialSDKInstance.GetInstanceID());
        SWIMLog("Currently we have " + FindObjectsOfType<SWIMManager>().Length + " SwimManager(s) and " + FindObjectsOfType<SocialSDK>().Length + " SocialSDK(s)");

        // Parenting under this DontDestroyOnLoad object keeps the SocialSDK alive across scene
        // loads as well.
        socialSDKInstance.transform.SetParent(transform);

        SocialSDK.Instance.OnSocialEvent += InstanceOnOnSocialEvent;
        SocialSDK.Instance.OnConnectionStateChanged += SocialSDKOnConnectionStateChanged;

        SocialSDK.Instance.Initialize(ESCLogLevel.None, true);

        ConnectionService = SocialSDK.Instance.AttachService<DefaultConnectionService>();
        LoginService = SocialSDK.Instance.AttachService<DefaultLoginService>();

        if (FBManager.IsLoggedIn)
        {
            // Check-in defaults to the Facebook network and the player's stored Facebook id only
            // when logged in; otherwise the service's own defaults apply.
            ConnectionService.DefaultNetworkTypeToCheckin = (byte)ENetworkType.Facebook;
            ConnectionService.DefaultNetworkIdToCheckin = GameData.Instance.GetPlayerFaceBookID();
        }

        ConnectionService.Connect(SWIMManager.SpacePioneerAppID, SWIMSeverAddress, Port);

        IsInitialized = true;

        CrashlyticsHelper.SetKeyValue("SWIM_Initialized", true);
        CrashlyticsHelper.Log("SWIM Initialized");

        SWIMManager.Instance.GetCurrentServerTime();
    }

    private IEnumerator SampleRedisCall()
    {
        var ask = SocialSDK.RedisCommandInvoke(1, "SET", "test", new string[] { "some value" });
        yield return ask;
        if (ask.Result_Strings != null)
        {
            foreach (string x in ask.Result_Strings)
            {
            }
        }
    }

    /// <summary>
    /// Reaching Connected is the only place the sync flag turns true, and it also clears
    /// maintenance mode.
    /// </summary>
    private void SocialSDKOnConnectionStateChanged(EConnectionState connectionState)
    {
        if (connectionState == EConnectionState.Connected)
        {
            IsProfileSyncFeaturesEnabled = true;
            IsSwimInMaintenanceMode = false;
            SWIMLog("Profile Sync Features Enabled by SWRVE");
        }
    }

    private void InstanceOnOnSocialEvent(ESocialEvent eSocialEvent)
    {
        if (eSocialEvent == ESocialEvent.CheckInComplete)
        {
            string swimUserName = SocialSDK.Instance.UserName;
            string gameDataUserName = GameData.Instance.getPlayerName();

            // Renames only when SWIM has no user name yet and the game's name differs from it; a
            // non-empty SWIM name is left untouched.
            if (string.IsNullOrEmpty(swimUserName) && !gameDataUserName.Equals(swimUserName))
            {
                SWIMLog("Changing user name after checkin to " + gameDataUserName);
                SocialSDK.RunAsk<SetNameAsk>(
                    (ask) =>
                    {
                        ask.NewName = gameDataUserName;
                    },
                    (ask) =>
                    {
                    });
            }

            // Every completed check-in requests a message fetch, which Update carries out once the
            // anti-flood timer allows it.
            needGetMessages = true;
        }

        if (debugInfo != null)
        {
            debugInfo.LastSWIMSocialEvent = eSocialEvent.ToString();
            UpdateDebugInfo();
        }
    }

    /// <summary>
    /// Sends the rename without waiting for a result, and only when sync is enabled and the name
    /// actually differs.
    /// </summary>
    public void ChangeName(string newPlayerName)
    {
        if (!IsProfileSyncFeaturesEnabled.HasValue
            || IsProfileSyncFeaturesEnabled.Value != true)
        {
            return;
        }

        if (SocialSDK.Instance.UserName.Equals(newPlayerName))
        {
            SWIMLogger.Log("User name did not change. " + newPlayerName);
            return;
        }

        SWIMLogger.Log("Performing ChangeName from " + StackTraceUtility.ExtractStackTrace());

        SetNameAsk setNameAsk = SocialSDK.Instance.CreateAsk<SetNameAsk>();
        setNameAsk.NewName = newPlayerName;
        setNameAsk.StartExecution();
    }
    #region BasicOperations

    /// <summary>
    /// Get Facebook ID if exists, 
    /// otherwise returns null.
    /// </summary>
    /// <returns></returns>
    public string GetFacebookID()
    {
        if (!FBManager.IsLoggedIn)
            return null;

        var facebookID = GameData.Instance.GetPlayerFaceBookID();

        return facebookID;
    }

    /// <summary>
    /// Walks the account's network list and disposes each element copy. A match needs both the
    /// Facebook network type and this exact id, so a null id from a logged-out player finds a match
    /// only if a network id is also null.
    /// </summary>
    private static bool IsFacebookPresent(string fbUserId)
    {
        bool fbExist = false;
        using (DataArray<SCNetworkData> networks = SocialSDK.Instance.GetNetworks())
        {
            for (int n = 0; n < networks.Length; ++n)
            {
                using (SCNetworkData network = networks.GetArrayElementCopy(n))
                {
                    if (network.NetworkType == (byte)ENetworkType.Facebook && network.NetworkId == fbUserId)
                    {
                        fbExist = true;
                        Instance.SWIMLog("SWIM RegisterWithFBComplex() network exist on account");
                    }
                }
            }
        }
        Instance.SWIMLog("SWIM: Facebook network is present? " + fbExist);
        return fbExist;
    }

    #endregion BasicOperations

    #region Versioning

    public int GetAccountId()
    {
        return GameData.Instance.GetLastValidSWIMAccountID();
    }
    #endregion Versioning

    #region Profile Transfer

    /// <summary>
    /// Downloads a player profile from remote location asynchronously, regardless of the platform and device type.
    /// </summary>
    public void DownloadRemoteProfile(Action<string> profileDownloadSucces, System.Action failAction)
    {
        if (!IsProfileSyncFeaturesEnabled.HasValue
            || IsProfileSyncFeaturesEnabled.Value != true)
        {
            // Failure is reported synchronously here, while the other paths report from the ask's
            // completion callback.
            failAction.Invoke();

            return;
        }

        SWIMLogger.Log("Download profile called by " + StackTraceUtility.ExtractStackTrace());

        GetPackagesAsk getPackagesProut = SocialSDK.Instance.CreateAsk<GetPackagesAsk>();

        getPackagesProut.AccountIDs.Add(SocialSDK.Instance.AccountID);

        getPackagesProut.OnFinished += (finished) =>
        {
            GetPackagesAsk buAsk = finished as GetPackagesAsk;
            if (buAsk.Result_Succeded)
            {
                bool found = false;
                using (DataArray<SCPackageData> data = buAsk.Result_Packages)
                {
                    for (int i = 0; i < data.Length; ++i)
                    {
                        using (SCPackageData package = data.GetArrayElementCopy(i))
                        {
                            // Each package belonging to the current account triggers the success
                            // callback and queues an auto-restore for after the next scene load,
                            // so several matching packages would trigger both more than once.
                            if (package.AccountId == SocialSDK.Instance.AccountID)
                            {
                                SWIMLogger.Log("Download profile success");
                                profileDownloadSucces.Invoke(package.Package);
                                found = true;
                                TransitionManager.Instance.ActionsToPerformAfterNextSceneLoad += delegate
                                {
                                    Utils.repeatAutoRestore();
                                };
                            }
                        }
                    }
                }
                if (!found)
                {
                    SWIMLogger.Log("Download profile failed #1");
                    failAction.Invoke();
                }
            }
            else
            {
                SWIMLogger.Log("Download profile failed #2");
                failAction.Invoke();
            }
        };

        getPackagesProut.StartExecution();
    }

    /// <summary>
    /// Uploads a player profile data to remote location asynchronously, regardless of the platform and device type.
    /// </summary>
    /// <param name="profileData">String containing player profile data</param>
    public void UploadProfileToRemote(string profileData, Action success, Action fail)
    {
        if (!IsProfileSyncFeaturesEnabled.HasValue
            || IsProfileSyncFeaturesEnabled.Value != true)
        {
            fail.Invoke();

            return;
        }

        SWIMLogger.Log("Upload profile to remote");

        SendPackageStringAsk sendPackageAsk = SocialSDK.Instance.CreateAsk<SendPackageStringAsk>();
        sendPackageAsk.PackageContents = profileData;

        // Exactly one of success or fail is invoked, from the completion callback.
        sendPackageAsk.OnFinished += (finished) =>
        {
            SendPackageStringAsk astnAsk = finished as SendPackageStringAsk;
            if (astnAsk.Result_Succeded)
            {
                SWIMLogger.Log("Upload profile success");
                success.Invoke();
            }
            else
            {
                SWIMLogger.Log("Upload profile fail");
                fail.Invoke();
            }
        };
        sendPackageAsk.StartExecution();
    }
    #endregion Profile Transfer
    #region Server Time
    public System.DateTime GetCurrentServerTime()
    {
        if (!IsProfileSyncFeaturesEnabled.HasValue
            || IsProfileSyncFeaturesEnabled.Value != true)
        {
            return DateTime.Now;
        }

        // With sync disabled the local clock is returned; otherwise the SDK value is read as
        // seconds since the Unix epoch, so 86400 maps to one day after 1970-01-01.
        ulong currentServertime = SocialSDK.GetServerTime(false);

        var time = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(currentServertime);

        return time;
    }
    public long GetCurrentServerTimestamp()
    {
        if (!IsProfileSyncFeaturesEnabled.HasValue
            || IsProfileSyncFeaturesEnabled.Value != true)
        {
            // Falls back to seconds derived from the local clock using the Facebook SDK helper.
            return Facebook.Unity.Utilities.TotalSeconds(System.DateTime.Now);
        }

        return (long)SocialSDK.GetServerTime(true);
    }
    /// <summary>
    /// Checks to see if the local server time is 
    /// hijacked by the device operator.
    /// </summary>
    /// <returns></returns>
    public bool IsCurrentServerTimeActual()
    {
        if (SocialSDK.Instance == null)
            return false;

        bool isTimeActual = SocialSDK.IsTimeActual();

        return isTimeActual;
    }

    #endregion Server Time

    #region Sync profile

    /// <summary>
    /// Upload profile if user have Facebook account
    /// </summary>
    public void SyncProfile()
    {
        if (!IsProfileSyncFeaturesEnabled.HasValue
            || IsProfileSyncFeaturesEnabled.Value != true)
        {
            return;
        }

        SWIMLogger.Log("Sync profile called by " + StackTraceUtility.ExtractStackTrace());

        var fbUserId = GetFacebookID();

        // Uploads only when the SWIM account already has this player's Facebook network attached.
        if (!IsFacebookPresent(fbUserId))
            return;

        // Throttle: at most one upload attempt per minute. The timestamp is taken when the upload
        // starts, not when it succeeds, so a failed upload also blocks retries for a minute.
        if (DateTime.Now - lastProfileSentDateTime > minTimeBetweenProfileSend)
        {
            SWIMLog("SWIM: Synchronising profile ...");
            string profileData = GameData.Instance.getPlayerDataAsBase64();

            UploadProfileToRemote(profileData,
                () =>
                {
                    SWIMLog("SWIM: Profile uploaded succesfully");
                },
                () =>
                {
                    SWIMLog("SWIM: Profile upload failure");
                }
                );

            lastProfileSentDateTime = DateTime.Now;
        }
        else
        {
            SWIMLog("SWIM: Profile send request too often. No profile is uploaded now.");
        }
    }

    #endregion Sync profile

    /// <summary>
    /// On resume, a fetch is requested only if more than a minute has passed since the last request
    /// and the SDK is checked in; the Crashlytics key is set on both pause and resume.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            if (DateTime.Now - lastGetMessages > minTimeBetweenGetMessages && SocialSDK.Instance != null &&
                SocialSDK.Instance.IsCheckedIn == true)
            {
                RequestGetMessages();
            }
        }

        CrashlyticsHelper.SetKeyValue("App_In_Background", paused);
        CrashlyticsHelper.Log(paused ? "User send app to background" : "User brings app to front");
    }

    /// <summary>
    /// Only records the time and raises the flag; the fetch itself happens in Update.
    /// </summary>
    public static void RequestGetMessages()
    {
        lastGetMessages = DateTime.Now;
        needGetMessages = true;
    }

    /// <summary>
    /// The classes below are JsonUtility targets for message bodies, so their field names must
    /// match the JSON keys exactly.
    /// </summary>
    [Serializable]
    public class CmdMessage
    {
        public string cmd;
    }

    [Serializable]
    public class StdParam
    {
        public int v;
        public string text;
    }

    [Serializable]
    public class StdMessage
    {
        public string op;
        public StdParam prms;
    }

    [Serializable]
    public class TournamentEndMessage
    {
        public int tid;
        public string n;
        public int lid;
        public int sv;
        public int bp;
        public long ret;
        public TournamentCustomConfig tcfg;
    }

    [Serializable]
    public class TournamentCustomConfig
    {
        public int eventLevel;
        public string eventType;
    }

    /// <summary>
    /// A fetch needs all of: a pending request, a checked-in SDK, SDK time reported as actual, and
    /// an expired anti-flood timer. The counter starts at 0, so the first fetch waits until one
    /// frame's decrement takes it below zero.
    /// </summary>
    private void Update()
    {
        if (needGetMessages && SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn == true && SocialSDK.IsTimeActual() && getMessagesAntiFloodCounter < 0.0f)
        {
            GetMessages();
        }

        // The countdown stops once the counter is below -1, which keeps it from drifting further
        // down while idle.
        if (getMessagesAntiFloodCounter > -1.0f)
        {
            getMessagesAntiFloodCounter -= Time.unscaledDeltaTime;
        }
    }

    private void GetMessages()
    {
        if (SocialSDK.Instance != null && Deeplink.Instance != null)
        {
            // Set before the ask runs, so both success and failure wait 60 seconds before the next
            // attempt; a failure leaves needGetMessages true, so the fetch retries then.
            getMessagesAntiFloodCounter = 60.0f;
            GetMessagesAsk gmask = SocialSDK.Instance.CreateAsk<GetMessagesAsk>();
            gmask.OnFinished += (finished) =>
            {
                if (gmask.Result_Succeded == true)
                {
                    needGetMessages = false;
                    GetMessagesAsk ask = finished as GetMessagesAsk;
                    string[] messages = new string[ask.Result_Messages.Length];
                    SWIMLog("Received " + messages.Length + " messages from SWIM");

                    using (DataArray<SCMessage> data = ask.Result_Messages)
                    {
                        for (int i = 0; i < data.Length; ++i)
                        {
                            using (SCMessage message = ask.Result_Messages.GetArrayElementCopy(i))
                            {
                                // Tournament-end messages are handled immediately and blanked, so
                                // the later loop skips them. Other bodies are kept for processing
                                // after deletion.
                                if (message.Title == ControlTournamentEndTitle)
                                {
                                    ParseTournamentEndMessage(message.Body);
                                    messages[i] = string.Empty;
                                }
                                else
                                {
                                    messages[i] = message.Body;
                                }
                            }
                        }
                    }

                    // Stored bodies are processed only after the delete ask succeeds. If deletion
                    // fails they are dropped, and because needGetMessages is already false no new
                    // fetch is requested.
                    if (messages.Length > 0)
                    {
                        DeleteMessagesAsk dmask = SocialSDK.Instance.CreateAsk<DeleteMessagesAsk>();
                        dmask.OnFinished += (askFinished) =>
                        {
                            if ((askFinished as DeleteMessagesAsk).Result_Succeded == true)
                            {
                                SWIMLog("Message deletion succeeded");
                                for (int i = 0; i < messages.Length; ++i)
                                {
                                    if (!string.IsNullOrEmpty(messages[i]))
                                    {
                                        ProcessMessage(messages[i]);
                                    }
                                }
                            }
                            else
                            {
                                SWIMLog("Failed to delete messages");
                            }
                        };
                        dmask.StartExecution();
                    }
                }
                else
                {
                    Debug.LogWarning("GetMessages Failed, next try after " + 60.0f + " s");
                }
            };
            gmask.StartExecution();
        }
    }

    /// <summary>
    /// Stores the parsed tournament result and saves player data at once.
    /// </summary>
    private void ParseTournamentEndMessage(string mBody)
    {
        TournamentEndMessage mess = JsonUtility.FromJson<TournamentEndMessage>(mBody);
        GameData.Instance.AddTournamentEndMessage(mess);
        GameData.Instance.savePlayerData();
    }

    /// <summary>
    /// Bodies carrying a non-empty cmd go to Deeplink as a command. Otherwise the op field selects
    /// the action: {"op":"add-gold","prms":{"v":50}} becomes the deeplink "addcoins 50",
    /// "add-diamonds" becomes "addgems", and "popup" shows prms.text if a MenuStateManager exists;
    /// any other op is ignored.
    /// </summary>
    private void ProcessMessage(string message)
    {
        SWIMLog("Processing message: " + message);
        CmdMessage cmdMess = JsonUtility.FromJson<CmdMessage>(message);
        string command = cmdMess.cmd;

        SWIMLog("Command message parsed, cmd = " + (command ?? "[NULL]"));

        if (string.IsNullOrEmpty(command))
        {
            SWIMLog("Entering standard message handling");
            StdMessage stdMess = JsonUtility.FromJson<StdMessage>(message);
            if (stdMess.op == "add-gold")
            {
                int val = stdMess.prms.v;
                Deeplink.Instance.execute("addcoins " + val, false);
            }
            else if (stdMess.op == "add-diamonds")
            {
                int val = stdMess.prms.v;
                Deeplink.Instance.execute("addgems " + val, false);
            }
            else if (stdMess.op == "popup")
            {
                MenuStateManager menu = GameObject.FindObjectOfType<MenuStateManager>();
                if (menu != null)
                {
                    menu.PopupScreen.ShowPopup("INFO", stdMess.prms.text, "SWIMPOPUP", Localizer.text("OK"));
                }
            }
        }
        else
        {
            SWIMLog("Entering deeplink (special) message handling");
            Deeplink.Instance.execute(command, false);
        }
    }


    /// <summary>
    /// Writes to the SWIM logger and also queues the line in tempLog. Lines accumulate there until
    /// a debug panel is registered, and UpdateDebugInfo then moves them across in order.
    /// </summary>
    private void SWIMLog(string message)
    {
        if (message == null)
            return;

        SWIMLogger.Log(message);
        tempLog.Add(message);

        UpdateDebugInfo();
    }

    private void DumpTempLogs()
    {
        int cnt = tempLog.Count;
        for (int i = 0; i < cnt; ++i)
        {
            debugInfo.SWIMLog.Add(tempLog.First());
            tempLog.RemoveAt(0);

            // After each move the oldest panel entries are dropped until the count fits
            // MaxLogMessageCount, with a negative maximum treated as 0. With a maximum of 3, a
            // full panel and 2 queued lines, each added line pushes out the oldest one.
            while (debugInfo.SWIMLog.Count > Math.Max(0, debugInfo.MaxLogMessageCount))
            {
                debugInfo.SWIMLog.RemoveAt(0);
            }
        }
    }

    #region debug_panel_swim

    /// <summary>
    /// Registers the debug information within this class to allow direct manipulation with the debugging panel.
    /// </summary>
    public void RegisterDebugInfo(SWIMDebugInfo info)
    {
        this.debugInfo = info;
    }

    /// <summary>
    /// Unregisters the debug information within this class to allow direct manipulation with the debugging panel.
    /// </summary>
    public void UnregisterDebugInfo()
    {
        this.debugInfo = null;
    }

    /// <summary>
    /// Runs on each log line and social event while a panel is registered, and SocialSDK.Instance
    /// must exist then because it is read without a check.
    /// </summary>
    public void UpdateDebugInfo()
    {
        if (debugInfo != null)
        {
            debugInfo.AccountID = SocialSDK.Instance.AccountID;
            debugInfo.DeviceID = SocialSDK.Instance.DeviceID.ToString();
            debugInfo.ServerTime = GetCurrentServerTime();
            debugInfo.EnvironmentType = SWIMEnvironmentType;
            debugInfo.SWIMConnectionState = SocialSDK.Instance.ConnectionState.ToString();
            debugInfo.ServerAddress = SWIMSeverAddress;
            debugInfo.ServerPort = Port;
            debugInfo.UDID = SystemInfo.deviceUniqueIdentifier;

            DumpTempLogs();
        }
    }
    public static bool IsRuntimeCountryCodeAvailable()
    {
        // The country code counts as available only while the SDK exists and is Connected or
        // CheckedIn.
        var isSdkAllowed = (
            SocialSDK.Instance != null &&
            (SocialSDK.Instance.ConnectionState == EConnectionState.Connected ||
            SocialSDK.Instance.ConnectionState == EConnectionState.CheckedIn)
            );

        return isSdkAllowed;
    }
    public static string GetRuntimeCountryCode()
    {
        if (SocialSDK.Instance == null)
            return string.Empty;

        var ccode = SocialSDK.Instance.CountryCode;

        return ccode;
    }
    #endregion debug_panel_swim
    public const string SWIMEnvironmentType = "PRODUCTION";
}
