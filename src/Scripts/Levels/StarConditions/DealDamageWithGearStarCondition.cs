/*
 * Star condition requiring gear to deal at least minimumGearDamage, as a fraction of the boss's
 * maximum health. update finds the boss lazily, drives the fill image and fires onSuccess when the
 * threshold is first reached. If the boss dies before that, bossDefeated records a failure.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName="StarConditions", menuName="Config/StarConditions/DealDamageWithGearStarCondition")]
public class DealDamageWithGearStarCondition : StarConditionScript
{
	private HealthHandler _bossHealthHandler;
	private float _bossMaxHealth;	
 	public float minimumGearDamage = 0.5f;

    public override void init(Image starIcon, Image progressFill, Text description)
    {
	    base.init(starIcon, progressFill, description);

    }
    public override float getProgress()
    {
	    if (_bossHealthHandler == null) return 0.0f;

	    float gearDamagePercentage = _bossHealthHandler.getTotalDamageFromGear() / _bossMaxHealth;
	    // E.g. boss max 1000, gear damage 200 and minimum 0.5 give 0.2 / 0.5 = progress 0.4;
	    // progress is capped at 1.
	    return Mathf.Min(gearDamagePercentage / minimumGearDamage, 1.0f);
	    

    }

    public override string getDescription()
    {
	    string desc = Localizer.text("STAR_CONDITION_GEAR_DAMAGE");
	    // The minimum is shown as a whole percentage, so 0.5 becomes 50.
	    desc = desc.Replace("{0}", ((int)(minimumGearDamage * 100)).ToString());
	    return desc;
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
			    _bossMaxHealth = _bossHealthHandler.getMaxHealth();
			    _bossHealthHandler.addOnDeathCallback(bossDefeated);
		    }
	    }

	    progressFillImage.fillAmount = getProgress();
	    bool success = (getProgress() < 1.0f) ? false : true;
	    // onSuccess fires on the rising edge only, while _success follows the current progress.
	    if (!_success && success && onSuccess != null)
	    {
		    onSuccess();
	    }

	    _success = success;
    }

    private void bossDefeated()
    {
		if (!_successEvaluated)
		{
			if (!_success)
			{
				_failure = true;
				if (onFailure != null)
				{
					onFailure();
				} 
			}

			_successEvaluated = true;
		}

    }

    public override void setStarConditionValue(string newValue)
    {
	    // An unparsable value leaves the minimum at 0.
	    minimumGearDamage = 0.0f;
	    float.TryParse(newValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minimumGearDamage);
    }
}
