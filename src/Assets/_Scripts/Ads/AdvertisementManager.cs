/*
 * Runs AdMob interstitial and rewarded-video ads from one persistent object, pausing time and
 * audio while an ad is on screen and handing each caller a success flag when the ad ends. SDK ad
 * callbacks mostly just set static flags, and Update reads and clears them each frame to resume
 * the game, deliver rewards, reload ads and destroy closed interstitials. Update also polls
 * connectivity, retries failed rewarded loads with a doubling delay, skips loads when allocated
 * memory is high, and applies remote SWRVE settings once they are available. The expected call
 * order is Awake, which initializes the SDK, then OnEnable, which hooks the rewarded handlers or
 * defers that until online, then Start, which requests the first rewarded video. A nested class
 * wraps a Tapjoy offerwall placement and turns increases in the currency balance into rewards.
 */
using TapjoyUnity;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using VGAppsFlyer;

/// <summary>
/// Only one instance survives, because duplicates destroy themselves in Awake. Most state is
/// static, so it is shared with the nested TapJoyObject and with any duplicate that appears
/// briefly.
/// </summary>
public class AdvertisementManager : MonoBehaviour
{
    private const string videoFinished = "CLOSE_FINISHED";
    private const string videoAborted = "CLOSE_ABORTED";
    private const string videoError = "ERROR";

    /// <summary>
    /// Set by the first Awake and returned by Instance; a later duplicate never replaces it.
    /// </summary>
    private static AdvertisementManager instance;

    /// <summary>
    /// Current interstitial. Null means Update may create and load a new one on the next frame once
    /// its conditions hold.
    /// </summary>
    private static InterstitialAd interstitialAd = null;

    /// <summary>
    /// Assigned the SDK's shared rewarded-video object in InternalEnable, so it stays null until
    /// that has run.
    /// </summary>
    private static RewardBasedVideoAd rewardBasedVideo=null;

    /// <summary>
    /// When true, both show methods skip the SDK and take the debug path, MobileAdsInitialize uses
    /// the test app id, and Update returns early after loading the debug texture.
    /// </summary>
    public static bool DebugAdMode = false;

    private Texture2D debugAdTexture = null;
    private bool showDebugAd = false;
    private string debugAdText = string.Empty;
    /// <summary>
    /// Caller's result callback kept for the debug path.
    /// </summary>
    private Action<bool> debugAdResult = null;
    private float debugAdFade = 0;

    /// <summary>
    /// Caller's callback for the current rewarded video, which Update calls once and then clears.
    /// While it is set, the connectivity handler does none of its online-recovery work.
    /// </summary>
    private Action<bool> showRewardVideoResult = null;
    /// <summary>
    /// Called with true by Update after an interstitial closes; it is replaced on each show.
    /// </summary>
    private Action<bool> showInterstitialResult = null;

    /// <summary>
    /// Three states: null means no outcome yet, true means the reward callback fired, and false
    /// means the ad closed without a reward.
    /// </summary>
    private static bool? rewardVideoResultToPass = null;
    /// <summary>
    /// Update delivers the rewarded result only when this is true and rewardVideoResultToPass is
    /// not null, and then resets it so the result is sent once.
    /// </summary>
    private static bool adWasClosed = false;
    
    /// <summary>
    /// Master switch checked first in HasInterstitial.
    /// </summary>
    public static bool InterstitialSystemActive = true;

    // Cached variables
    private bool dontCallDisable = false;
    /// <summary>
    /// Delay in seconds before retrying a failed rewarded load. It doubles after each failure and
    /// goes back to 2 when a load succeeds.
    /// </summary>
    private float timeBetweenRequest = 0;
    #region desiredState

    /// <summary>
    /// Returns whether the device is online. Awake supplies a default if none is set, and Update
    /// calls it every frame.
    /// </summary>
    public static Func<bool> ConnectionCheckDelegate;

    /// <summary>
    /// Set by OnEnable when there is no network, so the connectivity handler runs InternalEnable
    /// and InternalStart later.
    /// </summary>
    private static bool NeedInternalEnableWhenOnline = false;
    /// <summary>
    /// Static, so the enable and disable guards work across instances; Start only requests an ad
    /// when this is true.
    /// </summary>
    private static bool WasEnabled = false;

    /// <summary>
    /// True from a successful rewarded show until Update delivers the result; OnApplicationFocus
    /// checks it.
    /// </summary>
    private static bool isPlayingRewardedVideo = false;
    #endregion

    #region Ads request settings
    [Header("Ad request settings")]
	public bool requestInterstitial = true;
	public bool requestRewardedVideo = true;
    #endregion

    #region Settings from SWRVE
    /// <summary>
    /// Per-session cap on rewarded videos. Update overwrites the default of 20 from SWRVE once.
    /// </summary>
    public static int RewardedFreqCapOverall = 20;
    #endregion

    #region IOS Ad Unit IDs (obsolete)
    /// <summary>
    /// 2.5.3 Ad Unit ID
    /// </summary>
    public static string IOSAppId = "YOUR_ADMOB_IOS_APP_ID";
    /// <summary>
    /// 2.5.3 Ad Unit ID
    /// </summary>
    public static string IOSRewardedUnitID = "YOUR_ADMOB_IOS_REWARDED_UNIT_ID";
    /// <summary>
    /// 2.5.3 Ad Unit ID
    /// </summary>
    public static string IOSInterstitialUnitID = "YOUR_ADMOB_IOS_INTERSTITIAL_UNIT_ID";

    /// <summary>
    /// 2.5 Ad Unit ID
    /// </summary>
    public static string AndroidAppId = "YOUR_ADMOB_ANDROID_APP_ID";
    /// <summary>
    /// 2.5 Ad Unit ID
    /// </summary>
    public static string AndroidRewardedUnitID = "YOUR_ADMOB_ANDROID_REWARDED_UNIT_ID";
    /// <summary>
    /// 2.5 Ad Unit ID
    /// </summary>
    public static string AndroidInterstitialUnitID = "YOUR_ADMOB_ANDROID_INTERSTITIAL_UNIT_ID";
    #endregion

    #region Test Ad Unit IDs
    public const string TestIOSAppId = "YOUR_ADMOB_IOS_APP_ID";
    public const string TestIOSRewardedUnitID = "YOUR_ADMOB_IOS_REWARDED_UNIT_ID";
    public const string TestIOSInterstitialUnitID = "YOUR_ADMOB_IOS_INTERSTITIAL_UNIT_ID";

    public const string TestAndAppId = "YOUR_ADMOB_ANDROID_APP_ID";
    public const string TestAndRewardedUnitID = "YOUR_ADMOB_ANDROID_REWARDED_UNIT_ID";
    public const string TestAndInterstitialUnitID = "YOUR_ADMOB_ANDROID_INTERSTITIAL_UNIT_ID";
    #endregion

    /// <summary>
    /// Read from SWRVE in Update to choose between the test and production Android unit ids.
    /// </summary>
    public static bool useTestAdsEnviro = false;
    #region Production App Ad Unit IDs
    public const string ProdIOSAppId = "YOUR_ADMOB_IOS_APP_ID";
    public static string ProdIOSRewardedUnitID = "YOUR_ADMOB_IOS_REWARDED_UNIT_ID";
    public static string ProdIOSInterstitialUnitID = "YOUR_ADMOB_IOS_INTERSTITIAL_UNIT_ID";
    public const string ProdAndAppId = "YOUR_ADMOB_ANDROID_APP_ID";
    public const string ProdAndRewardedUnitID = "YOUR_ADMOB_ANDROID_REWARDED_UNIT_ID";
    public const string ProdAndInterstitialUnitID = "YOUR_ADMOB_ANDROID_INTERSTITIAL_UNIT_ID";

    #endregion

    public static string TestDeviceId;
    
    private static readonly string[] VungleAndroidRewardedPlacements = new string[]
    {
        "YOUR_VUNGLE_ANDROID_REWARDED_PLACEMENT"
    };

    private static readonly string[] VungleAndroidInterstitialPlacements = new string[]
    {
        "YOUR_VUNGLE_ANDROID_INTERSTITIAL_PLACEMENT"
    };

    private static readonly string[] VungleIOSRewardedPlacements = new string[]
    {
        "YOUR_VUNGLE_IOS_REWARDED_PLACEMENT"
    };

    private static readonly string[] VungleIOSInterstitialPlacements = new string[]
    {
        "YOUR_VUNGLE_IOS_INTERSTITIAL_PLACEMENT"
    };
    
    /// <summary>
    /// 1024 * 1024 bytes, used to turn the profiler's byte count into megabytes.
    /// </summary>
    private const int oneMegabyte = 1048576;
    /// <summary>
    /// Lets IsMemoryAvailableGuard log its warning once per low-memory stretch instead of every
    /// frame.
    /// </summary>
    private static bool isMemoryWarningOn = false;
    /// <summary>
    /// Makes the SWRVE settings block in Update run only once.
    /// </summary>
    private bool wasResourcesLoaded = false;

    /// <summary>
    /// Records which Android app id was passed to MobileAds.Initialize.
    /// </summary>
    private static string CurrentAndroidAppId = null;
    private static string CurrentIOSAppId = null;
    
    /// <summary>
    /// Static, so the rewarded handlers are added to the shared SDK object only once, even if
    /// InternalEnable runs again after OnDisable.
    /// </summary>
    private static bool rewardedVideoHandlersWereSet = false;

    /// <summary>
    /// Previous frame's online state. Update compares it with the current one to detect a change.
    /// </summary>
    private static bool lastOnlineState = false;
    #region game pause while ad on
    
    /// <summary>
    /// Time scale saved by SuspendGame and put back by ResumeGame.
    /// </summary>
    private static float previousTimeScale = 0;
    private static bool previousAudioState = false;
    /// <summary>
    /// Makes SuspendGame do nothing on a second call, so the saved time scale and audio state are
    /// not overwritten with the paused values.
    /// </summary>
    private static bool isSuspended = false;
    /// <summary>
    /// Set by close callbacks; Update then calls ResumeGame and clears it.
    /// </summary>
    private static bool resumeActionQueued = false;
    /// <summary>
    /// Set when a rewarded load fails. The retry actually waits timeBetweenRequest seconds, which
    /// is not always two.
    /// </summary>
    private static bool loadRewardedAfterTwoSeconds = false;
    /// <summary>
    /// Set on interstitial close; Update then destroys the ad and reports success.
    /// </summary>
    private static bool interstitialJustClosed = false;
    /// <summary>
    /// Set by OnSceneLoaded: true in the scene named MainMenu, so ads there pause only audio and
    /// game flow, not Time.timeScale.
    /// </summary>
    public static bool DontManipulateTimeScale = false;
    /// <summary>
    /// Asks Update to request a rewarded video as soon as memory allows. It also stops the delayed
    /// backoff retry from being scheduled.
    /// </summary>
    private static bool forceLoadRewardedVideo = false;
    public static int NumberOfInterstitialsShownThisSession = 0;
    public static int NumberOfRewardedVideosShownThisSession = 0;

    /// <summary>
    /// Optional hook that Update calls when a rewarded video closes without a reward.
    /// </summary>
    public static Action SendVideoCancelledAnalyticsEvent = null;

    /// <summary>
    /// Optional hooks that SuspendGame and ResumeGame call after they change time and audio.
    /// </summary>
    public static Action GameFlowSuspend = null;
    public static Action GameFlowResume = null;
    #endregion

    /// <summary>
    /// When true, HasInterstitial reports that none is available.
    /// </summary>
    public static bool RemoveInterstitials = false;
    public static AdvertisementManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Threshold in MB equal to 20% of device RAM, because SystemInfo.systemMemorySize is in
    /// megabytes. For example, 3000 MB gives 600.
    /// </summary>
    private int maxMemoryThresholdToLoadAds
    {
        get { return (int)(SystemInfo.systemMemorySize * 0.2f); }
    }

    /// <summary>
    /// Keeps the first instance for the whole session and initializes the SDK once. A later copy
    /// destroys itself before touching shared state.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            MobileAdsInitialize();
        }
        else if (instance != this)
        {
            // Set before destroying, so this copy's OnDisable does not reset the shared WasEnabled
            // flag of the surviving instance.
            dontCallDisable = true;
            DestroyImmediate(gameObject);
            return;
        }

        if (ConnectionCheckDelegate == null)
        {
            // Default connectivity check, used only when another class has not supplied one first.
            ConnectionCheckDelegate = () => InternetConnectionManager.Instance.isConnected();
        }
        
        // Seeds the last state so Update does not treat the first frame as a connectivity change.
        lastOnlineState = ConnectionCheckDelegate.Invoke();

        timeBetweenRequest = 2f;

        // Static-style subscription on an object that persists, so the time-scale rule follows
        // every scene load.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Picks the Android app id from DebugAdMode and records it. It runs from Awake, so it uses
    /// AndroidAppId as it is at startup, before Update may replace it from SWRVE.
    /// </summary>
    public void MobileAdsInitialize()
    {
        string AndroidAppIdInUse = string.Empty;
        if(DebugAdMode){
            AndroidAppIdInUse = TestAndAppId;
            CurrentAndroidAppId = AndroidAppIdInUse;
        } else {
            AndroidAppIdInUse = AndroidAppId;
            CurrentAndroidAppId = AndroidAppIdInUse;
        }
                
        MobileAds.Initialize(AndroidAppIdInUse);
        
        CrashlyticsHelper.Log("AdMob Initialized");
        CrashlyticsHelper.SetKeyValue("AdMob_Initialized", true);
    }
    
    /// <summary>
    /// Called by Update only when the online state changes. It acts only on a switch to online
    /// while no rewarded result callback is pending. Exceptions are logged, not thrown, so Update
    /// keeps running.
    /// </summary>
    public void NetworkNotifierOnOnConnectivityChanged(bool online)
    {
        try
        {
            // Unity's overloaded != reports a destroyed object as null, so nothing runs on a
            // destroyed manager.
            if (this != null && this.gameObject != null)
            {
                
                if (online && showRewardVideoResult == null)
                {
                    // Finishes the enable and first load that OnEnable put off while offline.
                    if (NeedInternalEnableWhenOnline && Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        NeedInternalEnableWhenOnline = false;
                        InternalEnable();
                        InternalStart();
                    }

                    if (rewardBasedVideo != null && !rewardBasedVideo.IsLoaded())
                    {
                        // Update will request a fresh rewarded video on the next frame that memory
                        // allows.
                        forceLoadRewardedVideo = true;
                    }
                    // Drops the current interstitial, so Update requests a new one now that the
                    // device is online.
                    interstitialAd = null;
                    if (!Tapjoy.IsConnected)
                    {
                        Tapjoy.Connect();
                    }
                }
            }            
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    /// <summary>
    /// Pauses time (unless told not to) and audio, saving both states first, then calls the
    /// optional game-flow hook.
    /// </summary>
    void SuspendGame()
    {
        if (isSuspended)
        {
            return; // Already in suspended state
        }

        if (!DontManipulateTimeScale)
        {
            previousTimeScale = Time.timeScale;
            Time.timeScale = 0;
        }

        previousAudioState = AudioListener.pause;
        AudioListener.pause = true;
            
        isSuspended = true;

        if (GameFlowSuspend != null)
        {
            GameFlowSuspend();
        }
    }

    /// <summary>
    /// Restores the saved time scale and audio pause and clears isSuspended. Unlike SuspendGame it
    /// has no guard, so it applies the saved values whenever it is called.
    /// </summary>
    void ResumeGame()
    {
        if (!DontManipulateTimeScale)
        {
            Time.timeScale = previousTimeScale;
        }
        AudioListener.pause = previousAudioState;
        isSuspended = false;

        if (GameFlowResume != null)
        {
            GameFlowResume();
        }
    }

    #region TAPJOY_CALLBACKS    
    /// <summary>
    /// Called by name through Invoke, with delays, from TapJoyObject; the balance arrives through
    /// Tapjoy's response event.
    /// </summary>
    void TJGetCurrencyBalance()
    {
        Tapjoy.GetCurrencyBalance();
    } // TJGetCurrencyBalance

    #endregion

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MainMenu")
        {
            DontManipulateTimeScale = true;
        }
        else
        {
            DontManipulateTimeScale = false;
        }
    }
    
    /// <summary>
    /// When OnEnable found no network, the first load is left to the connectivity handler.
    /// </summary>
    void Start ()
    {
        if (!WasEnabled)
        {
            return;
        }

        InternalStart();
    }

    /// <summary>
    /// Requests the first rewarded video, except in debug mode where no SDK ads are used. It clears
    /// the force flag so Update does not send a second request right away.
    /// </summary>
    private void InternalStart()
    {
        if (!DebugAdMode)
        {
            forceLoadRewardedVideo = false;
            GetAndLoadRewardedVideo();
        }
    }

    /// <summary>
    /// Offline at enable time only records that the enable still has to happen.
    /// </summary>
    void OnEnable()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            InternalEnable();
        }
        else
        {
            NeedInternalEnableWhenOnline = true;
        }
    }

    /// <summary>
    /// Hooks the rewarded-video events once and marks the manager enabled; repeated calls return
    /// early.
    /// </summary>
    private void InternalEnable()
    {
        if (WasEnabled)
        {
            return;
        }

        rewardBasedVideo = RewardBasedVideoAd.Instance;
        
        if (!rewardedVideoHandlersWereSet)
        {
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdLoaded += HandleRewardBasedVideoLoaded;
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdOpening += HandleRewardBasedVideoOpened;
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdStarted += HandleRewardBasedVideoStarted;
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdRewarded += HandleRewardBasedVideoRewarded;
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdClosed += HandleRewardBasedVideoClosed;
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;

            rewardedVideoHandlersWereSet = true;
        }

        WasEnabled = true;
    }

    /// <summary>
    /// Clears the enabled flag so a later OnEnable runs InternalEnable again. A destroyed duplicate
    /// skips this so it does not affect the survivor.
    /// </summary>
    void OnDisable()
    {
        if (!WasEnabled || dontCallDisable)
        {
            return;
        }

        WasEnabled = false;
    }

    #region admob events

    private void HandleRewardBasedVideoLeftApplication(object sender, EventArgs e)
    {
    }

    private void HandleRewardBasedVideoStarted(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Sends an analytics event when a rewarded video opens.
    /// </summary>
    private void HandleRewardBasedVideoOpened(object sender, EventArgs e)
    {
        VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_view_reward", null);
    }

    private void HandleRewardBasedVideoLoaded(object sender, EventArgs e)
    {
        CrashlyticsHelper.SetKeyValue("Rewarded_Video_Loaded", true);
        CrashlyticsHelper.Log("Rewarded video loaded and ready");

        // A successful load resets the retry backoff to its 2-second start.
        timeBetweenRequest = 2;
    }

    /// <summary>
    /// Treats a close with no earlier reward callback as false, and keeps true if Rewarded fired
    /// first. It then queues the resume, marks the ad closed for Update, and asks for the next
    /// video.
    /// </summary>
    private void HandleRewardBasedVideoClosed(object sender, EventArgs e)
    {
        resumeActionQueued = true;
        rewardVideoResultToPass = rewardVideoResultToPass == null ? false : rewardVideoResultToPass;
        adWasClosed = true;
        forceLoadRewardedVideo = true;
        
        CrashlyticsHelper.SetKeyValue("Watching_Rewarded_Video_Now", false);
        // The fade is hidden through the main-thread dispatcher instead of directly from this
        // callback.
        MainThreadExecManager.Instance.Exec(AdFadeManager.Instance.Hide);
    }

    /// <summary>
    /// Marks the pending result as rewarded and counts toward the per-session cap. Delivery waits
    /// for the close.
    /// </summary>
    private void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        rewardVideoResultToPass = true;
        NumberOfRewardedVideosShownThisSession++;
        
        CrashlyticsHelper.SetKeyValue("Watching_Rewarded_Video_Now", "false");
    }
    
    /// <summary>
    /// Only sets a flag; Update schedules the retry with the current backoff.
    /// </summary>
    private static void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        loadRewardedAfterTwoSeconds = true;
    }

    /// <summary>
    /// Waits in real time, so the delay still passes while an ad has Time.timeScale at 0. A plain
    /// Invoke with a delay uses scaled time.
    /// </summary>
    private static void InvokeAtUnscaledTime(MonoBehaviour coroutineHolder, string methodName, float delay)
    {
        coroutineHolder.StartCoroutine(UnscaledTimeRoutine(coroutineHolder, methodName, delay));
    }
    
    private static IEnumerator UnscaledTimeRoutine(MonoBehaviour methodOwner, string methodToInvoke, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        methodOwner.Invoke(methodToInvoke, 0);
    } 
    
    #endregion
    

    
    /// <summary>
    /// Unhooks and destroys any existing interstitial, then creates and loads a new one for the
    /// current unit id. OnAdClosed is hooked later in ShowInterstitial. On an exception it returns
    /// null, so Update tries again on a later frame.
    /// </summary>
    private InterstitialAd GetAndLoadInterstitial()
    {
        string AdUnitId = AndroidInterstitialUnitID;
        
        try
        {
            if (interstitialAd != null)
            {
                interstitialAd.OnAdClosed -= InterstitialAdOnOnAdClosed;
                interstitialAd.OnAdLoaded -= InterstitialOnOnAdLoaded;
                interstitialAd.Destroy();
                interstitialAd = null;
            }
            InterstitialAd created = new InterstitialAd(AdUnitId);

            created.OnAdLoaded += InterstitialOnOnAdLoaded;
                
            AdRequest request = CreateAdRequest();
            created.LoadAd(request);
			
            return created;
        }
        catch (Exception e)
        {
            Debug.LogError("ADManager Error Interstitial.LoadAd()");
        }

        return null;
    }

    private void InterstitialOnOnAdLoaded(object sender, EventArgs args)
    {
        CrashlyticsHelper.SetKeyValue("Interstitial_Loaded", true);
        CrashlyticsHelper.Log("Interstitial loaded and ready");
    }

    /// <summary>
    /// Uses the current AndroidRewardedUnitID, which may change once SWRVE settings arrive. It
    /// needs rewardBasedVideo to have been set by InternalEnable.
    /// </summary>
    private void GetAndLoadRewardedVideo()
    {
        string AdUnitId = AndroidRewardedUnitID;

        try{
            GoogleMobileAds.Api.AdRequest request = CreateAdRequest();

            rewardBasedVideo.LoadAd(request, AdUnitId);
        }
        catch (Exception e)
        {
            Debug.LogError("ADManager Error RewardBasedVideo.LoadAd()");
        }
    }

    /// <summary>
    /// Builds a plain request, adding mediation extras only when some are passed.
    /// </summary>
    private AdRequest CreateAdRequest(GoogleMobileAds.Api.Mediation.MediationExtras extras = null)
    {
        GoogleMobileAds.Api.AdRequest.Builder builder = new AdRequest.Builder();
        if (extras != null)
        {
            builder.AddMediationExtras(extras);
        }

        AdRequest request = builder.Build();

        return request;
    }

    private void RewardBasedVideoOnOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs adFailedToLoadEventArgs)
    {
        if (adFailedToLoadEventArgs == null)
        {
            Debug.LogError("AdManager: VIDEO ERROR");
            return;
        }
        Debug.LogError("AdManager: VIDEO: " + (adFailedToLoadEventArgs.Message ?? "Error unknown reason"));
    }

    /// <summary>
    /// Allows an ad load only while allocated memory is below the threshold. For example, 900 MB
    /// allocated against a 600 MB limit returns false and logs one warning until usage drops again.
    /// </summary>
    private bool IsMemoryAvailableGuard()
    {
        long totalAllocatedMB = Profiler.GetTotalAllocatedMemoryLong() / oneMegabyte;
        if (totalAllocatedMB < maxMemoryThresholdToLoadAds)
        {
            isMemoryWarningOn = false;
            return true;
        }

        if (!isMemoryWarningOn)
        {
            isMemoryWarningOn = true;
            Debug.LogWarning("NO MEMORY FOR AD!");
        }
        
        return false;
    }

    /// <summary>
    /// Runs the manager's main loop in a fixed order. It checks connectivity, resumes, schedules
    /// retries, and then, outside debug mode, cleans up interstitials, loads ads, delivers results
    /// and reads remote settings.
    /// </summary>
    void Update ()
    {
        // Treats a missing delegate as offline.
        bool Online = ConnectionCheckDelegate != null ? ConnectionCheckDelegate.Invoke() : false;
        if (lastOnlineState != Online)
        {
            NetworkNotifierOnOnConnectivityChanged(Online);
        }
        lastOnlineState = Online;
        
        if (resumeActionQueued)
        {
            resumeActionQueued = false;
            // Resumes on the main loop after a close callback has queued it.
            ResumeGame();
        }

        // Backoff example: the first failure schedules a retry after 2 s and raises the delay to
        // 4, and the next failure waits 4 s and raises it to 8. The delay still doubles when the
        // retry is skipped because a forced load is pending.
        if (loadRewardedAfterTwoSeconds)
        {
            loadRewardedAfterTwoSeconds = false;
            if (!forceLoadRewardedVideo)
            {
                InvokeAtUnscaledTime(Instance, "GetAndLoadRewardedVideo", timeBetweenRequest);
            }

            timeBetweenRequest *= 2;
        }
        
        if (debugAdTexture == null && DebugAdMode)
        {
            debugAdTexture = Resources.Load<Texture2D>("debug_ad");
        }
        
        // In debug mode nothing below runs, including reward delivery and the SWRVE settings.
        if (DebugAdMode)
        {
            return;
        }
        // Finishes a closed interstitial here: unhooks and destroys it, clears the field so a new
        // one loads, and tells the caller it succeeded.
        if (interstitialJustClosed)
        {
            interstitialJustClosed = false;
            if (interstitialAd != null)
            {
                interstitialAd.OnAdClosed -= InterstitialAdOnOnAdClosed;                
                try
                {
                    interstitialAd.Destroy();
                }
                catch (Exception e)
                {
                    Debug.LogError("ADManager interstitial destroying error");
                }
            }

            interstitialAd = null;
            
            if (showInterstitialResult != null)
            {
                showInterstitialResult(true);
            }            
        }

        // Loads an interstitial only while online, not during a paused ad, with memory below the
        // threshold and interstitial requests turned on.
        if (interstitialAd == null && requestInterstitial && Online && !isSuspended && IsMemoryAvailableGuard())
        {
            interstitialAd = GetAndLoadInterstitial();
        }

        // Memory must allow it, otherwise the flag stays set and the load is tried again next
        // frame.
        if (forceLoadRewardedVideo && IsMemoryAvailableGuard())
        {
            forceLoadRewardedVideo = false;
            GetAndLoadRewardedVideo();
        }

        if (showDebugAd)
        {
            showDebugAd = false;
            GenerateDebugAd();
        }

        // Delivers the rewarded outcome once both the result and the close have arrived, then
        // resets both so the next ad starts clean.
        if (rewardVideoResultToPass != null && adWasClosed)
        {
            isPlayingRewardedVideo = false;
            adWasClosed = false; // avoid resending same closing event with same reward value
            
            if (showRewardVideoResult != null)
            {
                showRewardVideoResult(rewardVideoResultToPass.Value);
                showRewardVideoResult = null;
            }

            // The optional cancel analytics hook fires only for a close without a reward.
            if (rewardVideoResultToPass == false && SendVideoCancelledAnalyticsEvent != null)
            {
                SendVideoCancelledAnalyticsEvent();
            }

            rewardVideoResultToPass = null;
        }

        if (IsTapJoyConnected())
        {
            GetTapJoyOfferWall(true);
        }

        // Reads the remote settings once SWRVE has its resources. The rewarded cap defaults to 20
        // and the unit ids follow the test flag. The app id chosen here is not passed to the SDK
        // again.
        if (!wasResourcesLoaded && Utils.isSwrveInitializedAndDownloadedResources())
        {
            RewardedFreqCapOverall = SWRVE.GetPlatformSpecificResourceAttribute("AdsRewardedVideos", "FreqCapOverall", 20);

            useTestAdsEnviro = SWRVE.GetResourceAttribute("Debug", "UseTestAdsEnviro", false);
            if (useTestAdsEnviro)
            {
                AndroidAppId = TestAndAppId;
                AndroidRewardedUnitID = TestAndRewardedUnitID;
                AndroidInterstitialUnitID = TestAndInterstitialUnitID;
            }
            else
            {
                AndroidAppId = ProdAndAppId;
                AndroidRewardedUnitID = ProdAndRewardedUnitID;
                AndroidInterstitialUnitID = ProdAndInterstitialUnitID;
            }

            wasResourcesLoaded = true;
        }
    }

    private void GenerateDebugAd()
    {
    }

    /// <summary>
    /// False when switched off or removed. In debug mode it needs only connectivity; otherwise it
    /// needs a loaded interstitial and connectivity.
    /// </summary>
    public bool HasInterstitial()
    {
        if (!InterstitialSystemActive)
        {
            return false;
        }
        
        if (RemoveInterstitials)
        {
            return false;
        }
        
        if (DebugAdMode && ConnectionCheckDelegate.Invoke())
        {
            return true;
        }
        return interstitialAd != null && interstitialAd.IsLoaded() && ConnectionCheckDelegate.Invoke();
    }

    /// <summary>
    /// Returns false once the session count reaches the cap; with the default of 20, the twentieth
    /// reward blocks further videos. After that the same debug and loaded-and-online rules as
    /// interstitials apply.
    /// </summary>
    public bool HasRewardedVideo()
    {
        int videosGoalFreqCapOverall = RewardedFreqCapOverall;
        if (NumberOfRewardedVideosShownThisSession >= videosGoalFreqCapOverall)
        {
            return false;
        }
        if (DebugAdMode && ConnectionCheckDelegate.Invoke())
        {
            return true;
        }
        return rewardBasedVideo != null && rewardBasedVideo.IsLoaded() && ConnectionCheckDelegate.Invoke();
    }

    #region TAPJOY_OFFERWALL

    /// <summary>
    /// Tapjoy placement names; only the offerwall one is used to create a TapJoyObject.
    /// </summary>
    public static readonly string TapJoyRewardedVideo = "spacepioneer_rewardedvideo_android";
    public static readonly string TapJoyOfferwall = "spacepioneer_offerwall_android";

    /// <summary>
    /// Shared offerwall wrapper, created lazily by GetTapJoyOfferWall.
    /// </summary>
    private static TapJoyObject offerwallTJObject;

    /// <summary>
    /// Wraps one Tapjoy placement: requests and shows its content, pauses the game while it is
    /// visible, and turns currency balance increases into a reward callback.
    /// </summary>
    public class TapJoyObject
    {
        private string placementID;
        private bool autoRefillContent;
        
        private string status = string.Empty;

        /// <summary>
        /// Static, so the Tapjoy user id is set and the balance handler added only once across
        /// instances.
        /// </summary>
        private static bool isInitialized = false;
        /// <summary>
        /// Last known balance per currency name, shared by all instances and used to compute
        /// increases.
        /// </summary>
        private static Dictionary<string, int> currencyBalance = new Dictionary<string, int>();
        private const string VirtualCurrencyName = "Coins";

        private TJPlacement placement;
        private Action<int> currentRewardingAction;
        private Action currentClosingAction;
      
        /// <summary>
        /// Leaves the placement unset when SWRVE disables the offerwall; every public method checks
        /// that flag again first. Otherwise it sets the user id once, creates the placement and
        /// hooks the static placement events.
        /// </summary>
        public TapJoyObject(string placementID, bool autoRefillContent)
        {
            if (!IsEnabledBySWRVE)
            {
                isInitialized = true;
                return;
            }
            
            if (!isInitialized)
            {
                // Prefers the SWRVE user id and otherwise uses the social account id with a
                // prefix. If neither exists, initialization is tried again on the next
                // construction.
                if (SwrveComponent.Instance != null && SwrveComponent.Instance.SDK != null && SwrveComponent.Instance.SDK.UserId != null)
                {
                    Tapjoy.SetUserID(SwrveComponent.Instance.SDK.UserId);
                    isInitialized = true;
                }
                else if (Swim.Social.SocialSDK.Instance != null)
                {
                    Tapjoy.SetUserID("SWIM" + Swim.Social.SocialSDK.Instance.AccountID);
                    isInitialized = true;
                }
                if (isInitialized)
                {
                    Tapjoy.OnGetCurrencyBalanceResponse += TapjoyOnOnGetCurrencyBalanceResponse;
                    // Uses the manager's Invoke because this class is not a MonoBehaviour;
                    // TJGetCurrencyBalance is reached by its name.
                    AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 1);
                }
            }

            this.placementID = placementID;
            this.autoRefillContent = autoRefillContent;
            placement = TJPlacement.CreatePlacement(placementID);
            // These events are static, so every instance receives every placement's events and
            // each handler filters by name.
            TJPlacement.OnContentShow += TjPlacementOnOnContentShow;
            TJPlacement.OnContentDismiss += TjPlacementOnOnContentDismiss;
            TJPlacement.OnContentReady += TjPlacementOnOnContentReady;

            status = "Placement Created";

            if (autoRefillContent)
            {
                RefillContent();
            }
        }

        public string PlacementID
        {
            get { return placementID; }
        }

        public string Status
        {
            get { return status; }
        }

        /// <summary>
        /// Reads the SWRVE flag on every call, defaulting to enabled.
        /// </summary>
        private bool IsEnabledBySWRVE
        {
            get
            {
                bool offerwallEnabledBySWRVE = SWRVE.GetPlatformSpecificResourceAttribute("AdsOfferwall", "MenuActive", true);
                return offerwallEnabledBySWRVE;
            }
        }

        /// <summary>
        /// Computes the increase from the last known balance. The first response for a currency
        /// starts from 0, so 50 counts as +50, and a later 70 counts as +20. Only Coins increases
        /// are passed to a pending rewarding action.
        /// </summary>
        private void TapjoyOnOnGetCurrencyBalanceResponse(string currencyName, int balance)
        {
            if (!currencyBalance.ContainsKey(currencyName))
            {
                currencyBalance.Add(currencyName, 0);
            }

            int difference = balance - currencyBalance[currencyName];
            currencyBalance[currencyName] = balance;

            if (currencyName == VirtualCurrencyName)
            {
                if (currentRewardingAction != null && difference > 0)
                {
                    // Clears the action before calling it, so a later balance response cannot
                    // reward the same show twice.
                    Action<int> rewardingAction = currentRewardingAction;
                    currentRewardingAction = null;
                    rewardingAction(difference);
                }
            }
        }

        private void TjPlacementOnOnContentReady(TJPlacement placement)
        {
            if (placement.GetName() != this.placement.GetName())
            {
                return;
            }

            status = "Content ready";
        }
        /// <summary>
        /// On dismiss of this placement it resumes the game, refills if configured and runs the
        /// closing action once. It then asks for the balance at 1, 3.5 and 5 seconds. Those Invoke
        /// delays use scaled time and follow the resume.
        /// </summary>
        private void TjPlacementOnOnContentDismiss(TJPlacement placement)
        {
            if (placement.GetName() != this.placement.GetName())
            {
                return;
            }

            status = "Content shown";
            AdvertisementManager.Instance.ResumeGame();

            if (autoRefillContent)
            {
                RefillContent();
            }

            if (currentClosingAction != null)
            {
                currentClosingAction();
                currentClosingAction = null;
            }

            AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 1);
            AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 3.5f);
            AdvertisementManager.Instance.Invoke("TJGetCurrencyBalance", 5);
            
            CrashlyticsHelper.SetKeyValue("Watching_Offerwall_Now", false);
            CrashlyticsHelper.Log("User closed offerwall offer");
        }

        /// <summary>
        /// Pauses the game when this placement's content appears.
        /// </summary>
        private void TjPlacementOnOnContentShow(TJPlacement placement)
        {
            if (placement.GetName() != this.placement.GetName())
            {
                return;
            }

            status = "Showing";
            AdvertisementManager.Instance.SuspendGame();
            
            CrashlyticsHelper.SetKeyValue("Watching_Offerwall_Now", true);
            CrashlyticsHelper.Log("User started doing offerwall offer");
        }

        /// <summary>
        /// Stores the callbacks and shows content only when the offerwall is enabled, Tapjoy is
        /// connected and content is ready. It returns false and keeps no callbacks otherwise.
        /// </summary>
        public bool Show(Action<int> rewardingAction, Action closingAction)
        {
            if (!IsEnabledBySWRVE)
            {
                return false;
            }

            bool isAvailable = IsContentAvailableToShow();
            if (!isAvailable)
            {
                return false;
            }

            currentRewardingAction = rewardingAction;
            currentClosingAction = closingAction;
            status = "Begin to show";
            placement.ShowContent();

            return true;
        }

        /// <summary>
        /// Requests new content for the placement unless SWRVE has disabled the offerwall.
        /// </summary>
        public void RefillContent()
        {
            if (!IsEnabledBySWRVE)
            {
                return;
            }

            status = "Refill requested";
            placement.RequestContent();
        }

        public bool IsContentAvailableToShow()
        {
            if (!IsEnabledBySWRVE)
            {
                return false;
            }

            if (!AdvertisementManager.Instance.IsTapJoyConnected())
            {
                return false;
            }
            bool ready = placement.IsContentReady();
            return ready;
        }
    }

    public bool IsTapJoyConnected()
    {
        return false;
    }

    /// <summary>
    /// Creates the single offerwall wrapper on first use. autoRefill only matters on that first
    /// call.
    /// </summary>
    public TapJoyObject GetTapJoyOfferWall(bool autoRefill)
    {
        if (offerwallTJObject == null)
        {
            offerwallTJObject = new TapJoyObject(TapJoyOfferwall, autoRefill);
        }

        return offerwallTJObject;
    }
    #endregion

    /// <summary>
    /// In debug mode it counts the show and takes the debug path. Otherwise it shows a loaded
    /// interstitial with the game suspended, or reports false right away when none is loaded.
    /// </summary>
    public void ShowInterstitial(Action<bool> result = null)
    {
        if (DebugAdMode)
        {
            SuspendGame();
            debugAdText = "THIS IS INTERSTITIAL";
            debugAdResult = result;
            NumberOfInterstitialsShownThisSession++;
            ShowDebugAd();

            return;
        }

        if (interstitialAd != null && interstitialAd.IsLoaded())
        {
            CrashlyticsHelper.Log("Interstitial video starts to show");
            CrashlyticsHelper.SetKeyValue("Interstitial_Count", NumberOfInterstitialsShownThisSession);
            
            
            interstitialJustClosed = false;
            showInterstitialResult = result;
            // The close handler is hooked only when showing. Update unhooks it when it disposes of
            // the ad.
            interstitialAd.OnAdClosed += InterstitialAdOnOnAdClosed;
            
            SuspendGame();

            CrashlyticsHelper.SetKeyValue("Watching_Interstitial_Now", true);
            CrashlyticsHelper.Log("User started to watch interstitial video");

            try
            {
                interstitialAd.Show();
                // The counter increases only if Show did not throw.
                NumberOfInterstitialsShownThisSession++;
            }
            catch (Exception e)
            {
                Debug.LogError("ADManager Error InterstitialAd.Show()");
            }
        }
        else if (result != null)
        {
            result(false);
        }
    }

    #region DEBUG_AD_HANDLING

    /// <summary>
    /// Sets the debug-ad flag and turns off the scene's EventSystem, which stops UI input.
    /// </summary>
    private void ShowDebugAd()
    {
        showDebugAd = true;
        
        var eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
        if (eventSystem != null)
        {
            eventSystem.enabled = false;
        }
    }

    #endregion

    /// <summary>
    /// Queues the resume and the cleanup for Update instead of doing them in the callback.
    /// </summary>
    private void InterstitialAdOnOnAdClosed(object sender, EventArgs eventArgs)
    {
        resumeActionQueued = true;
        interstitialJustClosed = true;
        VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_view_interstitial", null);
        
        CrashlyticsHelper.SetKeyValue("Watching_Interstitial_Now", false);
    }

    /// <summary>
    /// Builds a two-line status of both ad types. When asked to log, it first logs the whole string
    /// through a call with the default false and then logs each line.
    /// </summary>
    public string LogAdvertisementSystemState(bool toOutputLog = false)
    {
        if (toOutputLog)
        {
            Debug.Log(LogAdvertisementSystemState());
        }
        string log_interstitial = string.Format("Interstitial: Has:{0} NOTNull:{1} Loaded:{2} Internet:{3}",
            HasInterstitial(),
            interstitialAd != null,
            interstitialAd != null && interstitialAd.IsLoaded(),
            ConnectionCheckDelegate.Invoke() ? "Connected" : "Offline");
        if (toOutputLog)
        {
            Debug.Log(log_interstitial);
        }
        
        string log_rewarded = string.Format("Rewarded: Has:{0} NOTNull:{1} Loaded:{2} Internet:{3}",
            HasRewardedVideo(),
            rewardBasedVideo != null,
            rewardBasedVideo != null && rewardBasedVideo.IsLoaded(),
            ConnectionCheckDelegate.Invoke() ? "Connected" : "Offline");
        if (toOutputLog)
        {
            Debug.Log(log_rewarded);
        }
        return log_interstitial + "\r\n" + log_rewarded;
    }

    /// <summary>
    /// In debug mode it counts the show and takes the debug path. Otherwise it shows the fade, then
    /// either plays a loaded video with the game suspended or reports false and hides the fade.
    /// </summary>
    public void ShowRewardedVideo(Action<bool> result = null)
    {
        if (DebugAdMode)
        {
            SuspendGame();
            debugAdText = "THIS IS REWARDED VIDEO";
            debugAdResult = result;
            NumberOfRewardedVideosShownThisSession++;
            ShowDebugAd();

            return;
        }

        if(AdFadeManager.Instance != null)
        {
            AdFadeManager.Instance.Show();
        }

        if (rewardBasedVideo != null && rewardBasedVideo.IsLoaded())
        {

            // Lets OnApplicationFocus tell that a video is in progress if no close callback
            // arrives.
            isPlayingRewardedVideo = true;

            CrashlyticsHelper.Log("Rewarded video starts to show");
            CrashlyticsHelper.SetKeyValue("Rewarded_Video_Count", NumberOfRewardedVideosShownThisSession);

            // Stops Update from requesting a new video while this one plays; the close handler
            // sets the flag again.
            forceLoadRewardedVideo = false;
            showRewardVideoResult = result;
            SuspendGame();

            CrashlyticsHelper.SetKeyValue("Watching_Rewarded_Video_Now", true);
            CrashlyticsHelper.Log("User started to watch rewarded video");

            try
            {
                rewardBasedVideo.Show();
            }
            catch(Exception e)
            {
                if(AdFadeManager.Instance != null)
                {
                    AdFadeManager.Instance.Hide();
                }

                Debug.LogError("ADManager Error RewardBasedVideo.Show()");
            }
        }
        else
        {
            if (result != null)
            {
                result(false);
            }

            if (AdFadeManager.Instance != null)
            {
                AdFadeManager.Instance.Hide();
            }
        }
    }
    
    /// <summary>
    /// True only when SWRVE enables the first-session rule and the stored session count is 0.
    /// </summary>
    public bool InterstitialsDisabledForFirstSession()
    {
        if (SWRVE.GetTierAndPlatformSpecificResourceAttribute("AdsInterstitial", "DisableForFirstSession", false) && GameData.Instance.getSessionCount() == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// When the app regains focus during a rewarded video, it checks one second later whether the
    /// close callback arrived.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (isPlayingRewardedVideo && focus)
        {
            StartCoroutine(CheckAdSendCallback(1));
        }
    }

    /// <summary>
    /// If the video is still marked as playing and not closed after the real-time delay, it
    /// simulates the close. It keeps a reward already granted, otherwise uses false, and queues the
    /// resume, so Update still delivers a result.
    /// </summary>
    private IEnumerator CheckAdSendCallback(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        if (isPlayingRewardedVideo && !adWasClosed)
        {
            rewardVideoResultToPass = rewardVideoResultToPass == null ? false : rewardVideoResultToPass;
            resumeActionQueued = true;
            adWasClosed = true;
        }
    }
}
