/*
 * Keeps a menu countdown and a tournament-end badge up to date. On enable, a coroutine polls every
 * 0.3 seconds: it reads the current event's remaining time from LiveEventsController, updates the
 * timer, then updates the badge. The timer hides when time runs out or when the active menu panel
 * is listed in HideInsideThisMenuPanels. It is shown again only while no last tournament end
 * timestamp is recorded. The badge appears only when every stored tournament-end message checks
 * out; otherwise all stored results and messages are cleared and saved.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsTimerHandler : MonoBehaviour
{
    public GameObject TimerRoot;
    public Text TimerText;
    public GameObject NotificationRoot;
    public Text NotificationText;

    public MenuPanel[] HideInsideThisMenuPanels;
    [Tooltip("Needed for HideInsideThisMenuPanels")]
    public MenuPanelsManager MenuPanelsManagerRef;

    long TimeLeftInSeconds;

	public void OnEnable()
	{
		// Created once per enable and reused on every loop of the coroutine.
		WaitForSeconds ws = new WaitForSeconds(.3f);
		StartCoroutine(TimerUpdate(ws));
	}

	IEnumerator TimerUpdate(WaitForSeconds ws)
	{
		while(true)
		{
            TimeLeftInSeconds = LiveEventsController.Instance.getRemainingTimeOfCurrentEvent();
            
			updateTimeOnMenuPanel();
			showHordeNotification();

			yield return ws;
		}
	}

	void updateTimeOnMenuPanel()
	{
		bool show = true;

		show = hideRedTimerOnMenu( show );

		if (show == true)
		{
			if (TimeLeftInSeconds <= 0)
			{
				TimerRoot.SetActive(false);
			}
			else 
			{
				// Only reactivates the timer; if it is already visible, it stays visible even
				// after an end timestamp is recorded.
				if(TimerRoot.activeSelf == false && GameData.Instance.getLastTournamentEndTimestamp() <= 0)
				{
					TimerRoot.SetActive(true);
				}

				TimerText.text = Utils.timeInSecondsToDHMS(TimeLeftInSeconds, 3, false);
			}
		}
	}

    private void showHordeNotification()
    {    
		if( LeaderboardController.Instance != null )
		{
			if(GameData.Instance.GetTournamentEndMessages().Count == 0)
			{
				NotificationRoot.SetActive(false);
			}
			else
			{
				bool found = false;
				var messages = GameData.Instance.GetTournamentEndMessages();
				for (int  i = 0; i < messages.Count; i++)
				{
					SWIMManager.TournamentEndMessage endMessage = new SWIMManager.TournamentEndMessage();
					try {
						// Any exception while reading an entry counts as an invalid message, just
						// like a tid below 1 or an empty reward list.
						endMessage = messages[i];
					} catch {
						found = true;
						break;
					}

					if (endMessage.tid < 1) {
						found = true;
						break;
					}

					// Message levels are one higher than the level used for the lookup, e.g.
					// eventLevel 1 looks up level 0.
					int leagueIndex = GameData.Instance.getTournamentLeagueIndex(endMessage.tcfg.eventType, endMessage.tcfg.eventLevel - 1);
					var tournamentRewards = LeaderboardController.Instance.getTournamentRewards(leagueIndex, endMessage.tcfg.eventLevel - 1);

					if (tournamentRewards.Count == 0) { //defensive measure, not sure if this can ever happen
						found = true;
						break;
					}
				}
				if (found) { //prevent the user from seeing "end of tournament" gift button when tournament did not end
					GameData.Instance.clearLastLiveEventTournamentsResults();
					GameData.Instance.RemoveTournaentAllMessages();
					GameData.Instance.setLastTournamentEndTimestamp(-1);
					GameData.Instance.savePlayerData();
					NotificationRoot.SetActive(false);
					NotificationText.text = "";
				}
				else
				{
					NotificationRoot.SetActive(true);
					NotificationText.text = "!";
				}
			}
		}
    }

	/// <summary>
	/// Returns false and hides TimerRoot when the currently active panel is in the list; otherwise
	/// returns the input unchanged.
	/// </summary>
	private bool hideRedTimerOnMenu( bool show )
	{
		if( HideInsideThisMenuPanels.Length > 0 && MenuPanelsManagerRef != null )
		{
			foreach( MenuPanel curr in HideInsideThisMenuPanels )
			{
				if( curr == MenuPanelsManagerRef.currentActivePanel )
				{
					show = false;
					TimerRoot.SetActive( false );
					break;
				}
			}
		}

		return show;
	}
}
