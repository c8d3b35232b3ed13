/*
 * Star condition for a number of AI kills with a required weapon at a minimum level. The weapon
 * and level are checked once, against the active weapon, when the value is set. After that, every
 * kill reported through LevelController's AIKillCallback counts, and reaching minimumKills
 * unsubscribes and fires onSuccess.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName="StarConditions", menuName="Config/StarConditions/KillsWithWeaponStarCondition")]
public class KillsWithWeaponStarCondition : StarConditionScript
{
	public WeaponIds requiredWeaponId;
	
	public int requiredWeaponLevel = 1;
	public int minimumKills = 1;
	private int _kills;

    public override void init(Image starIcon, Image progressFill, Text description)
    {
	    base.init(starIcon, progressFill, description);
		// Stays subscribed for the whole level; addAIKill unsubscribes only on success.
		LevelController.Instance.AIKillCallback += addAIKill;
    }

    public override float getProgress()
    {
	    // E.g. 3 kills of 5 gives 0.6, capped at 1.
	    return Mathf.Min((float)_kills/(float)minimumKills, 1.0f);
	}

    public override string getDescription()
    {
	    WeaponSpecs weaponSpecs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(requiredWeaponId);
		return string.Format(Localizer.text("STARS_DEFEAT_ENEMIES_WITH_WEAPON"), minimumKills, weaponSpecs.WeaponUpgradeSkills[0].GetName(), requiredWeaponLevel);
    }

    private void addAIKill()
    {
	    // After a failure, kills are ignored, though the handler stays subscribed.
	    if (_failure || _success) return;
	    _kills++;
	    progressFillImage.fillAmount = getProgress();
	    if (_kills >= minimumKills)
	    {
			LevelController.Instance.AIKillCallback -= addAIKill;
		    _success = true;
		    onSuccess();
	    }

	    
    }

    public override void setStarConditionValue(string newValue)
    {
		// The count restarts whenever a new value is applied.
		_kills = 0;
		if (!CheckStarConditionValues(newValue))
		{
			_failure = true;
			if (onFailure != null)
			{
				onFailure();
			}
		}
    }

    private bool CheckStarConditionValues(string newValue)
    {
	    // Expects three space-separated tokens: weapon skill key, required level and kill count;
	    // fewer fail the condition.
	    string[] data = newValue.Split(' ');
	    if (data.Length < 3) return false;
	    
	    string weaponDescOrIDName = data[0].Trim().ToUpper();
	    if (weaponDescOrIDName == string.Empty || !GameData.Instance.getSkills().SkillsDictionary.ContainsKey(weaponDescOrIDName))
	    {
		    Debug.LogWarning("KillsWithWeaponStarCondition weaponName set Wrong: " + weaponDescOrIDName);
			return false;
	    }
	    Skill skill = GameData.Instance.getSkills().SkillsDictionary[weaponDescOrIDName];
	    string weaponID = skill.Id;
	    requiredWeaponId = ListConfig<WeaponSpecs, WeaponIds>.getIdByStringId(weaponID);

	    if (!int.TryParse(data[1], out requiredWeaponLevel))
	    {
		    Debug.LogWarning("KillsWithWeaponStarCondition requiredWeaponLevel set Wrong: " + data[1]);
		    return false;
	    }

	    if (!int.TryParse(data[2], out minimumKills))
	    {
		    Debug.LogWarning("KillsWithWeaponStarCondition minimumKills set Wrong: " + data[2]);
		    return false;
	    }

	    // A zero kill count becomes 1, keeping the division in getProgress away from zero.
	    if (minimumKills == 0) minimumKills = 1;

	    if (GameData.Instance.getActiveWeapon().id != requiredWeaponId) return false;
	    // Locked skills count as level 0 and others as stored level plus 1.
	    int skillLevel = skill.IsLocked() ? 0 : GameData.Instance.getSkillLevel(skill.Id)+1;
	    if (skillLevel < requiredWeaponLevel) return false;
	    
	    return true;
    }
}
