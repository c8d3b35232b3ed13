/*
 * Holds one player's saved profile as serializable fields, covering currencies, progress,
 * purchases, offers, events, tutorials, settings and trophies. The generic level lists
 * (killCounts, tokens, skills) cannot be written directly. convertToJsonBytes copies them into
 * private non-generic json_ lists, writes the object with JsonUtility as UTF-8 bytes, and clears
 * the copies again. deserializeFromJson rebuilds the generic lists from those copies.
 * migrateSaveData writes defaults when saveDataVersion is zero or below, creates any list still
 * null, syncs trophies against GameData's trophy set, and stamps the login time and save version.
 * migrateSaveData, the trophy methods and one LastTournamentResult constructor call
 * GameData.Instance, so it must exist when they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[DataContract]
[Serializable]
public class PlayerData {
    [DataMember]
    public WeaponIds activeWeapon;

    [DataMember]
    public string playerName;

    [DataMember]
    public string playerFaceBookID;

    /// <summary>
    /// Held as an ObscuredBool, and RandomizeCryptoKeys re-keys this field.
    /// </summary>
    [DataMember]
    public ObscuredBool isPlayerCheat;

    /// <summary>
    /// Zero or below sends migrateSaveData into its default branch; that method ends by setting
    /// this to GameData's save version, so those defaults are written once.
    /// </summary>
    [DataMember]
    public int saveDataVersion;

    [DataMember]
    public long profileCreationTimestamp;

    [DataMember]
    public ObscuredInt xpRest;

    [DataMember]
    public ObscuredInt level;

    [DataMember]
    public ObscuredInt coins;

    [DataMember]
    public ObscuredInt totalCoins;

    [DataMember]
    public ObscuredInt gems;

    [DataMember]
    public ObscuredInt totalGems;

    [DataMember]
    public ObscuredInt crystals;

    [DataMember]
    public ObscuredInt totalCrystals;

    [DataMember]
    public ObscuredInt rankPoints;

    [DataMember]
    public ObscuredInt totalRankPoints;

    [DataMember]
    public ObscuredInt rankLevel;

    /// <summary>
    /// System timestamp minus local timestamp, set by migrateSaveData only when its magnitude is
    /// under 24*60*60. It has no DataMember attribute, so a data-contract serializer skips it,
    /// though JsonUtility still writes it as a public field.
    /// </summary>
    public long playerTimeDiff;

    /// <summary>
    /// migrateSaveData starts this at -1 for a new profile, with lastDailyRewardTimestap at 0.
    /// </summary>
    [DataMember]
    public ObscuredInt lastDailyReward;

    [DataMember]
    public ObscuredLong lastDailyRewardTimestap;

    [DataMember]
    public ObscuredInt dailyRewardsEndedTimes;

    /// <summary>
    /// Compared in migrateSaveData to decide whether playerTimeDiff is recomputed, then overwritten
    /// with the current system timestamp on every call.
    /// </summary>
    [DataMember]
    public ObscuredLong lastLoginTimestamp;

    [DataMember]
    public ObscuredInt dailyRewardChest; //number of daily reward chests earned

    [DataMember]
    public ObscuredInt dailyRewardChestCollected; //number of daily reward chests collected

    [DataMember]
    public int usedItems;

    [DataMember]
    public int totalMissionNo;

    [DataMember]
    public int totalKills;

    [DataMember]
    public int totalDeaths;

    [DataMember]
    public long shopTokenTimestamp;

    [DataMember]
    public List<string> shopAvailableTokens;

    [DataMember]
    public long shopFreeCoinsClaimTimestamp;

    [DataMember]
    public long shopFreeGemsClaimTimestamp;

    [DataMember]
    public long shopRewardedVideoCoinsTimestamp;

    [DataMember]
    public long shopRewardedVideoGemsTimestamp;

    [DataMember]
    public int shopFreeCoinsClaimedCount;

    [DataMember]
    public int shopFreeGemsClaimedCount;

    /// <summary>
    /// Used at runtime; JsonUtility writes json_killCounts instead, which convertToJsonBytes fills
    /// from this list and deserializeFromJson turns back into it.
    /// </summary>
    [DataMember]
    public List<SavedLevel<EnemyIds>> killCounts;

    /// <summary>
    /// SerializeField lets JsonUtility write this private field. It is non-null only between the
    /// copy and reset inside convertToJsonBytes, or after a load until deserializeFromJson consumes
    /// it.
    /// </summary>
    [SerializeField, DataMember]
    private List<SavedLevelEnemyIds> json_killCounts;

    /// <summary>
    /// Same mirror scheme as killCounts, paired with json_tokens.
    /// </summary>
    [DataMember]
    public List<SavedLevel<string>> tokens;

    [SerializeField, DataMember]
    private List<SavedLevelString> json_tokens;

    /// <summary>
    /// Same mirror scheme as killCounts, paired with json_skills.
    /// </summary>
    [DataMember]
    public List<SavedLevel<string>> skills;

    [SerializeField, DataMember]
    private List<SavedLevelString> json_skills;

    [DataMember]
    public List<byte> completedObjectives;


    /// <summary>
    /// migrateSaveData starts it at -1, below any valid list index.
    /// </summary>
    [DataMember]
    public int highestCompletedLevelIndex;

    [DataMember]
    public List<byte> collectedStars; //collected Stars list

    [DataMember]
    public int starsCount; //collected Stars count

    public const int NUMBER_OF_SKILL_SLOTS = 3;
    /// <summary>
    /// Sized to NUMBER_OF_SKILL_SLOTS by the constructor, with each slot starting at
    /// EquipmentIds.NONE.
    /// </summary>
    [DataMember]
    public EquipmentIds[] equippedActiveSkills;

    [DataMember]
    public List<string> boughtSkillsIds;

    [DataMember]
    public List<string> boughtBefourUnlockSkillsIds;

    public const int NUMBER_OF_PLAYER_WEAPONS = 3;

    /// <summary>
    /// Sets up only the skill slots. Every other field keeps its type default until migrateSaveData
    /// runs, so a fresh object has saveDataVersion 0 and gets the full default branch.
    /// </summary>
    public PlayerData () {
        equippedActiveSkills = new EquipmentIds[NUMBER_OF_SKILL_SLOTS];
        for( int i = 0; i < equippedActiveSkills.Length; ++i ) {
            equippedActiveSkills[i] = EquipmentIds.NONE;
        }
    }

    /// <summary>
    /// Matches the two FreeChestData(0) entries migrateSaveData creates for a new profile.
    /// </summary>
    public const int NUMBER_OF_FREE_CHESTS = 2;
    
    [DataMember]
    public List<FreeChestData> freeChests;

    [DataMember]
    public int totalFreeChests;

    [DataMember]
    public bool tutorialFirstGameplayCompleted;

    [DataMember]
    public bool tutorialSecondGameplayCompleted;

    [DataMember]
    public bool tutorialMedkitGameplayCompleted;

    [DataMember]
    public bool tutorialAbilityUpgradeCompleted;

    [DataMember]
    public bool tutorialTrophyRoomCompleted;

    [DataMember]
    public bool tutorialGearUpgradeCompleted;

    [DataMember]
    public bool tutorialDailyRewardsCompleted;

    [DataMember]
    public List<string> verifiedPurchasesIds;

    [DataMember]
    public List<float> verifiedPurchasesDollarPrices;

    [DataMember]
    public List<string> seenSpecialOfferIds;

    [DataMember]
    public List<string> seenOfferPopups;

    [DataMember]
    public int totalNumberOfPurchasedIAPS;

    [DataMember]
    public long lastIAPTimestamp;

    [DataMember]
    public float totalUSDSpent;

    [DataMember]
    public List<string> restoredPurchasesIds;

    [DataMember]
    public bool shouldResotreGenerateNewOffer;

    [DataMember]
    public bool automaticRestorationProcessCompleted;

    [DataMember]
    public int DisplayedSpecialOffer_AveragePurchaseCostCents;

    [DataMember]
    public int DisplaySpecialOffer_RandomOffer;

    //WELCOME
    [DataMember]
    public bool SawWelcomeOfferPopup1;

    [DataMember]
    public bool SawWelcomeOfferPopup3;

    //BASE_BUILDING_UPGRADE
    [DataMember]
    public bool BaseBuildingUpgradeOffer1IsAvailable;

    [DataMember]
    public bool SawBaseBuildingUpgradeOffer1;

    [DataMember]
    public bool SawRateUsPopup;

    [DataMember]
    public long specialOfferTimestamp;

    [DataMember]
    public long specialOfferNotificationTimestamp;

    [DataMember]
    public int levelRewardGiven;

    ///////////////CUSTOM OFFER/////////////
    [DataMember]
    public long customOfferTimestamp;
    
    [DataMember]
    public int displayedCustomOfferIndex;
    ////////////////////////////////////////

    /////////ACHIEVEMENTS OFFER/////////////
    [DataMember]
    public long achievementOfferTimestamp;

    [DataMember]
    public List<string> achievementOffersToShow;

    [DataMember]
    public string currentlyDisplayedAchievementOffer;
    /////////////////////////////////

    [DataMember]
    public string lastSpecialOfferName;
    [DataMember]
    public string lastSpecialOfferIdSuffix;
    [DataMember]
    public List<string> lastSpecialOfferItems;
    [DataMember]
    public string currentOfferName;
    [DataMember]
    public List<string> currentOfferItems;
    [DataMember]
    public string savedCardsBundleOfferIdSuffix;
    [DataMember]
    public string savedCardsBundleOfferName;
    [DataMember]
    public List<string> savedCardsBundleOfferCards;
    [DataMember]
    public string lastDisplayedCardsBundleOffer;

    [DataMember]
    public bool DesertPlanetFinished;

    [DataMember]
    public bool JunglePlanetFinished;

    [DataMember]
    public bool ArcticPlanetFinished;

    [DataMember]
    public bool WEAPON_PLAYER_DEFAULT_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_FLAMER_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_SHOTGUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_HAND_CANNON_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_MACHINE_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_LASER_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_TESLA_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_PLASMA_EMITTER_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_RAY_GUN_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_PULSE_CARBINE_Unlocked;

    [DataMember]
    public bool WEAPON_PLAYER_ENERGY_SHOTGUN_Unlocked;

    [DataMember]
    public bool soundEnabled;

    [DataMember]
    public bool musicEnabled;


    [DataMember]
    public bool FirstGooglePlayLoginAsked;

    [DataMember]
    public bool DoNotAutomaticallyAuthGooglePlay;

    [DataMember]
    public bool UserCancelledAutoAuthGooglePlay;

    [DataMember]
    public ControlsType controlsType;

    //difficulty
    [DataMember]
    public DifficultyData difficultyData;

    [DataMember]
    public int lastCinematicSector;

    [DataMember]
    public bool allowedNotifications;

    [DataMember]
    public bool baseUnlockedNotificationSeen;

    [DataMember]
    public int sessionCount;

    [DataMember]
    public int lastSWIMValidAccountId;

    [DataMember]
    public string language;

    [DataMember]
    public int guarantedCompletedSectorHint;

    [DataMember]
    public List<int> liveEventProgress;

    /// <summary>
    /// Starts at -1 on a new profile, as does lastTournamentEndTimestamp.
    /// </summary>
    [DataMember]
    public long liveEventEndTimestamp;

    [DataMember]
    public int liveEventPlayedCount;

    [DataMember]
    public long liveEventNotificationTimestamp;

    [DataMember]
    public List<float> liveEventBestTimes;

    /// <summary>
    /// One stored tournament outcome; the parameterless constructor uses -1 for ids, level and
    /// position and 0 for the score.
    /// </summary>
    [Serializable]
    public class LastTournamentResult
    {
        public int playerPosition;
        public int playerScore;
        public int tournamentId;
        public int eventLevel;
        public int swimAccountId;

        public LastTournamentResult()
        {
            tournamentId = -1;
            eventLevel = -1;
            playerPosition = -1;
            playerScore = 0;
            swimAccountId = -1;
        }

        /// <summary>
        /// Copies the given values and reads the account id from GameData.Instance at construction
        /// time, so that singleton must already exist.
        /// </summary>
        public LastTournamentResult(int tournamentId, int eventLevel, int playerPosition, int playerScore)
        {
            this.tournamentId = tournamentId;
            this.eventLevel = eventLevel;
            this.playerPosition = playerPosition;
            this.playerScore = playerScore;
            swimAccountId = GameData.Instance.GetLastValidSWIMAccountID();
        }
    }

    [DataMember]
    public List<LastTournamentResult> lastLiveEventTournamentsResults;

    [DataMember]
    public long lastTournamentEndTimestamp;

    [DataMember]
    public int tournament1stPlaceCount;

    /// <summary>
    /// Wrapper around a Dictionary&lt;string, int&gt;; migrateSaveData creates both the wrapper and
    /// its inner dictionary when the wrapper is null.
    /// </summary>
    [DataMember]
    public StringIntDictionary currentLeagues;

    [DataMember]
    public float MsxVolume;

    [DataMember]
    public float SfxVolume;

    [DataMember]
    public bool PlayerBloodVisible;
    /////////


    [DataMember]
    public bool swrvePopupsDisabled;
    //////////////////////////////////////////

    public void PostConstruct() {
        // With int bounds Random.Range excludes the maximum, so names run from PLAYER100000 to
        // PLAYER999998. The default branch of migrateSaveData sets playerName to empty, so a name
        // set here before that branch runs is lost.
        playerName = "PLAYER" + UnityEngine.Random.Range( 100000, 999999 );
    }

    [DataMember]
    public bool IsBuildCheater;

    [DataMember]
    public bool IsAdsCheater;

    [DataMember]
    public List<SWIMManager.TournamentEndMessage> TournamentEndMessages;

    [DataMember]
    public long TournamentEndMessageTimestamp;


    [DataMember]
    public int rankRewardGiven;

    /// <summary>
    /// Private with SerializeField so JsonUtility writes it; null until initTrophiesData assigns
    /// it.
    /// </summary>
    [SerializeField, DataMember]
    private StringSavedTrophyDataDictionary trophiesData;
    /// <summary>
    /// Throws NullReferenceException while trophiesData is null, so read it only after
    /// migrateSaveData or initTrophiesData has run.
    /// </summary>
    public Dictionary<string, SavedTrophyData> TrophiesData
    { 
        get { return trophiesData.dictionary; }
    }

    [DataMember]
    public long LastTrophiesRedisRequestTimestamp;

    [DataMember]
    public List<string> TrophiesNotificationsQueue;

    [DataMember]
    public int BoughtCardsCount;

    [DataMember]
    public int TrophyOfferShownAmount;

    [DataMember]
    public int TrophyOffer2ShownAmount;

    [DataMember]
    public int LiveEventsOfferCounter;

    [DataMember]
    public int MenuEntrancesCounterOffer1;

    [DataMember]
    public int MenuEntrancesCounterOffer2;

    [DataMember]
    public int ClaimedCampaignChestsAmount;

    [DataMember]
    public bool shouldShowGalaxyResetPopup;

    /// <summary>
    /// Pairs a task id with its start time, and the parameterless constructor gives an empty id and
    /// 0. The same type backs both dailyTasksPlayerData and calendarTasksPlayerData.
    /// </summary>
    [Serializable]
    public class DailyTasksPlayerData
    {
        public string id;
        public long startTime;

        public DailyTasksPlayerData()
        {
            id = string.Empty;
            startTime = 0;
        }

        public DailyTasksPlayerData(string id, long startTime)
        {
            this.id = id;
            this.startTime = startTime;
        }
    }

    [DataMember]
    public List<DailyTasksPlayerData> dailyTasksPlayerData;

    [DataMember]
    public int dailyTaskChest;

    [DataMember]
    public int dailyTaskChestCollectedTimes;

    [DataMember]
    public int smallTaskOrder;

    [DataMember]
    public int bigTaskOrder;

    [DataMember]
    public int bigTasksDone;

    [DataMember]
    public int smallTasksDone;

    [DataMember]
    public List<string> calendarDone;

    [DataMember]
    public string lastCollectedCalendar;

    [DataMember]
    public string lastSawCalendarPopup;

    [DataMember]
    public int dailyCalendarRewardChest; //number of daily reward chests earned randomly by ended calendar task

    [DataMember]
    public List<DailyTasksPlayerData> calendarTasksPlayerData;

    [DataMember]
    public List<string> calendarTasksSkipped;

    [DataMember]
    public int calendarDailyTaskChest; //number of daily reward chests earned randomly by skipping task in calendar
    //SAVE_DATA_FIELD_DECLARATION_END    

    public void migrateSaveData() {
        // Default branch for a profile whose saveDataVersion is zero or below. Every field here is
        // written once, and the null guards after this block still run afterwards.
        if( saveDataVersion <= 0 ) {
            //set default values, you can addjust the values below
            activeWeapon = WeaponIds.ASSAULT_RIFLE;
            playerName = string.Empty;
            killCounts = new List<SavedLevel<EnemyIds>>();
            tokens = new List<SavedLevel<string>>();
            skills = new List<SavedLevel<string>>();
            freeChests = new List<FreeChestData>(){
                new FreeChestData(0),
                new FreeChestData(0)
            };
            soundEnabled = true;
            musicEnabled = true;
            controlsType = ControlsType.CONTROLS_STICK_ATTACK_BUTTON;
            difficultyData = new DifficultyData();
            shopAvailableTokens = new List<string>();
            lastCinematicSector = 1;
            allowedNotifications = false;

            crystals = 0;
            sessionCount = 0;

            verifiedPurchasesIds = new List<string>();
            verifiedPurchasesDollarPrices = new List<float>();
            restoredPurchasesIds = new List<string>();
            seenSpecialOfferIds = new List<string>();
            boughtSkillsIds = new List<string>();

            // Creation time is taken from the system timestamp, not the local one.
            profileCreationTimestamp = Utils.getSystemTimestamp();
            collectedStars = new List<byte>();
            totalNumberOfPurchasedIAPS = 0;
            lastIAPTimestamp = 0;
            totalUSDSpent = 0;
            lastSWIMValidAccountId = 0;
            level = 1;
            guarantedCompletedSectorHint = -1;
            liveEventEndTimestamp = -1;
            liveEventPlayedCount = 0;
            liveEventNotificationTimestamp = 0;
            MsxVolume = .85f;
            SfxVolume = .85f;
            currentOfferName = string.Empty;
            lastTournamentEndTimestamp = -1;

            verifiedPurchasesIds = verifiedPurchasesIds.Distinct().ToList();
            completedObjectives = new List<byte>();
            highestCompletedLevelIndex = -1;
            starsCount = 0;

            shouldShowGalaxyResetPopup = false;

            //DAILY_REWARD
            lastDailyReward = -1;
            lastDailyRewardTimestap = 0;
            dailyRewardsEndedTimes = 0;

            // Stores the system-minus-local gap only when it is under a day (86400). A gap of 3600
            // gives playerTimeDiff 3600, and a gap of 90000 gives 0.
            if( Mathf.Abs( ( float )(Utils.getSystemTimestamp() - Utils.getLocalTimestamp()) ) < 24 * 60 * 60 ) {
                playerTimeDiff = Utils.getSystemTimestamp() - Utils.getLocalTimestamp();
            } else {
                playerTimeDiff = 0;
            }

            lastLoginTimestamp = 0;
            dailyRewardChest = 0;
            dailyRewardChestCollected = 0;
        }

        // These guards run on every call, whatever the version. A profile that was read without
        // these fields gets empty lists, while lists already present keep their contents.
        if( boughtSkillsIds == null ) {
            boughtSkillsIds = new List<string>();
        }

        if( boughtBefourUnlockSkillsIds == null ) {
            boughtBefourUnlockSkillsIds = new List<string>();
        }

        // Together with the next check, this keeps levelRewardGiven at least max(level - 2, 3).
        // Level 10 with a stored 5 becomes 8; level 1 gives -1, which the next check raises to 3.
        if( levelRewardGiven < level - 2 ) {
            levelRewardGiven = level - 2;
        }

        if( levelRewardGiven < 3 ) {
            levelRewardGiven = 3;
        }


        if( seenOfferPopups == null ) {
            seenOfferPopups = new List<string>();
        }

        if( currentOfferItems == null ) {
            currentOfferItems = new List<string>();
        }

        if( savedCardsBundleOfferCards == null ) {
            savedCardsBundleOfferCards = new List<string>();
        }

        if( liveEventBestTimes == null ) {
            liveEventBestTimes = new List<float>();
        }

        if( lastLiveEventTournamentsResults == null ) {
            lastLiveEventTournamentsResults = new List<LastTournamentResult>();
        }

        if( TournamentEndMessages == null ) {
            TournamentEndMessages = new List<SWIMManager.TournamentEndMessage>();
        }

        if( liveEventProgress == null ) {
            liveEventProgress = new List<int>();
        }

        if( dailyTasksPlayerData == null ) {
            dailyTasksPlayerData = new List<DailyTasksPlayerData>();
        }

        if( calendarTasksPlayerData == null ) {
            calendarTasksPlayerData = new List<DailyTasksPlayerData>();
        }

        if (currentLeagues == null)
        {
            currentLeagues = new StringIntDictionary();
            // The inner dictionary is assigned explicitly after the wrapper is created, so later
            // reads of currentLeagues.dictionary find a map.
            currentLeagues.dictionary = new Dictionary<string, int>();
        }

        if (achievementOffersToShow == null) {
            achievementOffersToShow = new List<string>();
        }

        if(TrophiesNotificationsQueue == null) {
            TrophiesNotificationsQueue = new List<string>();
        }

        // Both branches add missing trophy ids and then call InitTrophiesAmount. A null
        // trophiesData is first replaced by an empty one so fillTrophiesData has a dictionary to
        // write into.
        if (trophiesData == null) {
            initTrophiesData();
            fillTrophiesData();
            GameData.Instance.InitTrophiesAmount();
        } else {
            fillTrophiesData();
            GameData.Instance.InitTrophiesAmount();
        }

        // Recomputes the offset only when more than two days (172800) have passed since the stored
        // login and the current gap is under a day; otherwise the previous playerTimeDiff stays.
        if( (Utils.getSystemTimestamp() - ( long )lastLoginTimestamp > 2 * 24 * 60 * 60)
            && Mathf.Abs( ( float )(Utils.getSystemTimestamp() - Utils.getLocalTimestamp()) ) < 24 * 60 * 60 ) {
            playerTimeDiff = Utils.getSystemTimestamp() - Utils.getLocalTimestamp();
        }

        // Stamped after the two-day check so that check compares against the previous login.
        // Setting saveDataVersion afterwards keeps the default branch from running again.
        lastLoginTimestamp = Utils.getSystemTimestamp();
        saveDataVersion = GameData.Instance.getSaveVersion();
    }

    /// <summary>
    /// Needs killCounts, tokens and skills to be non-null, as migrateSaveData leaves them. Each
    /// id/value pair is copied into the json_ lists, the whole object is written by JsonUtility,
    /// and the text is encoded as UTF-8.
    /// </summary>
    public byte[] convertToJsonBytes() {
        json_killCounts = new List<SavedLevelEnemyIds>();
        for( int i = 0; i < killCounts.Count; ++i ) {
            json_killCounts.Add( new SavedLevelEnemyIds( killCounts[i].id, killCounts[i].value ) );
        }

        json_tokens = new List<SavedLevelString>();
        for( int i = 0; i < tokens.Count; ++i ) {
            json_tokens.Add( new SavedLevelString( tokens[i].id, tokens[i].value ) );
        }

        json_skills = new List<SavedLevelString>();
        for( int i = 0; i < skills.Count; ++i ) {
            json_skills.Add( new SavedLevelString( skills[i].id, skills[i].value ) );
        }

        String jsonString = UnityEngine.JsonUtility.ToJson( this );
        byte[] result = System.Text.Encoding.UTF8.GetBytes( jsonString );
        
        // Cleared after serializing, so the copies do not stay in memory and a later
        // deserializeFromJson only acts on lists that were read in.
        json_killCounts = null;
        json_tokens = null;
        json_skills = null;

        return result;
    }

    /// <summary>
    /// Reverses the copy step: each non-null json_ list replaces its generic list entry by entry
    /// and is then set to null. A null copy leaves the existing list untouched, so a second call
    /// changes nothing.
    /// </summary>
    public void deserializeFromJson() {
        if( json_killCounts != null ) {
            killCounts = new List<SavedLevel<EnemyIds>>();
            for( int i = 0; i < json_killCounts.Count; ++i ) {
                SavedLevel<EnemyIds> savedLevel = new SavedLevel<EnemyIds>();
                savedLevel.id = json_killCounts[i].id;
                savedLevel.value = json_killCounts[i].value;
                killCounts.Add( savedLevel );
            }
            json_killCounts = null;
        }

        if( json_tokens != null ) {
            tokens = new List<SavedLevel<string>>();
            for( int i = 0; i < json_tokens.Count; ++i ) {
                SavedLevel<string> savedLevel = new SavedLevel<string>();
                savedLevel.id = json_tokens[i].id;
                savedLevel.value = json_tokens[i].value;
                tokens.Add( savedLevel );
            }
            json_tokens = null;
        }

        if( json_skills != null ) {
            skills = new List<SavedLevel<string>>();
            for( int i = 0; i < json_skills.Count; ++i ) {
                SavedLevel<string> savedLevel = new SavedLevel<string>();
                savedLevel.id = json_skills[i].id;
                savedLevel.value = json_skills[i].value;
                skills.Add( savedLevel );
            }
            json_skills = null;
        }
    }

    /// <summary>
    /// Re-keys only isPlayerCheat; the other obscured fields are not touched here.
    /// </summary>
    public void RandomizeCryptoKeys()
    {
        isPlayerCheat.RandomizeCryptoKey();
    }

    /// <summary>
    /// Assigns a new empty trophy dictionary wrapper, replacing any existing trophiesData and all
    /// its entries.
    /// </summary>
    public void initTrophiesData() {
        trophiesData = SerializableDictionary<string, SavedTrophyData>.New<StringSavedTrophyDataDictionary>();
    }

    /// <summary>
    /// Adds a fresh SavedTrophyData for each trophy id from GameData that is not yet stored.
    /// Existing entries keep their progress, and stored ids that GameData no longer lists stay.
    /// trophiesData must already exist.
    /// </summary>
    public void fillTrophiesData() {
        PioneerTrophies pioneerTrophies = GameData.Instance.getTrophies();
        List<Trophy> trophies = pioneerTrophies.TrophiesDictionary.Values.ToList();

        for(int i=0; i<trophies.Count; i++) {
            if (!trophiesData.dictionary.ContainsKey(trophies[i].Id)) {
                trophiesData.dictionary.Add(trophies[i].Id, new SavedTrophyData());
            }
        }
    }

    /// <summary>
    /// Same fill as fillTrophiesData, but skipped when the stored count equals the defined count.
    /// For example, 18 stored of 20 defined adds the 2 missing entries.
    /// </summary>
    public void addMissingTrophies() {
        PioneerTrophies pioneerTrophies = GameData.Instance.getTrophies();
        List<Trophy> trophies = pioneerTrophies.TrophiesDictionary.Values.ToList();

        if (trophiesData.dictionary.Count != trophies.Count) {
            for (int i = 0; i < trophies.Count; i++) {
                if (!trophiesData.dictionary.ContainsKey(trophies[i].Id)) {
                    trophiesData.dictionary.Add(trophies[i].Id, new SavedTrophyData());
                }
            }
        }
    }
}
