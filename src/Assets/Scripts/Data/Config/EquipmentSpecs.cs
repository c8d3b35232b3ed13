/*
 * Equipment config entry; GetCooldown reads the skill's value for the player's cooldown upgrade
 * type when the skill has that type, else the fixed Cooldown.
 */
using System;

[Serializable]
public class EquipmentSpecs : IListItem<EquipmentIds>
{
    public Skill Skill;
    public float Cooldown;
    public float Duration;
    public float ActivationDelay;
    public int NumberOfUses = 1;

    public float GetCooldown()
    {
        SkillUpgradeType upgradeType = GameData.Instance.getSkills().CooldownUpgrade;
        if (Skill.HasUpgradeType(upgradeType))
        {
            return Skill.GetSkillValue(upgradeType);
        }
        return Cooldown;
    }
}
