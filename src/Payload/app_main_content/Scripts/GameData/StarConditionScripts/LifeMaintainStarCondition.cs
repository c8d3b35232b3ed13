/*
 * Star condition that is lost when the player's health share drops below minimumLifeLevel after a
 * two-second grace period. On normal levels it succeeds once all mandatory objectives are
 * complete. On boss levels it finds the boss, hooks its death, and succeeds then unless it has
 * already failed. The progress fill shows how far health stands above the minimum.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/LifeMaintainStarCondition")]
public class LifeMaintainStarCondition : StarConditionScript
{
	public float minimumLifeLevel = 0.5f;
	private HealthHandler _playerHealthHandler;
	private GameObject _boss;
	private bool _isBossLevel;
	private float _checkConditionStartTime;

    //--------------------------------------------------------------------------------------------------------------
    public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init(starIcon, progressFill, description);
		
		_playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
		// Health is not checked before this time; until then, update shows a full bar.
		_checkConditionStartTime = Time.time + 2;

        _isBossLevel = GameData.Instance.isBossLevel();
	}
    //--------------------------------------------------------------------------------------------------------------
    public override float getProgress()
    {	
        if(_failure)
        {	return 0.0f;
        }

        if(_success)
        {	return 1.0f;
        }
		
		// Maps health from the minimum up to full onto 0..1. With minimum 0.5, health 0.75 gives
		// 0.5, and anything below the minimum clamps to 0. Failure is checked before success, so a
		// condition flagged with both reports 0.
		return Mathf.Max((_playerHealthHandler.getHealthPercentage() - minimumLifeLevel) / (1.0f - minimumLifeLevel), 0.0f);
    }
    //--------------------------------------------------------------------------------------------------------------
    public override string getDescription()
    {
		string description = Localizer.text("STAR_CONDITION_PIONEER_LIFE_MAINTAIN");
		// The cast truncates, so 0.333 becomes "33".
		description = description.Replace("{0}", ((int)(minimumLifeLevel * 100)).ToString());
		return description;
    }
    //--------------------------------------------------------------------------------------------------------------
	void bossDefeated()
	{
		if(!_successEvaluated)
		{
			// If player died at the same time with boss - he failed!
			_success = !_failure; 

			if(_success && onSuccess != null)
			{
				onSuccess();
			}

			_successEvaluated = true;
		}
	}
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
    public override void update()
    {
		if (_isBossLevel)
		{
			// The boss is searched for every frame until one exists. Its death callback is then
			// added only once, because _boss stays set.
			if (_boss == null)
			{
				BossEnemyHandler bossEnemyHandler = GameObject.FindObjectOfType<BossEnemyHandler>();
				_boss = bossEnemyHandler ? bossEnemyHandler.gameObject : null;
				if (_boss)
				{
					_boss.GetComponent<HealthHandler>().addOnDeathCallback(delegate () { bossDefeated(); });
				}
			}
		}
        else
		{
			// The !_success check keeps onSuccess from firing more than once.
			if(!_failure && !_success && MissionController.Instance.AreAllMandatoryObjectivesCompleted())
			{
				_success = true;

				if(onSuccess != null)
				{
					onSuccess();
				}
			}
		}

		if (Time.time > _checkConditionStartTime)
		{
			if(_playerHealthHandler != null && _playerHealthHandler.getHealthPercentage() < minimumLifeLevel)
			{
				if (!_failure)
				{			
					// onFailure fires only on the first breach; _failure stays true from then on.
					if(onFailure != null)
					{
						onFailure();
					}		
				}
				_failure = true;
            }
            progressFillImage.fillAmount = getProgress();
		}
        else
        {
            progressFillImage.fillAmount = 1.0f;
        }
    }
    //--------------------------------------------------------------------------------------------------------------
    public override void setStarConditionValue(string newValue)
	{
		minimumLifeLevel = 0.0f;
		// Invariant culture makes "0.5" parse the same under every device locale. Unparseable text
		// leaves the minimum at 0.
		float.TryParse(newValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minimumLifeLevel);
	}
    //--------------------------------------------------------------------------------------------------------------
}
