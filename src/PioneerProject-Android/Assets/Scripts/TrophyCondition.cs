/*
 * A name/value pair that checkConditions matches by name against caller values.
 */
using System;

[Serializable]
public class TrophyCondition 
{
    public string ConditionName;
    public string ConditionValue;
}
