/*
 * Star condition judged at the boss's death by one of three checks: player health below value,
 * player health at or above value, or the killing damage coming from gear. update finds the boss,
 * keeps a snapshot of its gear damage while it lives and refreshes the fill image. bossDefeated
 * evaluates checkCondition once and fires onSuccess or onFailure to match the result.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName="StarConditions", menuName="Config/StarConditions/FinalDamageStarCondition")]
public class FinalDamageStarCondition : StarConditionScript
{
	public enum FinalDamageConditionType
	{
		HAVING_LESS_THAN_X_HP,
		HAVING_MORE_THAN_X_HP,
		FINAL_DAMAGE_WITH_GEAR
	}

	
	
	private HealthHandler _healthHandler;
	private HealthHandler _bossHealthHandler;
	private bool _bossDefeated;
	public FinalDamageConditionType finalDamageCondition;
	public float value = 0.5f;		// 0.0f to 1.0f
	/// <summary>
	/// Boss gear damage as of the last update before death; checkCondition compares against it.
	/// </summary>
	private float _totalGearDamage;
	private float _checkConditionStartTime;
	

    public override void init(Image starIcon, Image progressFill, Text desciption)
    {
	    base.init(starIcon, progressFill, desciption);
	    _healthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
	    _bossDefeated = false;
		// A two-second grace period after init: the low-health check cannot pass before it ends,
		// and the high-health check always passes during it.
		_checkConditionStartTime = Time.time + 2.0f;
    }

    private bool checkCondition()
    {
	    switch (finalDamageCondition)
	    {
		    case FinalDamageConditionType.HAVING_LESS_THAN_X_HP:
			    if (_healthHandler.getHealthPercentage() < value && Time.time >= _checkConditionStartTime) return true;
			    break;
			case FinalDamageConditionType.HAVING_MORE_THAN_X_HP:
				if (_healthHandler.getHealthPercentage() >= value || Time.time < _checkConditionStartTime) return true;
			    break;
		    case FinalDamageConditionType.FINAL_DAMAGE_WITH_GEAR:
			    // True only when gear damage grew since the last snapshot, meaning gear dealt
			    // damage in the frame the boss died.
			    if (_bossHealthHandler && _bossHealthHandler.getTotalDamageFromGear() > _totalGearDamage) return true;
			    break;
	    }

	    return false;
    }
    public override float getProgress()
    {
	    if (_bossDefeated)
	    {
		    // After death the fill shows the settled outcome, 1 or 0.
		    return _success ? 1.0f : 0.0f;
	    }
	    else
	    {
		    if (finalDamageCondition == FinalDamageConditionType.HAVING_MORE_THAN_X_HP)
		    {
			    // E.g. value 0.5 and 80% health give (0.8 - 0.5) / 0.5 = 0.6; health at or below
			    // value gives 0.
			    return Mathf.Max((_healthHandler.getHealthPercentage() - value)/(1.0f - value), 0.0f);
		    }
		    else
		    {
			    return checkCondition() ? 1.0f : 0.0f;
		    }
	    }
    }

    public override string getDescription()
    {
	    
		string desc = string.Empty;
		switch (finalDamageCondition)
		{
			case FinalDamageConditionType.HAVING_LESS_THAN_X_HP:
				desc = Localizer.text("STAR_CONDITION_FINAL_DAMAGE_HAVING_LESS_HP");
				break;
				
			case FinalDamageConditionType.HAVING_MORE_THAN_X_HP:
				desc = Localizer.text("STAR_CONDITION_FINAL_DAMAGE_HAVING_MORE_HP");
				break;
			
			case FinalDamageConditionType.FINAL_DAMAGE_WITH_GEAR:
				desc = Localizer.text("STAR_CONDITION_FINAL_DAMAGE_WITH_GEAR");
				break;
		}
		// The 100.1 factor stops float error from truncating a whole percentage down. For example,
		// 0.29 times 100 gives 28.99..., which casts to 28, while times 100.1 it gives 29.03,
		// which casts to 29.
		desc = desc.Replace("{0}", ((int)(value*100.1f)).ToString());
		
		return desc;

    }

    private void bossDefeated()
    {
	    if (!_successEvaluated)
	    {
		    _bossDefeated = true;
			_success = checkCondition();
			_failure = !(_success);

			if (_success)
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
			else if (_failure)
			{
				if (onFailure != null)
				{
					onFailure();
				}
			}

			_successEvaluated = true;
	    }

    }

    public override void update()
    {
	    
	    
	    if (_bossHealthHandler == null)
	    {
		    BossEnemyHandler bossEnemyHandler = FindObjectOfType<BossEnemyHandler>();
		    GameObject boss = bossEnemyHandler ? bossEnemyHandler.gameObject : null;
		    if (boss)
		    {
			    _bossHealthHandler = boss.GetComponent<HealthHandler>();
			    _bossHealthHandler.addOnDeathCallback(bossDefeated);
		    }
	    }

	    if (!_bossDefeated && _bossHealthHandler)
	    {
		    _totalGearDamage = _bossHealthHandler.getTotalDamageFromGear();
	    }

	    progressFillImage.fillAmount = getProgress();
    }

    public override void setStarConditionValue(string newValue)
    {
	    value = 0.0f;
	    float.TryParse(newValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
    }
}
