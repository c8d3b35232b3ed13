/*
 * Drives a leaderboard screen with a local and a global tab. Switching tabs recolours both headers
 * and swaps the visible panel, and the first time a tab is shown with an id above zero it starts a
 * download through LeaderboardController. Global data goes from RequestTopGlobalScores to
 * GenerateLeaderboardPlayerList, then to the player's own score request, and finally to
 * CreateGlobalLeaderboard. Local data goes through processPlayers into the LocalLeaderboardHandler
 * made in Awake. Per-tab downloaded flags drop when a request starts and rise when its rows are
 * built; Update reads them each frame to drive the throbber, and failed requests retry after half
 * a second of real time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardHandler : MonoBehaviour {
	[Header("Leaderboards headers")]
	public LeaderboardHeaderHandler LocalHeader;
	public LeaderboardHeaderHandler GlobalHeader;
	public Color active;
	public Color deactive;

	[Header("Leaderboards")]
	public GameObject LocalLeaderboardPrefab;
	public GameObject LocalLeaderboardParent;
	public GameObject Global;
	public GameObject GlobalPlayerPanel;
	public LeaderboardPlayerHandler GlobalPlayingPlayer;
	public GameObject Throbber;

    public ScrollRectExtended GlobalScrollRectExtended;
    public ScrollRectExtended LocalScrollRectExtended;

	[Header("PREFABS")]
	public GameObject PlayerPrefab;

	[HideInInspector] 
	public LocalLeaderboardHandler local;

	/// <summary>
	/// True while the local tab is selected; SetLeaderboards is the only writer.
	/// </summary>
	private bool _isLocal;
	private bool _throbberActive;

	/// <summary>
	/// The initialized flags make each tab request its data once; ResfreshLeaderboard clears the
	/// visible tab's flag to force a new request.
	/// </summary>
	private bool _localLeaderboardInitialized;
	private int _localLeaderboardId;
	/// <summary>
	/// The downloaded flags are false from the moment a request coroutine starts until its rows are
	/// built, and the throbber stays visible in between.
	/// </summary>
	private bool _localLeaderboardDownloaded;

	private bool _globalLeaderboardInitialized;
	private int _globalLeaderboardId;
	private bool _globalLeaderboardDownloaded;
	private List<LeaderboardPlayer> _globalScores;

	/// <summary>
	/// When set, tab switches still recolour the headers but neither change panels nor start
	/// requests.
	/// </summary>
	private bool _disableByTile;

	public delegate void ProcessPlayersDelegate(List<LeaderboardPlayer> recordList);
	/// <summary>
	/// One-shot callback that receives the local list on the next processPlayers call and is then
	/// cleared.
	/// </summary>
	private ProcessPlayersDelegate _processPlayersDelegate;

	private void Awake() {
		// The local panel is created in Awake, so local exists before Start or any public call
		// uses it; its ScrollRectExtended replaces whatever the inspector assigned.
		GameObject newLocal = Instantiate(LocalLeaderboardPrefab, LocalLeaderboardParent.transform) as GameObject;
		local = newLocal.GetComponent<LocalLeaderboardHandler>();
        LocalScrollRectExtended = newLocal.GetComponent<ScrollRectExtended>();
	}

	private void Start() {
		// Both tabs are marked downloaded before the first switch, so the throbber stays hidden
		// when no id is set yet and no request starts.
		_localLeaderboardDownloaded = true;
		_globalLeaderboardDownloaded = true;
		SetLeaderboards(true);
	}

	private void Update() {
		if (Throbber) {
			// The throbber shows while the visible tab waits for data or SetThrobberActive forced
			// it on; the hidden tab's state is ignored.
			if ((_isLocal && !_localLeaderboardDownloaded) || (!_isLocal && !_globalLeaderboardDownloaded) || _throbberActive) {
				Throbber.SetActive(true);
			} else {
				Throbber.SetActive(false);
			}
		}
	}

	public void ChangeHeaderToLocal(bool isLocal) {
		// Acts only on a real change of tab, so tapping the selected header again sends no second
		// analytics event or log line.
		if (!_isLocal && isLocal) {
			SetLeaderboards(isLocal);
			SWRVE.SendEvent("menu.enterLeaderboardsLocal");
			CrashlyticsHelper.Log("Use navigates to local leaderboard view");
		} else if (_isLocal && !isLocal) {
			SetLeaderboards(isLocal);
			SWRVE.SendEvent("menu.enterLeaderboardsGlobal");
			CrashlyticsHelper.Log("Use navigates to global leaderboard view");
		}
	}

	private void SetLeaderboards(bool isLocal) {
		_isLocal = isLocal;
		if (isLocal) {
			SetLocal();
		} else {
			SetGlobal();
		}
	}

	public void SetLocalLeaderboardId(int leaderboardId) {
		_localLeaderboardId = leaderboardId;
	}
	
	public void SetGlobalLeaderboardId(int leaderboardId) {
		_globalLeaderboardId = leaderboardId;
	}

	public void SetThrobberActive(bool active) {
		_throbberActive = active;
	}

	/// <summary>
	/// Forgets that the visible tab was loaded, so SetLeaderboards requests it again; with an id of
	/// zero or the tile flag set, nothing is re-requested.
	/// </summary>
	public void ResfreshLeaderboard () {
		if (_isLocal) {
			_localLeaderboardInitialized = false;
		} else {
			_globalLeaderboardInitialized = false;
		}

		this.SetLeaderboards (_isLocal);
	}

	private void SetLocal(){
		if (LocalHeader) {
			LocalHeader.SetActive(true, active);
		}

		if (GlobalHeader) {
			GlobalHeader.SetActive(false, deactive);
		}
		// The headers are updated before this return, so the tab highlight follows the tap even
		// when content switching is disabled.
		if (_disableByTile) {
			return;
		}

		if (local) {
			local.gameObject.SetActive(true);
		}

		if (Global) {
			Global.SetActive(false);
		}

		// The flag is set before the coroutine starts, so switching back and forth during a
		// download does not start a second request.
		if (!_localLeaderboardInitialized && _localLeaderboardId > 0) {
			_localLeaderboardInitialized = true;
			StartCoroutine(RequestLocalPlayers());
		}
	}

	private void SetGlobal() {
		if (LocalHeader) {
			LocalHeader.SetActive(false, deactive);
		}

		if (GlobalHeader) {
			GlobalHeader.SetActive(true, active);
		}
		if (_disableByTile) {
			return;
		}

		if (local) {
			local.gameObject.SetActive(false);
		}

		if (Global) {
			Global.SetActive(true);
		}

		if (!_globalLeaderboardInitialized && _globalLeaderboardId > 0) {
			_globalLeaderboardInitialized = true;
			StartCoroutine(RequestTopGlobalScores());
		}
	}

	private void CreateGlobalLeaderboard() {
		// Sorts ascending by one-based rank so rows are created top-down; for example, ranks 3, 1,
		// 2 become 1, 2, 3.
		_globalScores.Sort(delegate (LeaderboardPlayer a, LeaderboardPlayer b) {
			return a.localPosition.CompareTo(b.localPosition);
		});

		// Removes old rows but keeps the player's own row, which shares this panel; Unity defers
		// Destroy to the end of the frame, so the loop still visits every child.
		foreach (Transform child in GlobalPlayerPanel.transform) {
			if (GlobalPlayingPlayer == null || child != GlobalPlayingPlayer.transform) {
				Destroy(child.gameObject);
			}
		}

		// At most 50 rows are built: 73 scores give 50 rows, 12 scores give 12.
		int count = _globalScores.Count > 50 ? 50 : _globalScores.Count;
		for (int i = 0; i < count; i++) {	
			CreatePlayer(_globalScores[i], GlobalPlayerPanel.transform);
		}
	}

	private void RequestPlayerGlobalPositionCompleted (bool success, PlayerRecord playerRecord) {
		// A failure schedules another attempt after 0.5 s each time; the global downloaded flag
		// stays false meanwhile.
		if (!success) {
			StartCoroutine(RequestPlayerGlobalPosition(0.5f));
			return;
		}

		// A null record leaves the player's row as it was, and the list is still drawn.
		if (playerRecord != null) {
			LeaderboardPlayer player = bridgeToPlayer(playerRecord);
			GlobalPlayingPlayer.SetPlayer(player);
			GlobalPlayingPlayer.gameObject.SetActive(true);
		}

		// The rows are drawn only after the own-position request returns, so the downloaded flag
		// flips once both requests have finished.
		CreateGlobalLeaderboard();
		_globalLeaderboardDownloaded = true;
	}

	IEnumerator RequestPlayerGlobalPosition(float delay = 0) {
		yield return new WaitForSecondsRealtime(delay);
		LeaderboardController.Instance.getPlayerScore(_globalLeaderboardId, RequestPlayerGlobalPositionCompleted);
	}

	private List<LeaderboardPlayer> GenerateLeaderboardPlayerList(int leaderboardId, List<PlayerRecord> recordList) {
		// The previously saved layout for this id is the baseline for the movement arrows.
		GameData.LeaderboardLayout leaderboardLayout = GameData.Instance.loadLeaderboardLayout(leaderboardId);
		GameData.LeaderboardLayout newLeaderboardLayout = new GameData.LeaderboardLayout();

		List<LeaderboardPlayer> retVal = new List<LeaderboardPlayer>();
		for (int i = 0; i < recordList.Count; i++) {
			LeaderboardPlayer lp = bridgeToPlayer(recordList[i]);
			lp.status = LeaderboardStatus.None;

			uint userId = recordList[i].AccountId;

			// Position numbers grow downward, so a larger position than the saved one means the
			// player dropped: saved 4 and now 6 gives Decrease, saved 4 and now 2 gives Increase,
			// and an unchanged or unseen player stays None.
			if (leaderboardLayout.playersPositions != null && leaderboardLayout.playersPositions.ContainsKey(userId)) {
				if (recordList[i].Position > leaderboardLayout.playersPositions[userId]) {
					lp.status = LeaderboardStatus.Decrease;
				} else if (recordList[i].Position < leaderboardLayout.playersPositions[userId]) {
					lp.status = LeaderboardStatus.Increase;
				}
			}

			// The new layout records every fetched position and status and replaces the saved one
			// at the end, so the next call compares against this result.
			newLeaderboardLayout.playersPositions.Add(recordList[i].AccountId, recordList[i].Position);
			newLeaderboardLayout.playersStatus.Add(userId, lp.status);

			retVal.Add(lp);
		}

		// Restore player status only when user place ladder no has changed
		bool restoreStatus = false;
		// restoreStatus ends true when any record is new or has moved; in that case the freshly
		// computed statuses are kept.
		if (leaderboardLayout.playersPositions != null) {
			for (int i = 0; i < recordList.Count; ++i) {
				if (!leaderboardLayout.playersPositions.ContainsKey(recordList[i].AccountId) || leaderboardLayout.playersPositions[recordList[i].AccountId] != recordList[i].Position) {
					restoreStatus = true;
					break;
				}
			}
		}

		// Restore previous player status
		if (!restoreStatus && leaderboardLayout.playersStatus != null) {
			for (int i = 0; i < retVal.Count; ++i) {
				LeaderboardPlayer lp = retVal[i];
				// When nobody moved, the statuses saved last time are copied back, so arrows from
				// the last real change survive refreshes that bring identical data.
				lp.status = leaderboardLayout.playersStatus[recordList[i].AccountId];
				newLeaderboardLayout.playersStatus[recordList[i].AccountId] = lp.status;
				retVal[i] = lp;
			}
		}

		GameData.Instance.saveLeaderboardLayout(leaderboardId, newLeaderboardLayout);

		return retVal;
	}

	private void RequestTopGlobalScoresCompleted(bool success, List<PlayerRecord> recordList) {
		if (!success) {
			StartCoroutine(RequestTopGlobalScores(0.5f));
			return;
		}

		// The global list waits in _globalScores until the own-position request completes and
		// CreateGlobalLeaderboard draws it.
		_globalScores = GenerateLeaderboardPlayerList(_globalLeaderboardId, recordList);
		StartCoroutine(RequestPlayerGlobalPosition());
	}

	private static LeaderboardPlayer bridgeToPlayer(PlayerRecord playerRecord) {
		// Server positions are zero-based and shown one-based (position 0 becomes rank 1). Score
		// counts hundredths of a second: Score 1234 becomes 12340 ms, which is 12.34 s.
		return new LeaderboardPlayer {
			name = playerRecord.Name,
			localPosition = playerRecord.Position + 1,
			time = TimeSpan.FromMilliseconds(playerRecord.Score * 10),
			isLocalPlayer = playerRecord.IsPlayer,
		};
	}

	IEnumerator RequestTopGlobalScores(float delay = 0) {
		_globalLeaderboardDownloaded = false;
		yield return new WaitForSecondsRealtime(delay);
		LeaderboardController.Instance.getScores(_globalLeaderboardId, 0, 50, RequestTopGlobalScoresCompleted);
	}

	private void RequestLocalPlayersCompleted (bool success, List<PlayerRecord> recordList) {
		// Unity's overloaded == is true for a destroyed component, so a response that arrives
		// after this object is gone is dropped.
		if (this == null) {
			return;
		}

		if (!success) {
			StartCoroutine(RequestLocalPlayers(0.5f));
			return;
		}

		processPlayers(recordList);
	}

	IEnumerator RequestLocalPlayers(float delay = 0) {
		_localLeaderboardDownloaded = false;
		yield return new WaitForSecondsRealtime(delay);
		LeaderboardController.Instance.getScores(_localLeaderboardId, 0, 50, RequestLocalPlayersCompleted);
	}

	/// <summary>
	/// This public overload stores the callback and always requests local scores, regardless of the
	/// initialized flag or the tile setting.
	/// </summary>
	public void RequestLocalPlayers(ProcessPlayersDelegate processPlayersDelegate) {
		this._processPlayersDelegate = processPlayersDelegate;
		StartCoroutine(RequestLocalPlayers());
	}


	/// <summary>
	/// Feeds records straight into the local panel without a download, with the same arrow
	/// bookkeeping and saved-layout update.
	/// </summary>
	public void OverridePlayers (List<PlayerRecord> recordList){
		processPlayers(recordList);
	}
	private void processPlayers(List<PlayerRecord> recordList){
		List<LeaderboardPlayer> localScores = GenerateLeaderboardPlayerList(_localLeaderboardId, recordList);

		// The callback runs before local.Init, which removes grouped entries from this same list,
		// so at call time it sees the full list.
		if (this._processPlayersDelegate != null) {
			this._processPlayersDelegate(localScores);
			this._processPlayersDelegate = null;
		} 

		local.Init(localScores);

		_localLeaderboardDownloaded = true;
	}

	private void CreatePlayer(LeaderboardPlayer leaderboardPlayer, Transform parent) {
		GameObject newPlayer = Instantiate(PlayerPrefab, parent, false) as GameObject;
		newPlayer.GetComponent<LeaderboardPlayerHandler>().SetPlayer(leaderboardPlayer);
	}

	public void ClearLocalResultsContent()  {
		// Removes the reward group objects built by LocalLeaderboardHandler.createGroup; player
		// rows have no TrophyGroup and remain.
		TrophyGroup[] trophyGroups = local.contentPanel.GetComponentsInChildren<TrophyGroup>();

		foreach (TrophyGroup trophytGroup in trophyGroups) {
			DestroyObject(trophytGroup.gameObject);
		}
	}

	public void SetDisableByTile(bool isDisable){
		_disableByTile = isDisable;
	}

	public void AnimatePlayerAdvancement(int startPosition, int endPosition) {
		local.AnimatePlayerAdvancement(startPosition, endPosition);
	}
}
