/*
 * Keeps one scene-persistent list of LiveEvent objects built from the tournaments that
 * LeaderboardController returns, and answers queries about which events are active, upcoming or
 * playable. requestTournaments starts a delayed coroutine that asks for tournaments.
 * getTournamentsCompleted then rebuilds the list from scratch, reading each event's settings from
 * SWRVE resource attributes, runs the horde-progress check and notification scheduling, and stores
 * the time at which Update will request again. _nextRequestTournamentsTimestamp also serves as the
 * completion flag: it is zeroed when a request starts and set to a nonzero value once a response
 * is processed. playLiveEvent records the chosen event in GameData and moves to the Game scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Swim.Social;

public class LiveEventsController : MonoBehaviour {
  /// <summary>
  /// Set by the Instance getter or by the first Awake; any later controller destroys itself in
  /// Awake.
  /// </summary>
  private static LiveEventsController _instance;

  /// <summary>
  /// Will show only events of the given type if different than -1
  /// </summary>
  private int _debugEventTypeToShow = -1;

  // live events will be cleared on each leaderboard request response
  private List<LiveEvent> _events;

  /// <summary>
  /// Event remembered when playLiveEvent was blocked by a missing connection, so the retry routine
  /// can replay it from the connection popup's callback.
  /// </summary>
  private LiveEvent _retryConnectionLiveEvent;

  /// <summary>
  /// Unix-seconds time at which Update requests tournaments again. It is 0 while a request is
  /// pending and -1 when no event was running at the last response, which means no automatic
  /// refresh is planned.
  /// </summary>
  private long _nextRequestTournamentsTimestamp;

  /// <summary>
  /// Set by the eventWepReq console command; while true, isWeaponRequirementsMet passes every
  /// event.
  /// </summary>
  private bool _debugDisableWeaponRequirements;

  /// <summary>
  /// Falls back to a scene search when nothing has registered yet, so it still returns null if no
  /// controller exists in any loaded scene.
  /// </summary>
  public static LiveEventsController Instance {
    get {
      if (_instance == null) {
        _instance = FindObjectOfType<LiveEventsController>();
      }

      return _instance;
    }
  }

  /// <summary>
  /// A duplicate first makes the surviving instance re-run processLiveEvents, then destroys itself
  /// before DontDestroyOnLoad, the list reset or command registration are reached.
  /// </summary>
  private void Awake() {
    if(_instance) {
      if(_instance != this) {
        _instance.processLiveEvents();
        Destroy(gameObject);
        return;
      }
    }
    else {
      _instance = this;
    }

    DontDestroyOnLoad(gameObject);

    // Starts with an empty list so the query methods can iterate _events before the first response
    // arrives.
    clearLiveEvents();

    ConsoleCommandManager.RegisterConsoleCommand("eventtype", eventTypeCmd, "will show only events of a given type");
    ConsoleCommandManager.RegisterConsoleCommand("eventWepReq", eventWepReqCmd, "disable/enable weapon requirements for events");
  }

  private void Start() {
    requestTournaments();
  }

  private void Update() {
    // A stored time of 0 (request pending) or -1 (no running event) disables the refresh.
    // Otherwise the first frame at or past the stored time triggers it, and requestTournaments
    // zeroes the timestamp so it fires only once.
    if(_nextRequestTournamentsTimestamp > 0 && Utils.getSystemTimestamp() >= _nextRequestTournamentsTimestamp) {
      requestTournaments();
    }
  }

  private void getTournamentsCompleted(bool success, List<TournamentData> td) {
    if(!success) {
      // On failure the request is retried half a second later, and the previous event list is kept
      // until a response succeeds.
      requestTournaments(0.5f);
      return;
    }

    // The list is rebuilt on every successful response, so events missing from the new response
    // disappear.
    clearLiveEvents();
    
    var tournaments = LeaderboardController.Instance.currentTournaments;
    Dictionary<int, int> leagueBaseLeaderboardIds = new Dictionary<int, int>();

    if(tournaments != null) {
      foreach(Tournament t in tournaments) {
        var leagueIds = new List<int>();
        var liveEventResourceName = getTournamentSWRVEAttribute(t.id, "LiveEventConfig");

        foreach(TournamentLeague tl in t.leagues) {
          if(tl.leaderboard_id > 0) {
            if(leagueBaseLeaderboardIds.ContainsKey(t.id)) {
              leagueBaseLeaderboardIds[t.id] = Mathf.Min(leagueBaseLeaderboardIds[t.id], tl.leaderboard_id);
            }
            else {
              leagueBaseLeaderboardIds[t.id] = tl.leaderboard_id;
            }
          }
        }

        // A league is listed for the event only if its per-league tournament data has at least one
        // entry; null or empty data leaves it out.
        foreach(TournamentData tournamentData in t.tournamentDataPerLeague) {
          if(tournamentData.data != null) {
            if(tournamentData.data.Count > 0) {
              leagueIds.Add(tournamentData.leagueId);
            }
          }
        }

        // addLiveEvent can still drop the tournament if it has ended or has no LiveEventConfig
        // attribute.
        addLiveEvent(t.start_date, t.end_date, t.id, leagueIds.ToArray());
      }
    }

    // Runs after the rebuild so that notification scheduling sees the new events.
    processLiveEvents();
    // The next refresh is planned for when the soonest-ending active event ends; the value is -1
    // when none is active.
    _nextRequestTournamentsTimestamp = getUpcomingTimeOfNextEvent();
    // Listeners are notified only after both the list and the refresh time are updated.
    GameEvents.OnLiveEventsEvent();
  }

  /// <summary>
  /// Waits in real time, so Time.timeScale does not affect the delay. Without a SocialSDK instance
  /// nothing is requested and the timestamp stays 0, so no refresh happens until requestTournaments
  /// is called again.
  /// </summary>
  private IEnumerator requestTournamentsCoroutine(float delay) {
    yield return new WaitForSecondsRealtime(delay);

    if(SocialSDK.Instance != null) {
      LeaderboardController.Instance.GetTournaments(getTournamentsCompleted);
    }
  }

  /// <summary>
  /// Zeroing the timestamp marks a request as pending and stops Update from starting another one
  /// meanwhile.
  /// </summary>
  public void requestTournaments(float delay = 0) {
    _nextRequestTournamentsTimestamp = 0;
    StartCoroutine(requestTournamentsCoroutine(delay));
  }

  /// <summary>
  /// True once a response has been processed (the next refresh time or -1). False from the moment a
  /// request starts, including while a failed response waits to retry.
  /// </summary>
  public bool isRequestTournamentsCompleted() {
    return _nextRequestTournamentsTimestamp != 0;
  }

  private void processLiveEvents() {
    checkHordeLevelProgression();
    sheduleLocalNotification();
  }

  /// <summary>
  /// Compares against the end time saved by playLiveEvent. Once that time has passed, the saved end
  /// is cleared, kept as the last tournament end if tournament results exist, and all horde
  /// progress is wiped. Zeroing the saved end makes this run once per played event.
  /// </summary>
  private void checkHordeLevelProgression() {
    long liveEventEndTimestamp = GameData.Instance.getLiveEventEndTimestamp();

    if (liveEventEndTimestamp > 0) {
      if (Utils.getSystemTimestamp() >= liveEventEndTimestamp) {
        GameData.Instance.setLiveEventEndTimestamp(0);
        if (GameData.Instance.getLastLiveEventTournamentsResults().Count > 0) {
          GameData.Instance.setLastTournamentEndTimestamp(liveEventEndTimestamp);
        }
        clearHordeProgress();
      }
    }
  }
  
  /// <summary>
  /// Raises the offer counter by one, then resets the played count, progress, best times and
  /// leaderboard layouts, and saves player data once at the end.
  /// </summary>
  public void clearHordeProgress() {
    GameData.Instance.SetLiveEventsOfferCounter(GameData.Instance.GetLiveEventsOfferCounter() + 1);
    GameData.Instance.resetLiveEventPlayedCount();
    GameData.Instance.clearLiveEventsProgress();
    GameData.Instance.clearLiveEventBestTimes();
    GameData.Instance.clearLeaderboardsLayouts();
    GameData.Instance.savePlayerData();
  }

  /// <summary>
  /// Schedules a notification for when the soonest-ending active event ends and, if a horde event
  /// is playable, a second one an hour before that end. Nothing is scheduled when notifications are
  /// off or no event is active.
  /// </summary>
  public void sheduleLocalNotification() {
    if(!GameData.Instance.allowedNotifications) {
      return;
    }

    long notificationTimestamp = GameData.Instance.getLiveEventNotificationTimestamp();
    long timestamp = getUpcomingTimeOfNextEvent();

    if(timestamp > 0) {
      // Reschedules when the saved notification time has passed or the target changed. For
      // example, with saved 1000, now 900 and target 1000 nothing happens; a target of 1200
      // reschedules.
      if(Utils.getSystemTimestamp() >= notificationTimestamp || timestamp != notificationTimestamp) {
        notificationTimestamp = timestamp;

        GameData.Instance.setLiveEventNotificationTimestamp(notificationTimestamp);
        PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_EVENTS, TimeSpan.FromSeconds(notificationTimestamp - Utils.getSystemTimestamp()), "Space Pioneer", Localizer.text("LIVE_EVENTS_NOTIFICATION"));

        // For example, 5400 s left puts the reminder 1800 s from now. With one hour or less left,
        // no reminder is scheduled.
        long remainingTimeOfEvent = getRemainingTimeOfCurrentEvent() - 3600; // 1 hour before end of event
        bool isNeccessaryToShowEndNotification = isPlayingHordeEventPossible();
        if (remainingTimeOfEvent>0 && isNeccessaryToShowEndNotification) {
          PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_EVENTS_END, TimeSpan.FromSeconds(remainingTimeOfEvent), "Space Pioneer", Localizer.text("MESSAGE_HORDE_END"));
        }
      }
    }
  }

  /// <summary>
  /// Splits on ';' and returns the value of the first [min,max]=value entry whose range contains
  /// arrayIndex. With capArrayIndexToArraySize the last piece also matches any index above its min,
  /// so indexes past the table reuse its value, while indexes below every min get defaultValue. A
  /// trailing ';' makes the last piece empty, so the cap then never matches.
  /// </summary>
  private float getValueFromArrayDefinedByString(string arrayDefinition, int arrayIndex, float defaultValue = 1, bool capArrayIndexToArraySize = false) {
    // i.e. "[0,0]=1; [1,1]=2; [2,8]=3;" -> will evaluate to 2 if the arrayIndex is 1 and defaultValue if the index is 10
    string[] s = arrayDefinition.Split(new char[] { ';' });

    for (int i = 0; i < s.Length; i++) {
      string val = s[i].Trim();
      string[] kv = val.Split(new char[] { '=' });

      if (kv.Length == 2) {
        string[] k = kv[0].Split(new char[] { ',' });

        if (k.Length == 2) {
          int min = 0;
          // Bounds that fail to parse become 0, so a malformed min matches every non-negative
          // index.
          int.TryParse(k[0].Trim(new char[] { '[' }).Trim(), out min);

          int max = 0;
          int.TryParse(k[1].Trim(new char[] { ']' }).Trim(), out max);

          if (arrayIndex >= min) {
            // For example, "[1,10]=1.0; [11,20]=1.5" with index 25 returns 1.5 with the cap and
            // defaultValue without it.
            if (arrayIndex <= max || (i == s.Length - 1 && capArrayIndexToArraySize)) {
              float ret = 1;
              // Invariant culture keeps '.' as the decimal separator on every device locale. A
              // value that fails to parse yields 0, not 1, because TryParse overwrites ret.
              float.TryParse(kv[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ret);

              return ret;
            }
          }
        }
      }
    }

    return defaultValue;
  }

  /// <summary>
  /// Both multipliers are looked up by player level with the cap on, so levels above the last range
  /// use its value. A level below every min, such as 0, gets 1.
  /// </summary>
  private void initializeEventDifficultyFromSWRVE(LiveEvent liveEvent) {
    string difficultyDamageMultiplierDefinition = SWRVE.GetResourceAttribute<string>(liveEvent.resourceName, "DifficultyDamageMultiplier", "[1,9999]=1.0");
    liveEvent.difficultyDamageMultiplier = getValueFromArrayDefinedByString(difficultyDamageMultiplierDefinition, GameData.Instance.getPlayerLevel(), 1, true); 
    string difficultyHealthMultiplierDefinition = SWRVE.GetResourceAttribute<string>(liveEvent.resourceName, "DifficultyHealthMultiplier", "[1,9999]=1.0");
    liveEvent.difficultyHealthMultiplier = getValueFromArrayDefinedByString(difficultyHealthMultiplierDefinition, GameData.Instance.getPlayerLevel(), 1, true); 
    
    liveEvent.xpMultiplierForEnemies = SWRVE.GetResourceAttribute<float>(liveEvent.resourceName, "XpMultiplierForEnemies", 1);
  }

  /// <summary>
  /// Each comma-separated entry that starts with an integer becomes a currency reward: gems if its
  /// text contains GEMS in any case, coins otherwise. For example, "500 Gems" gives 500 gems and
  /// "200 coins" gives 200 coins. Any other entry goes whole to LiveEventReward's string
  /// constructor. Rewards keep config order, which the horde panels rely on when pairing them with
  /// rankPointsRewards by position.
  /// </summary>
  private void initializeEventRewardsFromSWRVE(LiveEvent liveEvent) {
    string eventRewards = SWRVE.GetResourceAttribute<string>(liveEvent.resourceName, "EventRewards");
    string[] rewards = eventRewards.Split(new char[] { ',' });

    // expected $HC $SC or Chest[;n]
    for (int i = 0; i < rewards.Length; i++) {
      rewards[i] = rewards[i].Trim();

      int amount;
      // Only the text before the first space is tried as the amount.
      if (int.TryParse(rewards[i].Split(new char[] { ' ' })[0], out amount)) {
        GameCurrency type = rewards[i].ToUpper().Contains("GEMS") ? GameCurrency.GEMS : GameCurrency.COINS;

        liveEvent.rewards.Add(new LiveEventReward(amount, type));
      }
      else {
        liveEvent.rewards.Add(new LiveEventReward(rewards[i]));
      }
    }
  }

  private void initializeRankPointsRewardsFromSWRVE(LiveEvent liveEvent) {
    string rankPointsRewards = SWRVE.GetResourceAttribute<string>(liveEvent.resourceName, "RankPointsRewards");
    // The horde panels read rankPointsRewards[i] for each reward i, so this list needs at least as
    // many entries as rewards.
    liveEvent.rankPointsRewards = new List<int>(Utils.getArrayOfIntsFromString(rankPointsRewards));
  }

  private void initializeHordeEventFromSWRVE(LiveEvent liveEvent) {
    liveEvent.hordeSWRVEConfig = SWRVE.GetResourceAttribute<string>(liveEvent.resourceName, "HordeConfig");
  }

  private void initializeBossFightEventFromSWRVE(LiveEvent liveEvent) {
    // no additional settings needed
  }

  /// <summary>
  /// Expects "NAME level", and the upper-cased name must be a key of the skills dictionary. For
  /// example, "rifle 12" gives RIFLE at level 12, and "rifle" alone gives level 1. "rifle x" gives
  /// level 0, which isWeaponRequirementsMet treats as no requirement.
  /// </summary>
  private void initializeWeaponRequirementFromSWRVE(LiveEvent liveEvent) {
    // expected is [id levels]. i.e [rifle 12]. if no level is specified it defaults to 1
    string weaponRequirement = SWRVE.GetResourceAttribute<string>(liveEvent.resourceName, "WeaponRequirement");
    string[] weaponRequirementSplitted = weaponRequirement.Split(new char[] { ' ' });

    if (weaponRequirementSplitted.Length >= 1) {
      int level = 1;

      if (weaponRequirementSplitted.Length >= 2) {
        int.TryParse(weaponRequirementSplitted[1].Trim(), out level);
      }

      string wpName = weaponRequirementSplitted[0].Trim().ToUpper();
      if (wpName != string.Empty && GameData.Instance.getSkills().SkillsDictionary.ContainsKey(wpName)) {
        string wepId = GameData.Instance.getSkills().SkillsDictionary[wpName].Id;

        liveEvent.requiredWeaponId = ListConfig<WeaponSpecs, WeaponIds>.getIdByStringId(wepId);
        liveEvent.requiredWeaponName = wpName;
        liveEvent.requiredWeaponLevel = level;
      }
      else {
        // An empty name together with level 0 makes isWeaponRequirementsMet return true for this
        // event.
        liveEvent.requiredWeaponName = string.Empty;
        liveEvent.requiredWeaponId = WeaponIds.ASSAULT_RIFLE;
        liveEvent.requiredWeaponLevel = 0;
      }
    }
  }

  /// <summary>
  /// Skips ended tournaments and tournaments whose LiveEventConfig attribute is empty or missing.
  /// Events that have not started yet are kept so that getEvents can list upcoming ones.
  /// </summary>
  private void addLiveEvent(long startTime, long endTime, int tournamentId, int[] leagueIds) {
    string resourceName = getTournamentSWRVEAttribute(tournamentId, "LiveEventConfig");
    long systemTimestamp = Utils.getSystemTimestamp();

    if((systemTimestamp < endTime) && (resourceName != string.Empty)) {
      LiveEvent liveEvent = new LiveEvent();

      liveEvent.resourceName = resourceName;
      liveEvent.tournamentId = tournamentId;
      // An id that is missing or fails to parse leaves globalLeaderboardId at 0.
      int.TryParse(getTournamentSWRVEAttribute(tournamentId, "GlobalLeaderboardId"), out liveEvent.globalLeaderboardId);
      liveEvent.leagueIds = leagueIds;
      liveEvent.endTimestamp = endTime;
      liveEvent.startTimestamp = startTime;
      liveEvent.eventType = SWRVE.GetResourceAttribute<string>(resourceName, "EventType").ToUpper();
      // A config value of 1, which is also the default, becomes level 0.
      liveEvent.eventLevel = SWRVE.GetResourceAttribute<int>(resourceName, "EventLevel", 1) - 1; // 0 based indexing
      // Uses the upper-cased type. For example, type "horde" with MapConfig "Map1" gives
      // Config/LiveEvents/HORDE/Map1.
      liveEvent.mapConfig = "Config/LiveEvents/" + liveEvent.eventType + "/" + SWRVE.GetResourceAttribute<string>(resourceName, "MapConfig");
      liveEvent.requiredPlayerLevel = SWRVE.GetResourceAttribute<int>(resourceName, "RequiredPlayerLevel");
      // Only the text "true", in any case, enables the free first entry.
      liveEvent.firstEntryForFree = SWRVE.GetResourceAttribute<string>(resourceName, "FirstEntryForFree", "false").ToUpper() == "TRUE";
      liveEvent.setEntranceFeeFromString(SWRVE.GetResourceAttribute<string>(resourceName, "EntranceFee"));

      initializeEventDifficultyFromSWRVE(liveEvent);
      initializeEventRewardsFromSWRVE(liveEvent);
      initializeRankPointsRewardsFromSWRVE(liveEvent);
      initializeWeaponRequirementFromSWRVE(liveEvent);
     
      // Type-specific settings are read after the shared ones; other types keep only the shared
      // fields.
      if(liveEvent.eventType == "HORDE") {
        initializeHordeEventFromSWRVE(liveEvent);
      } else if (liveEvent.eventType == "BOSSFIGHT") {
        initializeBossFightEventFromSWRVE(liveEvent);
      }

      _events.Add(liveEvent);
    }
  }

  private void clearLiveEvents() {
    _events = new List<LiveEvent>();
  }

  /// <summary>
  /// Parses "yyyy-MM-dd HH:mm" and counts seconds from the Unix epoch. The subtraction ignores
  /// DateTime.Kind, so the text is effectively read as UTC. Returns -1 when the text does not match
  /// the format.
  /// </summary>
  private long dateTimeStringToTimestamp(string dateTimeString) {
    DateTime dt;
    if (DateTime.TryParseExact(dateTimeString, "yyyy-MM-dd HH:mm", null, System.Globalization.DateTimeStyles.None, out dt)) {
      DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
      return Convert.ToInt64((dt - start).TotalSeconds);
    }

    return -1;
  }

  /// <summary>
  /// With activeEventsOnly, returns events that have started and not ended; otherwise upcoming
  /// events are included too. Ended events never appear. For example, at time 500 an event spanning
  /// 600–900 is listed only when activeEventsOnly is false.
  /// </summary>
  public List<LiveEvent> getEvents(bool activeEventsOnly) {
    List<LiveEvent> result = new List<LiveEvent>();

    long timestamp = Utils.getSystemTimestamp();

    for(int i = 0; i < _events.Count; i++) {
      if(timestamp >= _events[i].startTimestamp || !activeEventsOnly) {
        if(timestamp < _events[i].endTimestamp) {
          result.Add(_events[i]);
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Returns -1 when no event is active, which makes the loop in wasAllLiveEventsFinished run zero
  /// times, so it returns true.
  /// </summary>
  public int getHighestActiveLiveEventLevel() {
    int level = -1;

    List<LiveEvent> liveEvents = getEvents(true); // only active events
    for(int i = 0; i < liveEvents.Count; i++) {
      if(liveEvents[i].eventLevel > level) {
        level = liveEvents[i].eventLevel;
      }
    }

    return level;
  }

  /// <summary>
  /// Checks every level from 0 up to the highest active level, so it returns false if any lower
  /// level is unfinished.
  /// </summary>
  public bool wasAllLiveEventsFinished() {
    for(int i = 0; i <= getHighestActiveLiveEventLevel(); i++) {
      if(!GameData.Instance.isLiveEventFinished(i)) {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// A horde event counts only once the player's level reaches its requiredPlayerLevel.
  /// </summary>
  public bool isPlayingHordeEventPossible() {
    List<LiveEvent> liveEvents = getEvents(true); // only active events
    for(int i = 0; i < liveEvents.Count; i++) {
      if(liveEvents[i].eventType == "HORDE" && GameData.Instance.getPlayerLevel() >= liveEvents[i].requiredPlayerLevel) {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// eventType must be upper case to match, because addLiveEvent stores types upper-cased.
  /// </summary>
  public bool isLiveEventAvailable(string eventType) {
    List<LiveEvent> liveEvents = getEvents(true);
    for(int i = 0; i < liveEvents.Count; i++) {
      if(liveEvents[i].eventType == eventType) {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Seconds until the soonest-ending active event ends. For example, events ending in 300 s and
  /// 900 s give 300. Returns -1 when no event is active or the list is null.
  /// </summary>
  public long getRemainingTimeOfCurrentEvent() {
    long minTime = long.MaxValue;
    long timestamp = Utils.getSystemTimestamp();

    if (_events == null) {
      return -1;
    }

    for (int i = 0; i < _events.Count; i++) {
      if (timestamp >= _events[i].startTimestamp && timestamp < _events[i].endTimestamp) {
        if (minTime >= _events[i].endTimestamp - timestamp) {
          minTime = _events[i].endTimestamp - timestamp;
        }
      }
    }

    return minTime != long.MaxValue ? minTime : -1;
  }

  /// <summary>
  /// Absolute end time of that event, computed as now plus the remaining seconds, or -1 when no
  /// event is active.
  /// </summary>
  public long getUpcomingTimeOfNextEvent() {
    long remainingTime = getRemainingTimeOfCurrentEvent();
    return remainingTime >= 0 ? Utils.getSystemTimestamp() + remainingTime : -1;
  }

  private void retryCheckConnection() {
    StartCoroutine(retryCheckConnectionRoutine());
  }

  /// <summary>
  /// Waits 100 ms of real time, then retries with the stored event, which goes through the
  /// connection check again.
  /// </summary>
  private IEnumerator retryCheckConnectionRoutine() {
    yield return CoroutineUtils.Realtime.WaitFor100Ms;
    playLiveEvent(_retryConnectionLiveEvent);
  }

  /// <summary>
  /// Does nothing during a scene transition. When offline, it stores the event and returns only if
  /// the connection popup exists and showPopup returns true; otherwise the event starts anyway.
  /// </summary>
  public void playLiveEvent(LiveEvent liveEvent) {
    if(TransitionManager.Instance.isTransitioning()) {
      return;
    }

    if(!InternetConnectionManager.Instance.isConnected()) {
      _retryConnectionLiveEvent = liveEvent;

      CheckInternetConnection checkInternetConnection = FindObjectOfType<CheckInternetConnection>();
      if(checkInternetConnection && checkInternetConnection.showPopup(retryCheckConnection)) {
        return;
      }
    }

    GameData.Instance.increaseLiveEventPlayedCount();
    GameData.Instance.savePlayerData();

    // checkHordeLevelProgression later compares against this saved end time to reset horde
    // progress.
    GameData.Instance.setLiveEventEndTimestamp(liveEvent.endTimestamp);
    if(liveEvent.eventType == "HORDE") {
      GameData.Instance.setHordeSession(liveEvent);
    }
    else if(liveEvent.eventType == "BOSSFIGHT") {
      GameData.Instance.setBossFightEventSession(liveEvent);
    }

    TransitionManager.Instance.transitionTo("Game");

    SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
    // The level is reported one-based; for example, eventLevel 0 sends "HORDE LEVEL 1".
    eb.AddParam("name", liveEvent.eventType + " LEVEL " + (liveEvent.eventLevel + 1));
    SWRVE.SendEvent("liveEvent.start", eb);
    SWRVE.SendUserAttributes();
  }

  /// <summary>
  /// A locked skill counts as level 0, and an unlocked one as its stored level plus one, so a
  /// stored 11 meets a requirement of 12. The dictionary lookup relies on the name having been
  /// stored only when it was a key.
  /// </summary>
  public bool isWeaponRequirementsMet(LiveEvent liveEvent) {
    if (liveEvent.requiredWeaponLevel == 0 || liveEvent.requiredWeaponName == string.Empty || _debugDisableWeaponRequirements) {
      return true;
    }

    Skill skill = GameData.Instance.getSkills().SkillsDictionary[liveEvent.requiredWeaponName];
    int skillLevel = skill.IsLocked() ? 0 : GameData.Instance.getSkillLevel(skill.Id) + 1;
    return skillLevel >= liveEvent.requiredWeaponLevel;
  }

  public static string getTournamentSWRVEAttribute(int tournamentId, string attributeName, string defaultValue = "") {
    // Ids below 10 get a leading zero, so 7 becomes "Tournament07" and 12 stays "Tournament12".
    string id = "Tournament" + ((tournamentId < 10) ? "0" : string.Empty) + tournamentId;
    return SWRVE.GetResourceAttribute<string>("LiveEvents", id + "_" + attributeName, defaultValue);
  }

  /// <summary>
  /// Reads two attributes keyed by one-based level and league; for example, eventLevel 0 and
  /// leagueIndex 2 read TournamentRewards_Level1_League3. Both hold [first,last]=value entries, of
  /// which only last is parsed. Rank points are matched to rewards by that last position and
  /// default to 0.
  /// </summary>
  public static List<TournamentReward> getTournamentRewards(int leagueIndex, int eventLevel) {
    // expected Level x -> Reward[y], Level x+1 -> Reward[y], y = leagueIndex+1
    string rewardsString = SWRVE.GetResourceAttribute<string>("LiveEvents", "TournamentRewards_Level" + (eventLevel + 1) + "_League" + (leagueIndex + 1));
    string pointsString = SWRVE.GetResourceAttribute<string>("LiveEvents", "TournamentRankPointsRewards_Level" + (eventLevel + 1) + "_League" + (leagueIndex + 1));

    List<TournamentReward> result = new List<TournamentReward>();

    Dictionary<int, int> rankPoints = new Dictionary<int, int>();
    string[] pointsStrings = pointsString.Split(new char[] { ';' });
    for (int i = 0; i < pointsStrings.Length; i++) {
        string val = pointsStrings[i].Trim();
        string[] kv = val.Split(new char[] { '=' });

        if (kv.Length == 2) {
            string[] k = kv[0].Split(new char[] { ',' });

            if (k.Length == 2) {
                int lastPosition = 0;
                int.TryParse(k[1].Trim(new char[] { ']' }).Trim(), out lastPosition);
                int rewardValue = 0;
                int.TryParse(kv[1].Trim(), out rewardValue);
                // If a last position appears twice, the later value wins.
                rankPoints[lastPosition] = rewardValue;
            }
        }
    }

    string[] rs = rewardsString.Split(new char[] { ';' });

    for (int i = 0; i < rs.Length; i++) {
      string val = rs[i].Trim();
      string[] kv = val.Split(new char[] { '=' });

      if (kv.Length == 2) {
        string[] k = kv[0].Split(new char[] { ',' });

        if (k.Length == 2) {
          int ranking = 0;
          // For example, "[4,10]=X" gives lastPosition 10 and takes the rank points stored under
          // 10.
          int.TryParse(k[1].Trim(new char[] { ']' }).Trim(), out ranking);

          TournamentReward reward = new TournamentReward();
          reward.lastPosition = ranking;
          reward.reward = new CustomReward(kv[1].Trim());
          reward.rankPoints = rankPoints.ContainsKey(ranking) ? rankPoints[ranking] : 0;

          result.Add(reward);
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Returns the raw MapConfig attribute, without the Config/LiveEvents/TYPE/ prefix that
  /// addLiveEvent adds.
  /// </summary>
  public static string getMapConfigName(int tournamentId) {
    string liveEventResourceName = getTournamentSWRVEAttribute(tournamentId, "LiveEventConfig");
    return SWRVE.GetResourceAttribute<string>(liveEventResourceName, "MapConfig");
  }


  /// <summary>
  /// A non-empty argument sets the filter and fetches the events again. Text that fails to parse
  /// sets it to 0, because TryParse overwrites the preceding -1.
  /// </summary>
  private void eventTypeCmd(string args) {
    if(args != string.Empty) {
      _debugEventTypeToShow = -1;

      int.TryParse(args, out _debugEventTypeToShow);
      requestTournaments();
    }
  }

  private void eventWepReqCmd(string args) {
    if (args != string.Empty) {
      int enableDisable = 0;
      int.TryParse(args, out enableDisable);
      // An argument of 0, or text that fails to parse, disables weapon requirements; any other
      // number enables them.
      _debugDisableWeaponRequirements = enableDisable == 0;
    }
  }
}
