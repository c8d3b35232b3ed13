/*
 * Submits the finished live-event time to the tournament leaderboards and then animates the
 * player's rank change. sendScore starts a chain of coroutines and callbacks: find or join the
 * player's tournament leaderboard, read the starting rank, optionally post the time to the global
 * and then the local leaderboard, read the new rank, store the result, and load nearby players.
 * Every failed step is retried after one second of real time. The continue button stays disabled
 * until the chain finishes or finds the event already over. Update plays the rank-swap animation
 * once players have loaded and the result popup is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventSendLeaderboardScore : MonoBehaviour
{
    public LiveEventTimer liveEventTimer;

    [Header("Leaderboards Popup")] public LeaderboardHandler leaderboardHandler;
    public GameObject leaderboardsResultPopup;
    public LeaderboardsResultPopup leaderboardsResultPopupScript;
    public GameObject leaderboardsTournamentOverInfo;

    [Header("Continue Button")] public DelayedButton continueButton;
    public Image continueButtonImage;
    public Image continueButtonImageTop;

    private Color _continueButtonImageColor;
    private Color _continueButtonImageTopColor;
    /// <summary>
    /// Original button look, cached in Start so disabling can grey it out and enabling can restore
    /// it exactly. Start must therefore run before any state change.
    /// </summary>
    private Material _continueButtonImageTopMaterial;

    private LiveEvent _liveEvent;
    /// <summary>
    /// One-shot flag, set when nearby players arrive and cleared by Update once the swap animation
    /// starts.
    /// </summary>
    private bool _sendScoreCompleted;
    private bool _sendTime;

    private int _localLeaderboardId;

    private int _initialPlayerLeaderboardPosition;
    private int _currentPlayerLeaderboardPosition;

    /// <summary>
    /// Consecutive leaderboard-id failures left before a reconnect is forced. Starting from 10, the
    /// eleventh failure in a row triggers it.
    /// </summary>
    private int retryNumberToCount = 10;

    public void Start()
    {
        _continueButtonImageColor = continueButtonImage.color;
        _continueButtonImageTopColor = continueButtonImageTop.color;
        _continueButtonImageTopMaterial = continueButtonImageTop.material;

        setContinueButtonState(false);
    }

    private void Update()
    {
        // The players may load before or after the popup opens, so this waits for the popup to be
        // shown. Clearing the flag keeps the animation from replaying.
        if (_sendScoreCompleted && leaderboardsResultPopup.gameObject.activeSelf)
        {
            _sendScoreCompleted = false;
            leaderboardsResultPopupScript.startSwapAnimation(_initialPlayerLeaderboardPosition,
                _currentPlayerLeaderboardPosition);
        }
    }

    private void setContinueButtonState(bool state)
    {
        continueButton.interactable = state;
        if (state)
        {
            continueButtonImage.color = _continueButtonImageColor;
            continueButtonImageTop.color = _continueButtonImageTopColor;
            continueButtonImageTop.material = _continueButtonImageTopMaterial;
        }
        else
        {
            // Disabled look: each color becomes its own grayscale value at one-third opacity, and
            // the top image loses its material.
            continueButtonImage.color = new Color(_continueButtonImageColor.grayscale,
                _continueButtonImageColor.grayscale, _continueButtonImageColor.grayscale, 0.33f);
            continueButtonImageTop.color = new Color(_continueButtonImageTopColor.grayscale,
                _continueButtonImageTopColor.grayscale, _continueButtonImageTopColor.grayscale, 0.33f);
            continueButtonImageTop.material = null;
        }
    }

    private void requestLocalPlayersCompleted(List<LeaderboardPlayer> players)
    {
        _sendScoreCompleted = true;
        leaderboardsResultPopupScript.swapPlayerPosition(players, _initialPlayerLeaderboardPosition,
            _currentPlayerLeaderboardPosition);
    }

    private void requestLocalPlayers()
    {
        leaderboardHandler.SetThrobberActive(false);
        leaderboardHandler.SetLocalLeaderboardId(_localLeaderboardId);
        leaderboardHandler.RequestLocalPlayers(requestLocalPlayersCompleted);
    }

    private void getPlayerCurrentLeaderboardPositionCompleted(bool success, PlayerRecord playerRecord)
    {
        if (!success)
        {
            // Retries the rank lookup once per second with no limit.
            StartCoroutine(getPlayerCurrentLeaderboardPosition(1));
            return;
        }

        // -1 marks a player with no record on this leaderboard.
        _currentPlayerLeaderboardPosition = playerRecord != null ? playerRecord.Position : -1;
        // Time in hundredths of a second, truncated, so 83.457 s becomes 8345. This is the same
        // unit sent as the score.
        var result = (int)(liveEventTimer.getTime() * 100);
        GameData.Instance.setLastLiveEventTournamentResult(_liveEvent.tournamentId, _liveEvent.eventLevel,
            _currentPlayerLeaderboardPosition, result);

        // The continue button is re-enabled only here or when the event is found to be over.
        setContinueButtonState(true);
        requestLocalPlayers();
    }

    private IEnumerator getPlayerCurrentLeaderboardPosition(float delay = 0.0f)
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so retries still run while the game is
        // paused.
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.getPlayerScore(_localLeaderboardId, getPlayerCurrentLeaderboardPositionCompleted);
    }

    private void sendLocalLeaderboardScoreCompleted(bool success)
    {
        if (!success)
        {
            StartCoroutine(sendLocalLeaderboardScore(1));
            return;
        }

        StartCoroutine(getPlayerCurrentLeaderboardPosition());
    }

    private IEnumerator sendLocalLeaderboardScore(float delay = 0.0f)
    {
        yield return new WaitForSecondsRealtime(delay);

        var liveEventRemainingTime = LiveEventsController.Instance.getRemainingTimeOfCurrentEvent();
        // If the remaining event time is under 3 or no end timestamp is stored, the local score is
        // not sent. The chain stops here with the over notice shown and continue enabled, and the
        // rank is not read again.
        if (liveEventRemainingTime < 3 || GameData.Instance.getLiveEventEndTimestamp() <= 0)
        {
            leaderboardsTournamentOverInfo.SetActive(true);
            leaderboardHandler.SetThrobberActive(false);
            setContinueButtonState(true);
        }
        else
        {
            int currentScore = (int)(liveEventTimer.getTime() * 100);
            LeaderboardController.Instance.setScore(_localLeaderboardId, currentScore,
                sendLocalLeaderboardScoreCompleted);
        }
    }

    private void sendGlobalLeaderboardScoreCompleted(bool success)
    {
        if (!success)
        {
            StartCoroutine(sendGlobalLeaderboardScore(1));
            return;
        }

        // The local score goes out only after the global one has succeeded.
        StartCoroutine(sendLocalLeaderboardScore());
    }

    private IEnumerator sendGlobalLeaderboardScore(float delay = 0.0f)
    {
        yield return new WaitForSecondsRealtime(delay);
        var liveEventTime = (int)(liveEventTimer.getTime() * 100);
        LeaderboardController.Instance.setScore(_liveEvent.globalLeaderboardId, liveEventTime,
            sendGlobalLeaderboardScoreCompleted);
    }

    private void getPlayerLeaderboardPositionCompleted(bool success, PlayerRecord playerRecord)
    {
        if (!success)
        {
            StartCoroutine(getPlayerLeaderboardPosition(1));
            return;
        }

        _initialPlayerLeaderboardPosition = playerRecord != null ? playerRecord.Position : -1;
        // With _sendTime false, no score is posted and the chain goes straight to reading the
        // current rank.
        StartCoroutine(_sendTime ? sendGlobalLeaderboardScore() : getPlayerCurrentLeaderboardPosition());
    }

    private IEnumerator getPlayerLeaderboardPosition(float delay = 0.0f)
    {
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.getPlayerScore(_localLeaderboardId,
            getPlayerLeaderboardPositionCompleted);
    }

    private void getPlayerLeaderboardIdCompleted(bool success, int leaderboardId)
    {
        if (!success)
        {
            // Each failed id lookup counts down retryNumberToCount. Once it reaches 0 and the
            // connection manager is up, its error message is cleared, a reconnect starts and the
            // count goes back to 10. Every failure still schedules another lookup.
            if (retryNumberToCount <= 0 && SWIMManager.Instance != null && SWIMManager.IsInitialized)
            {
                SWIMManager.Instance.ConnectionService.ServerErrorMessage = null;
                SWIMManager.Instance.StartReconnect();
                retryNumberToCount = 10;
            }
            else
            {
                retryNumberToCount--;
            }
            
            StartCoroutine(getPlayerLeaderboardId(1));
            return;
        }

        // A negative id means the player has not joined this tournament yet, so they join the
        // league picked by event type and level. The join result comes back through this same
        // method.
        if (leaderboardId < 0)
        {
            var leagueIndex = GameData.Instance.getTournamentLeagueIndex(_liveEvent.eventType, _liveEvent.eventLevel);
            LeaderboardController.Instance.JoinTournament(_liveEvent.tournamentId, _liveEvent.leagueIds[leagueIndex],
                getPlayerLeaderboardIdCompleted);
        }
        else
        {
            // Stored for every later get and set call in the chain.
            _localLeaderboardId = leaderboardId;
            StartCoroutine(getPlayerLeaderboardPosition());
        }
    }

    private IEnumerator getPlayerLeaderboardId(float delay = 0.0f)
    {
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.GetLeaderboardId(_liveEvent.tournamentId, getPlayerLeaderboardIdCompleted);
    }

    public void sendScore(bool sendTime = true)
    {
        _sendTime = sendTime;
        _liveEvent = GameData.Instance.getSessionLiveEvent();
        leaderboardHandler.gameObject.SetActive(true);
        // Points the local leaderboard view at this event's league before any request goes out.
        leaderboardHandler.local.SetTournament(
            GameData.Instance.getTournamentLeagueIndex(_liveEvent.eventType, _liveEvent.eventLevel),
            _liveEvent.eventLevel);
        _sendScoreCompleted = false;
        leaderboardHandler.SetThrobberActive(true);

        StartCoroutine(getPlayerLeaderboardId());
    }
}
