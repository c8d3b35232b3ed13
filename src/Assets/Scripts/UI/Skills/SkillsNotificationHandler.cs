/*
 * Counts the skills in the assigned categories that can be upgraded now and shows that number on a
 * badge. The badge is hidden at zero and caps at 9+. The count is redone on Start and on each
 * enable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SkillsNotificationHandler : MonoBehaviour 
{
    public Text SkillsCountText;
    public GameObject NotificationObject;
    public List<SkillCategory> skillCategory;
    
	public void Start() 
    { 
        UpdateNotificationStatus();
    }

    public void OnEnable()
    {
        UpdateNotificationStatus();
    }

    #region Public_methods

    public void UpdateNotificationStatus()
    {
        Dictionary<string, Skill> allSkills = GameData.Instance.getSkills().SkillsDictionary;
        int upgradeCount = 0;
        foreach(KeyValuePair<string, Skill> item in allSkills)
        {
            if(skillCategory.Contains(item.Value.Category) && isAvailableForUpgrade(item.Value))
                upgradeCount++;
        }
        
        if(upgradeCount > 9)
        {
            SkillsCountText.text = "9+";
        }
        else
        {
            SkillsCountText.text = upgradeCount + "";
        }
        
        NotificationObject.SetActive(!(upgradeCount == 0));
    }
    

    /// <summary>
    /// Upgradeable means below the last level index with enough tokens for the current level's
    /// cost; Levels 5 gives index 4, so a level-4 skill never counts.
    /// </summary>
    private bool isAvailableForUpgrade(Skill skill)
    {
        int skillLevel = GameData.Instance.getSkillLevel(skill.Id);
        int maxLevelId = skill.Levels - 1;
        int skillTokenCount = GameData.Instance.getTokenCount(skill.Id);
        int tokenCostAtNextLvl = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices).getRequiredTokensAtLevel(skillLevel);
        
        return (skillLevel < maxLevelId && tokenCostAtNextLvl <= skillTokenCount);
    }

    #endregion
}
