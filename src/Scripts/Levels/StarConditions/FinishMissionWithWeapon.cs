/*
 * Star condition for finishing the mission with a required weapon equipped at a minimum level.
 * setStarConditionValue parses the requirement and fails the condition immediately if the active
 * weapon differs or the level is too low. Otherwise, update reports success once all mandatory
 * objectives are complete.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenuAttribute(fileName="StarConditions", menuName="Config/StarConditions/FinishMissionWithWeapon")]
public class FinishMissionWithWeaponStarCondition : StarConditionScript
{
	public WeaponIds requiredWeaponId;
	public int requiredWeaponLevel;

	public override void init(Image starIcon, Image progressFill, Text description)
	{
		base.init(starIcon, progressFill, description);
	}

	public override float getProgress()
	{
		return _failure ? 0.0f : 1.0f;
	}

	public override string getDescription()
	{
		// The weapon name comes from its first upgrade skill.
		return string.Format(Localizer.text("SC_FINISH_MISSION_WEAPON"), ListConfig<WeaponSpecs, WeaponIds>.getSpecs(requiredWeaponId).WeaponUpgradeSkills[0].GetName(), requiredWeaponLevel);
	}

	public override void update()
	{
		if (!_failure && !_success && MissionController.Instance.AreAllMandatoryObjectivesCompleted())
		{
			_success = true;
			onSuccess();
		}
	}

	public override void setStarConditionValue(string newValue)
	{
		// This starts true, so an empty or unknown weapon name fails only if the active weapon
		// differs from requiredWeaponId as it already stands.
		bool levelCorrect = true;
		string[] data = newValue.Split(' ');
		
		string weaponDescOrIDName = data[0].Trim().ToUpper();
		if (weaponDescOrIDName != string.Empty)
		{
			if (GameData.Instance.getSkills().SkillsDictionary.ContainsKey(weaponDescOrIDName))
			{
				Skill skill = GameData.Instance.getSkills().SkillsDictionary[weaponDescOrIDName];
				string weaponID = skill.Id;
				requiredWeaponId = ListConfig<WeaponSpecs, WeaponIds>.getIdByStringId(weaponID);
				requiredWeaponLevel = 1;
				if (data.Length >= 2)
				{
					// A missing level token keeps 1; a non-integer one gives 0.
					int.TryParse(data[1], out requiredWeaponLevel);
				}
				
				int skillLevel = skill.IsLocked() ? 0 : GameData.Instance.getSkillLevel(skill.Id) + 1;

				levelCorrect = skillLevel >= requiredWeaponLevel;
			}
		}
		if (GameData.Instance.getActiveWeapon().id != requiredWeaponId || !levelCorrect)
		{
			_failure = true;
			if (onFailure != null)
			{
				onFailure();
			}
		}
	}
} 
