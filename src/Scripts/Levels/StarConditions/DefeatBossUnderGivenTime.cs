/*
 * Star condition for killing the boss before timeLimit seconds of mission time have passed.
 * Progress is the share of the limit still left and is refreshed into the fill image each update.
 * Reaching 0 fails the condition once, and a boss death while time remains makes it succeed.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName="StarConditions", menuName="Config/StarConditions/DefeatBossUnderGivenTime")]
public class DefeatBossUnderGivenTime : StarConditionScript
{
	private MissionTimerHandler _timerHandler;

	private GameObject _boss;
	public float timeLimit = 120.0f;

    public override void init(Image starIcon, Image progressFill, Text description)
    {
	    base.init(starIcon, progressFill, description);
		_timerHandler = FindObjectOfType<MissionTimerHandler>();
    }

    public override float getProgress()
    {
	    // E.g. a limit of 120 with 30 s elapsed gives 0.75; after success, progress stays 1.
	    return _success ? 1.0f : Mathf.Max((timeLimit - _timerHandler.getTimeElapsed()) / timeLimit, 0.0f);
    }

    public override string getDescription()
    {
	    string desc = Localizer.text("STAR_CONDITION_BOSS_DEFEAT_TIME");
	    desc = desc.Replace("{0}", timeLimit.ToString());
	    return desc;
    }

    private void bossDefeated()
    {
	    if (!_successEvaluated)
	    {
		    // A boss killed after time ran out changes nothing, and _successEvaluated stays false.
		    if (_failure) return;
		    
			_success = getProgress() > 0.0f;
			if (_success && onSuccess != null)
			{
				onSuccess();
			}

			_successEvaluated = true;
	    }
    }

    public override void update()
    {
	    if (_boss == null)
	    {
		    BossEnemyHandler bossEnemyHandler = FindObjectOfType<BossEnemyHandler>();
		    _boss = bossEnemyHandler ? bossEnemyHandler.gameObject : null;
		    if (_boss)
		    {
			    _boss.GetComponent<HealthHandler>().addOnDeathCallback(bossDefeated);
		    }
	    }

	    progressFillImage.fillAmount = getProgress();

	    if (getProgress() == 0.0f && !_failure)
	    {
		    _failure = true;
		    if (onFailure != null)
		    {
			    onFailure();
		    }
		}
    }

    public override void setStarConditionValue(string newValue)
    {
	    // The value is parsed as seconds; an unparsable value gives 0.
	    timeLimit = 0.0f;
	    float.TryParse(newValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out timeLimit);
    }

    public override bool hasTimer()
    {
	    return true;
    }
}
