/*
 * Shows a skill's name, its description and a rarity line in which the rarity name is coloured
 * with the rarity's medium colour; SetSkill redraws only when the skill changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillsDescriptionHandler : MonoBehaviour 
{
    // Public
	public Text HeaderText;
	public Text DescriptionText;
    public Text StatsText;

    // Private
    private Skill skill;

    #region Public_methods

    public void SetSkill(Skill skill)
    {
        if (this.skill != skill)
        {
            this.skill = skill;
            refresh();
        }
    }
    #endregion

    #region Private_methods
    private void refresh()
	{
		HeaderText.text = skill.GetName();
		DescriptionText.text = skill.GetDescription();
        // Placeholders are title, RGBA hex colour and rarity name, e.g. pure red gives
        // <color=#FF0000FF>.
        string stats = "{0} <color=#{1}>{2}</color>";
        RaritySpecs rarity = ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices);
        Color rarityColor = rarity.MediumColour;
        string rarityHexColor = ColorUtility.ToHtmlStringRGBA(rarityColor).ToUpper();
        string raritytleText = Localizer.text("RARITY_TITLE");
        string txt = string.Format(stats, raritytleText, rarityHexColor, skill.GetRarity());
        StatsText.text = txt;
	}
    #endregion
}
