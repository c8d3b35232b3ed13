/*
 * Wraps a native social library in one Unity component. Awake keeps the first instance in the
 * static Instance and destroys later copies; Initialize registers the log, friend and message
 * callbacks; Setup passes the settings plus the connection, event and critical-error callbacks to
 * native code. Native code calls static methods, which forward to C# events on Instance, so
 * Instance must stay set while callbacks can arrive. Once initialized, Update ticks the native
 * side each frame with unscaled time and reports a lost internet connection. Asks are request
 * objects: they are created through AskManager, configured, then started with StartExecution.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using AOT;
using Swim.Social.Internal;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Swim.Social
{
    public class SocialSDK : MonoBehaviour
    {
        /// <summary>
        /// Returns true for each listed connecting, reconnecting or credential-renewing state; any
        /// other value returns false.
        /// </summary>
        public static bool IsAnyConnectingState(EConnectionState state)
        {
            switch(state)
            {
                case EConnectionState.Connecting:
                case EConnectionState.WaitingForQuickReconnect:
                case EConnectionState.QuickReconnecting:
                case EConnectionState.WaitingForReconnect:
                case EConnectionState.WaitingForRenewingCredentials:
                case EConnectionState.RenewingCredentials:
                case EConnectionState.Reconnecting:
                    return true;

                default:
                    return false;
            }
        }
        
        #region Fields
        #region Properties
        /// <summary>
        /// The static callbacks read this, so it must be set whenever native code can still call
        /// back.
        /// </summary>
        public static SocialSDK Instance { get; private set; }
        /// <summary>
        /// Created in Initialize; it is null before that, so CreateAsk, RunAsk and
        /// RedisCommandInvoke need Initialize to have run.
        /// </summary>
        internal AskManager Asks { get; private set; }

        public const string DLLNAME = "SocialSDKWrapper";

        /// <summary>
        /// Reachability seen on the previous Update. It starts false, so the first frame can never
        /// report a loss.
        /// </summary>
        private bool NetWasReachable;
        /// <summary>
        /// Set at the end of Initialize. Update does nothing until then, and a second Initialize is
        /// refused.
        /// </summary>
        private bool IsInitialized;
        #endregion

        #region Monobehaviour
        /// <summary>
        /// Only the first component registers. A later copy destroys its whole game object, and its
        /// OnDestroy then sees Instance != this and only logs.
        /// </summary>
        private void Awake()
        {
            if(Instance != null)
            {
                Destroy(gameObject);
            }else
            {
                Instance = this;
            }
        }

        /// <summary>
        /// Pausing tells native code the app is entering the background; unpausing tells it the app
        /// resumed.
        /// </summary>
        void OnApplicationPause(bool PauseStatus)
        {
            if (PauseStatus)
            {
                NativeCoreFunctions.OnApplicationWillEnterBackground();
            }
            else
            {
                NativeCoreFunctions.OnApplicationResume();
            }
        }

        private void Update()
        {
            if (!IsInitialized) return;

            // Unscaled delta keeps native timing running even when Time.timeScale is zero.
            NativeCoreFunctions.Tick(Time.unscaledDeltaTime);

            NativeLogFunctions.CheckLogs();

            // InternetConnectionManager.Instance must exist once the SDK is initialized.
            bool NetIsReachable = InternetConnectionManager.Instance.getInternetReachability();
            // Only a reachable-to-unreachable transition is reported, once per drop; staying
            // offline or regaining the connection sends nothing.
            if (NetWasReachable && !NetIsReachable)
            {
                NativeCoreFunctions.OnInternetConnectionLost();
            }
            NetWasReachable = NetIsReachable;
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Awake ends up here and leaves the live instance and the
            // native state untouched.
            if(Instance != this)
            {
                Debug.LogWarning("Destroying SocialSDK which is no the current instance.");
                return;
            }else
            {
                // Native cleanup runs only for the registered instance; Instance is then cleared
                // so a new component can register.
                NativeCoreFunctions.CleanUp();
                Instance = null;
            }
        }
        #endregion


        /// <summary>
        /// Filled by AttachService when its type argument implements the matching service
        /// interface.
        /// </summary>
        public ISwimConnectionService ConnectionService { get; private set; }
        public ISwimLoginService LoginService { get; private set; }
        /// <summary>
        /// Must follow Awake, since callbacks go through Instance. A second call only logs an error
        /// and returns, so reinitializing takes a new component. With DontDestroyOnLoad true the
        /// object survives scene loads.
        /// </summary>
        public void Initialize(ESCLogLevel LogLevel, bool DontDestroyOnLoad)
        {
            if(IsInitialized)
            {
                Debug.LogError("Trying to initialize SocialSDK twice. If you need to reinitialize destroy the old instance and create a new one.");
                return;
            }

            if (DontDestroyOnLoad)
            {
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
            }

            Asks = new AskManager();

            // The level is passed as its integer value; CurrentLogLevel mirrors it for the
            // LogLevel getter.
            NativeLogFunctions.SetLogDelegate((int)LogLevel, Callback_OnLog);

            CurrentLogLevel = LogLevel;

            // The label is a fixed string, and the friend and message callbacks ignore the label
            // they get back.
            NativeFriendsFunctions.RegisterFriendBecameOnline("unused", Callback_OnFriendBecameOnline);

            NativeFriendsFunctions.RegisterFriendBecameOffline("unused", Callback_OnFriendBecameOffline);

            NativeFriendsFunctions.RegisterFriendStateModified("unused", Callback_OnFriendStateModifiedComplete);

            NativeMessageFunctions.RegisterGetMessagesListener("unused", Callback_OnReceivedMessage);

            // On Android, the current Unity activity is handed to native code as a raw JNI object
            // pointer.
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                NativeCoreFunctions.SetJavaActivity(currentActivity.GetRawObject());
            }

            // Set last, so Update ticks native code only after every delegate above is registered.
            IsInitialized = true;
        }

        #region Services stuff
        /// <summary>
        /// Creates T and runs its Initialize against this SDK before storing it, so during that
        /// call the service is not yet reachable through these properties. It is then stored by
        /// interface: a type implementing both interfaces fills both slots. A second service of the
        /// same kind logs an error but still replaces the first. Example: attaching a type that
        /// implements only ISwimLoginService leaves ConnectionService unchanged.
        /// </summary>
        public T AttachService<T>() where T : ISwimService, new()
        {
            T instance = new T();

            instance.Initialize(this);

            if(typeof(ISwimConnectionService).IsAssignableFrom(typeof(T)))
            {
                if (ConnectionService != null) Debug.LogError("Adding connection service but there is already a connection service registered.");
                ConnectionService = instance as ISwimConnectionService;
            }
            if(typeof(ISwimLoginService).IsAssignableFrom(typeof(T)))
            {
                if (LoginService != null) Debug.LogError("Adding login service but there is already a login service registered.");
                LoginService = instance as ISwimLoginService;
            }

            return instance;
        }
        #endregion

        /// <summary>
        /// AdjustCertificatePath runs on Settings before they reach native code. AppID is cached
        /// here for the AppID property, which BranoTix reads for its support URL.
        /// </summary>
        public void Setup(SDKSettingsData Settings)
        {
            Settings.AdjustCertificatePath();

            AppID = Settings.AppId;

            NativeCoreFunctions.Setup(Settings, Callback_OnConnectionChanged, Callback_OnSocialEvent);

            NativeCoreFunctions.SetCriticalErrorsDelegates(Callback_OnErrorVersionTooOld, Callback_OnErrorMaintenanceMode, Callback_OnCheckInFromAnotherDevice, Callback_OnErrorPlayerBanned);
        }

        /// <summary>
        /// Works like Setup but registers no callbacks and returns the native result. AppID is
        /// updated even when that result is false.
        /// </summary>
        public bool ChangeSDKSettings(SDKSettingsData Settings)
        {
            Settings.AdjustCertificatePath();

            AppID = Settings.AppId;
            return NativeCoreFunctions.ChangeSDKSettings(Settings);
        }

        /// <summary>
        /// Start, stop, reconnect and error reset pass straight to native code; no state is kept on
        /// the C# side.
        /// </summary>
        public void SwimStart(bool CheckInAfterConnection)
        {
            NativeCoreFunctions.Start(CheckInAfterConnection);
        }

        public void SwimStop()
        {
            NativeCoreFunctions.Stop();
        }

        public void ManuallyReconnect()
        {
            NativeCoreFunctions.ManuallyReconnect();
        }

        public void ResetCriticalErrorState()
        {
            NativeCoreFunctions.ResetCriticalErrorState();
        }

        #region Events
        /// <summary>
        /// The raw native int is cast to EConnectionState, and the message and code arguments are
        /// dropped.
        /// </summary>
        public event Action<EConnectionState> OnConnectionStateChanged;
        /// <summary>
        /// MonoPInvokeCallback marks the static methods native code may call under AOT compilation,
        /// which is why each callback reaches the component through Instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ConnectionStateChangedDelegate))]
        private static void Callback_OnConnectionChanged(int ConnectionState, string Message, int Code)
        {
            if (Instance.OnConnectionStateChanged != null)
                Instance.OnConnectionStateChanged((EConnectionState)ConnectionState);
        }

        /// <summary>
        /// The native integer is cast directly to ESocialEvent without a range check.
        /// </summary>
        public event Action<ESocialEvent> OnSocialEvent;
        [MonoPInvokeCallback(typeof(NativeCoreFunctions.SocialEventDelegate))]
        private static void Callback_OnSocialEvent(int SocialEvent)
        {
            if (Instance.OnSocialEvent != null)
                Instance.OnSocialEvent((ESocialEvent)SocialEvent);
        }

        /// <summary>
        /// Critical-error events. Each critical-error callback logs an error before raising its
        /// event, except check-in from another device, which only raises its event.
        /// </summary>
        public event Action<string, long, long> OnMaintananceModeError;
        public event Action<string> OnVersionTooOldError;
        public event Action<int> OnCheckInFromAnotherDeviceError;
        public event Action<string, string, string, int> OnPlayerBannedError;

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorVersionTooOldDelegate))]
        private static void Callback_OnErrorVersionTooOld(string RequiredVersion)
        {
            Debug.LogError("Version too old. Required version: " + RequiredVersion);
            if (Instance.OnVersionTooOldError != null)
            {
                Instance.OnVersionTooOldError(RequiredVersion);
            }
        }

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorPlayerBanned))]
        private static void Callback_OnErrorPlayerBanned(string ReasonName, string ReasonText, string ReasonOther, int AccountId)
        {
            Debug.LogError("BAN! Player with AccountId: "+AccountId+" is banned! Reason: " + ReasonName + " | " + ReasonText +" | "+ ReasonOther);
            if (Instance.OnPlayerBannedError != null)
            {
                Instance.OnPlayerBannedError(ReasonName, ReasonText, ReasonOther, AccountId);
            }
        }

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorMaintenanceModeDelegate))]
        private static void Callback_OnErrorMaintenanceMode(string Message, Int64 EndTime, Int64 ActualTime)
        {
            Debug.LogError("Maintannce mode!:  " + Message);
            if (Instance.OnMaintananceModeError != null)
            {
                Instance.OnMaintananceModeError(Message, EndTime, ActualTime);
            }
        }

        [MonoPInvokeCallback(typeof(NativeCoreFunctions.ErrorCheckInFromAnotherDeviceDelegate))]
        private static void Callback_OnCheckInFromAnotherDevice(int DeviceID)
        {
            if(Instance.OnCheckInFromAnotherDeviceError != null)
            {
                Instance.OnCheckInFromAnotherDeviceError(DeviceID);
            }
        }

        /// <summary>
        /// Friend events fire only when the native side reports success; failed notifications are
        /// dropped without any log.
        /// </summary>
        public event Action<int> OnFriendBecameOnline;
        public event Action<int> OnFriendBecameOffline;
        public event Action<int, string> OnFriendStateModified;

        [MonoPInvokeCallback(typeof(NativeFriendsFunctions.OnFriendBecameOnlineCompleteDelegate))]
        private static void Callback_OnFriendBecameOnline(string Label, int AccountID, bool Succeded)
        {
            if (Succeded)
            {
                if (Instance.OnFriendBecameOnline != null)
                {
                    Instance.OnFriendBecameOnline(AccountID);
                }
            }
        }

        [MonoPInvokeCallback(typeof(NativeFriendsFunctions.OnFriendBecameOfflineCompleteDelegate))]
        private static void Callback_OnFriendBecameOffline(string Label, int AccountID, bool Succeded)
        {
            if (Succeded)
            {
                if (Instance.OnFriendBecameOffline != null)
                {
                    Instance.OnFriendBecameOffline(AccountID);
                }
            }
        }

        [MonoPInvokeCallback(typeof(NativeFriendsFunctions.OnFriendStateModifiedCompleteDelegate))]
        private static void Callback_OnFriendStateModifiedComplete(string Label, int AccountID, string NewState, bool Succeded)
        {
            if (Succeded)
            {
                if(Instance.OnFriendStateModified != null)
                {
                    Instance.OnFriendStateModified(AccountID, NewState);
                }
            }
        }

        public event Action<SCMessage> OnMessageReceived;
        /// <summary>
        /// When true, received messages are disposed after the handlers run. When false, a handled
        /// message is left for the handler to dispose.
        /// </summary>
        public bool AutomaticallyDisposeReceivedMessages { get; set; }
        [MonoPInvokeCallback(typeof(NativeMessageFunctions.OnGetMessagesListenerCompleteDelegate))]
        private static void Callback_OnReceivedMessage(string Label, IntPtr MessagePtr, bool Succeded)
        {
            // The wrapper is created before the success check so the native message can be
            // disposed on every path.
            SCMessage message = new SCMessage(MessagePtr);
            bool ReturnWithoutDispose = false;
            if (Succeded && Instance.OnMessageReceived != null)
            {
                Instance.OnMessageReceived(message);
                ReturnWithoutDispose = true;
            }

            // Failure or no subscriber always disposes. With a subscriber, disposal follows the
            // flag. Example: success, one handler, flag false → the message is not disposed here.
            if(Instance.AutomaticallyDisposeReceivedMessages || !ReturnWithoutDispose)
            {
                message.Dispose();
            }
        }
        #endregion
        #endregion

        #region State Propperties

        public int AppID { get; private set; }
        /// <summary>
        /// The state properties query native code on every read instead of caching.
        /// </summary>
        public EConnectionState ConnectionState { get { return (EConnectionState)NativeCoreFunctions.GetCurrentConnectionState(); } }
        public bool IsSDKSetup { get { return NativeCoreFunctions.IsSDKSetup(); } }
        public int DeviceID { get { return NativeCoreFunctions.GetDeviceId(); } }
        public int AccountID { get { return NativeCoreFunctions.GetAccountId(); } }
        /// <summary>
        /// The string properties copy a native ANSI string into a new managed string on each read.
        /// </summary>
        public string UserName { get { return Marshal.PtrToStringAnsi(NativeCoreFunctions.GetUserName()); } }
        public string CountryCode { get { return Marshal.PtrToStringAnsi(NativeCoreFunctions.GetCountryCode()); } }
        public string LanguageCode { get { return Marshal.PtrToStringAnsi(NativeCoreFunctions.GetLanguageCode()); } }
        public float TimeToNextReconnect { get { return NativeCoreFunctions.GetTimeToNextReconnect(); } }
        public float CurrentConnectingTime { get { return NativeCoreFunctions.GetCurrentConnectingTime(); } }
        public float GlobalTimeLockLeft { get { return NativeCoreFunctions.GetGlobalTimeLockLeft(); } }
        public int QuickReconnectionsLeft { get { return NativeCoreFunctions.GetQuickReconnectionsLeft(); } }
        public bool HasCriticalError { get { return NativeCoreFunctions.GetHasCriticalError(); } }
        public EErrorType CurrentCriticalError { get { return(EErrorType)NativeCoreFunctions.GetCurrentCriticalError(); } }
        public string SDKVersion { get { return Marshal.PtrToStringAnsi(NativeCoreFunctions.GetSDKVersion()); } }
        #endregion

        #region Methods

        public void ClearPendingAsks()
        {
            NativeCoreFunctions.ClearPendingAsks();
        }

        public void ClearListeners()
        {
            NativeCoreFunctions.ClearListeners();
        }

        #region Logs
        /// <summary>
        /// Backing value for LogLevel, first set in Initialize.
        /// </summary>
        ESCLogLevel CurrentLogLevel;

        public ESCLogLevel LogLevel
        {
            get { return CurrentLogLevel; }
            // Native code is told first, then the cached value is updated, so the getter matches
            // what native code received.
            set
            {
                NativeLogFunctions.ChangeLogLevel((int)value);
                CurrentLogLevel = value;
            }
        }

        public event Action<string> OnLog;
        [MonoPInvokeCallback(typeof(NativeLogFunctions.LogDelegate))]
        private static void Callback_OnLog(string Line)
        {
            if (Instance.OnLog != null)
                Instance.OnLog(Line);
        }
        #endregion

        #region Time
        /// <summary>
        /// IsTimeActual and GetServerTime are static; GetLocalTime is an instance method even
        /// though it uses no instance state.
        /// </summary>
        public static bool IsTimeActual()
        {
            return NativeTimeFunctions.IsTimeActual();
        }

        public static UInt64 GetServerTime(bool EnsureTimeIsActual)
        {
            return NativeTimeFunctions.GetServerTime(EnsureTimeIsActual);
        }

        public UInt64 GetLocalTime()
        {
            return NativeTimeFunctions.GetLocalTime();
        }
        #endregion

        #region CheckIn
        /// <summary>
        /// The optional user name goes through Utils.NotNullString before the native call.
        /// </summary>
        public void CheckIn(string WithUserName = "")
        {
            NativeCheckInFunctions.CheckIn(Utils.NotNullString(WithUserName));
        }

        /// <summary>
        /// The default type ENetworkType.None is a const int 0, which converts implicitly to the
        /// byte parameter. Only the user name goes through Utils.NotNullString; the network id is
        /// passed as given.
        /// </summary>
        public void CheckInWithNetwork(
            byte NetworkTypeForCheckin = ENetworkType.None,
            string NetworkIdForCheckin = "",
            string WithUserName = "")
        {
            NativeCheckInFunctions.CheckInWithNetwork(NetworkTypeForCheckin, NetworkIdForCheckin, Utils.NotNullString(WithUserName));
        }

        /// <summary>
        /// Neither argument goes through Utils.NotNullString, unlike the check-in methods above.
        /// </summary>
        public void SetupAutoCheckIn(
            byte NetworkTypeForCheckin,
            string NetworkIdForCheckin)
        {
            NativeCheckInFunctions.SetupAutoCheckIn(NetworkTypeForCheckin, NetworkIdForCheckin);
        }

        public void DisableAutoCheckIn()
        {
            NativeCheckInFunctions.DisableAutoCheckIn();
        }

        public void CheckOut()
        {
            NativeCheckInFunctions.CheckOut();
        }

        /// <summary>
        /// Relies on enum order: every state at or after FinishedInitialization counts as checked
        /// in.
        /// </summary>
        public bool IsCheckedIn { get { return ConnectionState >= EConnectionState.FinishedInitialization; } }
        #endregion

        #region Networks
        /// <summary>
        /// Each call asks native code for the current networks and wraps the returned pointer.
        /// </summary>
        public DataArray<SCNetworkData> GetNetworks()
        {
            IntPtr networksDataPtr = NativeCheckInFunctions.GetNetworks();
            return new DataArray<SCNetworkData>(networksDataPtr);
        }
        #endregion

        #region Custom Data
        public string GetCustomDataString()
        {
            IntPtr dataPtr = NativePlayerProfileFunctions.GetCustomData();
            return Marshal.PtrToStringAnsi(dataPtr);
        }

        /// <summary>
        /// Reads the same native custom-data string as GetCustomDataString and hands it to
        /// Utils.DeserializeData.
        /// </summary>
        public T GetCustomDataObject<T>() where T : class
        {
            IntPtr dataPtr = NativePlayerProfileFunctions.GetCustomData();
            String dataJson = Marshal.PtrToStringAnsi(dataPtr);
            return Utils.DeserializeData<T>(dataJson);
        }
        #endregion

        #region IAP
        /// <summary>
        /// Builds a Google verification ask from a Unity IAP purchase, and AppStore is set to
        /// Google whatever store produced it. The receipt is decoded twice: the outer JSON holds a
        /// Payload string, which is itself JSON with json and signature fields. The inner json is
        /// UTF-8 encoded, then Base64-encoded; the signature is passed as is. A receipt without
        /// these keys throws KeyNotFoundException from the dictionary lookup.
        /// </summary>
        public IAPVerificationAsk IAPVerification(PurchaseEventArgs PurchaseEventArgs, string TransactionID)
        {
            var ask = CreateAsk<IAPVerificationAsk>();

            var googleReceipt = (Dictionary<string, object>)MiniJson.JsonDecode(PurchaseEventArgs.purchasedProduct.receipt);
            var payload = (string)googleReceipt["Payload"];
            var payloadDictionary = (Dictionary<string, object>)MiniJson.JsonDecode(payload);

            ask.AppStore = EAppStore.Google;
            byte[] jsonBytes = Encoding.UTF8.GetBytes((string)payloadDictionary["json"]);
            ask.Receipt = Convert.ToBase64String(jsonBytes);
            ask.Signature = (string)payloadDictionary["signature"];
            // Quantity is fixed at one per purchase event.
            ask.Quantity = 1;
            ask.TransactionId = TransactionID;
            ask.ProductID = PurchaseEventArgs.purchasedProduct.definition.id;
            // localizedPrice is a decimal and is converted to double here.
            ask.Price = (double)PurchaseEventArgs.purchasedProduct.metadata.localizedPrice;
            ask.Currency = PurchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode;

            // Every field is filled before StartExecution, following the create, configure, start
            // order used by each ask in this class.
            ask.StartExecution();
            return ask;
        }

        public IAPConsumeAsk IAPConsume(EAppStore AppStore, string TransactionID)
        {
            var ask = CreateAsk<IAPConsumeAsk>();
            ask.AppStore = AppStore;
            ask.TransactionId = TransactionID;
            ask.StartExecution();
            return ask;
        }
        #endregion

        #region Redis
        /// <summary>
        /// Static, and built with its constructor rather than CreateAsk. It is registered directly
        /// on Instance.Asks, so a live, initialized Instance is required; Arguments may be empty.
        /// </summary>
        public static RedisCommandInvokeAsk RedisCommandInvoke(int RedisID, string Command, string Key, params string[] Arguments)
        {
            var ask = new RedisCommandInvokeAsk(RedisID, Command, Key, Arguments);
            Instance.Asks.AddAsk(ask);

            ask.StartExecution();
            return ask;
        }
        #endregion

        #region Asks
        /// <summary>
        /// Asks come from the AskManager created in Initialize; calling this before Initialize
        /// throws NullReferenceException.
        /// </summary>
        public T CreateAsk<T>() where T : Ask, new()
        {
            return Asks.CreateAsk<T>();
        }

        /// <summary>
        /// Create, configure, subscribe, start: the finished handler is attached before
        /// StartExecution, since attaching it afterwards could miss an ask that finishes during
        /// that call. The finished ask is cast back to T with as.
        /// </summary>
        public static void RunAsk<T>(Action<T> ConfigurationCallback, Action<T> OnFinishedCallback) where T : Ask, new()
        {
            T Ask = Instance.CreateAsk<T>();
            ConfigurationCallback(Ask);
            Ask.OnFinished += (FinishedAsk) => { OnFinishedCallback(FinishedAsk as T); };
            Ask.StartExecution();
        }
        #endregion
        #endregion
    }
}
