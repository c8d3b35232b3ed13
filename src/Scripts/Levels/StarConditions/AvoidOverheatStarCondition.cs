/*
 * Star condition lost as soon as the player's OverheatHandler reports overheating, and that
 * failure is never cleared. Boss levels settle success when the boss dies, through a death
 * callback hooked once update finds the boss. Other levels succeed when all mandatory objectives
 * are done without a failure.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/AvoidOverheatStarCondition")]
public class AvoidOverheatStarCondition : StarConditionScript
{
	private OverheatHandler _overheatHandler;
	private GameObject _boss;
	private bool _isBossLevel;
	private bool BossAlreadyDefeated;
	
    public override void init(Image starIcon, Image progressFill, Text description)
    {
	    base.init(starIcon, progressFill, description);

	    _overheatHandler = LevelController.Instance.player.GetComponent<OverheatHandler>();
	    _isBossLevel = GameData.Instance.isBossLevel();
    }

    public override float getProgress()
    {
	    return _failure ? 0.0f : 1.0f;
    }

    public override string getDescription()
    {
	    return Localizer.text("STAR_CONDITION_AVOID_OVERHEAT");
    }

    public override void update()
    {
	    // Overheating after the boss has died is ignored, and onFailure fires only on the first
	    // overheat.
	    if (_overheatHandler.IsOverheat && !BossAlreadyDefeated)
	    {
		    if (!_failure && onFailure != null)
		    {
			    onFailure();
		    }

		    _failure = true;
	    }
	    
	    if (_isBossLevel)
	    {
		    // FindObjectOfType runs every frame until a boss exists; after that the callback is
		    // added once.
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
	    if (!_successEvaluated)
	    {
		    BossAlreadyDefeated = true;
		    // Success at boss death is simply the absence of any earlier failure.
		    _success = !_failure;
		    if (_success && onSuccess != null)
		    {
			    onSuccess();
		    }

		    _successEvaluated = true;
	    }
    }
}
