/*
 * Star condition met by taking no damage: progress stays 1 until the player's HealthHandler
 * reports any damage. On boss levels the result is decided when the boss dies, through a death
 * callback that update registers once the boss appears. Elsewhere, success comes when all
 * mandatory objectives are completed without a failure.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/AvoidGettingHitStarCondition")]
public class AvoidGettingHitStarCondition : StarConditionScript
{

	private HealthHandler _healthHandler;
	private GameObject _boss;
	private bool _isBossLevel;
	private bool BossAlreadyDefeated;
	
    public override void init(Image starIcon, Image progressFill, Text description)
    {
	    base.init(starIcon, progressFill, description);
		_healthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
		_isBossLevel = GameData.Instance.isBossLevel();
	}

    public override float getProgress()
    {
	    return _healthHandler.getTotalDamage() > 0.0f || _failure ? 0.0f : 1.0f;
    }

    public override string getDescription()
    {
	    return Localizer.text("STAR_CONDITION_AVOID_GETTING_HIT");
    }

    public override void update()
    {
	    bool failureNow = getProgress() < 1.0f;
	    // Once the boss is defeated the failure state is frozen, so damage taken afterwards does
	    // not change the result.
	    if (!BossAlreadyDefeated)
	    {
		    // onFailure fires only on the transition from not failed to failed.
		    if (!_failure && failureNow && onFailure != null)
		    {
			    onFailure();
		    }
	
		    _failure = failureNow;
	    }
	    

	    if (_isBossLevel)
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
	    }
	    else
	    {
			if (!_failure && !_success && MissionController.Instance.AreAllMandatoryObjectivesCompleted())
			{
				_success = true;
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
		}
    }

	private void bossDefeated()
	{
		// _successEvaluated makes the boss outcome count only once.
		if (!_successEvaluated)
		{
			BossAlreadyDefeated = true;
			_success = getProgress() > 0.0f;
			if (_success && onSuccess != null)
			{
				onSuccess();
			}

			_successEvaluated = true;
		}
	}

    
}
