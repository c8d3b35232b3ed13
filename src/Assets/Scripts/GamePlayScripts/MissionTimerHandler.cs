/*
 * Counts play time, but only while the player object is active. The counter is shown only when a
 * star condition not yet obtained has a timer.
 */
using UnityEngine;
using UnityEngine.UI;




public class MissionTimerHandler : MonoBehaviour {
	public Text timerText;
	
	private float _timeElapsed;
	
	void Start () {
		_timeElapsed = 0;

		int sessionLevel = GameData.Instance.getSessionLevel ();
		Mission currentMission = GameData.Instance.GetCurrentMission ();

		//check if Mission has a Timer Condition
		bool missionHasTimerCondition = false;
		StarConditionScript starConditionScript = null;
		// The loop stops at the first unobtained condition that has a timer. Conditions already
		// obtained never enable the display.
		for (int i = 0; i < currentMission.StarsConditionsList.Count; i++)
		{
			bool obtained = GameData.Instance.isMissionStarObtained (sessionLevel, i);

			if (!obtained)
			{
				starConditionScript = currentMission.StarsConditionsList [i].StarConditionScript;

				if (starConditionScript && starConditionScript.hasTimer())
				{
					missionHasTimerCondition = true;
					break;
				}
			}
		}

		//show or not the mission displayer
		gameObject.SetActive(missionHasTimerCondition);
	}

	void Update ()
	{
		if (LevelController.Instance.player.activeSelf)
		{
			_timeElapsed += Time.deltaTime;
		}

		if (timerText.IsActive())
		{
			// The elapsed time is cut down to whole seconds before it is formatted.
			timerText.text = Utils.timeInSecondsToHMS((int)_timeElapsed, true);
		}
	}
	
	public float getTimeElapsed() {
		return _timeElapsed;
	}
}
