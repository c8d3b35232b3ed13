/*
 * Lists, for each skill group id, the equipment ids that make up that group.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillGroupSpecs : IListItem<SkillGroupIds>
{
    public EquipmentIds[] skills;
}

public class SkillGroupConfig : ListConfig<SkillGroupSpecs, SkillGroupIds>
{

}
