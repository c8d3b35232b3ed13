/*
 * Shows the top three entries of the current live event's leaderboard as rows of names and times.
 * On enable, it caches each row's name and points Text fields, hides the rows, and asks the
 * LeaderboardController for the leaderboard id of the session's tournament. That callback requests
 * the scores, and the scores callback fills in and shows the rows. Both callbacks retry after one
 * second on failure and share one failure counter, so three failures in total across both steps
 * stop all retries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class LiveEventTopPlayers : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private GameObject[] topPlayersObjects;
    /// <summary>
    /// Number of rows filled by the last successful score response; HideTopPlayers and
    /// ShowTopPlayers toggle only this many rows.
    /// </summary>
    private int nrOfPositions;
    /// <summary>
    /// Maximum length, in characters, of a displayed name or time.
    /// </summary>
    private const int MAX_LENGTH = 8;
    private int localLeaderboardID;
    private List<Text> topPlayersPoints = new List<Text>();
    private List<Text> topPlayersNames = new List<Text>();

    /// <summary>
    /// Shared by both request steps and never reset, so a failure while fetching the id leaves
    /// fewer retries for the score request.
    /// </summary>
    private int _failedRequestCount;

    private void Awake()
    {
        // Outside a live event session the whole object is deactivated, so the panel stays hidden.
        if (!GameData.Instance.isLiveEventSession())
            gameObject.SetActive(false);
           
    }

    private void OnEnable()
    {
        for (int i = 0; i < topPlayersObjects.Length; i++)
        {
            topPlayersNames.Add(topPlayersObjects[i].GetComponent<LiveEventTopPlayerObject>().Name);
            topPlayersPoints.Add(topPlayersObjects[i].GetComponent<LiveEventTopPlayerObject>().Points);
            // Rows start hidden and are shown only once scores arrive in DisplayTopPlayers.
            topPlayersObjects[i].SetActive(false);
        }
        StartCoroutine(GetPlayerLeaderboardId(0.0f));
    }

    private void OnDisable()
    {

    }

    private IEnumerator GetPlayerLeaderboardId(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        LeaderboardController.Instance.GetLeaderboardId(GameData.Instance.getSessionLiveEvent().tournamentId, new Action<bool, int>(GetPlayerLeaderboardIdCompleted));
    }

    private void GetPlayerLeaderboardIdCompleted(bool success, int leaderboardId)
    {
        if (!success)
        {
            _failedRequestCount++;
            if (_failedRequestCount < 3)
                StartCoroutine(GetPlayerLeaderboardId(1.0f));
            return;
        }
        localLeaderboardID = leaderboardId;

        // An id of zero or below is treated as no leaderboard, and no scores are requested.
        if (localLeaderboardID > 0)
            StartCoroutine(RequestPlayerScores(0f));
    }

    void DisplayTopPlayers(bool success, List<PlayerRecord> recordList)
    {
        if (!success)
        {
            _failedRequestCount++;
            if (_failedRequestCount < 3)
                StartCoroutine(RequestPlayerScores(1.0f));
            return;
        }
       
        if (LeaderboardController.UseFakeData)
        {
            // With fake data exactly three rows are filled, whatever the length of the list.
            nrOfPositions = 3;
        }
        else
        {
            nrOfPositions = recordList.Count;
        }

        for (int i = 0; i < nrOfPositions; i++)
        {
            // Score is counted in hundredths of a second: a Score of 6543 becomes 65430 ms, which
            // formats as 01:05.430 (nine characters, because the milliseconds field keeps three
            // digits) and is cut to 01:05.43 below.
            TimeSpan time = TimeSpan.FromMilliseconds(recordList[i].Score * 10);
            topPlayersObjects[i].SetActive(true);

            // The local player's row is coloured white; other rows keep their existing colour.
            if (recordList[i].IsPlayer)
            {
                topPlayersPoints[i].color = Color.white;
                topPlayersNames[i].color = Color.white;
            }

            string scoreToDisplay = string.Format("{0:00}:{1:00}.{2:00}", time.Minutes, time.Seconds, time.Milliseconds);
            if (scoreToDisplay.Length > MAX_LENGTH)
                scoreToDisplay = scoreToDisplay.Substring(0, MAX_LENGTH);
            string playerNameToDisplay = recordList[i].Name;
            if (playerNameToDisplay.Length > MAX_LENGTH)
                playerNameToDisplay = playerNameToDisplay.Substring(0, MAX_LENGTH);

            topPlayersPoints[i].text = scoreToDisplay;
            topPlayersNames[i].text = playerNameToDisplay;
        }
    }

    private IEnumerator RequestPlayerScores(float display)
    {
        yield return new WaitForSecondsRealtime(display);
        // Asks for three records starting at position 0, one for each row this panel shows.
        LeaderboardController.Instance.getScores(localLeaderboardID, 0, 3, new LeaderboardController.RecordListDelegate(DisplayTopPlayers));
    }

    private void HideTopPlayers()
    {
        for (int i = 0; i < nrOfPositions; i++)
        {
            topPlayersObjects[i].SetActive(false);
        }
    }

    private void ShowTopPlayers()
    {
        for (int i = 0; i < nrOfPositions; i++)
        {
            topPlayersObjects[i].SetActive(true);
        }
    }
}
