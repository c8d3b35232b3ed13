/*
 * Star condition for completing every mandatory objective, optionally within maximumTime seconds
 * on the mission timer. Running out of time fails it once, and completion without a failure
 * succeeds.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName="StarConditions", menuName="Config/StarConditions/FinishMission")]
public class FinishMissionStarCondition : StarConditionScript
{
	private MissionTimerHandler _timerHandler;
	public int maximumTime;

	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init(starIcon, progressFill, description);
		_timerHandler = FindObjectOfType<MissionTimerHandler>();
		// init clears any limit, so a time limit must be set through setStarConditionValue after
		// init.
		maximumTime = 0;
	}

	public override float getProgress()
	{
		
		return _failure ? 0.0f : 1.0f;
	}

	public override string getDescription()
	{
		if (maximumTime > 0)
		{
			return string.Format(Localizer.text("SC_FINISH_MISSION_TIME"), Utils.timeInSecondsToMS(maximumTime));
		}
		else
		{
			return Localizer.text("SC_FINISH_MISSION");
		}
	}

	public override void update()
	{
		if (maximumTime > 0)
		{
			float timeLeft = Mathf.Max(maximumTime - _timerHandler.getTimeElapsed(), 0.0f);
			// E.g. a limit of 90 with 60 s elapsed fills 30 / 90, about 0.33.
			progressFillImage.fillAmount = timeLeft / maximumTime;
			if (timeLeft <= 0 && !_failure)
			{
				_failure = true;
				if (onFailure != null)
				{
					onFailure();
				}
			}
		}

		if (!_failure && !_success && MissionController.Instance.AreAllMandatoryObjectivesCompleted())
		{
			_success = true;
			if (onSuccess != null)
			{
				onSuccess();
			}
		}
	}

	public override void setStarConditionValue(string newValue)
	{
		maximumTime = 0;
		// A non-integer value leaves 0, meaning no limit and no timer.
		int.TryParse(newValue, out maximumTime);
	}

	public override bool hasTimer ()
	{
		return maximumTime > 0;
	}
} 
