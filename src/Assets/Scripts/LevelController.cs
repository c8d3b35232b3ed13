/*
 * Runs a level scene through a singleton that is found lazily: it starts the session, fills the
 * skill slots and watches for the player's death. It ends the level once, through a single delayed
 * coroutine that records the result and then shows the results screen or, in a live event, the
 * event's payouts and leaderboards. It also hands out HUD elements, god mode and camera shake, and
 * raises LevelGoing when the registered instance is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; Instance falls back to a scene search before that or after it is cleared.
    /// </summary>
    private static LevelController _instance;

    public GameObject player;
    public Camera mainCamera;
    public Camera uiCamera;
    public GameObject actionShotCamera;
    public CurrencyGameplayHandler hcCounter;
    public PauseScreenHandler pauseScreen;
    public ResultsScreenHandler resultsScreen;
    public SkillSlot[] skillSlots;
    public GameObject healthElementPrefab;
    public GameObject durationElementPrefab;
    public Transform elementsParent;
    public LiveEventTimer liveEventTimer;
    public LiveEventSendLeaderboardScore liveEventResults;

    public bool gameRunning;
    public Action AIKillCallback;
    public static event Action LevelGoing; // the level's scene goes: raised while its objects still stand

    private Coroutine _endGameRoutine;
    /// <summary>
    /// Result forced by debugEndGame; null lets endGameRoutine work the result out.
    /// </summary>
    private bool? _forcedResult;
    /// <summary>
    /// Guards endGameEvents so its events go out once per level.
    /// </summary>
    private bool _endGameEventsSent;
    /// <summary>
    /// Chests won in a live event, held until continueLiveEvent opens them.
    /// </summary>
    private readonly List<TokenCurrencyChest> _liveEventChests = new List<TokenCurrencyChest>();

    public static LevelController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LevelController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        // When the scene starts without a chosen mission, for example when it is opened directly,
        // the session falls back to the campaign's first mission at level 0.
        if (GameData.Instance.GetCurrentMission() == null)
        {
            GameData.Instance.setSessionDataForLevel(0, GameData.Instance.getCampaign().GetFirstMission());
        }

        // Time.timeScale is global and pauseGame leaves it at 0, so it is reset before play.
        Time.timeScale = 1.0f;
        GameData.Instance.sessionStarted();
        populatePlayerSkills();
        gameRunning = true;
    }

    void Update()
    {
        // The routine check handles a death once; without it, disablePlayer would run every frame
        // until the end starts.
        if (gameRunning && _endGameRoutine == null && player != null && player.GetComponent<HealthHandler>().isDead())
        {
            player.GetComponent<PlayerController>().disablePlayer(false);
            endGame(2.0f);
        }
        if (gameRunning && GameData.Instance.isLiveEventSession())
        {
            liveEventTimer.updateTimer();
        }
    }

    void OnDestroy()
    {
        // Only the registered instance raises LevelGoing, so destroying another instance leaves
        // the pools alone.
        if (_instance == this)
        {
            if (LevelGoing != null)
            {
                LevelGoing();
            }
            _instance = null;
        }
    }

    public List<GameObject> getPlayers()
    {
        // The player comes first, followed by any ghosts.
        var players = new List<GameObject> { player };
        if (GhostController.Instance)
        {
            players.AddRange(GhostController.Instance.getSpawnedGhosts());
        }
        return players;
    }

    public SkillSlot getSlot(int index)
    {
        return skillSlots[index];
    }

    public void SetAllSkillsInteractable(bool interactable)
    {
        for (int i = 0; i < skillSlots.Length; i++)
        {
            skillSlots[i].setButtonInteractable(interactable);
        }
    }

    public void populatePlayerSkills()
    {
        EquipmentIds[] activeSkills = GameData.Instance.getActiveSkills();
        for (int i = 0; i < skillSlots.Length; i++)
        {
            // For example, four slots and skills {A, NONE, B}: slots 0 and 2 show, slots 1 and 3
            // hide.
            bool hasSkill = i < activeSkills.Length && activeSkills[i] != EquipmentIds.NONE;
            skillSlots[i].gameObject.SetActive(hasSkill);
            if (hasSkill)
            {
                skillSlots[i].init(ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(activeSkills[i]), player);
            }
        }
    }

    public HealthBarElement requestHealthElement()
    {
        // A new element on each call, parented under elementsParent.
        return Instantiate(healthElementPrefab, elementsParent).GetComponent<HealthBarElement>();
    }

    public DurationElement RequestDurationElement()
    {
        return Instantiate(durationElementPrefab, elementsParent).GetComponent<DurationElement>();
    }

    public void setPlayerGodMode(bool enable, float duration)
    {
        HealthHandler playerHealth = player.GetComponent<HealthHandler>();
        playerHealth.setGodMode(enable);
        // A positive duration restores the opposite setting afterwards; WaitForSeconds uses scaled
        // time, so the wait stalls while the game is paused.
        if (duration > 0)
        {
            StartCoroutine(revertGodMode(playerHealth, !enable, duration));
        }
    }

    private IEnumerator revertGodMode(HealthHandler playerHealth, bool enable, float duration)
    {
        yield return new WaitForSeconds(duration);
        playerHealth.setGodMode(enable);
    }

    public void SetCameraShake(float amplitude, float frequency, float time = -1f, bool fading = false)
    {
        // A negative time stands for 60 seconds of shake.
        mainCamera.GetComponent<CameraFollow>().shake(time < 0 ? 60f : time, amplitude);
    }

    public void pauseGame()
    {
        Time.timeScale = 0.0f;
    }

    public void resumeGame()
    {
        Time.timeScale = 1.0f;
    }

    public void AllObjectivesCompleted()
    {
        if (gameRunning)
        {
            // Keeps the player from dying once every objective is done.
            player.GetComponent<HealthHandler>().setGodMode(true);
        }
    }

    public void completeMission()
    {
        MissionController.Instance.CompleteObjectives();
    }

    public void debugEndGame(bool success)
    {
        // If an end is already pending, endGame starts nothing new, but that routine still reads
        // this forced result.
        _forcedResult = success;
        endGame(0.0f);
    }

    // Ends the level after the delay: the mission's result goes to GameData and the results screen shows it.
    public void endGame(float delay)
    {
        if (_endGameRoutine == null)
        {
            // Calls while an end is pending are ignored, so the first delay wins.
            _endGameRoutine = StartCoroutine(endGameRoutine(delay));
        }
    }

    private IEnumerator endGameRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        gameRunning = false;
        // Success needs every mandatory objective done and the player alive, unless the result is
        // forced.
        bool success = _forcedResult ?? (MissionController.Instance.AreAllMandatoryObjectivesCompleted() && !player.GetComponent<HealthHandler>().isDead());
        _forcedResult = null;

        bool liveEvent = GameData.Instance.isLiveEventSession();
        // Live event levels never mark campaign progress.
        if (success && !liveEvent)
        {
            GameData.Instance.setLevelAsCompleted(GameData.Instance.getSessionLevel());
            GameData.Instance.levelCompleted();
        }
        player.GetComponent<PlayerController>().setShowingEndResults(true);
        if (liveEvent)
        {
            endLiveEvent(success);
        }
        else
        {
            resultsScreen.showResults(success);
        }
        // Cleared after the results show; gameRunning is already false, so Update's death check
        // cannot end the level again.
        _endGameRoutine = null;
    }

    // A live event's level ends on its leaderboard: the event's rewards won (one an objective completed) are paid once each, as the
    // progress first reaches them, and its progress and finish are kept; its time goes to the event's leaderboards, but for a boss
    // fight lost (the boss alive), whose time is not a kill's.
    private void endLiveEvent(bool success)
    {
        LiveEvent liveEvent = GameData.Instance.getSessionLiveEvent();
        int won = 0;
        foreach (ObjectiveData objective in GameData.Instance.GetCurrentMission().ObjectivesData)
        {
            won += objective.Objective.IsObjectiveCompleted ? 1 : 0;
        }
        // For example, with 3 objectives completed, 5 rewards and progress 1, rewards 1 and 2 are
        // paid and progress becomes 3; a replay winning fewer than the progress pays nothing and
        // keeps the progress.
        won = Mathf.Min(won, liveEvent.rewards.Count);
        int paid = GameData.Instance.getLiveEventProgress(liveEvent.eventLevel);
        for (int i = paid; i < won; i++)
        {
            payLiveEventReward(liveEvent, i);
        }
        GameData.Instance.setLiveEventProgress(liveEvent.eventLevel, Mathf.Max(won, paid));
        GameData.Instance.setLiveEventFinished(liveEvent.eventLevel);
        GameData.Instance.savePlayerData();
        liveEventResults.leaderboardsResultPopup.SetActive(true);
        liveEventResults.sendScore(success || liveEvent.eventType != "BOSSFIGHT");
    }

    private void payLiveEventReward(LiveEvent liveEvent, int index)
    {
        LiveEventReward reward = liveEvent.rewards[index];
        switch (reward.rewardType)
        {
            case RewardType.REWARD_COINS:
                GameData.Instance.addCoins(reward.amount, "LiveEvent");
                break;
            case RewardType.REWARD_GEMS:
                GameData.Instance.addGems(reward.amount, "LiveEvent");
                break;
            case RewardType.REWARD_CHEST:
                // Chests are not opened here but held for continueLiveEvent.
                _liveEventChests.Add(ChestsConfig.Instance.GetChest(reward.chestName));
                break;
        }
        // Rank points come with every paid reward and are matched by index, so rankPointsRewards
        // needs an entry for each reward paid.
        GameData.Instance.addPlayerRankPoints(liveEvent.rankPointsRewards[index]);
    }

    // The live event's leaderboards continue to the menu; a chest won opens first, as the results screen opens one.
    public void continueLiveEvent()
    {
        // With no chest, the failure screen's continue takes the player on.
        if (_liveEventChests.Count == 0)
        {
            resultsScreen.failureScreen.continuePressed();
            return;
        }
        endGameEvents();
        liveEventResults.leaderboardsResultPopup.SetActive(false);
        // The panel gets a copy and the list is emptied, so a second call takes the no-chest path.
        resultsScreen.chestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>(_liveEventChests);
        _liveEventChests.Clear();
        resultsScreen.chestOpeningPanel.gameObject.SetActive(true);
    }

    // Sent once when the player leaves the level's results.
    public void endGameEvents()
    {
        if (_endGameEventsSent)
        {
            return;
        }
        _endGameEventsSent = true;

        // Records the player's health percentage at the end of the mission before the events go
        // out.
        GameData.Instance.SetPlayerHealthAtTheEndOfMission(player.GetComponent<HealthHandler>().getHealthPercentage());
        var swrveEvent = new SWRVE.EventBuilder();
        swrveEvent.AddParam("missionId", GameData.Instance.getTotalMissionNo());
        swrveEvent.AddParam("kills", GameData.Instance.getSessionKillCount());
        SWRVE.SendEvent("mission.end", swrveEvent);
        SWRVE.SendUserAttributes(false);
    }

    public static void increaseMeshBounds(GameObject obj, float factor)
    {
        foreach (MeshFilter meshFilter in obj.GetComponentsInChildren<MeshFilter>())
        {
            // meshFilter.mesh gives this object its own copy of the mesh, so the scaled bounds
            // leave other users of the shared mesh untouched; size scales about the centre, so
            // factor 2 doubles each side.
            Bounds bounds = meshFilter.mesh.bounds;
            bounds.size *= factor;
            meshFilter.mesh.bounds = bounds;
        }
    }
}
