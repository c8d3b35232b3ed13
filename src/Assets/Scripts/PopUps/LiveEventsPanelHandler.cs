/*
 * Shows a horizontal row of live event tiles once the tournament request has completed, or a
 * waiting-for-rewards panel while tournament results are still pending. Generate polls once a
 * second until LiveEventsController reports the request complete, then builds tiles into _tiles or
 * hands over to CheckingForResultsAvailability. That checker polls for a new tournament message
 * and calls ReGenerate when one arrives. After an hour it also turns locally stored results into
 * end messages. OnEnable starts generation; OnDisable destroys the tiles and stops every coroutine
 * on this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsPanelHandler : MonoBehaviour
{
    public Canvas MainCanvas;

    public LiveEventChestSwitchHandler ChestsSwitcherHandler;

    public GameObject tileContainer;
    public LiveEventsTileHandler hordeTilePrefab;
    public LiveEventsTileHandler bossFightTilePrefab;
    public LiveEventsTileHandler nextEventTilePrefab;
    public TournamentResultTileHandler tournamentResultTilePrefab;

    public LiveEventsEntrancePopupHandler EntranceFeePopup;

    public GameObject LoadingImage;
    public GameObject WaitingForRewardsPanel;
    public RankPointsHandler rankPointsHandler;

    [Header("Horde Visual Elements")]
    public LiveEventHordeEnvironmentPrefabConfig[] LiveEventHordeEnvironments;
    public string[] LiveEventHordeEnemiesForLevelPrefabPath;

    [Header("BossFight Visual Elements")]
    public LiveEventHordeEnvironmentPrefabConfig[] LiveEventBossFightEnvironments;
    public string[] LiveEventBossFightEnemiesForLevelPrefabPath;

    [Header("Other Settings")]
    public Sprite CoinsCurrencySprite;
    public Sprite GemsCurrencySprite;

    /// <summary>
    /// Spawned tiles in creation order, with the next-event tile always last. It stays null until
    /// Generate first builds tiles, and DestroyTiles leaves destroyed entries in place rather than
    /// removing them.
    /// </summary>
    List<GameObject> _tiles;
    [HideInInspector]
    public LiveEventsInfoPanelHandler CurrentInfoPanel;
    public LiveEventsAllBackgroundsHandler HordeBackgroundsHandler;
    public LiveEventsAllBackgroundsHandler BossFightsBackgroundsHandler;

    // Last time (seconds) when checked for swim results. We do not want to check after every second, just every X seconds
    long LastSwimCheck = -1;

    /// <summary>
    /// Loops once a second, showing LoadingImage, until tiles are built or the waiting branch runs.
    /// If the request completes with no pending rewards but zero events, it keeps looping and waits
    /// again.
    /// </summary>
    IEnumerator Generate()
    {
        bool Generated = false;

        while (!Generated)
        {
            if (LiveEventsController.Instance.isRequestTournamentsCompleted())
            {
                // Read on every pass, so messages that arrived while waiting are picked up on the
                // next second.
                List<SWIMManager.TournamentEndMessage> unreadTournEndMsgs = GameData.Instance.GetTournamentEndMessages();
                // All results have been calculated (the timer has expired)
                if (GameData.Instance.getLastTournamentEndTimestamp() <= 0)
                {
                    WaitingForRewardsPanel.SetActive(false);

                    // The events are laid out by index, and that index also sets each tile's x
                    // position below.
                    List<LiveEvent> currentEvents = LiveEventsController.Instance.getEvents(true);

                    if (currentEvents.Count > 0)
                    {
                        _tiles = new List<GameObject>();

                        // Instantiate every event's tile (next event tile included)
                        int buttonId = 0;
                        for (int i = 0; i < currentEvents.Count; i++)
                        {
                            SWIMManager.TournamentEndMessage endMsgToDisplay = null;
                            for (int j = 0; j < unreadTournEndMsgs.Count; j++)
                            {
                                // An end message belongs to the event one level below it. For
                                // example, an event with eventLevel 0 takes the message whose
                                // tcfg.eventLevel is 1.
                                if (unreadTournEndMsgs[j].tcfg.eventLevel == currentEvents[i].eventLevel + 1)
                                {
                                    endMsgToDisplay = unreadTournEndMsgs[j];
                                    break;
                                }
                            }//for unreadTournEndMsgs

                            GameObject instantiated_go = null;
                            // An unread result replaces that event's normal tile, whatever the
                            // event type.
                            if (endMsgToDisplay != null)
                            {
                                var tournResTile = Instantiate(tournamentResultTilePrefab, tileContainer.transform);
                                tournResTile.setTournamentResult(endMsgToDisplay);
                                // The pre-increment makes button IDs start at 1. They count only
                                // tiles actually created, so an event whose type is neither HORDE
                                // nor BOSSFIGHT gets no ID.
                                tournResTile.setButtonId(++buttonId);
                                instantiated_go = tournResTile.gameObject;
                            }
                            else if (currentEvents[i].eventType == "HORDE")
                            {
                                var evTile = (LiveEventsHordeTileHandler)Instantiate(hordeTilePrefab, tileContainer.transform);
                                evTile.SetEvent(currentEvents[i], this);
                                evTile.SetButtonsID(++buttonId);
                                instantiated_go = evTile.gameObject;
                            }
                            else if (currentEvents[i].eventType == "BOSSFIGHT")
                            {
                                var evTile = (LiveEventsBossFightTileHandler)Instantiate(bossFightTilePrefab, tileContainer.transform);
                                evTile.SetEvent(currentEvents[i], this);
                                evTile.SetButtonsID(++buttonId);
                                instantiated_go = evTile.gameObject;
                            }

                            // Tiles are spaced 450 units apart by event index, e.g. index 2 sits
                            // at x = 900. An event with an unrecognised type leaves its slot
                            // empty.
                            if (instantiated_go != null)
                            {
                                instantiated_go.GetComponent<RectTransform>().anchoredPosition = new Vector3(i * 450, 0, 0);
                                _tiles.Add(instantiated_go);
                            }
                        }//for

                        // Next Evernt
                        LiveEventsNextEventTileHandler nextEventTile = (LiveEventsNextEventTileHandler)Instantiate(nextEventTilePrefab, tileContainer.transform);
                        // The next-event tile gets no event of its own; only the panel reference
                        // is passed.
                        nextEventTile.SetEvent(null, this);
                        // Positioned by tile count rather than by event index, one step after the
                        // tiles added so far.
                        nextEventTile.GetComponent<RectTransform>().anchoredPosition = new Vector3(_tiles.Count * 450, 0, 0);
                        _tiles.Add(nextEventTile.gameObject);

                        Generated = true;
                        LoadingImage.SetActive(false);
                        yield break;
                    }
                }
                else // Waiting for Rewards
                {
                    // If a new tournament message is already present, the waiting panel is hidden
                    // at once. Either way the checker below runs, and it regenerates once it sees
                    // that message.
                    if (!GameData.Instance.hasNewTournamentMessageArrived())
                    {
                        WaitingForRewardsPanel.SetActive(true);
                        LoadingImage.SetActive(false);
                    }
                    else
                    {
                        WaitingForRewardsPanel.SetActive(false);
                        LoadingImage.SetActive(false);
                    }

                    StartCheckingForRewardsAvailability();
                    Generated = true;

                    yield break;
                }
            }//if
            // Reached when the request is still running, or when it completed with no events and
            // no pending rewards.
            LoadingImage.SetActive(true);
            yield return CoroutineUtils.General.WaitFor1000Ms;
        }
    }

    /// <summary>
    /// If no events are cached, asks the controller for tournaments before starting Generate, which
    /// then waits for that request to complete.
    /// </summary>
    public void ReGenerate()
    {
        var curEvents = LiveEventsController.Instance.getEvents(true);
        if (curEvents.Count == 0)
        {
            LiveEventsController.Instance.requestTournaments(0f);
        }
        StartCoroutine(Generate());
    }

    /// <summary>
    /// Every background's NoLeaderboardsCameraObject, for both event types, is switched off before
    /// tiles are generated. Then the menu-entry event is sent through SWRVE.
    /// </summary>
    void OnEnable()
    {
        for (int i = 0; i < HordeBackgroundsHandler.Backgrounds.Length; i++)
        {
            HordeBackgroundsHandler.Backgrounds[i].NoLeaderboardsCameraObject.active = false;
        }

        for (int i = 0; i < BossFightsBackgroundsHandler.Backgrounds.Length; i++)
        {
            BossFightsBackgroundsHandler.Backgrounds[i].NoLeaderboardsCameraObject.active = false;
        }

        ReGenerate();
        SWRVE.SendEvent("menu.enterLiveEvent", null);
    }

    /// <summary>
    /// Destroys the tiles but keeps the list. Unity destroys objects at the end of the frame, after
    /// which those entries compare equal to null; CheckIfWaitingForRewardsIsToBeDisplayed counts
    /// them that way.
    /// </summary>
    public void DestroyTiles()
    {
        if (_tiles != null)
        {
            for (int i = 0; i < _tiles.Count; i++)
            {
                if (_tiles[i] != null)
                {
                    Destroy(_tiles[i]);
                }
            }
        }
    }

    public void OnDisable()
    {
        DestroyTiles();

        if (CurrentInfoPanel != null)
        {
            Destroy(CurrentInfoPanel.gameObject);
        }

        EntranceFeePopup.gameObject.SetActive(false);

        // Stops Generate and the results checker, so reopening the panel starts fresh through
        // OnEnable.
        StopAllCoroutines();
    }

    /// <summary>
    /// Requires _tiles to have been built by Generate. It fires only when every counted tile but
    /// one is already gone and exactly one is flagged to be destroyed. Example: 4 tiles, one
    /// without a LiveEventsTileHandler, gives count 3; two null entries and one flagged tile make 2
    /// == 3 - 1, so it triggers.
    /// </summary>
    public void CheckIfWaitingForRewardsIsToBeDisplayed()
    {
        int nullTiles = 0;
        int destrTiles = 0;
        // _tiles.Count excluding summary tiles
        int count = _tiles.Count;

        for (int i = 0; i < _tiles.Count; ++i)
        {
            // Null entries are skipped before the component check, so they stay in count.
            if (_tiles[i] == null)
            {
                nullTiles++;
                continue;
            }

            if (_tiles[i].GetComponent<LiveEventsTileHandler>())
            {
                // We want to destroy only actual event tiles
                if (_tiles[i].GetComponent<LiveEventsTileHandler>().GetIsToBeDestroyed())
                {
                    destrTiles++;
                }
            }
            else
            {
                // Tiles without a LiveEventsTileHandler are removed from the expected total.
                count--;
            }
        }//for

        if (nullTiles == (count - 1) && destrTiles == 1)
        {
            // check rewards;
            if (GameData.Instance.getLastTournamentEndTimestamp() > 0)
            {
                // A recorded tournament end timestamp means results are still due, so the panel
                // waits for them instead of reloading.
                WaitingForRewardsPanel.SetActive(true);
                LoadingImage.SetActive(false);
                StartCheckingForRewardsAvailability();
            }
            else    // Request tournament
            {
                // With no pending end, the remaining tiles are cleared and a fresh tournament
                // request feeds a new Generate.
                DestroyTiles();
                LoadingImage.SetActive(true);
                WaitingForRewardsPanel.SetActive(false);
                LiveEventsController.Instance.requestTournaments(0f);
                StartCoroutine(Generate());
            }
        }
    }

    /// <summary>
    /// Runs once a second until a new tournament message arrives, then clears the pending-end
    /// timestamp and rebuilds the tiles.
    /// </summary>
    IEnumerator CheckingForResultsAvailability()
    {
        while (true)
        {

            if (GameData.Instance.hasNewTournamentMessageArrived())
            {
                WaitingForRewardsPanel.SetActive(false);
                // Setting -1 sends Generate into its tile-building branch, which needs a timestamp
                // of 0 or less. Saving keeps that state across restarts.
                GameData.Instance.setLastTournamentEndTimestamp(-1);
                GameData.Instance.savePlayerData();
                ReGenerate();
                yield break;
            }

            // Seconds after the last tournament end before locally stored results are used, which
            // is one hour.
            long timeThreshold = 3600;
            long currentTimestamp = Utils.getSystemTimestamp();

            // Request new messages from the server every X seconds
            if (LastSwimCheck == -1 || currentTimestamp - LastSwimCheck > 30)
            {
                // Messages are requested at most once every 30 seconds. The -1 start value forces
                // a request on the first pass; after a request at t = 100 the next comes at t =
                // 131 or later.
                SWIMManager.RequestGetMessages();

                LastSwimCheck = currentTimestamp;
            }

            long diff = currentTimestamp - GameData.Instance.getLastTournamentEndTimestamp();

            if (diff >= timeThreshold)
            {
                // Stored results are converted only once the hour has passed.
                List<PlayerData.LastTournamentResult> lastLiveEventTournamentsResults = GameData.Instance.getLastLiveEventTournamentsResults();
                if (lastLiveEventTournamentsResults.Count > 0)
                {
                    // This is fallback mechanism, we should arrive here ONLY if the server didn't calculate the result
                    bool anyResultReceived = false;
                    for (int i = 0; i < lastLiveEventTournamentsResults.Count; i++)
                    {
                        // we "overwrite" the result with -1 only explicitly since default is 0, and
                        //  0 might be a wrong return value from the server
                        if (lastLiveEventTournamentsResults[i].playerPosition > -1)
                        {
                            // Builds an end message from the stored result. Its eventLevel of i +
                            // 1 makes Generate's lookup match it to the event with eventLevel i.
                            SWIMManager.TournamentEndMessage result = new SWIMManager.TournamentEndMessage();
                            result.bp = lastLiveEventTournamentsResults[i].playerPosition;
                            result.sv = lastLiveEventTournamentsResults[i].playerScore;
                            result.tid = lastLiveEventTournamentsResults[i].tournamentId;
                            result.n = "FakeResult_" + i;
                            result.tcfg = new SWIMManager.TournamentCustomConfig();
                            result.tcfg.eventLevel = i + 1;
                            GameData.Instance.AddTournamentEndMessage(result);
                            anyResultReceived = true;
                        }
                    }

                    if (anyResultReceived)
                    {
                        // Cleared once any result was converted, so the same results are not added
                        // again on the next second's pass.
                        GameData.Instance.clearLastLiveEventTournamentsResults();
                        GameData.Instance.savePlayerData();
                    }
                }
            }
            yield return CoroutineUtils.General.WaitFor1000Ms;
        }
    }

    /// <summary>
    /// Each call starts a separate checker loop; OnDisable's StopAllCoroutines is what ends them.
    /// </summary>
    public void StartCheckingForRewardsAvailability()
    {
        StartCoroutine(CheckingForResultsAvailability());
    }
}
