/*
 * Tracks a kill-count star condition. After init, it listens for every enemy reported by
 * SpawnerUtils.EnemySpawned and attaches a death callback that raises a counter. Each update
 * writes the counter's share of EnemiesToKill into the progress fill and raises success once the
 * fill reaches 1. The target comes from setStarConditionValue, and getDescription formats it into
 * the localized text.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "StarConditions", menuName = "Config/StarConditions/KillXEnemies")]
public class KillXEnemiesStarCondition : StarConditionScript 
{
	public  int EnemiesToKill = 20;
	int enemiesKilled;

    //--------------------------------------------------------------------------------------------------------------
	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init(starIcon, progressFill, description);
		enemiesKilled = 0;
        
		// Removing before adding keeps a single subscription when init runs again on the same
		// asset, so each spawn is not hooked twice. Enemies spawned before init are never counted.
		SpawnerUtils.EnemySpawned -= onEnemySpawned;
		SpawnerUtils.EnemySpawned += onEnemySpawned;
	}
    //--------------------------------------------------------------------------------------------------------------
	private void onEnemySpawned(GameObject enemy)
	{
		HealthHandler healthHandler = enemy.GetComponent<HealthHandler>();
		if(healthHandler)
		{
			// Only enemies with a HealthHandler can count. The callback captures this asset, so
			// the counter rises whenever that enemy dies.
			healthHandler.addOnDeathCallback(delegate() { enemiesKilled++; });
		}
	}
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
    public override void update()
    {
		// No fail condition

		progressFillImage.fillAmount = getProgress();
		// The Image fillAmount setter clamps to 0..1, so kills past the target still read as
		// exactly 1 here.
		if(progressFillImage.fillAmount >= 1.0f)
		{
			_success = true;
			if(onSuccess != null)
			{
				onSuccess();
			}
		}
    }
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
	public override float getProgress()
	{
		// Example: 5 kills with EnemiesToKill 20 gives 0.25. The cast makes this float division;
		// integer division would give 0.
		return (float)enemiesKilled / EnemiesToKill;
	}
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
	public override string getDescription()
	{
		string description = Localizer.text("STAR_CONDITION_KILL_X_ENEMIES");
		description = string.Format(description, EnemiesToKill);
		
		return description;
	}
    //--------------------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------------------
	public override void setStarConditionValue(string newValue)
	{
		EnemiesToKill = 0;
		// TryParse sets EnemiesToKill to 0 when the text is not an integer.
		int.TryParse(newValue, out EnemiesToKill);
	}
    //--------------------------------------------------------------------------------------------------------------
}
