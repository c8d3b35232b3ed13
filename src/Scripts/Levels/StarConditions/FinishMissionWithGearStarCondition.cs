/*
 * Star condition for finishing the mission with a given gear active at a given level.
 * setStarConditionValue resolves the gear and marks failure at once if it is unknown, inactive or
 * too low in level. Otherwise, update succeeds when all mandatory objectives are completed.
 */
using UnityEngine;
using UnityEngine.UI;


[CreateAssetMenu(fileName="StarConditions", menuName="Config/StarConditions/FinishMissionWithGear")]
public class FinishMissionWithGearStarCondition : StarConditionScript
{
	public EquipmentIds gearID;
	public int gearLevel;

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
		
		Skill gearSkill = ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(gearID).Skill;

		return string.Format(Localizer.text("SC_FINISH_MISSION_WEAPON"), gearSkill.GetName(), gearLevel);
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
		bool levelCorrect = false;
		// The value format is a skill key followed by an optional required level, split on spaces.
		string[] data = newValue.Split(' ');
		
		string weaponDescOrIDName = data[0].Trim().ToUpper();
		gearID = EquipmentIds.NONE;
		if (weaponDescOrIDName != string.Empty)
		{
			if (GameData.Instance.getSkills().SkillsDictionary.ContainsKey(weaponDescOrIDName))
			{
				Skill skill = GameData.Instance.getSkills().SkillsDictionary[weaponDescOrIDName];
				gearID = ListConfig<EquipmentSpecs, EquipmentIds>.getIdByStringId(skill.Id);
				gearLevel = 1;
				if (data.Length >= 2)
				{
					// A second token that is not an integer sets the level to 0, which any skill
					// level meets.
					int.TryParse(data[1], out gearLevel);
				}
				
				// Locked skills count as level 0 and others as stored level plus 1; e.g. stored 2
				// meets a required 3.
				int skillLevel = skill.IsLocked() ? 0 : GameData.Instance.getSkillLevel(skill.Id) + 1;

				levelCorrect = skillLevel >= gearLevel;
			}
		}
		if (gearID == EquipmentIds.NONE || GameData.Instance.isSkillActive(gearID) == -1 || !levelCorrect)
		{
			_failure = true;
			if (onFailure != null)
			{
				onFailure();
			}
		}
	}
} 
