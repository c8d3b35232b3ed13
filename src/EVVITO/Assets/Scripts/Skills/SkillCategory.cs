using UnityEngine;

// Kind of a skill card (weapon, gear or passive skill).
[CreateAssetMenu(fileName = "NewSkillCategory", menuName = "Config/SkillCategory")]
public class SkillCategory : ScriptableObject {

    [Tooltip("Prefix of the category's resources and purchase names, e.g. Gear_")]
    public string ResourcePrefix;
}
