/*
 * Popup that lets the player choose the equip slot for a skill. SetSkill and
 * SetMainCanvasRaycaster must be called before enabling, because OnEnable reads both. OnEnable
 * fills each slot button with its active skill, sets the texts, takes over the back button, and
 * disables the main canvas raycaster so only the popup receives clicks. OnDisable turns it back
 * on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class PopupSelectEquipSlot : MonoBehaviour
{
    public event System.Action SkillEquipped;
    public List<EquipSlotButton> EquipSlotButtons;
    public Text SelectSlotText;
    public Text GearTitle;
    GraphicRaycaster mainCanvasGraphicRaycaster;
    Skill skill;
    protected virtual void Awake( )
    {
        for (int i = 0; i < EquipSlotButtons.Count; i++) {
            // A per-iteration copy, so each listener captures its own slot index rather than the
            // final loop value.
            int index = i;
            EquipSlotButtons [i].GetComponentInChildren<Button>().onClick.AddListener(() => {
                equipSkill(index);
            });
        }
    }

    public void SetSkill(Skill skill) {
        this.skill = skill;
    }

    /// <summary>
    /// Stores the skill in the slot, saves, closes the popup, then raises SkillEquipped.
    /// </summary>
    protected virtual void equipSkill(int slotId) {
        EquipmentIds skillId = ListConfig<EquipmentSpecs, EquipmentIds>.getIdByStringId(skill.Id);
        GameData.Instance.setActiveSkill(slotId, skillId);
        GameData.Instance.savePlayerData();
        ClosePopup();

        if(SkillEquipped != null) {
            SkillEquipped();
        }
    }

    public void SetMainCanvasRaycaster(GraphicRaycaster mainCanvasGraphicRaycaster) {
        this.mainCanvasGraphicRaycaster = mainCanvasGraphicRaycaster;
    }

    protected virtual void OnEnable() {
        EquipmentIds[] activeSkills = GameData.Instance.getActiveSkills();
        for (int i = 0; i < EquipSlotButtons.Count; i++) {
            // Button i shows the skill currently active in slot i.
            Skill skill = ListConfig<EquipmentSpecs, EquipmentIds>.getSpecs(activeSkills [i]).Skill;
            EquipSlotButtons [i].SetSkill(skill);
        }

        GearTitle.text = skill.GetName();
        SelectSlotText.text = string.Format("{0}", Localizer.Instance.getLocalizedText("EQUIP_GEAR_DESCRIPTION"));

        GameData.Instance.setAndroidBackButtonAction(ClosePopup);
        mainCanvasGraphicRaycaster.enabled = false;
    }

    protected virtual void OnDisable() {
        mainCanvasGraphicRaycaster.enabled = true;
    }

    public void ClosePopup() {
        // Releases the back button before the popup hides.
        GameData.Instance.setAndroidBackButtonAction(null);
        gameObject.SetActive(false);
    }
}
