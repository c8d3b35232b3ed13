/*
 * Skills panel for passive skills, where any unlocked skill counts as equipped. Each time the
 * panel is enabled, it runs the base setup and then sends an enter-skills analytics event and the
 * user attributes.
 */
using UnityEngine;

public class PassiveSkillsPanelHandler : SkillsPanelHandler
{
    protected override bool isSkillEquipped(Skill skill)
    {
        return !skill.IsLocked();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SWRVE.SendEvent("menu.enterSkills", null);
        SWRVE.SendUserAttributes(false);
    }
}
