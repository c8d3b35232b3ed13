/*
 * One object holds both the chosen level and the counters gathered while it is played. reset
 * clears both groups, while clearCounts clears only the counters, so a level can be started again
 * with its choice kept. The fields in the last group are changed by neither method and carry over
 * from one session to the next.
 */
using System.Collections.Generic;
using UnityEngine;

// What the current level session is and what happened in it (not saved in the profile).
public class SessionData
{
    // the level that is played
    public Mission mission;
    public BossFightConfig bossFightConfig;
    public int activeLevel;
    public bool isBossLevel;
    public bool isHordeSession;
    public HordeLevelConfig hordeLevelConfig;
    public LiveEvent liveEvent;
    public PlanetIds activePlanet;
    public Vector2 mapSize;
    public int levelSeed;
    public float levelDecoPercentage;
    public bool isPlayingPreviousCompletedLevel;
    public List<SessionPlayerGhostData> playerGhosts = new List<SessionPlayerGhostData>();
    public LevelEndState levelReturnState;

    // counters of the play
    public float startTimestamp;
    public int attackButtonUse;
    public int skillIndex0ButtomUse;
    public int skillIndex1ButtomUse;
    public int skillIndex2ButtomUse;
    public bool withoutRobotDeath;
    public bool withoutOverheat;
    public bool withoutShootingFromGun;
    public int revives;
    public int earnedStars;
    public int enemyKillCount;
    public int enemySpawnCount;
    public int collectedCoinCount;
    public int collectedGemCount;
    public int collectedCrystalCount;
    public bool artifactCollected;
    public int enemyXpAmount;
    public int enemyCoinsAmount;
    public int mandatoryObjectivesXpAmount;
    public int mandatoryObjectivesCoinsAmount;
    public int optionalObjectivesXpAmount;
    public int optionalObjectivesCoinsAmount;
    public string goblinStatus;
    public float lowestPlayerHealthPercentage;

    // kept over the sessions of the game's run
    public int failureCountInCurrentMission;
    public bool optionsPanelVisited;
    public bool shouldSkipAfterAnimation;

    public SessionData()
    {
        // A new instance starts in the same state as after reset, so levelSeed is -1 and
        // levelReturnState is STATE_FAILED rather than the type defaults.
        reset();
    }

    // A new session: no level chosen yet and nothing played
    public void reset()
    {
        mission = null;
        bossFightConfig = null;
        activeLevel = 0;
        isBossLevel = false;
        isHordeSession = false;
        hordeLevelConfig = null;
        liveEvent = null;
        activePlanet = default(PlanetIds);
        mapSize = Vector2.zero;
        levelSeed = -1;
        levelDecoPercentage = 0f;
        isPlayingPreviousCompletedLevel = false;
        // Emptied in place rather than replaced, so any reference held to the list sees it empty
        // as well.
        playerGhosts.Clear();
        // The end state starts as failed and stays so until something sets it otherwise.
        levelReturnState = LevelEndState.STATE_FAILED;
        // The counters are cleared here as well, so reset alone prepares a whole new session.
        clearCounts();
    }

    // The level starts: the counters of the play start from zero
    public void clearCounts()
    {
        attackButtonUse = 0;
        skillIndex0ButtomUse = 0;
        skillIndex1ButtomUse = 0;
        skillIndex2ButtomUse = 0;
        // These flags start true, unlike the counters, because each one states that something has
        // not happened yet.
        withoutRobotDeath = true;
        withoutOverheat = true;
        withoutShootingFromGun = true;
        revives = 0;
        earnedStars = 0;
        enemyKillCount = 0;
        enemySpawnCount = 0;
        collectedCoinCount = 0;
        collectedGemCount = 0;
        collectedCrystalCount = 0;
        artifactCollected = false;
        enemyXpAmount = 0;
        enemyCoinsAmount = 0;
        mandatoryObjectivesXpAmount = 0;
        mandatoryObjectivesCoinsAmount = 0;
        optionalObjectivesXpAmount = 0;
        optionalObjectivesCoinsAmount = 0;
        // Starts as the text "empty", not null.
        goblinStatus = "empty";
        // Starts at 1, the highest value, so any lower health reading falls below it.
        lowestPlayerHealthPercentage = 1f;
    }
}
