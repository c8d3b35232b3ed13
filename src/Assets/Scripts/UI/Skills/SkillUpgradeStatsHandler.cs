/*
 * Fills one stat row with an upgrade type's icon, short description and the skill's current value.
 * When a bonus text is assigned, it also shows how much the next level would change that value.
 * SetSkillUpgrade stores the pair and calls Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillUpgradeStatsHandler : MonoBehaviour 
{
    public Image SkillIcon;
    public Text DescriptionText;
    public Text ValueText;
    public Text UpgradeBonusText;

    private Skill skill;
    private SkillUpgradeType upgradeType;

    public void SetSkillUpgrade(Skill skill, SkillUpgradeType upgradeType)
    {
        this.upgradeType = upgradeType;
        this.skill = skill;
        Refresh();
    }

    public void Refresh()
    {
        SkillIcon.sprite = upgradeType.Icon;
        DescriptionText.text = upgradeType.GetShortDescription();

        float val = skill.GetSkillValue(upgradeType);
        // Format ###0.## drops trailing zeros: 12.50 shows as 12.5, 3.456 as 3.46.
        string txt = val.ToString("###0.##");
        if (upgradeType.ValueDisplayFormat != string.Empty)
        {
            txt = string.Format(upgradeType.GetValueDisplayFormat(), txt);
        }
		
        ValueText.text = txt;
		
        if (UpgradeBonusText)
        {
            int lvl = GameData.Instance.getSkillLevel(skill.Id);
            float bonusVal = skill.GetSkillValue(upgradeType, lvl + 1);
            float growth = bonusVal - val;
            string txtB = growth.ToString("###0.##");
            // Zero growth shows nothing; positive growth gets a plus sign, e.g. 10 to 12.5 shows
            // +2.5.
            if (growth == 0)
            {
                txtB = string.Empty;
            }
            else
            {
                if (growth > 0)
                {
                    txtB = "+" + txtB;
                }
                if (upgradeType.ValueDisplayFormat != string.Empty)
                {
                    txtB = string.Format(upgradeType.GetValueDisplayFormat(), txtB);
                }
            }

            UpgradeBonusText.text = txtB;
        }
    }
}
