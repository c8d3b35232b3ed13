/*
 * Holds the player's saved profile and the state of the level being played. It is the single
 * access point other game code uses to read and change currency, XP, ranks, stars, objectives,
 * live events, offers and daily tasks. Awake keeps the first instance across scene loads, then
 * loads the profile from PlayerPrefs or builds a new one. Writes are deferred: savePlayerData only
 * raises a flag, and LateUpdate turns the profile into JSON, packs it with LZPacker, scrambles the
 * bytes with profilePrimes and stores it as Base64. Scene changes reload the XP table and refresh
 * the daily databases. Almost every member dereferences _playerData, so Awake must have run first.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using TournamentMessage = SWIMManager.TournamentEndMessage;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System.Runtime.Serialization;
using System;
using System.Security.Cryptography;

public class GameData : MonoBehaviour
{
    /// <summary>
    /// Returned as-is by GetStoreGameURL; nothing else in this class reads it.
    /// </summary>
    private const string StoreGameURL = "https://play.google.com/store/apps/details?id=com.fennoren.modernpioneer";

    /// <summary>
    /// Exposed through getSaveVersion; the save and load paths in this class neither write nor
    /// compare it.
    /// </summary>
    public const int SAVE_VERSION = 1;

    /// <summary>
    /// The PlayerPrefs key that holds the whole profile as one Base64 string. It is read and
    /// written by Awake, resetPlayerProgress, finalSavePlayerData, loadPlayerData and the Base64
    /// export and import pair.
    /// </summary>
    private const string profileKey = "profile";

    /// <summary>
    /// Compared in AndroidSpecificSignatureCheck against the Base64 text of each package
    /// signature's digest; a single match is enough to pass.
    /// </summary>
    private const string SIGNED_TOKEN = "m8fhzCrmZNdoPQpCdYUNCxKlKH4=";

    /// <summary>
    /// Key sequence for encryptData and decryptData; byte i of the packed profile is shifted by
    /// entry i % 7, so byte 8 uses the second entry. Changing the values or their order makes every
    /// profile already stored on a device unreadable.
    /// </summary>
    private static readonly int[] profilePrimes = {3, 11, 7, 13, 17, 1, 5};

    /// <summary>
    /// When true, Awake sets HideInHierarchy on the surviving instance's GameObject.
    /// </summary>
    public bool hideInHierarchy = true;
    /// <summary>
    /// Set by the first Awake to run and cleared in OnDestroy; any later GameData destroys its own
    /// GameObject in Awake.
    /// </summary>
    private static GameData instance = null;

    /// <summary>
    /// The persistent profile, created or loaded in Awake and replaced by resetPlayerProgress or a
    /// Base64 import; it is what finalSavePlayerData serializes.
    /// </summary>
    private PlayerData _playerData;
    /// <summary>
    /// Per-level state that is never written to PlayerPrefs; setSessionDataForLevel and the
    /// live-event setters reset it through clearSessionData before filling it in.
    /// </summary>
    private SessionData _sessionData = new SessionData();
    private NamesFetcher _namesFetcher;
    /// <summary>
    /// Read only by dumpProfileToXML, which skips its cached-profile dump while this is null or
    /// empty.
    /// </summary>
    private string _profileStringCache;

    /// <summary>
    /// _xpStartingValue and _xpLostPerSecond drive getXpForTime; the other values in this block are
    /// read by their matching getters or by the coin lookups below.
    /// </summary>
    [Header("Game Configuration")]
    #region gameConfiguration
    [SerializeField]
    [Tooltip("How much XP would player gain if it took 0 seconds to finish the level")]
    private int _xpStartingValue;
    [SerializeField]
    private float _xpLostPerSecond;
    [SerializeField]
    private int _itemBoxCost;
    /// <summary>
    /// Held in the 0..1 range by the inspector and returned unchanged by getUnlockRestModifier.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    private float _unlockRestModifier;
    /// <summary>
    /// Returned unchanged by getAllowedPreviousLevels.
    /// </summary>
    [SerializeField]
    private int _allowedPreviousLevels;
    /// <summary>
    /// Must be sorted by ascending PlayerLevel: getCoinsValueFrequencies stops at the first entry
    /// whose PlayerLevel is above the player's level.
    /// </summary>
    [SerializeField]
    private List<CoinsValueAtPlayerLevel> coinsValueAtPlayerLevels;
    /// <summary>
    /// Sampled with the 1-based mission number in getBossCoinsAmountAtCurrentLevel and rounded to
    /// the nearest int.
    /// </summary>
    [SerializeField]
    private AnimationCurve bossCoinRewardAtLevel;
    [SerializeField]
    private float UberBossCoinsAmountMultiplier = 2.0f;
    #endregion
    /// <summary>
    /// Written by SetPlayerHealthAtTheEndOfMission and read back by GetPlayerHealthPercentage;
    /// clearSessionData does not touch it.
    /// </summary>
    public float finalPlayerHealthPercentage { get; set; }
    private static int statsErrorCount = 0;
    private static int statsWarnCount = 0;
    private static int statsInfoCount = 0;

    /// <summary>
    /// Handed to NamesFetcher in Awake; getPlayerNames returns the list it produces.
    /// </summary>
    [SerializeField]
    public TextAsset playerNamesFile;

    [HideInInspector]
    public float playerXPBoost;
    [HideInInspector]
    public float playerHPBoost;
    [HideInInspector]
    public float robotDamageBoost;
    [HideInInspector]
    public float robotHPBoost;
    [HideInInspector]
    public int numberOfGhosts;
    [HideInInspector]
    public float CoinsDropRateBoost;
    [HideInInspector]
    public bool getLocalTime;
    /// <summary>
    /// Mission handed to setLiveEventSession by setHordeSession.
    /// </summary>
    [HeaderAttribute("LiveEvents Configuration")]
    public Mission hordeMission;
    /// <summary>
    /// Mission handed to setLiveEventSession by setBossFightEventSession.
    /// </summary>
    public Mission bossFightMission;

    /// <summary>
    /// Marked as a data contract so saveLeaderboardLayout and loadLeaderboardsLayouts can write and
    /// read it with DataContractSerializer. Both maps are keyed by a uint player id.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class LeaderboardLayout
    {
        [DataMember]
        public Dictionary<uint, int> playersPositions;
        [DataMember]
        public Dictionary<uint, LeaderboardStatus> playersStatus;

        /// <summary>
        /// Starts with both maps empty rather than null, which lets loadLeaderboardLayout hand out
        /// a fresh layout whose playersPositions.Count callers such as clearLeaderboardsLayouts can
        /// read.
        /// </summary>
        public LeaderboardLayout()
        {
            playersPositions = new Dictionary<uint, int>();
            playersStatus = new Dictionary<uint, LeaderboardStatus>();
        }
    }

    #region RankModel
    /// <summary>
    /// Indexed by rank level, so rank 0 is the first entry and getPlayerMaxRankLevel is Length - 1;
    /// the name and icon getters clamp to the last entry.
    /// </summary>
    [Header("Player Rank Confugration")]
    [SerializeField]
    private PlayerRankConfig[] _ranks;
    /// <summary>
    /// Scaled by getDifficultyModifier in getRemainingIntervalModifier; 0.4 halfway to the maxed
    /// level gives 1 - 0.5 * 0.4 = 0.8.
    /// </summary>
    [SerializeField]
    [Tooltip("What is the max interval reduction")]
    [Range(0f, 1f)]
    private float _maxIntervalReduction;
    /// <summary>
    /// Scaled by getDifficultyModifier in getObjectiveDurationModifier, which returns 1 plus this
    /// value at and beyond the maxed level.
    /// </summary>
    [SerializeField]
    [Tooltip("What is the max objective duration increase")]
    [Range(0f, 5f)]
    private float _maxDurationIncrease;
    /// <summary>
    /// Multiplied by getDifficultyModifier and truncated in getGroupSizeIncrease.
    /// </summary>
    [SerializeField]
    [Tooltip("What is the max increase for group size")]
    private int _maxGroupSizeIncrease;
    /// <summary>
    /// getEnemyCountLimit interpolates the total limit from this value towards _maxEnemyLimit.
    /// </summary>
    [SerializeField]
    [Tooltip("How many enemies there can be in the first level. Limit can be exceeded, only prevents spawns.")]
    private int _baseEnemyLimit;
    [SerializeField]
    [Tooltip("How many enemies there can be in a level at most. Limit can be exceeded, only prevents spawns.")]
    private int _maxEnemyLimit;
    /// <summary>
    /// Fraction of the total enemy limit given to large enemies at level 0; it moves towards
    /// _maxLargeEnemyPercentageOfLimit as difficulty rises, and small enemies get the rest.
    /// </summary>
    [SerializeField]
    [Tooltip("Large and small enemies are limited separately, what percentage of the limit is for large enemies")]
    private float _baseLargeEnemyPercentageOfLimit;
    [SerializeField]
    private float _maxLargeEnemyPercentageOfLimit;
    /// <summary>
    /// Divisor in getDifficultyModifier, so it needs a positive value; every level at or above it
    /// counts as fully difficult.
    /// </summary>
    [SerializeField]
    [Tooltip("At which level should we reach maximum values for all difficulty related values.")]
    private int _difficultyMaxedAtLevel;
    /// <summary>
    /// Campaign layout consulted for boss missions, chapters, the first mission and the easy-mode
    /// multiplier curves.
    /// </summary>
    [SerializeField]
    private GalaxyCampaign _galaxyCampaign;
    /// <summary>
    /// Skill catalogue keyed by skill id; getSkillValue and SendSkillStatusEvent index into its
    /// SkillsDictionary.
    /// </summary>
    [SerializeField]
    private PioneerSkills _pioneerSkills;
    /// <summary>
    /// Trophy catalogue used for progress updates, tier counts and collection rewards.
    /// </summary>
    [SerializeField]
    private PioneerTrophies _pioneerTrophies;

    /// <summary>
    /// One entry per rank; getPlayerRankSmallIconPath reuses rankIconPath with "_s" appended.
    /// </summary>
    [Serializable]
    public struct PlayerRankConfig
    {
        public string rankName;
        public string rankIconPath;
    }
    #endregion
    #region difficultyCurves
    /// <summary>
    /// In this class these curves are only sampled by OnValidate to fill the read-only _examples
    /// preview. They are public so spawning code elsewhere can evaluate them too.
    /// </summary>
    [SerializeField]
    [Tooltip("Maximum number of enemies spawned at once")]
    public AnimationCurve enemiesLimitCurve;
    [SerializeField]
    [Tooltip("Number of small enemies spawned in one wave")]
    public AnimationCurve smallEnemiesPerWaveCurve;
    [SerializeField]
    [Tooltip("Number of large enemies spawned in one wave")]
    public AnimationCurve largeEnemiesPerWaveCurve;
    [SerializeField]
    [Tooltip("Number of small enemies spawned close to the large one")]
    public AnimationCurve smallEnemiesPerGroupCurve;
    [SerializeField]
    [Tooltip("Time interval between waves")]
    public AnimationCurve waveIntervalCurve;
    [SerializeField]
    [Tooltip("Specify the pause duration of EnemySpawner. Spawner will be paused each time when player completes the objective.")]
    public AnimationCurve spawnerPauseDurationCurve;
    #endregion
    #region missionStats
    /// <summary>
    /// Set by setLevelAsCompleted when a level index beats the stored record; cleared by
    /// clearSessionData and at the start of every setLevelAsCompleted call.
    /// </summary>
    public bool CompletedCurrentLevelFirstTime = false;
    public int LastMissionStarsObtained = 0;
    public int LastMissionNumberPlayedThisSession = -1;
    #endregion
    public float multiplayerEnemyHealthScale = 1f;
    public float multiplayerEnemyDamageScale = 1f;
    public Dictionary<string, int> SkillUpgradeDroppedPrice = new Dictionary<string, int>();
    #region difficultyScaling
    /// <summary>
    /// Rebuilt from the difficulty curves every time OnValidate runs; the values exist for
    /// inspection in the editor.
    /// </summary>
    [Header("Generated examples (read-only)")]
    [SerializeField]
    private DifficultyExample[] _examples;
    /// <summary>
    /// Fetched from the same GameObject in Awake and used by getDifficultyCurveMultiplier.
    /// </summary>
    private DifficultyManager _difficultyManager;
    #endregion
    #region debugStuff
    //Debug flag
    [Header("Debug")]
    public bool DEBUG_ResetEverySession;
    //DEBUG flag
    public bool DebugDisableLevelUpPopup;
    public bool DebugDisableRankUpPopup;
    #endregion
    private bool _unlockAllActiveSkills;
    // window management logic
    private Stack<GameObject> currentWindowStack;
    /// <summary>
    /// Looked up by name on first use by the top-bar helpers and cached; Unity's null check makes a
    /// destroyed bar count as missing, so it is found again.
    /// </summary>
    private TopBarHandler _topBar;
    /// <summary>
    /// Target level in dB for the fade-in coroutine; GlobalVolumeOn raises the mixer's GlobalVolume
    /// until it reaches this value.
    /// </summary>
    private float DefaultAudioMixerGlobalVolume = 0f;
    private bool _shouldShowCutscenes;
    public AudioMixer AudioMixerRef;
    /// <summary>
    /// Dirty flag raised by savePlayerData and cleared by finalSavePlayerData; LateUpdate checks it
    /// once per frame.
    /// </summary>
    private bool _savePlayerDataOnEndOfFrame = false;
    /// <summary>
    /// Handle of the running fade, stopped before another fade starts so two coroutines never drive
    /// GlobalVolume at once.
    /// </summary>
    private Coroutine AudioVolumeCoroutine;

    /// <summary>
    /// While true, FadeOutGlobalVolume stops any running fade but starts no new one;
    /// FadeInGlobalVolume sets it back to false.
    /// </summary>
    [HideInInspector]
    public bool GlobalFadeOutVolumeDisabled;

    public bool ShowCraftingMenuOnBaseEnter;

    /// <summary>
    /// Reward list and calendar source for the daily-login methods; UpdataDatabase refreshes it on
    /// every scene change.
    /// </summary>
    public DailyRewards dailyRewardsDatabase;

    /// <summary>
    /// Task catalogue and calendar source for the daily-task methods, refreshed together with
    /// dailyRewardsDatabase.
    /// </summary>
    public DailyTasks dailyTasksDatabase;

    /// <summary>
    /// These delegates are raised after the matching profile change and save request. They are
    /// public fields rather than events, so any caller can invoke or overwrite them.
    /// </summary>
    public delegate void DailyRewarEvents();
    public delegate void DailyTaskEvents();

    public DailyRewarEvents DailyRewarCollected;
    public DailyRewarEvents DailyRewarChestCollected;
    public DailyRewarEvents DailyRewarChestReset;
    public DailyRewarEvents DailyCalendarRewarCollected;
    public DailyRewarEvents DailyCalendarRewarChestCollected;

    public DailyTaskEvents DailyTaskCollected;
    public DailyTaskEvents DailyTaskChanged;
    public DailyTaskEvents DailyTaskChestCollected;
    public DailyTaskEvents CalendarDailyTaskCollected;
    public DailyTaskEvents CalendarDailyTaskChanged;
    public DailyTaskEvents CalendarDailyTaskChestCollected;

    /// <summary>
    /// Per-level XP requirements; entry k is the XP needed to reach level k + 2. Null until first
    /// read through _PlayerExperience, and replaced on every scene change by updateXpVariable.
    /// </summary>
    private int[] _playerExperience = null;
    public event System.Action<string> PlayerNameChanged;
    public event System.Action PlayerLevelChanged;
    public event System.Action PlayerXpChanged;
    public event System.Action TokensAdded;

    /// <summary>
    /// Lazy accessor so GetExperienceToLevel works even if it runs before the first scene change
    /// has filled the table.
    /// </summary>
    private int[] _PlayerExperience
    {
        get
        {
            if (_playerExperience == null)
            {
                updateXpVariable();
            }
            return _playerExperience;
        }
    }

    /// <summary>
    /// Number of finished, non-daily trophies per tier; rebuilt from the saved trophy data by
    /// InitTrophiesAmount.
    /// </summary>
    public Dictionary<TrophyTier, int> FinishedTrophiesAmount { get; private set; }

    /// <summary>
    /// Per-rank points needed for each step, filled from remote config on first use and then kept
    /// for the lifetime of the object.
    /// </summary>
    private int[] _playerRankPointsThresholds = null;
    /// <summary>
    /// Rank rewards indexed by rank level - 1; built lazily by initPlayerRankRewards.
    /// </summary>
    private List<CustomReward> _playerRankRewards = null;
    /// <summary>
    /// 0-based mission indices read once from remote config by isMultiplayerMission and cached from
    /// then on.
    /// </summary>
    private List<int> _multiplayerMissions = null;
    /// <summary>
    /// Null until the asynchronous request started in Awake returns; GetAdvertisingIdentifier hands
    /// back whatever is stored at that moment.
    /// </summary>
    private string advertisingID;

    public event System.Action<int> CoinsAmountChanged;
    public event System.Action<int> GemsAmountChanged;
    public event System.Action<int> NotEnoughCoins;
    public event System.Action<int> NotEnoughGems;
    public event System.Action SkillUpgraded;
    public event System.Action TutorialCompleted;

    /// <summary>
    /// Null before the first Awake and again after the live instance is destroyed, so callers that
    /// run that early must check it.
    /// </summary>
    public static GameData Instance
    {
        get
        {
            return instance;
        }
    }

    #region init_methods
    /// <summary>
    /// Sets up the singleton, loads or creates the profile, flags tampered builds and blocked ads,
    /// and then reports screen metrics and requests the advertising id. The last two steps run for
    /// duplicates as well as for the first instance.
    /// </summary>
    void Awake()
    {
        if (!instance)
        {
            // The console commands are registered once, by the first instance only, so a duplicate
            // does not register them again.
            ConsoleCommandManager.RegisterConsoleCommand("skiptut", completeTutorialWithReload, "Completes tutorial");
            ConsoleCommandManager.RegisterConsoleCommand("disableleveluppopup", disableLevelUpPopup, "Disables level up popup");
            ConsoleCommandManager.RegisterConsoleCommand("dumpProfile", dumpProfileToXML, "Save the current profile and the last synchronized profile to the XML format");
            // The window stack and instance are set before any profile work, because loading and
            // creating the profile can call back into Instance.
            currentWindowStack = new Stack<GameObject>();
            instance = this;
            UnityEngine.Object.DontDestroyOnLoad(this.gameObject);

            if (this.hideInHierarchy)
            {
                this.gameObject.hideFlags = HideFlags.HideInHierarchy;
            }
            // Clears the session before any profile code runs, so getters used during loading see
            // default session values.
            _sessionData.reset();
            // A non-empty stored string is loaded unless DEBUG_ResetEverySession is set; with the
            // flag on, a new profile is built and the next LateUpdate overwrites what was stored.
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString(profileKey)) && !DEBUG_ResetEverySession)
            {
                loadPlayerData();
            }
            else
            {
                // A brand-new profile takes its blood default from remote config and is queued for
                // saving at the end of this frame.
                createPlayerData();

                LoadPlayerBloodDefaultVisibility();

                savePlayerData();

                CheckDailyTasks();
            }
            // Needs the profile from the branch above, since the counts come from its saved trophy
            // data.
            InitTrophiesAmount();
            _namesFetcher = new NamesFetcher(playerNamesFile);
            _difficultyManager = GetComponent<DifficultyManager>();

            // Application.genuine is only consulted where the platform supports the check; a
            // modified binary sets the build-cheater flag in the profile.
            if (Application.genuineCheckAvailable)
            {
                bool isBuildModified = !Application.genuine;
                if (isBuildModified)
                {
                    Debug.LogWarning("Game Binary was modified!");
                }
                SetInfoAboutIsBuildCheater(isBuildModified);
            }
            // A failed signature check, including a caught JNI exception, also flags the profile;
            // a passing check leaves the flag as the genuine check above left it.
            bool androidCheckPass = AndroidSpecificSignatureCheck();
            if (androidCheckPass == false)
            {
                Debug.LogWarning("Game Binary was modified! (Signature Check fail)");
                SetInfoAboutIsBuildCheater(true);
            }
            else
            {
                Debug.LogWarning("Game binary O.K - signature pass");
            }
            CheckIfAdsBlocked();
        }
        else
        {
            // Destroys the whole GameObject, so any other component on a duplicate goes with it.
            UnityEngine.Object.Destroy(this.gameObject);
        }

        CrashlyticsHelper.SetKeyValue("Video_Resolution", Screen.width + "x" + Screen.height);
        CrashlyticsHelper.SetKeyValue("Video_DPI", Screen.dpi);

        // The callback writes through Instance rather than this, so the identifier lands on the
        // surviving singleton.
        Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>
        {
            Instance.advertisingID = advertisingId;
        });
    }

    /// <summary>
    /// Builds the per-tier count of finished trophies in two passes. The first pass gives every
    /// tier in the catalogue a zero entry. The second walks the saved trophy ids, logs and skips
    /// ids the catalogue no longer has, and counts finished trophies that are not daily tasks. With
    /// tiers Bronze and Gold in the catalogue and two finished Gold trophies saved, the result is
    /// Bronze 0 and Gold 2.
    /// </summary>
    public void InitTrophiesAmount()
    {
        FinishedTrophiesAmount = new Dictionary<TrophyTier, int>();

        var trophies = getTrophies().TrophiesDictionary;
        var trophiesIDs = trophies.Keys.ToList();
        var savedTrophies = GetTrophiesData();
        var savedIDs = savedTrophies.Keys.ToList();

        for (int i = 0; i < trophiesIDs.Count; i++)
        {
            TrophyTier tier = trophies[trophiesIDs[i]].Tier;
            // A trophy without a tier gets no entry here.
            if (tier != null)
            {
                if (!FinishedTrophiesAmount.ContainsKey(tier))
                {
                    FinishedTrophiesAmount.Add(tier, 0);
                }
            }
        }

        for (int i = 0; i < savedIDs.Count; i++)
        {
            if (!trophies.ContainsKey(savedIDs[i]))
            {
                Debug.LogWarning("MISSING TROPY ID: " + savedIDs[i]);
                continue;
            }

            var trophy = (Trophy)trophies[savedIDs[i]];
            if (trophy.IsFinished() && !trophy.isDailyTask)
            {
                FinishedTrophiesAmount[trophy.Tier]++;
            }
        }
    }

    /// <summary>
    /// Asks Android's PackageManager through JNI for this package's signing certificates. It hashes
    /// each one and returns true as soon as one hash, in Base64, equals SIGNED_TOKEN. It returns
    /// false when no certificate matches or a JNI call throws.
    /// </summary>
    bool AndroidSpecificSignatureCheck()
    {
        try
        {
            // Get the currentActivity from UnityPlayer
            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

            // Next, get the Context and PackageManager from the Activity
            AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

            // Using the PackageManager get the PackageInfo for your application
            AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo",
                context.Call<string>("getPackageName"), // Use current application's package name
                64  // PackageManager.GET_SIGNATURES
            );

            // Through that PackageInfo get the signatures object
            AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");

            // Go through each signature from the list we obtained
            for (var i = 0; i < signatures.Length; i++)
            {
                // Get the signature object at the current index
                var signature = signatures[i];

                // "Convert" this signature into a byte array, which we can later "get" from that array
                var sigBytes = signature.Call<byte[]>("toByteArray");
                // A fresh digest object for each signature keeps one certificate's bytes out of
                // the next one's hash.
                AndroidJavaObject MessageDigest = new AndroidJavaClass("java.security.MessageDigest").CallStatic<AndroidJavaObject>("getInstance", "SHA");

                // Pass the signature to the hash digest to get the signature message digest as byte array
                MessageDigest.Call("update", sigBytes);
                // In Java, digest() finishes the hash and returns its bytes.
                byte[] digest = MessageDigest.Call<byte[]>("digest");

                // Convert our byte array to a base64 string
                string currentSignature = Convert.ToBase64String(digest);

                // Plain string equality on the Base64 text; a single match ends the loop.
                if (SIGNED_TOKEN == currentSignature)
                {
                    return true;
                }
            }
        }
        catch (AndroidJavaException e)
        {
            // The exception is logged and execution falls through to return false, so the caller
            // treats it as a failed check.
            Debug.LogWarning("Signature check exception");
            Debug.LogException(e);
        }
        return false;
    }

    /// <summary>
    /// Flags the profile as an ad cheater when any one of the listed ad activities is reported as
    /// not alive by Utils.IsAndroidActivityAlive. A passing check clears nothing, so a flag set
    /// earlier stays set.
    /// </summary>
    void CheckIfAdsBlocked()
    {
        bool isUserTryingPerformAdsBlock = !Utils.IsAndroidActivityAlive("com.adcolony.sdk.AdColonyInterstitialActivity") ||
                                           !Utils.IsAndroidActivityAlive("com.adcolony.sdk.AdColonyAdViewActivity") ||
                                           !Utils.IsAndroidActivityAlive("com.tapjoy.mraid.view.ActionHandler") ||
                                           !Utils.IsAndroidActivityAlive("com.tapjoy.mraid.view.Browser") ||
                                           !Utils.IsAndroidActivityAlive("com.tapjoy.TJContentActivity") ||
                                           !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitActivity") ||
                                           !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitTransparentActivity") ||
                                           !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitTransparentSoftwareActivity") ||
                                           !Utils.IsAndroidActivityAlive("com.unity3d.ads.adunit.AdUnitSoftwareActivity");
        if (isUserTryingPerformAdsBlock)
        {
            Debug.LogWarning("User perform ad-blocking!");
            SetInfoAboutIsAdsCheater(true);
        }
        else
        {

        }
    }

    /// <summary>
    /// All three handlers run on every active-scene change, in the order they are added here.
    /// </summary>
    void OnEnable()
    {
        SceneManager.activeSceneChanged += updateVariables;
        SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        SceneManager.activeSceneChanged += UpdataDatabase;
    }

    /// <summary>
    /// Leaves a breadcrumb and a key in Crashlytics for each scene transition, so crash reports
    /// show which scene was active.
    /// </summary>
    void SceneManagerOnActiveSceneChanged(Scene prev, Scene next)
    {
        CrashlyticsHelper.Log("Transition from " + prev.name + " to " + next.name);
        CrashlyticsHelper.SetKeyValue("Active_Scene", next.name);
    }

    /// <summary>
    /// Reloads the XP table on every scene change so remote-config updates take effect. Trophy
    /// player counts are only refreshed once SWIMManager exists and is initialized.
    /// </summary>
    void updateVariables(Scene a, Scene b)
    {
        updateXpVariable();

        if (SWIMManager.Instance != null && SWIMManager.IsInitialized)
        {
            TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts();
        }
    }

    /// <summary>
    /// The remote array replaces the table when present; the inline 30-value array is the fallback.
    /// It covers levels 2 through 31, since GetExperienceToLevel maps level L to index L - 2.
    /// </summary>
    void updateXpVariable()
    {
        _playerExperience = SWRVE.GetResourceAttributeArray("Player", "Experience",
            new int[] { 3500, 4000, 4900, 6300, 7700, 9100, 10500, 11900, 13300, 14700, 16100, 17500, 18900, 20300, 21700, 23100, 24500, 25900, 27300, 28700, 30100, 31500, 32900, 34300, 35700, 37100, 38500, 39900, 41300, 42700 });
    }

    /// <summary>
    /// Builds a profile at save version 0 and runs it through the same migration as a loaded save,
    /// so a new profile ends up in the current format. Saving is left to the caller.
    /// </summary>
    void createPlayerData()
    {
        _playerData = new PlayerData();
        _playerData.saveDataVersion = 0;
        _playerData.migrateSaveData();
        _playerData.PostConstruct();
    }

    /// <summary>
    /// Serializes the whole profile with BinaryFormatter and returns it as Base64 under the single
    /// key "data". This form is independent of the JSON format written to PlayerPrefs.
    /// </summary>
    public Dictionary<string, string> getPlayerDataAsDictionary()
    {
        Dictionary<string, string> metrics = new Dictionary<string, string>();
#pragma warning disable 414, 219, 168

        using (MemoryStream memStream = new MemoryStream())

        {

            BinaryFormatter binForm = new BinaryFormatter();

            binForm.Serialize(memStream, _playerData);

            string encodedData = System.Convert.ToBase64String(memStream.ToArray());

            metrics.Add("data", encodedData);

        }
        return metrics;
    }

    /// <summary>
    /// Merges a cloud list into a local one by id, keeping the larger value for shared ids and
    /// adding ids only the cloud has. Local {A:3} merged with cloud {A:5, B:2} gives {A:5, B:2}.
    /// </summary>
    private void mergeLists<T>(List<SavedLevel<T>> localList, List<SavedLevel<T>> cloudList)
    {
        for (int i = 0; i < cloudList.Count; i++)
        {
            SavedLevel<T> localItem = getPlayerLevelItem<T>(localList, cloudList[i].id);
            if (localItem != null)
            {
                localItem.value = Mathf.Max(localItem.value, cloudList[i].value);
            }
            else
            {
                addPlayerLevelItem<T>(localList, cloudList[i].id, cloudList[i].value);
            }
        }
    }

    /// <summary>
    /// With a null list the new item is built but dropped, so nothing is stored.
    /// </summary>
    private void addPlayerLevelItem<T>(List<SavedLevel<T>> list, T id, int value)
    {
        SavedLevel<T> item = new SavedLevel<T>();
        item.id = id;
        item.value = value;
        if (list != null)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// Linear search that returns the first entry whose id Equals the given id, or null when there
    /// is none or the list is null.
    /// </summary>
    private SavedLevel<T> getPlayerLevelItem<T>(List<SavedLevel<T>> list, T id)
    {
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id.Equals(id))
                {
                    return list[i];
                }
            }
            return null;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Reads a counter by id; a missing entry and a null list both read as 0.
    /// </summary>
    private int getPlayerLevelItemValue<T>(List<SavedLevel<T>> list, T id)
    {
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].id.Equals(id))
                {
                    return list[i].value;
                }
            }
            return 0;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Adds to an existing counter or creates it with amount as its starting value. Counting a new
    /// enemy with amount 1 stores 1.
    /// </summary>
    private void increasePlayerLevelItemValue<T>(List<SavedLevel<T>> list, T id, int amount)
    {
        SavedLevel<T> item = getPlayerLevelItem<T>(list, id);
        if (item != null)
        {
            item.value += amount;
        }
        else
        {
            addPlayerLevelItem<T>(list, id, amount);
        }
    }

    /// <summary>
    /// Empties the stored profile string and swaps in a fresh profile. This method does not raise
    /// the save flag, so the new profile reaches PlayerPrefs on the next savePlayerData call.
    /// </summary>
    public void resetPlayerProgress()
    {
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString(profileKey)))
        {
            PlayerPrefs.SetString(profileKey, null);
            PlayerPrefs.Save();
        }

        createPlayerData();
        CheckDailyTasks();
        Utils.repeatAutoRestore();
    }

    /// <summary>
    /// Undoes encryptData: each byte is XORed with 0xff and then has its key entry subtracted, with
    /// byte arithmetic wrapping mod 256. When the second byte equals the value tested below, the
    /// buffer is left untouched. The buffer needs at least two bytes for that test.
    /// </summary>
    private void decryptData(byte[] data)
    {
        if (data[1] == 0x78)
        {
            return;
        }
        for (int i = 0; i < data.Length; i++)
        {
            // Inverse of the encrypt step. A stored 242 at index 0 becomes 242 ^ 255 = 13, then 13
            // - 3 = 10. A stored 246 at index 1 becomes 9, then 9 - 11 wraps to 254.
            data[i] = (byte)((byte)(data[i] ^ 0xff) - (byte)profilePrimes[i % profilePrimes.Length]);
        }
    }

    /// <summary>
    /// Adds the key entry for each position and XORs the result with 0xff, in place. Plain byte 10
    /// at index 0 becomes (10 + 3) ^ 255 = 242. Byte 254 at index 1 wraps to 9, then becomes 246.
    /// </summary>
    private void encryptData(byte[] data)
    {
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = (byte)((byte)(data[i] + profilePrimes[i % profilePrimes.Length]) ^ 0xff);
        }
    }

    /// <summary>
    /// Writes the profile to PlayerPrefs at once: JSON bytes, LZ packing, the byte transform,
    /// Base64. It then records the save size and currency balances in Crashlytics, re-keys the
    /// profile's in-memory protected values and clears the dirty flag.
    /// </summary>
    public void finalSavePlayerData()
    {
        byte[] startProfile = _playerData.convertToJsonBytes();
        byte[] outputProfile;
        // The output buffer can be longer than the packed data, so the returned length is kept and
        // used below to trim it.
        int profileLength = LZPacker.Encode(startProfile, startProfile.Length, out outputProfile);
        // The key index starts at 0 here and in decryptData, which lets the packed bytes
        // round-trip.
        encryptData(outputProfile);
        // Only the first profileLength bytes are stored; the scrambled tail past that length is
        // dropped.
        string profileBase64 = Convert.ToBase64String(outputProfile.Take(profileLength).ToArray());

        PlayerPrefs.SetString(profileKey, profileBase64);

        PlayerPrefs.Save();
        CrashlyticsHelper.SetKeyValue("Profile_Size", profileLength);
        CrashlyticsHelper.SetKeyValue("HC", getGems());
        CrashlyticsHelper.SetKeyValue("SC", getCoins());
        CrashlyticsHelper.SetKeyValue("Crystals", getCrystals());

        // Re-keying happens after the write, so the stored JSON already holds plain values.
        _playerData.RandomizeCryptoKeys();
        _savePlayerDataOnEndOfFrame = false;
    }

    /// <summary>
    /// Only marks the profile dirty; however many calls a frame makes, LateUpdate writes once.
    /// </summary>
    public void savePlayerData()
    {
        _savePlayerDataOnEndOfFrame = true;
    }

    public long getProfileCreationTimestamp()
    {
        return _playerData.profileCreationTimestamp;
    }

#pragma warning disable 414, 219, 168
    /// <summary>
    /// Reverses finalSavePlayerData: Base64, byte transform, LZ unpack, JSON. An unpacked length
    /// above 1 counts as readable. A JSON error then replaces the profile with a new one, whatever
    /// the flag says. A readable profile is migrated, its session count is increased and it is
    /// queued for saving. An unreadable one is replaced only when createPlayerDataIfLoadFail is
    /// true; otherwise the current in-memory profile stays.
    /// </summary>
    private void loadPlayerData(bool createPlayerDataIfLoadFail = true)
    {
        byte[] dataAsBytes = Convert.FromBase64String(PlayerPrefs.GetString(profileKey));

        decryptData(dataAsBytes);

        byte[] unpackedData;
        int unpackedLength = LZPacker.Decode(dataAsBytes, dataAsBytes.Length, out unpackedData);

        if (unpackedLength > 1)
        {
            bool loadJsonError = false;
            try
            {
                string jsonData = System.Text.Encoding.UTF8.GetString(unpackedData);
                _playerData = JsonUtility.FromJson<PlayerData>(jsonData);
                // Gives the profile a chance to rebuild data JsonUtility cannot fill in directly,
                // before migration runs on it.
                _playerData.deserializeFromJson();
            }
            catch (Exception error)
            {
                loadJsonError = true;
            }
            if (loadJsonError)
            {
                createPlayerData();
            }
            else
            {
                _playerData.migrateSaveData();
                // Counts a launch each time a stored profile loads successfully; the save request
                // keeps that count across restarts.
                _playerData.sessionCount++;
                savePlayerData();
            }
        }
        else if (createPlayerDataIfLoadFail)
        {
            createPlayerData();
        }

        CrashlyticsHelper.SetKeyValue("HC", getGems());
        CrashlyticsHelper.SetKeyValue("SC", getCoins());
        CrashlyticsHelper.SetKeyValue("Crystals", getCrystals());

        // Runs after either outcome, so the daily-task state matches whichever profile ended up
        // loaded.
        CheckDailyTasks();
    }

    /// <summary>
    /// Forces an immediate write first, so the returned string matches the in-memory profile and
    /// not the last deferred save.
    /// </summary>
    public string getPlayerDataAsBase64()
    {
        finalSavePlayerData();
        return PlayerPrefs.GetString(profileKey);
    }

    /// <summary>
    /// Stores the given string as the profile and loads it without falling back to a new profile.
    /// If it cannot be unpacked, the old profile stays in memory while PlayerPrefs holds the new
    /// string.
    /// </summary>
    public void setPlayerDataFromBase64(string profileString)
    {
        PlayerPrefs.SetString(profileKey, profileString);
        PlayerPrefs.Save();
        loadPlayerData(false);
    }

    /// <summary>
    /// Falls back to a single id of 0 when remote config has no list.
    /// </summary>
    public int[] getLiveEventGlobalLeaderboardIds()
    {
        return SWRVE.GetResourceAttributeArray("LiveEvents", "GlobalLeaderboardIds", new int[1] {0});
    }

    /// <summary>
    /// Keeps only the layouts of the current live-event global leaderboards that have at least one
    /// player position. It empties the stored blob and saves the kept layouts back one by one, so
    /// layouts of other leaderboards are dropped.
    /// </summary>
    public void clearLeaderboardsLayouts()
    {
        Dictionary<int, LeaderboardLayout> layoutsCache = new Dictionary<int, LeaderboardLayout>();
        int[] liveEventGlobalLeaderboardIds = Instance.getLiveEventGlobalLeaderboardIds();
        for (int i = 0; i < liveEventGlobalLeaderboardIds.Length; i++)
        {
            var ll = loadLeaderboardLayout(liveEventGlobalLeaderboardIds[i]);
            if (ll.playersPositions.Count > 0)
            {
                layoutsCache[liveEventGlobalLeaderboardIds[i]] = ll;
            }
        }

        // Must run after the cache is built above, because loadLeaderboardLayout reads the same
        // key.
        PlayerPrefs.SetString("leaderboards", null);

        foreach (int key in layoutsCache.Keys)
        {
            saveLeaderboardLayout(key, layoutsCache[key]);
       }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads every leaderboard layout from the "leaderboards" PlayerPrefs key as Base64, LZ-packed
    /// DataContract XML. A zero unpacked length or a deserialization error yields an empty
    /// dictionary.
    /// </summary>
    public Dictionary<int, LeaderboardLayout> loadLeaderboardsLayouts()
    {
        Dictionary<int, LeaderboardLayout> layouts =
            new Dictionary<int, LeaderboardLayout>();
        byte[] dataAsBytes = System.Convert.FromBase64String(PlayerPrefs.GetString("leaderboards"));
        byte[] unpackedData;
        int unpackedLength = LZPacker.Decode(dataAsBytes, dataAsBytes.Length, out unpackedData);
        if (unpackedLength > 0)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(unpackedData, 0, unpackedLength);
            ms.Seek(0, SeekOrigin.Begin);
            DataContractSerializer ds =
                new DataContractSerializer(typeof(Dictionary<int, LeaderboardLayout>));
            try
            {
                // Errors here are swallowed, so damaged data behaves like no data.
                layouts = (Dictionary<int, LeaderboardLayout>)ds.ReadObject(ms);
            }
            catch (Exception err)
            {
            }
            ms.Close();
        }
        return layouts;
    }

    /// <summary>
    /// Returns the stored layout for the id, or a new empty one that is not saved until
    /// saveLeaderboardLayout is called with it.
    /// </summary>
    public LeaderboardLayout loadLeaderboardLayout(int leaderboardId)
    {
        Dictionary<int, LeaderboardLayout> layouts = loadLeaderboardsLayouts();
        if (layouts.ContainsKey(leaderboardId))
        {
            return layouts[leaderboardId];
        }
        else
        {
            return new LeaderboardLayout();
        }
    }

    /// <summary>
    /// Read-modify-write of the whole blob: loads every layout, replaces or adds this one, then
    /// serializes, packs and stores them all again.
    /// </summary>
    public void saveLeaderboardLayout(int leaderboardId, LeaderboardLayout leaderboardLayout)
    {
        Dictionary<int, LeaderboardLayout> layouts = loadLeaderboardsLayouts();
        if (layouts.ContainsKey(leaderboardId))
        {
            layouts[leaderboardId] = leaderboardLayout;
        }
        else
        {
            layouts.Add(leaderboardId, leaderboardLayout);
        }

        MemoryStream ms = new MemoryStream();
        DataContractSerializer ds = new DataContractSerializer(typeof(Dictionary<int, LeaderboardLayout>));
        ds.WriteObject(ms, layouts);
        byte[] strippedData;
        // GetBuffer can be longer than the written data, so the stream's Length limits what is
        // packed.
        int strippedLength = LZPacker.Encode(ms.GetBuffer(), (int)ms.Length, out strippedData);
        ms.Close();

        PlayerPrefs.SetString("leaderboards", System.Convert.ToBase64String(strippedData.Take(strippedLength).ToArray()));
        PlayerPrefs.Save();
    }
    #endregion

    /// <summary>
    /// Returns the inspector value as-is; by its tooltip it is used for shadow checks.
    /// </summary>
    public Vector3 getLightDirectionForShadows()
    {
        return _lightDirectionForShadows;
    }

    [SerializeField]
    [Tooltip("Currently only used for shadow checks, not actual shadow direction.")]
    private Vector3 _lightDirectionForShadows;

    [HideInInspector]
    public int playerArmourTier = 1;
    [HideInInspector]
    public int robotTier = 1;

    /// <summary>
    /// Interpolates the total limit from _baseEnemyLimit to _maxEnemyLimit and gives the large or
    /// small share of it, truncated to int. With base 8, max 24 and level 10 of 20, the total is
    /// 16. With large-share base 0.25 and max 0.5, the ratio is 0.375, so large enemies get 6 and
    /// small enemies get 10.
    /// </summary>
    public int getEnemyCountLimit(int level, bool largeEnemies)
    {
        // limit interpolates between 0 - base and max limit
        // then takes some percentage of that depending on whether limit is for large or small enemies

        float largeEnemyLimitRatio = _baseLargeEnemyPercentageOfLimit +
                (_maxLargeEnemyPercentageOfLimit - _baseLargeEnemyPercentageOfLimit) *
                getDifficultyModifier(level);

        if (largeEnemies)
        {
            return (int)((_baseEnemyLimit + getDifficultyModifier(level) * (_maxEnemyLimit - _baseEnemyLimit)) * largeEnemyLimitRatio);
        }
        else
        {
            return (int)((_baseEnemyLimit + getDifficultyModifier(level) * (_maxEnemyLimit - _baseEnemyLimit)) * (1 - largeEnemyLimitRatio));
        }
    }

    public int getAllowedPreviousLevels()
    {
        return _allowedPreviousLevels;
    }

    public string getPlayerName()
    {
        return _playerData.playerName;
    }

    /// <summary>
    /// Does nothing when the name is unchanged. Otherwise it updates Crashlytics, the profile and
    /// the SWIM server name (when SWIMManager exists), then raises PlayerNameChanged. It does not
    /// request a save.
    /// </summary>
    public void setPlayerName(string newPlayerName)
    {
        if (_playerData.playerName.Equals(newPlayerName))
        {
            return;
        }

        CrashlyticsHelper.SetUserName(newPlayerName);
        _playerData.playerName = newPlayerName;
        if (SWIMManager.Instance != null)
        {
            SWIMManager.Instance.ChangeName(_playerData.playerName);
        }
        if (PlayerNameChanged != null)
        {
            PlayerNameChanged(newPlayerName);
        }
    }

    public int getEnemyKillCount(EnemyIds id)
    {
        return getPlayerLevelItemValue<EnemyIds>(_playerData.killCounts, id);
    }

    public int getSaveVersion()
    {
        return SAVE_VERSION;
    }

    /// <summary>
    /// Compares GameObjects so that a destroyed duplicate leaves the live singleton in place.
    /// </summary>
    void OnDestroy()
    {
        if (instance.gameObject == this.gameObject)
        {
            instance = null;
        }
    }

    public int getItemBoxCost()
    {
        return _itemBoxCost;
    }

    public float getUnlockRestModifier()
    {
        return _unlockRestModifier;
    }

    // mostly about loosing items/days passed
    public LevelEndState getReturningFromLevelState()
    {
        return _sessionData.levelReturnState;
    }

    #region tutorial
    /// <summary>
    /// These tutorial properties read and write the profile directly and request no save; callers
    /// such as completeTutorialWithoutUltraBossAnimation save afterwards.
    /// </summary>
    public bool tutorialFirstGameplayCompleted
    {
        get
        {
            return _playerData.tutorialFirstGameplayCompleted;
        }
        set
        {
            _playerData.tutorialFirstGameplayCompleted = value;
        }
    }

    public bool tutorialSecondGameplayCompleted
    {
        get
        {
            return _playerData.tutorialSecondGameplayCompleted;
        }
        set
        {
            _playerData.tutorialSecondGameplayCompleted = value;
        }
    }

	public bool tutorialMedkitGameplayCompleted
	{
		get
		{
			return _playerData.tutorialMedkitGameplayCompleted;
		}
		set
		{
			_playerData.tutorialMedkitGameplayCompleted = value;
		}
	}

    public bool tutorialAbilityUpgradeCompleted
    {
        get
        {
            return _playerData.tutorialAbilityUpgradeCompleted;
        }
        set
        {
            _playerData.tutorialAbilityUpgradeCompleted = value;
        }
    }

    public bool tutorialTrophyRoomCompleted
    {
        get
        {
            return _playerData.tutorialTrophyRoomCompleted;
        }
        set
        {
            _playerData.tutorialTrophyRoomCompleted = value;
        }
    }

    public bool tutorialGearUpgradeCompleted
    {
        get
        {
            return _playerData.tutorialGearUpgradeCompleted;
        }
        set
        {
            _playerData.tutorialGearUpgradeCompleted = value;
        }
    }

    public bool tutorialDailyRewardsCompleted
    {
        get
        {
            return _playerData.tutorialDailyRewardsCompleted;
        }
        set
        {
            _playerData.tutorialDailyRewardsCompleted = value;
        }
    }

    /// <summary>
    /// Six flags make up completion; tutorialTrophyRoomCompleted is not among them.
    /// </summary>
    public bool isTutorialCompleted()
    {
        return tutorialAbilityUpgradeCompleted && tutorialGearUpgradeCompleted &&
			tutorialFirstGameplayCompleted && tutorialMedkitGameplayCompleted && tutorialSecondGameplayCompleted
            && tutorialDailyRewardsCompleted;
    }
    #endregion

    /// <summary>
    /// Handler for the "skiptut" console command. It enables notifications, marks the trophy-room
    /// step, completes the rest of the tutorial and reloads the main menu.
    /// </summary>
    public void completeTutorialWithReload()
    {
        Instance.allowedNotifications = true;
        tutorialTrophyRoomCompleted = true;
        completeTutorialWithoutUltraBossAnimation();
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    public void disableLevelUpPopup()
    {
        DebugDisableLevelUpPopup = true;
    }

    /// <summary>
    /// Sends the tutorial-completion analytics event before changing any data, and raises
    /// TutorialCompleted after the flags, skills and save request are in place.
    /// </summary>
    public void completeTutorial()
    {
        VGAppsFlyer.AppsFlyerIntegration.TrackEvent("af_tutorial_completion", null);
        completeTutorialWithoutUltraBossAnimation();
        if (TutorialCompleted != null)
        {
            TutorialCompleted();
        }
    }
  
    /// <summary>
    /// Sets all six flags in isTutorialCompleted and puts grenade, turret and health pack into
    /// slots 0 to 2. It records those three as bought, requests a save and updates the
    /// push-notification state. The active-skill array needs at least three slots.
    /// </summary>
    private void completeTutorialWithoutUltraBossAnimation()
    {
        tutorialFirstGameplayCompleted = true;
        tutorialAbilityUpgradeCompleted = true;
        tutorialSecondGameplayCompleted = true;
        tutorialGearUpgradeCompleted = true;
		tutorialMedkitGameplayCompleted = true;
        tutorialDailyRewardsCompleted = true;

        setActiveSkill(0, EquipmentIds.GRENADE);
        setActiveSkill(1, EquipmentIds.TURRET);
        setActiveSkill(2, EquipmentIds.HEALTH_PACK);

        Instance.AddBoughtSkillId(Instance.getSkills().Grenade.Id);
        Instance.AddBoughtSkillId(Instance.getSkills().HealthPack.Id);
        Instance.AddBoughtSkillId(Instance.getSkills().Turret.Id);
        savePlayerData();

        SWRVE.SetPushNotificationsEnabledState();
    }

    #region playerWeapons
    /// <summary>
    /// The weapon unlock properties pass straight through to the profile and request no save.
    /// </summary>
    public bool WEAPON_PLAYER_DEFAULT_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_DEFAULT_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_DEFAULT_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_FLAMER_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_FLAMER_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_FLAMER_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_HAND_CANNON_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_HAND_CANNON_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_HAND_CANNON_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_MACHINE_GUN_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_MACHINE_GUN_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_MACHINE_GUN_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_LASER_GUN_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_LASER_GUN_Unlocked;
        }
        set
        {

            _playerData.WEAPON_PLAYER_LASER_GUN_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_SHOTGUN_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_SHOTGUN_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_SHOTGUN_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_TESLA_GUN_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_TESLA_GUN_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_TESLA_GUN_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_PLASMA_EMITTER_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_PLASMA_EMITTER_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_PLASMA_EMITTER_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_RAY_GUN_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_RAY_GUN_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_RAY_GUN_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_PULSE_CARBINE_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_PULSE_CARBINE_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_PULSE_CARBINE_Unlocked = value;
        }
    }

    public bool WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked
    {
        get
        {
            return _playerData.WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked;
        }
        set
        {
            _playerData.WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked = value;
        }
    }

    /// <summary>
    /// True only when all ten weapons are unlocked; one locked weapon makes it false.
    /// </summary>
    public bool AllTypeOfWeaponsUnlocked()
    {
        return WEAPON_PLAYER_PLASMA_EMITTER_Unlocked &&
               WEAPON_PLAYER_RAY_GUN_Unlocked &&
               WEAPON_PLAYER_PULSE_CARBINE_Unlocked &&
               WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked &&
               WEAPON_PLAYER_TESLA_GUN_Unlocked &&
               WEAPON_PLAYER_SHOTGUN_Unlocked &&
               WEAPON_PLAYER_LASER_GUN_Unlocked &&
               WEAPON_PLAYER_HAND_CANNON_Unlocked &&
               WEAPON_PLAYER_FLAMER_Unlocked &&
               WEAPON_PLAYER_DEFAULT_Unlocked;
    }
    #endregion

    #region planets
    /// <summary>
    /// The planet properties pass straight through to the profile without saving.
    /// </summary>
    public bool DesertPlanetFinished
    {
        get
        {
            return _playerData.DesertPlanetFinished;
        }
        set
        {
            _playerData.DesertPlanetFinished = value;
        }
    }

    public bool JunglePlanetFinished
    {
        get
        {
            return _playerData.JunglePlanetFinished;
        }
        set
        {
            _playerData.JunglePlanetFinished = value;
        }
    }

    public bool ArcticPlanetFinished
    {
        get
        {
            return _playerData.ArcticPlanetFinished;
        }
        set
        {
            _playerData.ArcticPlanetFinished = value;
        }
    }

    public bool AllTypeOfPlanetFinished()
    {
        return DesertPlanetFinished && JunglePlanetFinished && ArcticPlanetFinished;
    }
    #endregion

    /// <summary>
    /// The Google Play sign-in flags below are plain profile fields; setting them does not request
    /// a save.
    /// </summary>
    public bool GetFirstGooglePlayLoginAsked()
    {
        return _playerData.FirstGooglePlayLoginAsked;
    }

    public void SetFirstGooglePlayLoginAsked(bool arg)
    {
        _playerData.FirstGooglePlayLoginAsked = arg;
    }

    public bool GetDoNotAutomaticallyAuthGooglePlay()
    {
        return _playerData.DoNotAutomaticallyAuthGooglePlay;
    }

    public void SetDoNotAutomaticallyAuthGooglePlay(bool arg)
    {
        _playerData.DoNotAutomaticallyAuthGooglePlay = arg;
    }

    public void SetUserCancelledAutoAuthGooglePlay(bool arg)
    {
        _playerData.UserCancelledAutoAuthGooglePlay = arg;
    }

    public bool GetUserCancelledAutoAuthGooglePlay()
    {
        return _playerData.UserCancelledAutoAuthGooglePlay;
    }

    // Returns 0 for level 0 and 1 for levelMax or higher
    // NOTE: HAS NOTHING TO DO WITH DIFFICULTY MODIFIERS STORED IN SAVE DATA
    private float getDifficultyModifier(int level)
    {
        // Level 5 of 20 gives 0.25 and level 40 gives 1.0; a negative level gives a negative
        // modifier, since only the upper end is clamped.
        float modifier = (float)level / (float)_difficultyMaxedAtLevel;
        modifier = Mathf.Min(1.0f, modifier);
        return modifier;
    }

    public int getGroupSizeIncrease(int level)
    {
        // Truncates, so a 0.25 modifier with a maximum increase of 6 gives 1, not 1.5.
        return (int)(getDifficultyModifier(level) * _maxGroupSizeIncrease);
    }

    /// <summary>
    /// The currency getters cast the stored values to int for callers.
    /// </summary>
    public int getCoins()
    {
        return (int)_playerData.coins;
    }

    public int getGems()
    {
        return (int)_playerData.gems;
    }

    public int getCrystals()
    {
        return (int)_playerData.crystals;
    }

    public List<FreeChestData> GetFreeChests()
    {
        return _playerData.freeChests;
    }

    public bool IsFreeChestAvailable()
    {
        // True when at least one unopened chest has a remaining time of zero or less.
        return GetFreeChests().Any(fc => !fc.isOpened && fc.GetRemainingTime() <= 0L);
    }

    /// <summary>
    /// Returns the shortest positive remaining time among unopened chests, or 0 when none is still
    /// counting down, whether chests are ready or there are none. Remaining times 0, 120 and 30
    /// give 30.
    /// </summary>
    public int GetClosestFreeChestInSeconds()
    {
        int minSeconds = 0;
        foreach(var chest in GetFreeChests())
        {
            var seconds = (int)chest.GetRemainingTime();
            if (!chest.isOpened && seconds > 0)
            {
                if (seconds < minSeconds || minSeconds <= 0)
                {
                    minSeconds = seconds;
                }
            }
        }
        return minSeconds;
    }

    public int GetTotalFreeChests()
    {
        return _playerData.totalFreeChests;
    }

    public void IncreaseTotalFreeChests()
    {
        _playerData.totalFreeChests++;
    }

    public void ResetTotalFreeChests()
    {
        _playerData.totalFreeChests = 0;
    }

    public EquipmentIds[] getActiveSkills()
    {
        return _playerData.equippedActiveSkills;
    }

    /// <summary>
    /// Writes the slot directly and requests no save.
    /// </summary>
    public void setActiveSkill(int index, EquipmentIds id)
    {
        _playerData.equippedActiveSkills[index] = id;
    }

    /// <summary>
    /// Stores both flags, pushes the volume sliders and the two mute levels (0 or 1 turned into dB)
    /// to the mixer, tells AudioManager, then requests a save. AudioMixerRef and
    /// AudioManager.Instance must both exist.
    /// </summary>
    public void setSoundOptions(bool sound, bool music)
    {
        _playerData.soundEnabled = sound;
        _playerData.musicEnabled = music;
        AudioMixerRef.SetFloat("SfxVolume", AudioManager.Instance.FloatToDb(GetSfxVolume(), 20f));
        AudioMixerRef.SetFloat("MsxVolume", AudioManager.Instance.FloatToDb(GetMsxVolume(), 30f));

        AudioMixerRef.SetFloat("MuteMsx", AudioManager.Instance.FloatToDb(_playerData.musicEnabled ? 1 : 0, 30f));
        AudioMixerRef.SetFloat("MuteSfx", AudioManager.Instance.FloatToDb(_playerData.soundEnabled ? 1 : 0, 30f));

        AudioManager.Instance.settingsChanged();
        savePlayerData();
    }

    public bool isSoundEnabled()
    {
        return _playerData.soundEnabled;
    }

    public bool isMusicEnabled()
    {
        return _playerData.musicEnabled;
    }

    public ControlsType getControlsType()
    {
        return _playerData.controlsType;
    }

    /// <summary>
    /// Saves the new scheme, then re-lays the in-game action panel if it is in the current scene.
    /// </summary>
    public void setControlsType(ControlsType controlsType)
    {
        _playerData.controlsType = controlsType;
        savePlayerData();
        var obj = GameObject.Find("IngameActionPanel");
        if (obj)
        {
            obj.GetComponent<IngameActionPanel>().updateLayout();
        }
    }

    /// <summary>
    /// Adds count tokens to the named counter, creating it if needed, and raises TokensAdded; no
    /// save is requested.
    /// </summary>
    public void addTokens(string name, int count = 1)
    {
        increasePlayerLevelItemValue<string>(_playerData.tokens, name, count);
        if (TokensAdded != null)
        {
            TokensAdded();
        }
    }

    /// <summary>
    /// Sends one analytics event with a status for every skill: "empty" when locked, else
    /// "upgradable" or "non_upgradable". It adds the 1-based number of the highest completed
    /// mission.
    /// </summary>
    public void SendSkillStatusEvent()
    {
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        foreach (var item in _pioneerSkills.SkillsDictionary)
        {
            Skill skill = item.Value;
            string skillStatus = "empty";
            if (!skill.IsLocked())
            {
                if (skill.CanSkillBeUpgraded())
                {
                    skillStatus = "upgradable";
                }
                else
                {
                    skillStatus = "non_upgradable";
                }
            }
            builder.AddParam(skill.Id, skillStatus);
        }
        builder.AddParam("topMission", getHighestCompletedLevel() + 1);
        SWRVE.SendEvent("cards.current", builder);
    }

    public int getTokenCount(string name)
    {
        return getPlayerLevelItemValue<string>(_playerData.tokens, name);
    }

    /// <summary>
    /// The name is not consulted; every token uses the COMMON rarity price list.
    /// </summary>
    public RaritySpecs getPriceListForToken(string name)
    {
        return ListConfig<RaritySpecs, RarityIds>.getSpecs(RarityIds.COMMON);
    }

    /// <summary>
    /// Returns the first level whose required token count exceeds what the player owns. If levels 0
    /// to 2 need 2, 4 and 10 tokens and the player has 5, the result is 2. Owning enough for every
    /// entry returns the list length.
    /// </summary>
    public int getAllowedItemLevel(string name)
    {
        // get permitted level by cards owned
        RaritySpecs priceList = getPriceListForToken(name);
        int tokenCount = getTokenCount(name);
        for (int i = 0; i < priceList.CardsRequiredForLevel.Length; ++i)
        {
            if (tokenCount < priceList.getRequiredTokensAtLevel(i))
            {
                return i;
            }
        }
        return priceList.CardsRequiredForLevel.Length;
    }

    public int getBossCoinsAmountAtCurrentLevel()
    {
        // The session level is a 0-based index, so 1 is added to sample the curve by mission
        // number.
        int currentLevel = getSessionLevel() + 1;
        return Mathf.RoundToInt(bossCoinRewardAtLevel.Evaluate(currentLevel));
    }

    /// <summary>
    /// Player level for which the cached coin table below was found; -1 forces a lookup on the
    /// first call.
    /// </summary>
    private int getCoinsValueFrequencies_cachedPlayerLevel = -1;
    private CoinsValueAtPlayerLevel getCoinsValueFrequencies_cachedValue;

    /// <summary>
    /// Returns the last configured entry whose PlayerLevel is at or below the player's level,
    /// caching it per player level. With entries at levels 1, 5 and 10, player level 7 gets the
    /// level-5 entry. When no entry qualifies, a default instance is returned and cached.
    /// </summary>
    public CoinsValueAtPlayerLevel getCoinsValueFrequencies()
    {
        int currentPlayerLevel = getPlayerLevel();

        if (currentPlayerLevel == getCoinsValueFrequencies_cachedPlayerLevel)
            return getCoinsValueFrequencies_cachedValue;

        CoinsValueAtPlayerLevel result = new CoinsValueAtPlayerLevel();

        for (var i = 0; i < coinsValueAtPlayerLevels.Count; i++)
        {
            if (currentPlayerLevel >= coinsValueAtPlayerLevels[i].PlayerLevel)
            {
                result = coinsValueAtPlayerLevels[i];
            }
            else
            {
                break;
            }
        }

        getCoinsValueFrequencies_cachedPlayerLevel = currentPlayerLevel;
        getCoinsValueFrequencies_cachedValue = result;

        return result;
    }

    public void countAttackButtonUse()
    {
        _sessionData.attackButtonUse++;
    }

    public int getAttackButtonUse()
    {
        return _sessionData.attackButtonUse;
    }

    public BossFightConfig getSessionBossFightConfig()
    {
        return _sessionData.bossFightConfig;
    }

    public void SetCustomMission(Mission mission)
    {
        _sessionData.mission = mission;
    }

    /// <summary>
    /// Seeds Unity's random generator with the level index, so each level gets the same random
    /// sequence on every play. It then clears the session and object pools and fills in the level.
    /// The return state starts as failed until levelCompleted changes it.
    /// </summary>
    public void setSessionDataForLevel(int levelIndex, Mission mission, BossFightConfig bossFightConfig = null)
    {
		UnityEngine.Random.InitState (levelIndex);
        clearSessionData();
        _sessionData.activeLevel = levelIndex;
        _sessionData.isBossLevel = isBossLevel(levelIndex);
        _sessionData.levelReturnState = LevelEndState.STATE_FAILED;
        _sessionData.mission = mission;
        _sessionData.bossFightConfig = bossFightConfig;
    }

    /// <summary>
    /// Common setup for live events: fixed seed 1, level 1, not a boss level, horde data cleared,
    /// map parameters from the event config. Callers that need horde data set it after this call.
    /// </summary>
    private void setLiveEventSession(LiveEvent liveEvent, Mission mission, PlanetIds planetId, Vector2 mapSize, int levelSeed, float decoPercentage)
    {
        UnityEngine.Random.InitState(1);
        clearSessionData();
        _sessionData.levelReturnState = LevelEndState.STATE_FAILED;
        _sessionData.activeLevel = 1;
        _sessionData.isBossLevel = false;
        _sessionData.isHordeSession = false;
        _sessionData.hordeLevelConfig = null;
        _sessionData.liveEvent = liveEvent;
        _sessionData.mission = mission;
        _sessionData.activePlanet = planetId;
        _sessionData.mapSize = mapSize;
        _sessionData.levelSeed = levelSeed;
        _sessionData.levelDecoPercentage = decoPercentage;
    }

    /// <summary>
    /// Loads the map config from Resources by the event's path. The horde fields are set after
    /// setLiveEventSession because that call clears them.
    /// </summary>
    public void setHordeSession(LiveEvent hordeEvent)
    {
        HordeLevelConfig sessionConfig = Resources.Load<HordeLevelConfig>(hordeEvent.mapConfig);
        setLiveEventSession(hordeEvent, hordeMission, sessionConfig.planetTypeId, sessionConfig.mapSize, sessionConfig.levelSeed, sessionConfig.decoPercentage);
        _sessionData.isHordeSession = true;
        _sessionData.hordeLevelConfig = sessionConfig;
    }

    /// <summary>
    /// Stores the loaded config on the live event object itself rather than in the session.
    /// </summary>
    public void setBossFightEventSession(LiveEvent bossFightEvent)
    {
        LiveEventLevelConfig sessionConfig = Resources.Load<LiveEventLevelConfig>(bossFightEvent.mapConfig);
        setLiveEventSession(bossFightEvent, bossFightMission, sessionConfig.planetTypeId, sessionConfig.mapSize, sessionConfig.levelSeed, sessionConfig.decoPercentage);
        _sessionData.liveEvent.levelConfig = sessionConfig;
    }

    public void setLiveEventEndTimestamp(long timestamp)
    {
        _playerData.liveEventEndTimestamp = timestamp;
    }

    public void clearLiveEventsProgress()
    {
        _playerData.liveEventProgress.Clear();
    }

    /// <summary>
    /// Each entry holds a reward count in its low four bits and a finished flag in bit 16. The list
    /// is padded with zeros up to eventLevel, then the whole entry is assigned, so a finished flag
    /// set earlier is replaced unless rewardsWon carries it.
    /// </summary>
    public void setLiveEventProgress(int eventLevel, int rewardsWon)
    {
        for (int i = _playerData.liveEventProgress.Count; i <= eventLevel; i++)
        {
            _playerData.liveEventProgress.Add(0);
        }
        _playerData.liveEventProgress[eventLevel] = rewardsWon;
    }

    /// <summary>
    /// Pads the list like setLiveEventProgress, then ORs in bit 16 without touching the reward
    /// count.
    /// </summary>
    public void setLiveEventFinished(int eventLevel)
    {
        for (int i = _playerData.liveEventProgress.Count; i <= eventLevel; i++)
        {
            _playerData.liveEventProgress.Add(0);
        }
        _playerData.liveEventProgress[eventLevel] |= 16;
    }

    public void increaseLiveEventPlayedCount()
    {
        _playerData.liveEventPlayedCount++;
    }
    public void resetLiveEventPlayedCount()
    {
        _playerData.liveEventPlayedCount = 0;
    }

    public void increaseTournament1stPlaceCount()
    {
        _playerData.tournament1stPlaceCount++;
    }

    public int getTournament1stPlaceCount()
    {
        return _playerData.tournament1stPlaceCount;
    }

    public int getLiveEventProgress(int eventLevel)
    {
        if (eventLevel < 0 || eventLevel >= _playerData.liveEventProgress.Count)
        {
            return 0;
        }
        // Masks off the finished flag; an entry of 19 (16 + 3) reads as progress 3.
        return _playerData.liveEventProgress[eventLevel] & 0xF;
    }

    public long getLiveEventEndTimestamp()
    {
        return _playerData.liveEventEndTimestamp;
    }

    public int getLiveEventPlayedCount()
    {
        return _playerData.liveEventPlayedCount;
    }

    public long getLiveEventNotificationTimestamp()
    {
        return _playerData.liveEventNotificationTimestamp;
    }

    public void setLiveEventNotificationTimestamp(long notificationTimestamp)
    {
        _playerData.liveEventNotificationTimestamp = notificationTimestamp;
    }

    /// <summary>
    /// Missing levels are padded with -1, the same value getLiveEventBestTime returns for a level
    /// with no record.
    /// </summary>
    public void setLiveEventBestTime(float time, int eventLevel)
    {
        for (int i = _playerData.liveEventBestTimes.Count; i <= eventLevel; i++)
        {
            _playerData.liveEventBestTimes.Add(-1f);
        }
        _playerData.liveEventBestTimes[eventLevel] = time;
    }

    public void clearLastLiveEventTournamentsResults()
    {
        _playerData.lastLiveEventTournamentsResults.Clear();
    }

    /// <summary>
    /// Pads with default results so the list can be indexed by eventLevel, then replaces that
    /// level's entry.
    /// </summary>
    public void setLastLiveEventTournamentResult(int tournamentId, int eventLevel, int playerPosition, int playerScore)
    {
        for (int i = _playerData.lastLiveEventTournamentsResults.Count; i <= eventLevel; i++)
        {
            _playerData.lastLiveEventTournamentsResults.Add(new PlayerData.LastTournamentResult());
        }
        var result = new PlayerData.LastTournamentResult(tournamentId, eventLevel, playerPosition, playerScore);
        _playerData.lastLiveEventTournamentsResults[eventLevel] = result;

    }

    /// <summary>
    /// Out-of-range levels get a default result instead of an exception.
    /// </summary>
    public PlayerData.LastTournamentResult getLastLiveEventTournamentResult(int eventLevel)
    {
        if (eventLevel < 0 || eventLevel >= _playerData.lastLiveEventTournamentsResults.Count)
        {
            return new PlayerData.LastTournamentResult();
        }
        return _playerData.lastLiveEventTournamentsResults[eventLevel];
    }

    public List<PlayerData.LastTournamentResult> getLastLiveEventTournamentsResults()
    {
        return _playerData.lastLiveEventTournamentsResults;
    }

    public void clearLiveEventBestTimes()
    {
        _playerData.liveEventBestTimes.Clear();
    }

    public float getLiveEventBestTime(int eventLevel)
    {
        // A level past the end of the list reads as -1, meaning no recorded time.
        return eventLevel < _playerData.liveEventBestTimes.Count()
                ? _playerData.liveEventBestTimes[eventLevel]
                : -1f;
    }

    public long getLastTournamentEndTimestamp()
    {
        return _playerData.lastTournamentEndTimestamp;
    }

    public void setLastTournamentEndTimestamp(long tournamentEndTime)
    {
        _playerData.lastTournamentEndTimestamp = tournamentEndTime;
    }

    /// <summary>
    /// Leagues are keyed by the event type with the level appended, so type "horde" at level 2 uses
    /// "horde2"; unknown keys read as league 0.
    /// </summary>
    public int getTournamentLeagueIndex(string eventType, int eventLevel)
    {
        var dictionaryKey = eventType + eventLevel;
        if (_playerData.currentLeagues.dictionary.ContainsKey(dictionaryKey))
        {
            var leagueIndex = _playerData.currentLeagues.dictionary[dictionaryKey];
            return leagueIndex;
        }
        return 0;

    }

    public void setTournamentLeagueIndex(string eventType, int eventLevel, int leagueIndex)
    {
        var dictionaryKey = eventType + eventLevel;
        if (!_playerData.currentLeagues.dictionary.ContainsKey(dictionaryKey))
        {
            _playerData.currentLeagues.dictionary.Add(dictionaryKey, leagueIndex);
        }
        else
        {
            _playerData.currentLeagues.dictionary[dictionaryKey] = leagueIndex;
        }

    }

    public bool isHordeSession()
    {
        return _sessionData.isHordeSession;
    }

    public bool isLiveEventFinished(int eventLevel)
    {
        if (eventLevel < 0 || eventLevel >= _playerData.liveEventProgress.Count)
        {
            return false;
        }
        // Bit 16 is the flag written by setLiveEventFinished; levels outside the list count as
        // unfinished.
        return (_playerData.liveEventProgress[eventLevel] & 16) > 0;
    }

    /// <summary>
    /// Only valid during a live-event session, since it reads the level of the session's live
    /// event.
    /// </summary>
    public bool isCurrentlyPlayedLiveEventFinished()
    {
        return isLiveEventFinished(getSessionLiveEvent().eventLevel);
    }

    /// <summary>
    /// A live-event session is recognised only by the session having a LiveEvent attached.
    /// </summary>
    public bool isLiveEventSession()
    {
        return _sessionData.liveEvent != null;
    }

    public LiveEvent getSessionLiveEvent()
    {
        return _sessionData.liveEvent;
    }

    public HordeLevelConfig getHordeSessionLevelConfig()
    {
        return _sessionData.hordeLevelConfig;
    }

    /// <summary>
    /// Sets up the first campaign mission at level 0, equips grenade and turret in slots 0 and 1,
    /// records the default skills as bought, requests a save and switches to the Game scene.
    /// </summary>
    public void startFirstLevel()
    {
        setSessionDataForLevel(0, getCampaign().GetFirstMission());
        setActiveSkill(0, EquipmentIds.GRENADE);
        setActiveSkill(1, EquipmentIds.TURRET);
        // Already in the players bought skills by default
        Instance.AddBoughtSkillId(Instance.getSkills().AssaultRifle.Id);
        Instance.AddBoughtSkillId(Instance.getSkills().Grenade.Id);
        Instance.AddBoughtSkillId(Instance.getSkills().HealthPack.Id);
        Instance.AddBoughtSkillId(Instance.getSkills().Turret.Id);

        savePlayerData();
        TransitionManager.Instance.transitionTo("Game");
    }

    public string getStartingSceneName()
    {
        // A fresh player, with no completed mission (index -1) and an unfinished tutorial, starts
        // straight in Game; anyone else starts in MainMenu.
        if (Instance.getHighestCompletedLevel() < 0
            && !Instance.isTutorialCompleted())
        {
            return "Game";
        }
        return "MainMenu";
    }

    public bool isBossLevel(int levelIndex)
    {
        // The campaign counts missions from 1, so the 0-based level index is shifted by one.
        return _galaxyCampaign.IsBossFight(levelIndex + 1);
    }

    public bool isBossLevel()
    {
        return _sessionData.isBossLevel;
    }

    public Vector2 getSessionMapSize()
    {
        return _sessionData.mapSize;
    }

    [Header("Difficulty Configuration")]
    [SerializeField]
    [Tooltip("Map size in the first level")]
    private Vector2 _startingMapSize;
    [SerializeField]
    [Tooltip("Map size when difficulty is maxed")]
    private Vector2 _maxMapSize;
    [SerializeField]
    private Vector2 _bossMapSize;
    [SerializeField]
    [Tooltip("Map size when inside the base")]
    private Vector2 _baseMapSize;

    #region stats

    /// <summary>
    /// The lifetime count goes up for every use; the session counts only cover slots 0, 1 and 2,
    /// and other slot indices are not counted per session.
    /// </summary>
    public void recordItemUsed(int skillIndex)
    {
        _playerData.usedItems++;
        switch (skillIndex)
        {
            case 0:
                _sessionData.skillIndex0ButtomUse++;
                break;
            case 1:
                _sessionData.skillIndex1ButtomUse++;
                break;
            case 2:
                _sessionData.skillIndex2ButtomUse++;
                break;
        }
    }

    /// <summary>
    /// Any slot outside 0 to 2 reads as 0.
    /// </summary>
    public int getItemUsed(int skillIndex)
    {
        switch (skillIndex)
        {
            case 0:
                return _sessionData.skillIndex0ButtomUse;
            case 1:
                return _sessionData.skillIndex1ButtomUse;
            case 2:
                return _sessionData.skillIndex2ButtomUse;
        }
        return 0;
    }

    /// <summary>
    /// The without-robot-death, without-overheat and without-gun flags only go from true to false
    /// during a session; clearing the session resets them.
    /// </summary>
    public void recordRobotDeath()
    {
        if (_sessionData.withoutRobotDeath)
        {
            _sessionData.withoutRobotDeath = false;
        }
    }

    public bool isWithoutRobotDeath()
    {
        return _sessionData.withoutRobotDeath;
    }

    public void recordOverheat()
    {
        if (_sessionData.withoutOverheat)
        {
            _sessionData.withoutOverheat = false;
        }
    }

    public bool isWithoutOverheat()
    {
        return _sessionData.withoutOverheat;
    }

    public void recordRevive()
    {
        _sessionData.revives++;
    }

    public int getRevives()
    {
        return _sessionData.revives;
    }

    public void recordShootFromGun()
    {
        if (_sessionData.withoutShootingFromGun)
        {
            _sessionData.withoutShootingFromGun = false;
        }
    }

    public bool isWithoutShootingFromGun()
    {
        return _sessionData.withoutShootingFromGun;
    }

    public void recordDeath()
    {
        _playerData.totalDeaths++;
    }

    public int getTotalDeaths()
    {
        return _playerData.totalDeaths;
    }

    // SPAWN MODIFIERS:

    // At level 0, returns 1 and at level maxDifficultyLevel, returns (1 - maxIntervalReduction)
    public float getRemainingIntervalModifier(int level)
    {
        // With a maximum reduction of 0.4 and a modifier of 0.5, this returns 0.8.
        return 1.0f - getDifficultyModifier(level) * _maxIntervalReduction;
    }

    // At level 0, returns 1 and at level maxDifficultyLevel, returns (1 + maxDurationIncrease)
    // Example: returns 1.5 at level 49 if maxDurationIncrease = 0.5 and maxDifficultyLevel = 49
    public float getObjectiveDurationModifier(int level)
    {
        return 1.0f + getDifficultyModifier(level) * _maxDurationIncrease;
    }

    // REWARDS

    public void addGems(int amount, string sourceWhere, bool sendCurrencyGivenEvent = true)
    {
        // A positive amount that would wrap the balance is ignored entirely: nothing is added, no
        // totals change and no event fires. A negative amount is applied as a deduction without
        // touching totals, trophies or analytics.
        if (amount > 0 && _playerData.gems + amount < _playerData.gems)
            return;

        _playerData.gems += amount;
        if (amount > 0)
        {
            _playerData.totalGems += amount;
            if (sendCurrencyGivenEvent)
            {
                TrophiesManager.AddListTrophyProgress(Instance.getTrophies().CollectSomethingTrophies, amount,
                    new Dictionary<string, string>() { { "ITEM", "GEMS" } });
                SWRVE.SendCurrencyGiven("HC", amount, sourceWhere,this.getHighestCompletedLevel() + 1);
            }
        }
        // Counted for the session whatever the sign, so a negative amount lowers the session
        // total.
        _sessionData.collectedGemCount += amount;
        // Listeners get the signed change, not the new balance.
        if (GemsAmountChanged != null)
        {
            GemsAmountChanged(amount);
        }
    }

    public void SetPlayerBloodVisible(bool state)
    {
        _playerData.PlayerBloodVisible = state;
    }

    public bool GetPlayerBloodVisible()
    {
        return _playerData.PlayerBloodVisible;
    }

    public void SetMsxVolume(float amount)
    {
        // The volume setters clamp to 0..1 and request no save; setSoundOptions pushes the stored
        // values to the mixer.
        _playerData.MsxVolume = Mathf.Clamp01(amount);
    }

    public float GetMsxVolume()
    {
        return _playerData.MsxVolume;
    }

    public void SetSfxVolume(float amount)
    {
        _playerData.SfxVolume = Mathf.Clamp01(amount);
    }

    public float GetSfxVolume()
    {
        return _playerData.SfxVolume;
    }

    public void addCoins(int amount, string sourceWhere, bool sendCurrencyGivenEvent = true)
    {
        // Same rules as addGems: a wrapping positive amount is rejected, and negative amounts
        // deduct without touching totals or analytics.
        if (amount > 0 && _playerData.coins + amount < _playerData.coins)
            return;

        _playerData.coins += amount;
        if (amount > 0)
        {
            _playerData.totalCoins += amount;
            if (sendCurrencyGivenEvent)
            {
                TrophiesManager.AddListTrophyProgress(Instance.getTrophies().CollectSomethingTrophies, amount,
                    new Dictionary<string, string>() {{ "ITEM", "COINS" }});
                SWRVE.SendCurrencyGiven("SC", amount, sourceWhere, this.getHighestCompletedLevel() + 1);
            }
        }
        _sessionData.collectedCoinCount += amount;
        if (CoinsAmountChanged != null)
        {
            CoinsAmountChanged(amount);
        }
    }

    /// <summary>
    /// The balance is not checked here; callers confirm the player can afford the cost first and
    /// can use notEnoughGemsForPurchase for the shortfall. The change event carries the negated
    /// amount.
    /// </summary>
    public void spendGems(int amount)
    {
        _playerData.gems -= amount;
        if(amount > 0)
        {
            TrophiesManager.AddListTrophyProgress(Instance.getTrophies().SpendSomethingTrophies, amount,
                new Dictionary<string, string>() { { "ITEM", "GEMS" } });
        }
        if (GemsAmountChanged != null)
        {
            GemsAmountChanged(-amount);
        }
    }

    /// <summary>
    /// Like spendGems: no balance check here, and CoinsAmountChanged receives -amount.
    /// </summary>
    public void spendCoins(int amount)
    {
        _playerData.coins -= amount;
        if (amount > 0)
        {
            TrophiesManager.AddListTrophyProgress(Instance.getTrophies().SpendSomethingTrophies, amount,
                new Dictionary<string, string>() { { "ITEM", "COINS" } });
        }
        if (CoinsAmountChanged != null)
        {
            CoinsAmountChanged(-amount);
        }
    }

    public void notEnoughCoinsForPurchase(int lackOfCoins)
    {
        if (NotEnoughCoins != null)
        {
            NotEnoughCoins(lackOfCoins);
        }
    }

    public void notEnoughGemsForPurchase(int lackOfGems)
    {
        if (NotEnoughGems != null)
        {
            NotEnoughGems(lackOfGems);
        }
    }

    /// <summary>
    /// Lifetime gems only grow on positive adds, so the difference is what has been spent; 500
    /// earned with 120 left gives 380.
    /// </summary>
    public int getSpendGems()
    {
        return _playerData.totalGems - _playerData.gems;
    }

    public int getSpendCoins()
    {
        return _playerData.totalCoins - _playerData.coins;
    }

    /// <summary>
    /// Unlike gems and coins, spending crystals updates no trophy and raises no event.
    /// </summary>
    public void spendCrystals(int crystalsToSpend)
    {
        _playerData.crystals -= crystalsToSpend;
    }

    public int getSpendCrystals()
    {
        return _playerData.totalCrystals - _playerData.crystals;
    }

    /// <summary>
    /// Zeroes the current, lifetime and session crystal counts together, so getSpendCrystals reads
    /// 0 afterwards.
    /// </summary>
    public void resetCrystals()
    {
        _playerData.crystals = 0;
        _playerData.totalCrystals = 0;
        _sessionData.collectedCrystalCount = 0;
    }

    /// <summary>
    /// Applies the same wrap guard as the other currencies. The analytics event is sent for any
    /// accepted amount, including zero or negative ones.
    /// </summary>
    public void addCrystals(int crystals, string sourceWhere)
    {
        if (crystals > 0 && _playerData.crystals + crystals < _playerData.crystals)
            return;

        _playerData.crystals += crystals;
        if (crystals > 0)
        {
            _playerData.totalCrystals += crystals;
            if (crystals > 0)
            {
                TrophiesManager.AddListTrophyProgress(Instance.getTrophies().CollectSomethingTrophies, crystals,
                    new Dictionary<string, string>() { { "ITEM", "CRYSTALS" } });
            }
        }
        _sessionData.collectedCrystalCount += crystals;

        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("currency", "Crystals");
        builder.AddParam("amount", crystals);
        builder.AddParam("source", sourceWhere);
        builder.AddParam("topMission", this.getHighestCompletedLevel() + 1);
        SWRVE.SendEvent("economy.currencyGiven", builder);
    }

    public void increaseEarnedStars()
    {
        _sessionData.earnedStars++;
    }

    public int getEarnedStars()
    {
        return _sessionData.earnedStars;
    }

    /// <summary>
    /// Adds XP to the remainder and carries it across as many level-ups as it covers. With the
    /// fallback table, a level 1 player holding 3000 who gains 1000 reaches level 2 (3500 needed)
    /// with 500 left, short of the 4000 for level 3. The level-change analytics only fire when
    /// PlayerLevelChanged has a subscriber.
    /// </summary>
    public void addXp(int xp)
    {
        int startLevel = getPlayerLevel();
        int requirement = GetExperienceToLevel(startLevel + 1);
        int restXP = _playerData.xpRest + xp;
        while (restXP >= requirement)
        {
            _playerData.level++;

            restXP -= requirement;
            requirement = GetExperienceToLevel(_playerData.level + 1);

            // Called once for every level gained, so a multi-level jump reports each step.
            SocialManager.Instance.PlayerLevelUp(_playerData.level);
        }
        _playerData.xpRest = restXP;

        if (startLevel != _playerData.level && PlayerLevelChanged != null)
        {
            PlayerLevelChanged();
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("af_level", _playerData.level.ToString());
            VGAppsFlyer.AppsFlyerIntegration.TrackEvent("af_level_achieved", eventValues);
            // Extra milestone event for levels 5, 10, 15 and 20; levels skipped in one jump do not
            // get it.
            if (_playerData.level == 5 || _playerData.level == 10 || _playerData.level == 15 || _playerData.level == 20)
            {
                VGAppsFlyer.AppsFlyerIntegration.TrackEvent($"af_level_{_playerData.level}", null);
            }
        }
        if (PlayerXpChanged != null)
        {
            PlayerXpChanged();
        }
    }

    /// <summary>
    /// XP to reach level. With oneLevelUp it is the single step from level - 1, read at table index
    /// level - 2. Otherwise it is the sum from fromLevel (when 0 &lt; fromLevel &lt; level) or from
    /// the player's current level. Levels below 2 cost 0, and levels past the table reuse its last
    /// entry. With the fallback table, level 4 costs 4900 alone, and from level 2 to 4 costs 4000 +
    /// 4900 = 8900.
    /// </summary>
    public int GetExperienceToLevel(int level, bool oneLevelUp = true, int fromLevel = -1)
    {
		int ReduceMinimalLevel = 2;
		if (level < 2) {
			return 0;
		}

		int myCurentLevel = getPlayerLevel () - ReduceMinimalLevel;
		int newLevel = level - ReduceMinimalLevel;
		int totalExp = 0;

		if (oneLevelUp)
		{
            // oneLevelUp == true, then fromLevel parameter is ignored
			myCurentLevel = newLevel - 1;
		}

        if (!oneLevelUp 
            && fromLevel > 0 && fromLevel < level)
        {
            // we're calculating required XP from 'fromLevel'(from which we want calculate required XP) to 'level'
            myCurentLevel = fromLevel - ReduceMinimalLevel;
        }

		// When the start level is already at or above the target, the loop runs zero times and the
		// result is 0.
		for (int i = 1; i <= newLevel - myCurentLevel; i++)
		{
			if (myCurentLevel + i < _PlayerExperience.Length) {
				totalExp += _PlayerExperience [myCurentLevel + i];
			} else {
				totalExp += _PlayerExperience[_PlayerExperience.Length - 1];
			}

		}


		return totalExp;
    }

    /// <summary>
    /// Reads one reward string per rank from remote config, named with two digits ("RankReward_07",
    /// "RankReward_12"), up to the number of thresholds. It stops at the first missing one, so a
    /// gap hides every later reward.
    /// </summary>
    private void initPlayerRankRewards()
    {
        if (_playerRankPointsThresholds == null)
        {
            initPlayerRankPointsThresholds();
        }

        _playerRankRewards = new List<CustomReward>();
        for (int i = 1; i <= _playerRankPointsThresholds.Length; i++)
        {
            string rewardName = i < 10 ? ("RankReward_0" + i) : ("RankReward_" + i);
            string rewardString = SWRVE.GetResourceAttribute<string>("Ranks", rewardName, string.Empty);
            if (rewardString == string.Empty)
            {
                break;
            }
            _playerRankRewards.Add(new CustomReward(rewardString));
        }
    }


    /// <summary>
    /// Rank levels are 1-based here; 0, negatives and levels past the reward list get an empty
    /// reward. A skill reward the player already bought before unlocking it is swapped for 12.5% of
    /// its buy cost in gems, truncated, so a 1000 cost gives "125 GEMS".
    /// </summary>
    public CustomReward getPlayerRankReward(int rankLevel, bool checkPlayerRankLevel = true)
    {
        if (_playerRankRewards == null)
        {
            initPlayerRankRewards();
        }

        // Rank does not have a reward
        if (rankLevel <= 0 || rankLevel > _playerRankRewards.Count)
        {
            return new CustomReward();
        }

        CustomReward result = _playerRankRewards[rankLevel - 1];

        //Check skills
        if (result.rewardType == RewardType.REWARD_SKILL)
        {
            EquipmentSpecs spec = ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(ListConfig<EquipmentSpecs, EquipmentIds>.getIdByStringId(result.rewardName));
            if (spec.Skill.IsBoughtBefourUnlock())
            {
                //Return GEMS
                int gemsAmount = (int)(spec.Skill.BuyCost * 0.125f);
                result = new CustomReward(gemsAmount + " GEMS");
            }
        }

        return result;
    }

    /// <summary>
    /// The default thresholds apply when remote config has none; each value is the cost of one
    /// step, not a running total.
    /// </summary>
    private void initPlayerRankPointsThresholds()
    {
        string pointsThresholdString = SWRVE.GetResourceAttribute<string>("Ranks", "RankPointsThresholds",
            "50, 500, 2500, 7500, 15000, 30000, 45000");
        _playerRankPointsThresholds = Utils.getArrayOfIntsFromString(pointsThresholdString);
    }

    public PlayerRankConfig[] GetAllRanks()
    {
        return _ranks;
    }

    // Points requirements for each level
    // _playerData stores individual remaining points so it is not cumulative
    public int getRankPointsToLevel(int rankLevel)
    {
        if (_playerRankPointsThresholds == null)
        {
            initPlayerRankPointsThresholds();
        }

        // One past the last threshold needs int.MaxValue points, which stops rank-ups there; with
        // the seven default values, rank 8 gets int.MaxValue and rank 0 costs 0.
        if (rankLevel > _playerRankPointsThresholds.Length)
        {
            // Requirement for levels outside interval is huge (limits XP gain and rank-up)
            return int.MaxValue;
        }
        else
        {
            return rankLevel > 0 ? _playerRankPointsThresholds[rankLevel - 1] : 0;
        }
    }

    /// <summary>
    /// Does nothing at the top rank. Otherwise it adds points to the current and lifetime totals
    /// and carries the surplus through rank-ups. With the defaults, rank 0 holding 40 points gains
    /// 520: it pays 50 to reach rank 1, then 500 to reach rank 2, and keeps 10. Reaching the top
    /// rank discards the leftover from both totals.
    /// </summary>
    public void addPlayerRankPoints(int rankPoints)
    {
        if (_playerData.rankLevel >= getPlayerMaxRankLevel()) // test for rankLevel
        {
            return;
        }

        _playerData.rankPoints += rankPoints;
        _playerData.totalRankPoints += rankPoints; // Done separately from above because _playerData.rankPoints may not be accurate after level-up
        int startRankLevel = _playerData.rankLevel;
        int pointsToNextLevel = getRankPointsToLevel(_playerData.rankLevel + 1);
        while (_playerData.rankPoints >= pointsToNextLevel)
        {
            _playerData.rankLevel++;
            // Reduce amount required for next level by required amount for level-up 
            _playerData.rankPoints -= pointsToNextLevel;
            pointsToNextLevel = getRankPointsToLevel(_playerData.rankLevel + 1);
        }

        if (_playerData.rankLevel >= getPlayerMaxRankLevel())
        {
            _playerData.totalRankPoints -= _playerData.rankPoints;
            _playerData.rankPoints = 0;
        }

        if (startRankLevel != _playerData.rankLevel)
        {
            // Trophies, achievement offers and analytics run only when the rank changed; the offer
            // and event names use the 1-based rank.
            TrophiesManager.SetListTrophyProgress(Instance.getTrophies().AdvanceInEventsTrophies, _playerData.rankLevel);

            Instance.RegisterAchievementForOffer("AchievementOfferEventRank" + (_playerData.rankLevel + 1));
            sendChangedRankEvent(startRankLevel);
        }
    }

    /// <summary>
    /// Sends the rank change both to SWRVE and to AppsFlyer; the AppsFlyer level is the 1-based
    /// rank.
    /// </summary>
    private void sendChangedRankEvent(int prevRank)
    {
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("action", "rankUp");
        builder.AddParam("newRanking", _playerData.rankLevel);
        builder.AddParam("playerLevel", Instance.getPlayerLevel());
        builder.AddParam("previousRanking", prevRank);
        builder.AddParam("topMission", Instance.getHighestCompletedLevel() + 1);
        SWRVE.SendEvent("player.changedRank", builder);

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_level", (_playerData.rankLevel + 1).ToString());
        VGAppsFlyer.AppsFlyerIntegration.TrackEvent("online_rank", eventValues);
    }

    public int getPlayerRankPoints()
    {
        return _playerData.rankPoints;
    }

    public int getPlayerTotalRankPoints()
    {
        return _playerData.totalRankPoints;
    }

    public int getPlayerRankLevel()
    {
        return _playerData.rankLevel;
    }

    public int getPlayerMaxRankLevel()
    {
        // Rank levels run from 0 to this value.
        return _ranks.Length - 1;
    }

    public bool shouldShowRankUpPopup()
    {
        // True while any reached rank is still waiting for its reward, tracked by the highest rank
        // already rewarded.
        return _playerData.rankRewardGiven < _playerData.rankLevel;
    }

    public string getPlayerRankName(int rankLevel)
    {
        // Clamps only from above, so rank levels past the table show the last rank.
        rankLevel = Mathf.Min(rankLevel, _ranks.Length - 1);
        return _ranks[rankLevel].rankName;
    }

    public string getPlayerRankIconPath(int rankLevel)
    {
        rankLevel = Mathf.Min(rankLevel, _ranks.Length - 1);
        return _ranks[rankLevel].rankIconPath;
    }

    public string getPlayerRankSmallIconPath(int rankLevel)
    {
        // The small icon sits beside the normal one: "Icons/rank3" becomes "Icons/rank3_s".
        string iconPath = getPlayerRankIconPath(rankLevel);
        iconPath = iconPath + "_s";
        return iconPath;
    }
    #endregion

    public void setRobotTier(int tierLevel)
    {
    }

    public void setPlayerArmourTier(int tierLevel)
    {
    }

    #region shop
    /// <summary>
    /// The shop properties below read and write the profile directly and request no save.
    /// </summary>
    public long ShopTokenTimestamp
    {
        get
        {
            return _playerData.shopTokenTimestamp;
        }
        set
        {
            _playerData.shopTokenTimestamp = value;
        }
    }

    public List<string> ShopAvailableTokens
    {
        get
        {
            return _playerData.shopAvailableTokens;
        }
        set
        {
            _playerData.shopAvailableTokens = value;
        }
    }

    public long ShopFreeCoinsClaimTimestamp
    {
        get
        {
            return _playerData.shopFreeCoinsClaimTimestamp;
        }
        set
        {
            _playerData.shopFreeCoinsClaimTimestamp = value;
        }
    }

    public long ShopFreeGemsClaimTimestamp
    {
        get
        {
            return _playerData.shopFreeGemsClaimTimestamp;
        }
        set
        {
            _playerData.shopFreeGemsClaimTimestamp = value;
        }
    }

    public long ShopRewardedVideoCoinsTimestamp
    {
        get
        {
            return _playerData.shopRewardedVideoCoinsTimestamp;
        }
        set
        {
            _playerData.shopRewardedVideoCoinsTimestamp = value;
        }
    }

    public long ShopRewardedVideoGemsTimestamp
    {
        get
        {
            return _playerData.shopRewardedVideoGemsTimestamp;
        }
        set
        {
            _playerData.shopRewardedVideoGemsTimestamp = value;
        }
    }

    public int ShopFreeCoinsClaimedCount
    {
        get
        {
            return _playerData.shopFreeCoinsClaimedCount;
        }
        set
        {
            _playerData.shopFreeCoinsClaimedCount = value;
        }
    }

    public int ShopFreeGemsClaimedCount
    {
        get
        {
            return _playerData.shopFreeGemsClaimedCount;
        }
        set
        {
            _playerData.shopFreeGemsClaimedCount = value;
        }
    }

    public int getTotalCollectedCoins()
    {
        return _playerData.totalCoins;
    }

    public int getRemainingXpToLevelUp()
    {
        // Step cost to the next level minus the XP already held towards it.
        return GetExperienceToLevel(getPlayerLevel() + 1) - _playerData.xpRest;
    }

    public float getPlayerLevelProgress()
    {
        int startLevel = getPlayerLevel();

        // Fraction of the current step already earned: 500 of 4000 gives 0.125.
        return (float)_playerData.xpRest / (float)GetExperienceToLevel(startLevel + 1);
    }

    /// <summary>
    /// Previews the progress bar after a hypothetical gain without changing the profile, using the
    /// same carry loop as addXp.
    /// </summary>
    public float getPlayerLevelProgressAfterAdd(int xp, int startLevel, int startRestXp)
    {
        int currentPlayerLevel = getPlayerLevelAfterAdd(xp, startLevel, startRestXp);
        return (float) getPlayerRestXPAfterAdd(xp, startLevel, startRestXp) / GetExperienceToLevel(currentPlayerLevel + 1);
    }

    public int getPlayerXp()
    {
        return _playerData.xpRest;
    }

    public int getPlayerLevel()
    {
        return _playerData.level;
    }

    /// <summary>
    /// Same loop as addXp on the given start values, so callers can preview a level-up without
    /// applying it.
    /// </summary>
    public int getPlayerLevelAfterAdd(int xp, int startLevel, int prevXPRest)
    {
        int currentPlayerLevel = startLevel;
        int requirement = GetExperienceToLevel(startLevel + 1);
        int restXP = prevXPRest + xp;
        while (restXP >= requirement)
        {
            currentPlayerLevel++;
            restXP -= requirement;
            requirement = GetExperienceToLevel(currentPlayerLevel + 1);
        }
        return currentPlayerLevel;
    }

    /// <summary>
    /// Companion to getPlayerLevelAfterAdd, returning the XP left after the same loop.
    /// </summary>
    public int getPlayerRestXPAfterAdd(int xp, int startLevel, int prevXPRest)
    {
        int currentPlayerLevel = startLevel;
        int requirement = GetExperienceToLevel(startLevel + 1);
        int restXP = prevXPRest + xp;
        while (restXP >= requirement)
        {
            currentPlayerLevel++;
            restXP -= requirement;
            requirement = GetExperienceToLevel(currentPlayerLevel + 1);
        }
        return restXP;
    }

    public void setPlayerLevelRewardGiven(int value)
    {
        _playerData.levelRewardGiven = value;
    }

    public int getPlayerLevelRewardGiven()
    {
        return _playerData.levelRewardGiven;
    }

    public void setPlayerRankRewardGiven(int value)
    {
        _playerData.rankRewardGiven = value;
    }

    public int getPlayerRankRewardGiven()
    {
        return _playerData.rankRewardGiven;
    }

    public void unlockAllActiveSkills()
    {
        _unlockAllActiveSkills = true;
    }

    public int getSkillLevel(string skillId)
    {
        return getPlayerLevelItemValue<string>(_playerData.skills, skillId);
    }

    public PioneerSkills getSkills()
    {
        return _pioneerSkills;
    }

    public GalaxyCampaign getCampaign()
    {
        return _galaxyCampaign;
    }

    /// <summary>
    /// Raises the stored level by the given amount, sets level-up trophy progress to the new stored
    /// level plus one, and adds one to the skills-levelled trophy whatever the amount. It then
    /// raises SkillUpgraded; no save is requested.
    /// </summary>
    public void increaseSkillLevel(string skillId, int addedLevelsAmount = 1)
    {
        increasePlayerLevelItemValue<string>(_playerData.skills, skillId, addedLevelsAmount);

        TrophiesManager.SetListTrophyProgress(Instance.getTrophies().LevelUpItemsTrophies, getPlayerLevelItemValue<string>(_playerData.skills, skillId) + 1,
            new Dictionary<string, string>() {{ "ID", skillId }});

        TrophiesManager.AddListTrophyProgress(Instance.getTrophies().LevelUpSkills, 1,
            new Dictionary<string, string>() { { "ID", skillId } }, false);

        if (SkillUpgraded != null)
        {
            SkillUpgraded();
        }
    }

    /// <summary>
    /// The skill id must exist in SkillsDictionary. With no upgrade type given, the first key in
    /// the skill's upgrade table is used. The value is read at the stored level plus levelOffset,
    /// so an offset of 1 previews the next level.
    /// </summary>
    public float getSkillValue(string skillId, int levelOffset = 0, SkillUpgradeType upgradeType = null)
    {
        Skill skill = _pioneerSkills.SkillsDictionary[skillId];
        if (upgradeType == null)
        {
            upgradeType =_pioneerSkills.SkillsDictionary[skillId].SkillUpgrades.First().Key;
        }
        return skill.GetSkillValue(upgradeType, getSkillLevel(skillId) + levelOffset);
    }
    #endregion

    public PioneerTrophies getTrophies()
    {
        return _pioneerTrophies;
    }

    #region trophies
    /// <summary>
    /// Returns the first collection reward for this tier whose required count is reached and whose
    /// skill is still locked, or null. The tier needs an entry in FinishedTrophiesAmount, which
    /// InitTrophiesAmount creates.
    /// </summary>
    public Skill GetRewardUnlockedByTrophies(TrophyTier tier)
    {
        var currentValue = FinishedTrophiesAmount[tier];
        var collectionsReward = _pioneerTrophies.RewardsForCollection.Find(x => x.tier.Equals(tier) && x.amount <= currentValue && x.skill.IsLocked());
        return collectionsReward?.skill;
    }

    /// <summary>
    /// The skill must appear in RewardsForCollection, since the found entry is read without a null
    /// check.
    /// </summary>
    public int GetAmountOfTrophiesToUnlockedSkill(Skill skill)
    {
        var collectionsReward = _pioneerTrophies.RewardsForCollection.Find(x => x.skill.Equals(skill));
        return collectionsReward.amount;
    }
    #endregion

    public int getHighestCompletedLevel()
    {
        return _playerData.highestCompletedLevelIndex;
    }

    public int getUsedItemsCount()
    {
        return _playerData.usedItems;
    }

    public int getTotalKillCount()
    {
        return _playerData.totalKills;
    }

    public int getTotalMissionNo()
    {
        return _playerData.totalMissionNo;
    }

    public void setTotalMissionNo()
    {
        _playerData.totalMissionNo++;
    }

    public int getSessionLevel()
    {
        return _sessionData.activeLevel;
    }

    public int getSessionLevelSeed()
    {
        // A negative stored seed means none was set, and the level index serves as the seed.
        return _sessionData.levelSeed >= 0 ? _sessionData.levelSeed : getSessionLevel();
    }

    public float getSessionLevelDecoPercentage()
    {
        return _sessionData.levelDecoPercentage;
    }

    public PlanetIds getSessionPlanet()
    {
        return _sessionData.activePlanet;
    }

    public float getSessionLength()
    {
        // Seconds since sessionStarted, measured on Unity's scaled game clock.
        return Time.time - _sessionData.startTimestamp;
    }

    public int getSessionKillCount()
    {
        return _sessionData.enemyKillCount;
    }

    public void resetSessionKillCount()
    {
        _sessionData.enemyKillCount = 0;
    }

    public void IncreaseEnemySpawnCount()
    {
        _sessionData.enemySpawnCount++;
    }

    public void DecreaseEnemySpawnCount()
    {
        _sessionData.enemySpawnCount--;
    }

    public int GetSessionEnemySpawnCount()
    {
        return _sessionData.enemySpawnCount;
    }

    public int getSessionCoinCount()
    {
        return _sessionData.collectedCoinCount;
    }

    public int getSessionCrystalCount()
    {
        return _sessionData.collectedCrystalCount;
    }

    public int getSessionGemCount()
    {
        return _sessionData.collectedGemCount;
    }

    public int getSessionGhostCount()
    {
        return _sessionData.playerGhosts.Count;
    }

    public List<SessionPlayerGhostData> getSessionsGhostData()
    {
        return _sessionData.playerGhosts;
    }

    public void addSessionGhost(string name, int level)
    {
        _sessionData.playerGhosts.Add(new SessionPlayerGhostData(name, level));
    }

    /// <summary>
    /// Runs of 10 seconds or more lose XP linearly from the starting value and never go below 0.
    /// With a start of 1000 and 5 lost per second, 60 seconds gives 700 and 250 seconds gives 0.
    /// </summary>
    public int getXpForTime(float time)
    {
        // at 10 seconds, player gets max xp for level
        if (time < 10.0f)
        {
            return 0;
        }

        int levelXp = (int)(_xpStartingValue - (time * _xpLostPerSecond));
        if (levelXp < 0)
        {
            return 0;
        }
        return levelXp;
    }

    public bool getSessionArtifactCollected()
    {
        return _sessionData.artifactCollected;
    }

    public void setSessionArtifactCollected()
    {
        _sessionData.artifactCollected = true;
    }

    public int getSessionEnemyXp()
    {
        return _sessionData.enemyXpAmount;
    }

    public int getSessionEnemyCoins()
    {
        return _sessionData.enemyCoinsAmount;
    }

    public int getSessionMandatoryObjectivesXp()
    {
        return _sessionData.mandatoryObjectivesXpAmount;
    }

    public string getSessionGoblinStatus()
    {
        return _sessionData.goblinStatus;
    }

    public int getSessionMandatoryObjectivesCoins()
    {
        return _sessionData.mandatoryObjectivesCoinsAmount;
    }

    public int getSessionOptionalObjectivesXp()
    {
        return _sessionData.optionalObjectivesXpAmount;
    }

    public int getSessionOptionalObjectivesCoins()
    {
        return _sessionData.optionalObjectivesCoinsAmount;
    }

    /// <summary>
    /// These easy-mode curves are sampled with the 0-based session level, not the mission number.
    /// </summary>
    public float getDamageDifficultyMultiplier()
    {
        return _galaxyCampaign.EasyModeMultipliers.EnemyDamageMultiplier.Evaluate(getSessionLevel());
    }

    public float getEliteDamageDifficultyMultiplier()
    {
        return _galaxyCampaign.EasyModeMultipliers.EliteEnemyDamageMultiplier.Evaluate(getSessionLevel());
    }

    public float getHealthDifficultyMultiplier()
    {
        return _galaxyCampaign.EasyModeMultipliers.EnemyHealthMultiplier.Evaluate(getSessionLevel());
    }

    public float getEliteHealthDifficultyMultiplier()
    {
        return _galaxyCampaign.EasyModeMultipliers.EliteEnemyHealthMultiplier.Evaluate(getSessionLevel());
    }

    /// <summary>
    /// Combines the difficulty manager's curve at the 1-based mission number with the performance
    /// modifier stored in the profile's difficulty data.
    /// </summary>
    public float getDifficultyCurveMultiplier()
    {
        int currentLevel = getSessionLevel() + 1;
        return _difficultyManager.getDifficultyCurveValue(currentLevel) +
               Instance.GetDifficultyData().GetPerformanceDifficultyModifier(currentLevel);
    }

    public void setLowestHealthPercentage(float currentHealth)
    {
        _sessionData.lowestPlayerHealthPercentage = currentHealth;
    }

    public float getLowestHealthPercentage()
    {
        return _sessionData.lowestPlayerHealthPercentage;
    }

    public void SetPlayerHealthAtTheEndOfMission(float fianlHeakth)
    {
        finalPlayerHealthPercentage = fianlHeakth;
    }

    public float GetPlayerHealthPercentage()
    {
        return finalPlayerHealthPercentage;
    }

    public WeaponSpecs getActiveWeapon()
    {
        return ListConfig<WeaponSpecs, WeaponIds>.getSpecs(_playerData.activeWeapon);
    }

    public void setActiveWeapon(WeaponIds curActiveWeapon)
    {
        _playerData.activeWeapon = curActiveWeapon;
    }

    /// <summary>
    /// Ignores ENEMY_NONE and goblins entirely, since goblin XP comes through recordGoblinKill.
    /// Elite and boss kills still count for the session, the lifetime total and the per-enemy
    /// counters.
    /// </summary>
    public void recordKill(EnemyIds id, GameObject enemyObject)
    {
        // enemyObject is the game object containing "EnemyHandler" etc. components
        if (id != EnemyIds.ENEMY_NONE && id != EnemyIds.ENEMY_GOBLIN)
        {
            var enemyCachedComponent = enemyObject.GetComponent<EliteEnemyHandler>();
            var bossCachedComponent = enemyObject.GetComponent<BossEnemyHandler>();

            // Only count kill experience for normal and large enemies, not elite enemies
            if (!enemyCachedComponent && !bossCachedComponent)
            {
                // Adds the enemy's base XP plus the easy-mode bonus for this level, rounded to the
                // nearest int.
                _sessionData.enemyXpAmount += ListConfig<EnemySpecs, EnemyIds>.getSpecs(id).xp + Mathf.RoundToInt(Instance._galaxyCampaign.EasyModeMultipliers.EnemyExpMultiplier.Evaluate(Instance.getSessionLevel()));
            }

            _sessionData.enemyKillCount++;
            _playerData.totalKills++;
            increasePlayerLevelItemValue<EnemyIds>(_playerData.killCounts, id, 1);

            PioneerTrophies pioneerTrophies = instance.getTrophies();
            // Exact equality makes each trophy fire once, at the moment the session count reaches
            // 50, 150 or 200.
            if (_sessionData.enemyKillCount == 200)
            {
                TrophiesManager.SetTrophyProgressToCompleted(pioneerTrophies.SoManyKills);
            }
            if (_sessionData.enemyKillCount == 50)
            {
                TrophiesManager.SetTrophyProgressToCompleted(pioneerTrophies.KillEnemiesSingleMissionA);
            }
            if (_sessionData.enemyKillCount == 150)
            {
                TrophiesManager.SetTrophyProgressToCompleted(pioneerTrophies.KillEnemiesSingleMissionB);
            }
        }
    }

    public void recordGoblinKill(int exp = 0)
    {
        _sessionData.enemyXpAmount += exp;
    }

    public void setGoblinStatus(string status = "empty")
    {
        _sessionData.goblinStatus = status;
    }

    // Returns false if objective was completed before
    public bool recordObjectiveComplete(int exp, int optionalObjectiveIndex = -1)
    {
        // Mandatory objectives give XP only while the active level is not yet completed, so
        // replays earn none from them.
        if (optionalObjectiveIndex < 0 && !isLevelCompleted(_sessionData.activeLevel))
        {
            _sessionData.mandatoryObjectivesXpAmount += exp;
            return true;
        }

        // An optional objective gives XP only if its bit for this mission is not yet set.
        if (optionalObjectiveIndex >= 0 && !isOptionalObjectiveOnMissionCompleted(_sessionData.activeLevel, optionalObjectiveIndex))
        {
            _sessionData.optionalObjectivesXpAmount += exp;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only fills session buckets; the player's balance is not changed here. Coins are split by
    /// source, and sources other than the three listed are dropped.
    /// </summary>
    public void recordCollectible(GameCurrency currency, int amount, CoinsSources coinSource)
    {
        if (currency == GameCurrency.COINS)
        {
            if (coinSource == CoinsSources.SOURCE_MANDATORY_OBJECTIVE)
            {
                _sessionData.mandatoryObjectivesCoinsAmount += amount;
            }
            else if (coinSource == CoinsSources.SOURCE_BONUS_OBJECTIVE)
            {
                _sessionData.optionalObjectivesCoinsAmount += amount;
            }
            else if (coinSource == CoinsSources.SOURCE_ENEMY)
            {
                _sessionData.enemyCoinsAmount += amount;
            }
        }
        else if (currency == GameCurrency.GEMS)
        {
            _sessionData.collectedGemCount += amount;
        }
    }

    /// <summary>
    /// Starts the session clock used by getSessionLength and clears the session counters.
    /// </summary>
    public void sessionStarted()
    {
        _sessionData.startTimestamp = Time.time;

        _sessionData.clearCounts();

        string[] initialSkillArray = new string[4];
        for (int i = 0; i < 4; i++)
        {
            initialSkillArray[i] = EquipmentIds.NONE.ToString();
        }
        for (int i = 0; i < _playerData.equippedActiveSkills.Length; i++)
        {
            initialSkillArray[i] = _playerData.equippedActiveSkills[i].ToString();
        }
    }

    public Mission GetCurrentMission()
    {
        return _sessionData.mission;
    }

    public int GetLastCinematicSector()
    {
        // A stored value below 1 reads as sector 1.
        return Mathf.Max(_playerData.lastCinematicSector, 1);
    }

    public void SetLastCinematicSector(int sectorIndex)
    {
        _playerData.lastCinematicSector = sectorIndex;
    }

    public void levelCompleted()
    {
        // Marks success so the menu can read it through getReturningFromLevelState, and requests a
        // save.
        _sessionData.levelReturnState = LevelEndState.STATE_SUCCESS;

        savePlayerData();
    }

    /// <summary>
    /// Marks levels 0 to count - 1 in order, so the record ends at count - 1 unless it was already
    /// higher.
    /// </summary>
    public void setCompletedLevels(int count)
    {
        for (int i = 0; i < count; i++)
        {
            setLevelAsCompleted(i);
        }
        savePlayerData();
    }

    /// <summary>
    /// Besides the session fields, empties the object pools of enemies, weapons, pooled objects and
    /// equipment, so nothing from the previous level is reused.
    /// </summary>
    public void clearSessionData()
    {
        CompletedCurrentLevelFirstTime = false;
        _sessionData.reset();
        ListConfig<EnemySpecs, EnemyIds>.clearPools();
        ListConfig<WeaponSpecs, WeaponIds>.clearPools();
        ListConfig<PoolSpecs, PoolIds>.clearPools();
        ListConfig<EquipmentSpecs, EquipmentIds>.clearPools();
    }

    /// <summary>
    /// Returns the slot holding the skill, or -1 when it is not equipped.
    /// </summary>
    public int isSkillActive(EquipmentIds id)
    {
        for (int i = 0; i < _playerData.equippedActiveSkills.Length; i++)
        {
            if (_playerData.equippedActiveSkills[i] == id)
            {
                return i;
            }
        }
        return -1;
    }

    public bool isLevelCompleted(int levelIndex)
    {
        // Completion is a single high-water mark, so index 3 counts as completed once any higher
        // index has been.
        return _playerData.highestCompletedLevelIndex >= levelIndex;
    }

    public bool isLevelAvailable(int levelIndex)
    {
        int playerMission = _galaxyCampaign.GetPlayerCurrentMissionNumber();
        // Mission numbers start at 1: with the player on mission 5, indices 0 to 4 are available.
        int unlockedMissionIndex = playerMission - 1; // missionNumber - 1 == missionIndex
        return levelIndex <= unlockedMissionIndex;
    }

    /// <summary>
    /// Raises the completion record only when the index is new, which also sets
    /// CompletedCurrentLevelFirstTime. It pads the objective list so the mission has an entry, and
    /// on a new record sets planet-reach trophy progress to the mission number after the one just
    /// completed.
    /// </summary>
    public void setLevelAsCompleted(int levelIndex)
    {
        CompletedCurrentLevelFirstTime = false;

        if (levelIndex > getHighestCompletedLevel())
        {
            _playerData.highestCompletedLevelIndex = levelIndex;
            CompletedCurrentLevelFirstTime = true;
        }

        // Adding objective data if neccessary
        while (levelIndex >= _playerData.completedObjectives.Count)
        {
            _playerData.completedObjectives.Add(0);
        }

        //send trophy for planets
        if(CompletedCurrentLevelFirstTime)
        {
            TrophiesManager.SetListTrophyProgress(Instance.getTrophies().ReachPlanetTrophies, levelIndex + 2);
        }
    }

    public bool isOptionalObjectiveOnMissionCompleted(int missionIndex, int objectiveIndex)
    {
        if (_playerData.completedObjectives.Count <= missionIndex)
        {
            return false;
        }

        // Each mission uses one byte: optional objective n is bit n. An entry of 0b00000101 means
        // objectives 0 and 2 are done.
        return (_playerData.completedObjectives[missionIndex] & (1 << objectiveIndex)) == (1 << objectiveIndex);
    }

    /// <summary>
    /// Pads the list with zero bytes so missionIndex is valid, then sets the objective's bit.
    /// </summary>
    public void setOptionalObjectiveOnMissionAsCompleted(int missionIndex, int objectiveIndex)
    {
        // Adding objective data if neccessary
        while (missionIndex >= _playerData.completedObjectives.Count)
        {
            _playerData.completedObjectives.Add(0);
        }

        _playerData.completedObjectives[missionIndex] |= (byte)(1 << objectiveIndex);
    }

    public void setCrystalsCollected(int levelIndex, int crystalsId)
    {
        // Crystals use the same byte from the top bit down, so crystalsId 0 is bit 7. The entry
        // must already exist, which setLevelAsCompleted or the objective setter ensures.
        _playerData.completedObjectives[levelIndex] |= (byte)(1 << (7 - crystalsId));
    }

    public bool isCrystalsCollected(int levelIndex, int crystalsId)
    {
        if (levelIndex >= _playerData.completedObjectives.Count)
        {
            return false;
        }
        return (_playerData.completedObjectives[levelIndex] & (byte)(1 << (7 - crystalsId))) > 0;
    }

    /// <summary>
    /// Null means the back button is not handled here; an empty action means it is handled by doing
    /// nothing.
    /// </summary>
    private Action _androidBackButtonAction;

    public void setAndroidBackButtonAction(Action action)
    {
        _androidBackButtonAction = action;
    }

    public void disableAndroidBackButton()
    {
        setAndroidBackButtonAction(() => { });
    }

    public Action getAndroidBackButton()
    {
        return _androidBackButtonAction;
    }

    /// <summary>
    /// Returns true when an action ran, including the empty one from disableAndroidBackButton, so
    /// callers know the press was consumed.
    /// </summary>
    public bool executeAndroidBackButtonAction()
    {
        if (_androidBackButtonAction != null)
        {
            _androidBackButtonAction();
            return true;
        }
        return false;
    }

    public void exitToMenu()
    {
        // Marks the session as cancelled so the menu can tell a quit from a win or a loss.
        _sessionData.levelReturnState = LevelEndState.STATE_CANCELLED;
        TransitionManager.Instance.transitionTo("MainMenu");
    }

    //---------------
    void OnValidate()
    {
        // generated difficulty example examples.
        int[] sampleLevels = new int[] { 1, 2, 3, 5, 7, 10, 15, 20 };
        // Rebuilds the preview in the editor whenever an inspector value changes. Sample levels
        // are shifted to 0-based indices before sampling, and a missing curve shows 0.
        _examples = new DifficultyExample[sampleLevels.Length];
        for (int i = 0; i < sampleLevels.Length; i++)
        {
            DifficultyExample newExample = new DifficultyExample();
            int level = sampleLevels[i] - 1;
            newExample.level = "LEVEL" + sampleLevels[i];
            newExample.enemiesLimit = enemiesLimitCurve != null ? (int)enemiesLimitCurve.Evaluate(level) : 0;
            newExample.smallEnemiesPerWave = smallEnemiesPerWaveCurve != null ? (int)smallEnemiesPerWaveCurve.Evaluate(level) : 0;
            newExample.largeEnemiesPerWave = largeEnemiesPerWaveCurve != null ? (int)largeEnemiesPerWaveCurve.Evaluate(level) : 0;
            newExample.smallEnemiesPerGroup = smallEnemiesPerGroupCurve != null ? (int)smallEnemiesPerGroupCurve.Evaluate(level) : 0;
            newExample.waveInterval = waveIntervalCurve != null ? waveIntervalCurve.Evaluate(level) : 0;
            newExample.spawnerPauseDuration = spawnerPauseDurationCurve != null ? spawnerPauseDurationCurve.Evaluate(level) : 0;
            _examples[i] = newExample;
        }
    }

    // player names override for double enemy spawn
    public List<string> getPlayerNames()
    {
        return _namesFetcher.getList();
    }

    /// <summary>
    /// Clears the stack, then makes the given window its only entry.
    /// </summary>
    public void setRootWindowOnStack(GameObject go)
    {
        while (currentWindowStack.Count > 0)
        {
            currentWindowStack.Pop();
        }
        currentWindowStack.Push(go);
    }

    public void pushWindowOnStack(GameObject go)
    {
        currentWindowStack.Push(go);
    }

    /// <summary>
    /// Pop and Peek throw on an empty stack, so calls must stay paired with pushes.
    /// </summary>
    public void popLastWindowFromStack()
    {
        currentWindowStack.Pop();
    }

    public string getCurrentScreenName()
    {
        // GameObject.ToString returns the name followed by the type in brackets, such as "Shop
        // (UnityEngine.GameObject)".
        return currentWindowStack.Peek().ToString();
    }

    /// <summary>
    /// Finds the top bar by name if none is cached and passes on the upgraded XP value; nothing
    /// happens when no "TopBar" object exists.
    /// </summary>
    public void setTopBarUpgradedXp(int upgradedXpValue)
    {
        if (_topBar == null)
        {
            var topBarObj = GameObject.Find("TopBar");
            if (topBarObj != null)
            {
                _topBar = topBarObj.GetComponent<TopBarHandler>();
            }
        }
        if (_topBar)
        {
            _topBar.setUpgradedXpValue(upgradedXpValue);
        }
    }

    /// <summary>
    /// Uses the same lazy lookup as setTopBarUpgradedXp, then tells the bar to revert to its state
    /// before the upgrade.
    /// </summary>
    public void setTopBarAfterClosedUpgrade()
    {
        if (_topBar == null)
        {
            var topBarObj = GameObject.Find("TopBar");
            if (topBarObj != null)
            {
                _topBar = topBarObj.GetComponent<TopBarHandler>();
            }
        }
        if (_topBar)
        {
            _topBar.RevertToPreviousAfterUpgradeClose();
        }
    }

    public bool allowedNotifications
    {
        get
        {
            return _playerData.allowedNotifications;
        }
        set
        {
            _playerData.allowedNotifications = value;
        }
    }

    public DifficultyData GetDifficultyData()
    {
        return _playerData.difficultyData;
    }

    public DifficultyManager GetDifficultyManager()
    {
        return _difficultyManager;
    }

    public int getSessionCount()
    {
        return _playerData.sessionCount;
    }

    /// <summary>
    /// Ids and prices are parallel lists, so a duplicate id is skipped in both; a save is requested
    /// either way.
    /// </summary>
    public void AddVerifiedPurchase(string purchaseId, float purchaseDollarsPrice)
    {
        if (!_playerData.verifiedPurchasesIds.Contains(purchaseId))
        {
            _playerData.verifiedPurchasesIds.Add(purchaseId);
            _playerData.verifiedPurchasesDollarPrices.Add(purchaseDollarsPrice);
        }
        savePlayerData();
    }

    public List<string> GetVerifiedPurchasesIds()
    {
        return _playerData.verifiedPurchasesIds;
    }

    /// <summary>
    /// Creates the list for profiles that lack it. Duplicates are allowed here, unlike verified
    /// purchases.
    /// </summary>
    public void AddRestoredPurchase(string restoredId)
    {
        if (_playerData.restoredPurchasesIds == null)
        {
            _playerData.restoredPurchasesIds = new List<string>();
        }
        _playerData.restoredPurchasesIds.Add(restoredId);
        savePlayerData();
    }

    public void TurnOffNewOfferForRestore()
    {
        _playerData.shouldResotreGenerateNewOffer = false;
        savePlayerData();
    }

    public bool ShouldMakeNewOfferForRestore()
    {
        return _playerData.shouldResotreGenerateNewOffer;
    }

    public void TurnOnNewOfferForRestore()
    {
        _playerData.shouldResotreGenerateNewOffer = true;
        savePlayerData();
    }

    public List<string> GetRestoredPurchasesIds()
    {
        if (_playerData.restoredPurchasesIds == null)
        {
            _playerData.restoredPurchasesIds = new List<string>();
        }
        return _playerData.restoredPurchasesIds;
    }

    /// <summary>
    /// Any verified purchase makes the player a paying user.
    /// </summary>
    public bool IsPayingUser()
    {
        return _playerData.verifiedPurchasesIds.Count > 0;
    }

    public List<float> GetVerifiedPurchasesDollarsPrices()
    {
        return _playerData.verifiedPurchasesDollarPrices;
    }

    public List<string> GetSeenOfferPopups()
    {
        return _playerData.seenOfferPopups;
    }

    /// <summary>
    /// Adds the popup id unless it is already listed.
    /// </summary>
    public void AddSeenOfferPopup(string offerPopupIdSuffix)
    {
        if (!_playerData.seenOfferPopups.Contains(offerPopupIdSuffix))
        {
            _playerData.seenOfferPopups.Add(offerPopupIdSuffix);
        }
    }

    public List<string> GetSeenSpecialOfferIds()
    {
        return _playerData.seenSpecialOfferIds;
    }

    public void AddSeenSpecialOfferId(string specialOfferIdSuffix)
    {
        if (!_playerData.seenSpecialOfferIds.Contains(specialOfferIdSuffix))
        {
            _playerData.seenSpecialOfferIds.Add(specialOfferIdSuffix);
        }
    }

    public int DisplayedSpecialOffer_AveragePurchaseCostCents
    {
        get
        {
            return _playerData.DisplayedSpecialOffer_AveragePurchaseCostCents;
        }
    }

    public int DisplayedSpecialOffer_RandomOffer
    {
        get
        {
            return _playerData.DisplaySpecialOffer_RandomOffer;
        }
    }

    /// <summary>
    /// Stores both values of the shown special offer together and requests a save.
    /// </summary>
    public void SaveDisplayedSpecialOffer(int averagePurchaseCostCents, int randomOffer)
    {
        _playerData.DisplayedSpecialOffer_AveragePurchaseCostCents = averagePurchaseCostCents;
        _playerData.DisplaySpecialOffer_RandomOffer = randomOffer;
        savePlayerData();
    }

    /// <summary>
    /// The offer and popup properties below read and write the profile directly and request no
    /// save.
    /// </summary>
    public bool SawWelcomeOfferPopup1
    {
        get
        {
            return _playerData.SawWelcomeOfferPopup1;
        }
        set
        {
            _playerData.SawWelcomeOfferPopup1 = value;
        }
    }

    public bool SawWelcomeOfferPopup3
    {
        get
        {
            return _playerData.SawWelcomeOfferPopup3;
        }
        set
        {
            _playerData.SawWelcomeOfferPopup3 = value;
        }
    }

    public bool BaseBuildingUpgradeOffer1IsAvailable
    {
        get
        {
            return _playerData.BaseBuildingUpgradeOffer1IsAvailable;
        }
        set
        {
            _playerData.BaseBuildingUpgradeOffer1IsAvailable = value;
        }
    }

    public bool SawBaseBuildingUpgradeOffer1
    {
        get
        {
            return _playerData.SawBaseBuildingUpgradeOffer1;
        }
        set
        {
            _playerData.SawBaseBuildingUpgradeOffer1 = value;
        }
    }

    public bool SawRateUsPopup
    {
        get
        {
            return _playerData.SawRateUsPopup;
        }
        set
        {
            _playerData.SawRateUsPopup = value;
        }
    }

    public long SpecialOfferTimestamp
    {
        get
        {
            return _playerData.specialOfferTimestamp;
        }
        set
        {
            _playerData.specialOfferTimestamp = value;
        }
    }

    public long SpecialOfferNotificationTimestamp
    {
        get
        {
            return _playerData.specialOfferNotificationTimestamp;
        }
        set
        {
            _playerData.specialOfferNotificationTimestamp = value;
        }
    }

    public long CustomOfferTimestamp
    {
        get
        {
            return _playerData.customOfferTimestamp;
        }
        set
        {
            _playerData.customOfferTimestamp = value;
        }
    }

    public long AchievementOfferTimestamp
    {
        get
        {
            return _playerData.achievementOfferTimestamp;
        }
        set
        {
            _playerData.achievementOfferTimestamp = value;
        }
    }

    public List<string> AchievementOffersToShow
    {
        get
        {
            return _playerData.achievementOffersToShow;
        }
        set
        {
            _playerData.achievementOffersToShow = value;
        }
    }

    public string CurrentlyDisplayedAchievementOffer
    {
        get
        {
            return _playerData.currentlyDisplayedAchievementOffer;
        }
        set
        {
            _playerData.currentlyDisplayedAchievementOffer = value;
        }
    }

    /// <summary>
    /// Queues an achievement offer unless it was already seen as a popup, is already queued or is
    /// on screen now.
    /// </summary>
    public void RegisterAchievementForOffer(string achievementName)
    {
        if (!_playerData.seenOfferPopups.Contains(achievementName)
            && !AchievementOffersToShow.Contains(achievementName)
            && !achievementName.Equals(CurrentlyDisplayedAchievementOffer))
        {
            AchievementOffersToShow.Add(achievementName);
        }
    }

    public int DisplayedCustomOfferIndex
    {
        get
        {
            return _playerData.displayedCustomOfferIndex;
        }
        set
        {
            _playerData.displayedCustomOfferIndex = value;
        }
    }

    public List<string> CurrentOfferItems
    {
        get
        {
            return _playerData.currentOfferItems;
        }
        set
        {
            _playerData.currentOfferItems = value;
        }
    }

    public string SavedCardsBundleOfferIdSuffix
    {
        get
        {
            return _playerData.savedCardsBundleOfferIdSuffix;
        }
        set
        {
            _playerData.savedCardsBundleOfferIdSuffix = value;
        }
    }

    public string SavedCardsBundleOfferName
    {
        get
        {
            return _playerData.savedCardsBundleOfferName;
        }
        set
        {
            _playerData.savedCardsBundleOfferName = value;
        }
    }

    public List<string> SavedCardsBundleOfferCards
    {
        get
        {
            return _playerData.savedCardsBundleOfferCards;
        }
        set
        {
            _playerData.savedCardsBundleOfferCards = value;
        }
    }

    public string LastDisplayedCardsBundleOffer
    {
        get
        {
            return _playerData.lastDisplayedCardsBundleOffer;
        }
        set
        {
            _playerData.lastDisplayedCardsBundleOffer = value;
        }
    }

    public string CurrentOfferName
    {
        get
        {
            return _playerData.currentOfferName;
        }
        set
        {
            _playerData.currentOfferName = value;
        }
    }

    public string SpecialOfferName
    {
        get
        {
            return _playerData.lastSpecialOfferName;
        }
        set
        {
            _playerData.lastSpecialOfferName = value;
        }
    }

    public string SpecialOfferIdSuffix
    {
        get
        {
            return _playerData.lastSpecialOfferIdSuffix;
        }
        set
        {
            _playerData.lastSpecialOfferIdSuffix = value;
        }
    }

    public List<string> SpecialOfferItems
    {
        get
        {
            return _playerData.lastSpecialOfferItems;
        }
        set
        {
            _playerData.lastSpecialOfferItems = value;
        }
    }

    #region CheatersTracking
    /// <summary>
    /// The flag is kept as an ObscuredBool from the anti-cheat library, which keeps it scrambled in
    /// memory.
    /// </summary>
    public ObscuredBool GetInfoAboutIsCheatingPlayer()
    {
        return _playerData.isPlayerCheat;
    }

    public void SetInfoAboutIsCheatingPlayer(bool isCheater)
    {
        _playerData.isPlayerCheat = isCheater;
    }
    #endregion

    #region OffersSkillsTracking
    public List<string> GetBoughtSkillsIds()
    {
        return _playerData.boughtSkillsIds;
    }

    public List<string> GetBoughtBefourUnlockSkillsIds()
    {
        return _playerData.boughtBefourUnlockSkillsIds;
    }

    /// <summary>
    /// Skill ids are stored once each, however often they are added.
    /// </summary>
    public void AddBoughtSkillId(string skillId)
    {
        if (!_playerData.boughtSkillsIds.Contains(skillId))
        {
            _playerData.boughtSkillsIds.Add(skillId);
        }
    }

    public void AddBoughtBefourUnlockSkillId(string skillId)
    {
        if (!_playerData.boughtBefourUnlockSkillsIds.Contains(skillId))
        {
            _playerData.boughtBefourUnlockSkillsIds.Add(skillId);
        }
    }
    #endregion

    public string GetPlayerFaceBookID()
    {
        return _playerData.playerFaceBookID;
    }

    /// <summary>
    /// Requests a save so the id survives a restart.
    /// </summary>
    public void SetPlayerFaceBookID(string newFaceBookID)
    {
        _playerData.playerFaceBookID = newFaceBookID;
        savePlayerData();
    }

    /// <summary>
    /// The failure counter lives in the session only, and reset calls outside this class control
    /// its lifetime.
    /// </summary>
    public int GetFailureCountInCurrentMission()
    {
        return _sessionData.failureCountInCurrentMission;
    }

    public void IncrementFailureCountInCurrentMission()
    {
        _sessionData.failureCountInCurrentMission++;
    }

    public void ResetFailureCountInCurrentMission()
    {
        _sessionData.failureCountInCurrentMission = 0;
    }

    public bool getBaseUnlockedNotificationSeen()
    {
        return _playerData.baseUnlockedNotificationSeen;
    }

    public void setBaseUnlockedNotificationSeen(bool seen)
    {
        _playerData.baseUnlockedNotificationSeen = seen;
    }

    public void SetOptionsPanelVisited()
    {
        _sessionData.optionsPanelVisited = true;
    }

    public bool IsOptionsPanelVisited()
    {
        return _sessionData.optionsPanelVisited;
    }

    /// <summary>
    /// The purchase statistics below are plain profile fields and request no save.
    /// </summary>
    public int getTotalNumberOfPurchasedIAPS()
    {
        return _playerData.totalNumberOfPurchasedIAPS;
    }

    public void increaseTotalNumberOfPurchasedIAPS()
    {
        _playerData.totalNumberOfPurchasedIAPS++;
    }

    public long getLastIAPTimestamp()
    {
        return _playerData.lastIAPTimestamp;
    }

    public void setLastIAPTimestamp(long timestamp)
    {
        _playerData.lastIAPTimestamp = timestamp;
    }

    public float getTotalUSDSpent()
    {
        return _playerData.totalUSDSpent;
    }

    public void setTotalUSDSpent(float totalUSDSpent)
    {
        _playerData.totalUSDSpent = totalUSDSpent;
    }

    /// <summary>
    /// Stores three star bits per mission, two missions per byte: index is missionIndex / 2 and odd
    /// missions use bits 3 to 5. Mission 5, star 1 sets bit 4 of byte 2. Only a newly set bit
    /// raises the star count and trophy progress. The all-stars chapter trophy is rechecked every
    /// time.
    /// </summary>
    public void setMissionStar(int missionIndex, int starIndex)
    {
        // Adding objective data if neccessary
        GalaxyCampaign campaign = Instance.getCampaign();

        bool bossFight = campaign.IsBossFight(missionIndex + 1);
        int index = missionIndex >> 1;
        if(index >= _playerData.collectedStars.Count)
        {
            for(int i = _playerData.collectedStars.Count; i <= index; ++i)
            {
                _playerData.collectedStars.Add(0);
            }
        }
        int curStars = _playerData.collectedStars[index];

        int shift = starIndex + ((missionIndex & 1) * 3);
        _playerData.collectedStars[index] |= (byte)(1 << shift);
        if (_playerData.collectedStars[index] != curStars)
        {
            _playerData.starsCount++;
            TrophiesManager.AddListTrophyProgress(Instance.getTrophies().IsBossFightTropies, 1,
                new Dictionary<string, string>() { { "ITEM", "STARS" }, {"ISBOSSFIGHT", bossFight.ToString().ToUpper() }});
            TrophiesManager.AddListTrophyProgress(Instance.getTrophies().CollectSomethingTrophies, 1,
                new Dictionary<string, string>() { { "ITEM", "STARS" } });
        }

        UpdateGetAllStarsInChaptersTrophies();
    }

    /// <summary>
    /// Decodes the layout written by setMissionStar; missions past the stored list have no stars.
    /// </summary>
    public bool isMissionStarObtained(int missionIndex, int starIndex)
    {
        int index = missionIndex >> 1;
        if (index >= _playerData.collectedStars.Count)
        {
            return false;
        }
        int shift = starIndex + ((missionIndex & 1) * 3);
        return (_playerData.collectedStars[index] & (byte)(1 << shift)) > 0;
    }

    public void UpdateGetAllStarsInChaptersTrophies()
    {
        int trophyAmount = Instance.getHighestNumberOfChapterWithAllMisionsHavingThreeStars();
        if (trophyAmount > 0)
        {
            TrophiesManager.SetListTrophyProgress(Instance.getTrophies().AllStarsInChapterTrophies, trophyAmount);
        }
    }

    /// <summary>
    /// Counts every star earned on boss missions up to the highest completed one.
    /// </summary>
    public int getNumberOfStarsFromBossFights()
    {
        int highestMission = Instance.getHighestCompletedLevel();
        int starsAmount = 0;
        for (int i = 0; i <= highestMission; i++)
        {
            bool bossfight = isBossLevel(i);
            for (int j = 0; j < 3; j++)
            {
                if (bossfight && isMissionStarObtained(i, j))
                {
                    starsAmount++;
                }
            }
        }
        return starsAmount;
    }

    /// <summary>
    /// Counts completed missions with all three stars.
    /// </summary>
    public int getNumberOfMissionsWithThreeStars()
    {
        int highestMission = Instance.getHighestCompletedLevel();
        int starsAmount = 0;
        for (int i = 0; i <= highestMission; i++)
        {
            if(isMissionStarObtained(i, 0) && isMissionStarObtained(i, 1) && isMissionStarObtained(i, 2))
            {
                starsAmount++;
            }
        }
        return starsAmount;
    }

    public int getNumberOfBossMissionsWithThreeStars()
    {
        int highestMission = Instance.getHighestCompletedLevel();
        int missionsAmount = 0;
        for (int i = 0; i <= highestMission; i++)
        {
            if (isMissionStarObtained(i, 0) && isMissionStarObtained(i, 1) && isMissionStarObtained(i, 2) 
                && isBossLevel(i))
            {
                missionsAmount++;
            }
        }
        return missionsAmount;
    }

    /// <summary>
    /// Walks completed missions in order and returns the highest chapter whose missions all have
    /// three stars, stopping at the first mission missing one. A chapter counts when its last
    /// mission is reached: the mission one before the next chapter's first planet. If chapter 2
    /// starts at mission 6, chapter 1 counts at mission 5.
    /// </summary>
    public int getHighestNumberOfChapterWithAllMisionsHavingThreeStars()
    {
        GalaxyCampaign campaign = Instance.getCampaign();

        int foundChapterNumber = 0;
        int nextBossMissionNumber = 0;
        for (int i = 0; i <= Instance.getHighestCompletedLevel(); i++)
        {
            int currentChapterNumber = campaign.GetMissionChapterNumber(i + 1);
            int currentSectorIndex = campaign.GetChapterFirstPlanetNumber(currentChapterNumber + 1) - 1;
            if (!isMissionStarObtained(i, 0) || !isMissionStarObtained(i, 1) || !isMissionStarObtained(i, 2))
            {
                return foundChapterNumber;
            }

            if(currentChapterNumber != foundChapterNumber && currentSectorIndex == (i + 1))
            {
                foundChapterNumber = currentChapterNumber;
            }
        }

        return foundChapterNumber;
    }

    public int getCurrentChapterNumber()
    {
        // Chapter of the session's mission, using the 1-based mission number.
        return _galaxyCampaign.GetMissionChapterNumber(getSessionLevel() + 1);
    }

    public int getStarsCount()
    {
        return _playerData.starsCount;
    }

    public int GetLastValidSWIMAccountID()
    {
        return _playerData.lastSWIMValidAccountId;
    }

    /// <summary>
    /// Ids of 0 or below are ignored, keeping the last valid id.
    /// </summary>
    public void SetLastSWIMAccountID(int accountId)
    {
        if (accountId > 0)
        {
            _playerData.lastSWIMValidAccountId = accountId;
            CrashlyticsHelper.SetKeyValue("SWIM_Account_ID", accountId);
        }
    }

    /// <summary>
    /// The skip-animation and previous-level flags live in the session; clearing the session resets
    /// them.
    /// </summary>
    public bool ShouldSkipAfterAnimation()
    {
        return _sessionData.shouldSkipAfterAnimation;
    }

    public void SetShouldSkipAfterAnimation(bool should)
    {
        _sessionData.shouldSkipAfterAnimation = should;
    }

    public bool shouldShowCutscene()
    {
        return _shouldShowCutscenes;
    }

    public void enableCutscenes(bool enabled)
    {
        _shouldShowCutscenes = enabled;
    }

    public void setIsPlayingPreviousCompletedLevel(bool state)
    {
        _sessionData.isPlayingPreviousCompletedLevel = state;
    }

    public bool isPlayingPreviousCompletedLevel()
    {
        return _sessionData.isPlayingPreviousCompletedLevel;
    }

    /// <summary>
    /// On first call, reads a comma-separated list of 1-based mission numbers from remote config
    /// and keeps it as 0-based indices. Entries that do not parse are skipped, so "3, 7,x" gives
    /// {2, 6}. Later changes to the remote value are not picked up.
    /// </summary>
    public bool isMultiplayerMission(int level)
    {
        if (_multiplayerMissions == null)
        {
            _multiplayerMissions = new List<int>();
            string missionsString = SWRVE.GetResourceAttribute<string>("Gameplay", "MultiplayerMissions", string.Empty);
            string[] missions = missionsString.Split(new[] { ',' });
            int mission = 0;
            for (int i = 0; i < missions.Length; i++)
            {
                if (int.TryParse(missions[i].Trim(), out mission))
                {
                    _multiplayerMissions.Add(mission - 1);
                }
            }
        }

        if (_multiplayerMissions.FindIndex((t) =>
        {
            return t == level;
        }) >= 0)
        {
            return true;
        }
        return false;
    }

    public bool isMultiplayerSession()
    {
        // A session counts as multiplayer when at least one player ghost was added.
        return getSessionGhostCount() > 0;
    }

    /// <summary>
    /// Asks for an update when the remote Android version string is higher than the running one;
    /// the "0.0.0" default never triggers it.
    /// </summary>
    public bool shouldGameAskForUpdate()
    {
        long thisVersion = Utils.VersionStringToLong(Application.version);
        long storeVersion = Utils.VersionStringToLong(SWRVE.GetResourceAttribute("Lifecycle", "CurrentGameVersionAndroid", "0.0.0"));
        if (storeVersion > thisVersion)
        {
            return true;
        }
        return false;
    }

    public void SetPlayerLanguage(string language)
    {
        _playerData.language = language;
        savePlayerData();
    }

    public string GetPlayerLanguage()
    {
        return _playerData.language;
    }

    public int GetGuarantedCompletedSectorHint()
    {
        return _playerData.guarantedCompletedSectorHint;
    }

    public void SetGuarantedCompletedSectorHint(int sector)
    {
        _playerData.guarantedCompletedSectorHint = sector;
    }

    /// <summary>
    /// Handler for the "dumpProfile" console command. It writes the current profile as XML and
    /// appends its stored Base64 form to a text file. When a cached profile string exists, it
    /// decodes it with the same steps as loadPlayerData and writes it out as XML too. All files go
    /// to persistentDataPath.
    /// </summary>
    private void dumpProfileToXML(string args)
    {
        // SAVE PROFILE IN XML FORMAT
        FileStream xmlFile = File.Create(Application.persistentDataPath + "/current_profile.xml");
        DataContractSerializer xmlProfile = new DataContractSerializer(typeof(PlayerData));
        xmlProfile.WriteObject(xmlFile, _playerData);
        xmlFile.Close();

        // SAVE PROFILE IN BASE-64
        byte[] startProfile = _playerData.convertToJsonBytes();
        byte[] outputProfile;
        int profileLength = LZPacker.Encode(startProfile, startProfile.Length, out outputProfile);
        encryptData(outputProfile);
        string profileBase64 = Convert.ToBase64String(outputProfile.Take(profileLength).ToArray());

        // The writer opens in append mode, so repeated dumps pile up in the same text file.
        StreamWriter base64File = new StreamWriter(Application.persistentDataPath + "/current_profile-base64.txt", true);
        base64File.Write(profileBase64);
        base64File.Close();

        // SAVE CACHED PROFILE IN XML FORMAT
        if (_profileStringCache != null && _profileStringCache != string.Empty)
        {
            outputProfile = Convert.FromBase64String(_profileStringCache);
            decryptData(outputProfile);
            byte[] unpackedData;
            int unpackedLength = LZPacker.Decode(outputProfile, outputProfile.Length, out unpackedData);
            MemoryStream ms = new MemoryStream();

            ms.Write(unpackedData, 0, unpackedLength);
            xmlProfile = new DataContractSerializer(typeof(PlayerData));
            ms.Seek(0, SeekOrigin.Begin);
            PlayerData cachedProfile = (PlayerData)xmlProfile.ReadObject(ms);
            xmlFile = File.Create(Application.persistentDataPath + "/cached_profile.xml");

            xmlProfile = new DataContractSerializer(typeof(PlayerData));
            xmlProfile.WriteObject(xmlFile, cachedProfile);
            xmlFile.Close();
        }
    }

    /// <summary>
    /// Used for new profiles only; the remote value defaults to hidden.
    /// </summary>
    private void LoadPlayerBloodDefaultVisibility()
    {
        _playerData.PlayerBloodVisible = SWRVE.GetResourceAttribute<bool>("Player", "PlayerBloodDefaultVisibility", false);
    }

    public bool swrvePopupsDisabled
    {
        get
        {
            return _playerData.swrvePopupsDisabled;
        }
        set
        {
            _playerData.swrvePopupsDisabled = value;
        }
    }

    public static string GetStoreGameURL()
    {
        return StoreGameURL;
    }

    public bool GetInfoAboutIsAdsCheater()
    {
        return _playerData.IsAdsCheater;
    }

    public void SetInfoAboutIsAdsCheater(bool isCheater)
    {
        _playerData.IsAdsCheater = isCheater;
    }

    public bool GetInfoAboutIsBuildCheater()
    {
        return _playerData.IsBuildCheater;
    }

    public void SetInfoAboutIsBuildCheater(bool isCheater)
    {
        _playerData.IsBuildCheater = isCheater;
    }

    /// <summary>
    /// Stamps the time of the newest arrival, which hasNewTournamentMessageArrived compares with
    /// the last tournament end.
    /// </summary>
    public void AddTournamentEndMessage(TournamentMessage teMessage)
    {
        _playerData.TournamentEndMessages.Add(teMessage);
        _playerData.TournamentEndMessageTimestamp = Utils.getSystemTimestamp();
    }

    public bool hasNewTournamentMessageArrived()
    {
        return _playerData.TournamentEndMessageTimestamp >= _playerData.lastTournamentEndTimestamp;
    }

    public List<TournamentMessage> GetTournamentEndMessages()
    {
        // Returns a copy, so callers can change the list without touching the saved messages.
        return _playerData.TournamentEndMessages.ToList();
    }

    public void RemoveTournamentMessages(int tournamentId)
    {
        // Removes every stored message from the given tournament.
        _playerData.TournamentEndMessages.RemoveAll(x => x.tid == tournamentId);
    }

    public void RemoveTournaentAllMessages()
    {
        _playerData.TournamentEndMessages = new List<TournamentMessage>();
    }

	/// <summary>
	/// Runs after all Update calls, so every change made during the frame is in the single write.
	/// </summary>
	void LateUpdate()
	{
		if (_savePlayerDataOnEndOfFrame)
		{
			finalSavePlayerData();
		}
	}
    #region trophies management
    /// <summary>
    /// Creates the saved entry on first use, then overwrites the progress value.
    /// </summary>
    public void SetTrophyProgress(Trophy trophy, int valueProgressAmount)
    {
        if (!_playerData.TrophiesData.ContainsKey(trophy.Id))
        {
            _playerData.TrophiesData.Add(trophy.Id, new SavedTrophyData());
        }
        _playerData.TrophiesData[trophy.Id].Progress = valueProgressAmount;
    }

    /// <summary>
    /// Does nothing for ids with no saved data; otherwise zeroes progress and clears the
    /// ready-to-claim flag.
    /// </summary>
    public void ResetTrophyProgress(string trophyID)
    {
        if (!_playerData.TrophiesData.ContainsKey(trophyID))
        {
            return;
        }
        _playerData.TrophiesData[trophyID].Progress = 0;
        _playerData.TrophiesData[trophyID].ReadyToClaim = false; 
    }

    /// <summary>
    /// Trophies with no saved entry read as 0.
    /// </summary>
    public int GetTrophyProgress(Trophy trophy)
    {
        if (_playerData.TrophiesData.ContainsKey(trophy.Id))
        {
            return _playerData.TrophiesData[trophy.Id].Progress;
        }
        return 0;
    }

    public Dictionary<string, SavedTrophyData> GetTrophiesData()
    {
        return _playerData.TrophiesData;
    }

    public long GetLastTrophiesRedisRequestTimestamp()
    {
        return _playerData.LastTrophiesRedisRequestTimestamp;
    }

    public void SetLastTrophiesRedisRequestTimestamp(long value)
    {
        _playerData.LastTrophiesRedisRequestTimestamp = value;
    }

    public List<string> GetTrophiesNotificationsQueue()
    {
        return _playerData.TrophiesNotificationsQueue;
    }

    public int GetBoughtCardsCount()
    {
        return _playerData.BoughtCardsCount;
    }

    public void SetBoughtCardsCount(int boughtCardsCount)
    {
        _playerData.BoughtCardsCount = boughtCardsCount;
    }

    public void AddBoughtCardsCount(int boughtCardsCount)
    {
        _playerData.BoughtCardsCount += boughtCardsCount;
    }

    public void SetTrophyOfferShownAmount(int value)
    {
        _playerData.TrophyOfferShownAmount = value;
    }

    public int GetTrophyOfferShownAmount()
    {
        return _playerData.TrophyOfferShownAmount;
    }

    public void SetTrophy2OfferShownAmount(int value)
    {
        _playerData.TrophyOffer2ShownAmount = value;
    }

    public int GetTrophy2OfferShownAmount()
    {
        return _playerData.TrophyOffer2ShownAmount;
    }
    #endregion
    public int GetLiveEventsOfferCounter()
    {
        return _playerData.LiveEventsOfferCounter;
    }

    public void SetLiveEventsOfferCounter(int amount)
    {
        _playerData.LiveEventsOfferCounter = amount;
    }

    public int GetMenuEntrancesCounterOffer1()
    {
        return _playerData.MenuEntrancesCounterOffer1;
    }

    public void SetMenuEntrancesCounterOffer1(int amount)
    {
        _playerData.MenuEntrancesCounterOffer1 = amount;
    }

    public int GetMenuEntrancesCounterOffer2()
    {
        return _playerData.MenuEntrancesCounterOffer2;
    }

    public void SetMenuEntrancesCounterOffer2(int amount)
    {
        _playerData.MenuEntrancesCounterOffer2 = amount;
    }

    public string GetAdvertisingIdentifier()
    {
        return advertisingID;
    }

    public void SetClaimedCampaignChestsAmount(int amount)
    {
        _playerData.ClaimedCampaignChestsAmount = amount;
    }

    public int GetClaimedCampaignChestsAmount()
    {
        return _playerData.ClaimedCampaignChestsAmount;
    }

    public bool getShouldShowGalaxyResetPopup()
    {
        return _playerData.shouldShowGalaxyResetPopup;
    }

    public void setShouldShowGalaxyResetPopup(bool value)
    {
        _playerData.shouldShowGalaxyResetPopup = value;
    }

    /// <summary>
    /// Stops any running fade, then starts a fade-out unless fading out is disabled.
    /// </summary>
    public void FadeOutGlobalVolume()
    {
        if (AudioVolumeCoroutine != null)
        {
            StopCoroutine(AudioVolumeCoroutine);
        }

        if (!GlobalFadeOutVolumeDisabled)
        {
            AudioVolumeCoroutine = StartCoroutine(GlobalVolumeOff());
        }
    }

        
    /// <summary>
    /// Stops any running fade, starts a fade-in and re-enables later fade-outs.
    /// </summary>
    public void FadeInGlobalVolume()
    {
        if (AudioVolumeCoroutine != null)
        {
            StopCoroutine(AudioVolumeCoroutine);
        }

        AudioVolumeCoroutine = StartCoroutine(GlobalVolumeOn());
        GlobalFadeOutVolumeDisabled = false;

    }

    /// <summary>
    /// Raises GlobalVolume by 20 dB every 100 ms until it reaches the default level; from -60 dB to
    /// 0 dB that is three steps.
    /// </summary>
    private IEnumerator GlobalVolumeOn()
    {
        float currentVolume;
        AudioMixerRef.GetFloat("GlobalVolume", out currentVolume);
        while (currentVolume < Instance.DefaultAudioMixerGlobalVolume)
        {
            currentVolume += 20;
            AudioMixerRef.SetFloat("GlobalVolume", Mathf.Min(currentVolume, Instance.DefaultAudioMixerGlobalVolume));
            yield return CoroutineUtils.Realtime.WaitFor100Ms;
        }
    }

    /// <summary>
    /// Lowers GlobalVolume by 5 dB every 50 ms until it is at -60 dB or below; from 0 dB that takes
    /// twelve steps, about 0.6 seconds.
    /// </summary>
    private IEnumerator GlobalVolumeOff()
    {
        float currentVolume;
        AudioMixerRef.GetFloat("GlobalVolume", out currentVolume);
        while (currentVolume > -60)
        {
            currentVolume -= 5;
            AudioMixerRef.SetFloat("GlobalVolume", currentVolume);
            yield return CoroutineUtils.Realtime.WaitFor50Ms;
        }
    }

    #region daily rewards
    public int GetLastDailyReward()
    {
        return _playerData.lastDailyReward;
    }

    public long GetLastDailyRewardTimestap()
    {
        return _playerData.lastDailyRewardTimestap;
    }

    public int GetLastDailyRewardEndedTimes()
    {
        return _playerData.dailyRewardsEndedTimes;
    }

    public long GetPlayerTimeDiff()
    {
        return _playerData.playerTimeDiff;
    }

    public void SetPlayerTimeDiff(Int32 time)
    {
        _playerData.playerTimeDiff = time;
    }

    /// <summary>
    /// Advances the daily-login day and stamps the player's clock. The analytics event counts days
    /// across completed cycles. Reaching the last day wraps the index to -1 and counts a finished
    /// cycle, so the next collection is day 0 again. With seven rewards, index 5 becomes 6, is
    /// reported as day 7 and then wraps. The chest progress also goes up by one.
    /// </summary>
    public void CollectDailyReward()
    {
        _playerData.lastDailyReward++;
        _playerData.lastDailyRewardTimestap = Utils.getPlayerTimestamp();
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("day", (_playerData.lastDailyReward + 1));
        builder.AddParam("count", (_playerData.lastDailyReward + 1) + dailyRewardsDatabase.dailyRewardsList.Count * _playerData.dailyRewardsEndedTimes);
        builder.AddParam("playerLevel", this.getPlayerLevel());
        builder.AddParam("topMission", this.getHighestCompletedLevel() + 1);
        SWRVE.SendEvent("dailyLogin.dailyreward", builder);
        if (_playerData.lastDailyReward >= dailyRewardsDatabase.dailyRewardsList.Count - 1)
        {
            _playerData.dailyRewardsEndedTimes++;
            _playerData.lastDailyReward = -1;
        }
        _playerData.dailyRewardChest++;
        savePlayerData();

        if (DailyRewarCollected != null)
        {
            DailyRewarCollected();
        }
    }

    /// <summary>
    /// Debug setter: each argument left at its default is skipped, and inDay may be -1 to mean no
    /// day collected yet.
    /// </summary>
    public void SetDebugDailyReward(int inDay = -2, long inTime = -1, int inCollectedTimes = -1)
    {
        if (inDay >= -1)
        {
            _playerData.lastDailyReward = inDay;
        }
        if (inTime >= 0)
        {
            _playerData.lastDailyRewardTimestap = inTime;
        }
        if (inCollectedTimes >= 0)
        {
            _playerData.dailyRewardsEndedTimes = inCollectedTimes;
        }
        savePlayerData();


        if (DailyRewarCollected != null)
        {
            DailyRewarCollected();
        }
    }

    public int GetDailyRewardChestCount(bool isCalendar = false)
    {
        if (isCalendar)
        {
            return _playerData.dailyCalendarRewardChest;
        }
        else
        {
            return _playerData.dailyRewardChest;
        }
    }
    public int GetDailyRewardChestCollectedTimes()
    {
        return _playerData.dailyRewardChestCollected;
    }

    /// <summary>
    /// Zeroes the login chest progress, requests a save and raises DailyRewarChestReset.
    /// </summary>
    public void ResetDailyChest()
    {
        _playerData.dailyRewardChest = 0;
        savePlayerData();

        if (DailyRewarChestReset != null)
        {
            DailyRewarChestReset();
        }
    }

    /// <summary>
    /// Counts a collected chest and starts its progress again from 0.
    /// </summary>
    public void CollectDailyChest()
    {
        _playerData.dailyRewardChestCollected++;
        _playerData.dailyRewardChest = 0;
        savePlayerData();

        if (DailyRewarChestCollected != null)
        {
            DailyRewarChestCollected();
        }
    }

    /// <summary>
    /// Debug setter: negative arguments leave fields unchanged, and isCalendar picks which chest
    /// the progress goes to.
    /// </summary>
    public void SetDebugDailyChest(int inProgress = -1, int inCollected = -1, bool isCalendar = false)
    {
        if (inProgress >= 0)
        {
            if (isCalendar)
            {
                _playerData.dailyCalendarRewardChest = inProgress;
            }
            else
            {
                _playerData.dailyRewardChest = inProgress;
            }
        }
        if (inCollected >= 0)
        {
            _playerData.dailyRewardChestCollected = inCollected;
        }
        savePlayerData();

        if (DailyRewarChestCollected != null)
        {
            DailyRewarChestCollected();
        }
    }
    #endregion

    #region daily tasks
    /// <summary>
    /// An empty id is never active. Daily tasks are active when started, still in the catalogue and
    /// inside their time window: a start of 1000 with 86400 seconds is active at 50000 and expired
    /// at 90000. Calendar tasks are active inside their window, or while the calendar cannot draw a
    /// new task for their slot.
    /// </summary>
    public bool DailyTaskIsActive(string taskID, bool isCalendar)
    {
        if (taskID == string.Empty)
        {
            return false;
        }

        // Runs before any check, so the task's trophy data is set up even for tasks that turn out
        // inactive.
        dailyTasksDatabase.SetTrophyData(taskID, isCalendar);

        if (isCalendar)
        {
            DailyTaskCalendar calendar = dailyTasksDatabase.GetCurrentCalendar();
            if (calendar != null)
            {
                var pr = _playerData.calendarTasksPlayerData.Find(x => x.id.Equals(taskID));
                if (pr != null && calendar.GetTaskDict().ContainsKey(taskID) &&
                    pr.startTime + calendar.GetTaskDict()[taskID].time >=
                    Utils.getPlayerTimestamp())
                {
                    return true;
                }
            }

            var p = _playerData.calendarTasksPlayerData.Find(x => x.id.Equals(taskID));
            if (calendar != null && !calendar.CanDrawTask(_playerData.calendarTasksPlayerData.IndexOf(p)))
            {
                return true;
            }
            return false;
        }
        else
        {
            var p = _playerData.dailyTasksPlayerData.Find(x => x.id.Equals(taskID));
            if (p == null || !dailyTasksDatabase.GetDailyTaskDict().ContainsKey(taskID) || p.startTime + dailyTasksDatabase.GetDailyTaskDict()[taskID].time < Utils.getPlayerTimestamp())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns 0 when the task has no saved entry in the chosen list.
    /// </summary>
    public long GetTaskStartTime(string taskID, bool isCalendar)
    {
        if (isCalendar)
        {
            if (_playerData.calendarTasksPlayerData.Find(x => x.id.Equals(taskID)) != null)
            {
                return _playerData.calendarTasksPlayerData.Find(x => x.id.Equals(taskID)).startTime;
            }
        }
        else
        {
            if (_playerData.dailyTasksPlayerData.Find(x => x.id.Equals(taskID)) != null)
            {
                return _playerData.dailyTasksPlayerData.Find(x => x.id.Equals(taskID)).startTime;
            }
        }
        return 0;
    }

    /// <summary>
    /// The first daily slot whose task points at the trophy decides the answer; calendar slots are
    /// searched only when no daily slot matches.
    /// </summary>
    public bool IsTrophyDailyTaskActive(string trophyID)
    {
        if (trophyID == string.Empty)
        {
            return false;
        }

        for (int i = 0; i < _playerData.dailyTasksPlayerData.Count; i++)
        {
            if (dailyTasksDatabase.GetDailyTaskDict().ContainsKey(_playerData.dailyTasksPlayerData[i].id) &&
                dailyTasksDatabase.GetDailyTaskDict()[_playerData.dailyTasksPlayerData[i].id].trophyID == trophyID)
            {
                return DailyTaskIsActive(_playerData.dailyTasksPlayerData[i].id, false);
            }
        }

        var calendar = dailyTasksDatabase.GetCurrentCalendar();
        if (calendar != null)
        {
            for (int i = 0; i < _playerData.calendarTasksPlayerData.Count; i++)
            {
                if (calendar.GetTaskDict().ContainsKey(_playerData.calendarTasksPlayerData[i].id) && calendar.GetTaskDict()[_playerData.calendarTasksPlayerData[i].id].trophyID == trophyID)
                {
                    return DailyTaskIsActive(_playerData.calendarTasksPlayerData[i].id, true);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an empty string for a slot not yet in the list.
    /// </summary>
    public string GetDailyTaskID(int inSlot, bool isCalendar = false)
    {
        if (isCalendar)
        {
            if (_playerData.calendarTasksPlayerData.Count > inSlot)
            {
                return _playerData.calendarTasksPlayerData[inSlot].id;
            }
        }
        else
        {
            if (_playerData.dailyTasksPlayerData.Count > inSlot)
            {
                return _playerData.dailyTasksPlayerData[inSlot].id;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Grows the slot list so inSlot exists. Returns the saved task, or a freshly drawn one when
    /// the slot is empty or its id is no longer in the catalogue.
    /// </summary>
    public DailyTask GetDailyTask(int inSlot, bool inIsBig)
    {
        if (_playerData.dailyTasksPlayerData.Count <= inSlot)
        {
            int cnt = inSlot + 1 - (_playerData.dailyTasksPlayerData.Count == 0 ? 0 : _playerData.dailyTasksPlayerData.Count - 1);
            for (int i = 0; i < cnt; i++)
            {
                _playerData.dailyTasksPlayerData.Add(new PlayerData.DailyTasksPlayerData());
            }
        }

        var playerData = _playerData.dailyTasksPlayerData[inSlot];
        if (playerData.id == string.Empty || !dailyTasksDatabase.GetDailyTaskDict().ContainsKey(playerData.id))
        {
            return dailyTasksDatabase.DrawTask(inSlot, inIsBig);
        }
        return dailyTasksDatabase.GetDailyTaskDict()[playerData.id];
    }

    /// <summary>
    /// Stores the task id and sets its start to midnight UTC of the player's current date, in
    /// seconds since 1970, so a task set at 14:30 counts from 00:00 of that day.
    /// </summary>
    public void SetDailyTask(int inSlot, string id, bool isCalendar = false)
    {
        DateTime dt = Utils.getDateTimeFromTimestamp(Utils.getPlayerTimestamp());
        dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Utc);

        if (isCalendar)
        {
            _playerData.calendarTasksPlayerData[inSlot].id = id;
            _playerData.calendarTasksPlayerData[inSlot].startTime = (long)(dt.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
        }
        else
        {
            _playerData.dailyTasksPlayerData[inSlot].id = id;
            _playerData.dailyTasksPlayerData[inSlot].startTime = (long)(dt.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
        }
    }

    /// <summary>
    /// Claims the task's trophy and adds its chest points, capped at the current chest tier's
    /// collectTimes. The tier index is the number of chests already collected, held at the last
    /// tier. With caps [10, 15, 20] after five chests, 18 + 5 points becomes 20. It then updates
    /// the counters, requests a save and sends analytics.
    /// </summary>
    public void CollectDailyTaskReward(int slot, bool isBigTask)
    {
        //give reward for task
        Trophy t = dailyTasksDatabase.GetDailyTaskDict()[_playerData.dailyTasksPlayerData[slot].id].GetTrophy();
        TrophiesManager.ClaimTrophy(t);

        _playerData.dailyTaskChest += isBigTask ? dailyTasksDatabase.pointsBig : dailyTasksDatabase.pointsSmall;

        int i = _playerData.dailyTaskChestCollectedTimes;
        if (dailyTasksDatabase.chestRewardsList.Count <= i)
        {
            i = dailyTasksDatabase.chestRewardsList.Count - 1;
        }
        if (dailyTasksDatabase.chestRewardsList[i].collectTimes < _playerData.dailyTaskChest)
        {
            _playerData.dailyTaskChest = dailyTasksDatabase.chestRewardsList[i].collectTimes;
        }

        if (_playerData.TrophiesNotificationsQueue.Contains(t.Id))
        {
            _playerData.TrophiesNotificationsQueue.Remove(t.Id);
        }

        if (isBigTask)
        {
            _playerData.bigTasksDone++;
        }
        else
        {
            _playerData.smallTasksDone++;
        }

        savePlayerData();
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("taskID", _playerData.dailyTasksPlayerData[slot].id);
        builder.AddParam("isBig", isBigTask);
        if (isBigTask)
        {
            builder.AddParam("done", _playerData.bigTasksDone);
        }
        else
        {
            builder.AddParam("done", _playerData.smallTasksDone);
        }
        builder.AddParam("playerLevel", Instance.getPlayerLevel());
        builder.AddParam("topMission", Instance.getHighestCompletedLevel() + 1);
        SWRVE.SendEvent("dailyLogin.dailytask", builder);
        if (DailyTaskCollected != null)
        {
            DailyTaskCollected();
        }
    }

    /// <summary>
    /// Applies the same end-of-cycle wrap as CollectDailyReward when the stored day is already on
    /// or past the last reward.
    /// </summary>
    public void ValidateDailyRewards()
    {
        if (_playerData.lastDailyReward >= dailyRewardsDatabase.dailyRewardsList.Count - 1)
        {
            _playerData.dailyRewardsEndedTimes++;
            _playerData.lastDailyReward = -1;
        }
    }

    public int GetDailyTaskChestCollectedTimes()
    {
        return _playerData.dailyTaskChestCollectedTimes;
    }

    public int GetDailyTaskChestCount(bool isCalendar = false)
    {
        if (isCalendar)
        {
            return _playerData.calendarDailyTaskChest;
        }
        else
        {
            return _playerData.dailyTaskChest;
        }
    }

    /// <summary>
    /// Zeroing every start time puts each task past its window, so DailyTaskIsActive reports them
    /// all as inactive.
    /// </summary>
    public void RerollTasks()
    {
        for (int slot = 0; slot < _playerData.dailyTasksPlayerData.Count; slot++)
        {
            _playerData.dailyTasksPlayerData[slot].startTime = 0;
        }

        savePlayerData();
    }

    /// <summary>
    /// Counts a collected task chest and starts its points again from 0.
    /// </summary>
    public void CollectDailyTaskChest()
    {
        _playerData.dailyTaskChestCollectedTimes++;
        _playerData.dailyTaskChest = 0;
        savePlayerData();

        if (DailyTaskChestCollected != null)
        {
            DailyTaskChestCollected();
        }
    }

    public void SetDebugTaskStartDate(int slot, long inTime)
    {
        _playerData.dailyTasksPlayerData[slot].startTime = inTime;
        savePlayerData();
    }

    /// <summary>
    /// Debug setters for chest points and collected chests; each requests a save.
    /// </summary>
    public void SetDebugTaskChest(int count, bool isCalendar = false)
    {
        if (isCalendar)
        {
            _playerData.calendarDailyTaskChest = count;
        }
        else
        {
            _playerData.dailyTaskChest = count;
        }
        savePlayerData();
    }

    public void DebugSetTaskChestCollectedTimes(int count)
    {
        _playerData.dailyTaskChestCollectedTimes = count;
        savePlayerData();
    }

    #region DailyTasksSorting
    public int GetTaskOrder(bool isBig)
    {
        // Big and small tasks keep separate order values.
        return isBig ? _playerData.bigTaskOrder : _playerData.smallTaskOrder;
    }
    public void SetTaskOrder(bool isBig, int newOrder)
    {
        if (isBig)
        {
            _playerData.bigTaskOrder = newOrder;
        }
        else
        {
            _playerData.smallTaskOrder = newOrder;
        }
    }
    #endregion
    private void CheckDailyTasks()
    {
    }

    public void CheckCalendarDailyTasks()
    {
    }

    #endregion

    #region dailyRewardCalendar

    /// <summary>
    /// True when the id, either a calendar day number as text or a task id, has been collected in
    /// the current calendar.
    /// </summary>
    public bool IsCalendarCollected(string idCollected)
    {
        if (_playerData.calendarDone.Contains(idCollected))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds each id only once.
    /// </summary>
    public void CollectCalendar(string idCollected)
    {
        if (_playerData.calendarDone.Contains(idCollected))
        {
            return;
        }
        _playerData.calendarDone.Add(idCollected);
    }

    public string GetlastCollectedCalendar()
    {
        return _playerData.lastCollectedCalendar;
    }

    /// <summary>
    /// Switching to another calendar clears the collected list, both calendar chests and the
    /// calendar task slots, then requests a save; the same name changes nothing.
    /// </summary>
    public void SetLastCollectedCalendar(string calendarName)
    {
        if (_playerData.lastCollectedCalendar != calendarName)
        {
            _playerData.calendarDone = new List<string>();
            _playerData.dailyCalendarRewardChest = 0;
            _playerData.lastCollectedCalendar = calendarName;
            _playerData.calendarDailyTaskChest = 0;
            _playerData.calendarTasksPlayerData = new List<PlayerData.DailyTasksPlayerData>();
            savePlayerData();
        }
    }

    public void setLastSawCalendarPopup(string calendarName)
    {
        _playerData.lastSawCalendarPopup = calendarName;
    }

    public string getLastSawCalendarPopup()
    {
        // Null reads as an empty string.
        return _playerData.lastSawCalendarPopup != null ? _playerData.lastSawCalendarPopup : string.Empty;
    }
    #endregion

    #region dailyRewardCalendar
    /// <summary>
    /// Ignores day -1 and does nothing without a current calendar. The day is recorded as text in
    /// the same collected list as calendar task ids, the calendar chest progress goes up by one,
    /// and a save is requested before the event is raised.
    /// </summary>
    public void CollectCalendarDailyReward(int day)
    {
        if (day == -1)
            return;
        DailyRewardCalendar c = dailyRewardsDatabase.GetCurrentCalendar();
        if (c == null)
        {
            return;
        }
        CollectCalendar(day.ToString());
        _playerData.dailyCalendarRewardChest++;
        savePlayerData();
        if (DailyCalendarRewarCollected != null)
        {
            DailyCalendarRewarCollected();
        }
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("day", day);
        builder.AddParam("calendar", c.calendarName);
        builder.AddParam("playerLevel", Instance.getPlayerLevel());
        builder.AddParam("topMission", Instance.getHighestCompletedLevel() + 1);
        SWRVE.SendEvent("dailyLogin.CalendarDailyReward", builder);
    }

    public void CollectCalendarDailyChest()
    {
        DailyRewardCalendar c = dailyRewardsDatabase.GetCurrentCalendar();
        if (c == null)
        {
            return;
        }
        // -1 marks the calendar chest as already collected; GetCalendarTaskStatus reads this same
        // field.
        _playerData.dailyCalendarRewardChest = -1;
        savePlayerData();

        if (DailyCalendarRewarChestCollected != null)
        {
            DailyCalendarRewarChestCollected();
        }
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("calendar", c.calendarName);
        SWRVE.SendEvent("dailyLogin.calendarDailyRewardChest", builder);
    }
    #endregion

    #region dailyTaskCalendar

    /// <summary>
    /// Zeroes every calendar slot's start time so each counts as expired.
    /// </summary>
    public void RerollCalendarTasks()
    {
        for (int slot = 0; slot < _playerData.calendarTasksPlayerData.Count; slot++)
        {
            _playerData.calendarTasksPlayerData[slot].startTime = 0;
        }

        savePlayerData();
    }
    /// <summary>
    /// Returns null without a current calendar. Otherwise it grows the slot list, draws a task when
    /// the slot is empty or stale, and looks the task up by the slot's id. That lookup relies on
    /// DrawTask having written the id into this same slot entry.
    /// </summary>
    public DailyTask GetCalendarTask(int inSlot)
    {
        DailyTaskCalendar c = dailyTasksDatabase.GetCurrentCalendar();

        if (c == null)
        {
            return null;
        }
        if (_playerData.calendarTasksPlayerData.Count <= inSlot)
        {
            int cnt = inSlot + 1 - (_playerData.calendarTasksPlayerData.Count == 0 ? 0 : _playerData.calendarTasksPlayerData.Count - 1);
            for (int i = 0; i < cnt; i++)
            {
                _playerData.calendarTasksPlayerData.Add(new PlayerData.DailyTasksPlayerData());
            }
        }

        var playerData = _playerData.calendarTasksPlayerData[inSlot];
        if (playerData.id == string.Empty || !c.GetTaskDict().ContainsKey(playerData.id))
        {
            c.DrawTask(inSlot);
        }
        return c.GetTaskDict()[playerData.id];
    }

    /// <summary>
    /// Does nothing without a current calendar. Otherwise it records the task id as collected,
    /// claims its trophy and adds big or small calendar points. It drops the trophy's pending
    /// notification, requests a save, sends analytics and raises the event.
    /// </summary>
    public void CollectCalendarTaskReward(int slot)
    {
        DailyTaskCalendar c = dailyTasksDatabase.GetCurrentCalendar();
        if (c == null)
        {
            return;
        }
        DailyTask t = c.GetTaskDict()[_playerData.calendarTasksPlayerData[slot].id];
        CollectCalendar(t.id);
        Trophy trophy = t.GetTrophy();
        TrophiesManager.ClaimTrophy(trophy);
        _playerData.calendarDailyTaskChest += t.bIsBig ? dailyTasksDatabase.calendarPointsBig : dailyTasksDatabase.calendarPointsSmall;

        if (_playerData.TrophiesNotificationsQueue.Contains(trophy.Id))
        {
            _playerData.TrophiesNotificationsQueue.Remove(trophy.Id);
        }

        savePlayerData();
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("taskID", _playerData.calendarTasksPlayerData[slot].id);
        builder.AddParam("playerLevel", getPlayerLevel());
        builder.AddParam("topMission", getHighestCompletedLevel() + 1);
        SWRVE.SendEvent("dailyLogin.calendarDailyTask", builder);
        if (CalendarDailyTaskCollected != null)
        {
            CalendarDailyTaskCollected();
        }
    }

    public void CollectCalendarTaskChest()
    {
        DailyTaskCalendar c = dailyTasksDatabase.GetCurrentCalendar();

        if (c == null)
        {
            return;
        }
        // -1 marks the calendar task chest as collected.
        _playerData.calendarDailyTaskChest = -1;
        savePlayerData();
        if (CalendarDailyTaskChestCollected != null)
        {
            CalendarDailyTaskChestCollected();
        }
        SWRVE.EventBuilder builder = new SWRVE.EventBuilder();
        builder.AddParam("calendar", c.calendarName);
        SWRVE.SendEvent("dailyLogin.calendarDailyTaskChest", builder);
    }

    public List<string> GetCalendarTasksDone()
    {
        return _playerData.calendarDone;
    }

    public int GetCalendarTaskStatus()
    {
        return _playerData.dailyCalendarRewardChest;
    }

    public void SetCalendarTaskStatus(int inValue)
    {
        _playerData.dailyCalendarRewardChest = inValue;
    }
    public List<PlayerData.DailyTasksPlayerData> GetCalendarTasks()
    {
        return _playerData.calendarTasksPlayerData;
    }
    #endregion

    /// <summary>
    /// Refreshes both daily databases on each scene change, but only when both are assigned.
    /// </summary>
    void UpdataDatabase(Scene a, Scene b)
    {
        if (dailyRewardsDatabase != null && dailyTasksDatabase != null)
        {
            dailyRewardsDatabase.UpdateVariables();
            dailyTasksDatabase.UpdateVariables();
        }
    }
}
