/*
 * Extends the skills panel with equipping. A skill counts as equipped when its Id equals the name
 * of any active equipment id. refresh shows either the equip button or the equipped indicator. The
 * equip button opens the slot popup, whose SkillEquipped event calls refresh again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static SWRVE;

/// <summary>
/// Panel with the list of items and equipment slots.
/// </summary>
public class EquipmentPanelHandler : SkillsPanelHandler
{
    public DisableableButton EquipButton;
    public PopupSelectEquipSlot PopupSelectEquipSlot;
    public DisableableButton EqippedIndicator;

    protected override void Awake()
    {
        base.Awake();

        // The popup gets the raycaster of the parent canvas.
        this.PopupSelectEquipSlot.SetMainCanvasRaycaster(this.GetComponentInParent<GraphicRaycaster>());
        this.PopupSelectEquipSlot.SkillEquipped += this.refresh;
    }

    protected override bool isSkillEquipped(Skill skill)
    {
        EquipmentIds[] skills = GameData.Instance.getActiveSkills();
        string[] skillIds = new string[skills.Length];

        for (int i = 0; i < skills.Length; i++)
        {
            // Enum values become their names, so a skill matches only if its Id is spelled exactly
            // like the enum member.
            skillIds[i] = skills[i].ToString();
        }

        return skillIds.Contains(skill.Id);
    }

    public override void refresh()
    {
        base.refresh();

        // selectedSkill is only read once the base panel reports it is initialized.
        if (!this.isInitialized)
        {
            return;
        }

        bool isEquipped = this.isSkillEquipped(this.selectedSkill);

        this.EquipButton.gameObject.SetActive(!isEquipped);
        this.EqippedIndicator.gameObject.SetActive(isEquipped);

        // The equip button is enabled only for an unequipped, unlocked skill.
        this.EquipButton.SetState(!isEquipped && !this.selectedSkill.IsLocked());
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        SWRVE.SWRVE.SendEvent("menu.enterGear", null);
        SWRVE.SWRVE.SendUserAttributes(false);
    }

    public void EquipButtonClicked()
    {
        this.PopupSelectEquipSlot.SetSkill(this.selectedSkill);
        this.PopupSelectEquipSlot.gameObject.SetActive(true);
    }
}
