/*
 * When this bullet hits an object tagged Player, it freezes that player through a coroutine run on
 * LevelController. The freeze disables tap movement, the AttackButton and every SkillSlot under
 * ActionButtons, and shows a freeze effect with a duration element. Everything is restored after
 * freezeDuration. The coroutine handle, the effect object and the duration element are static, so
 * all freezing bullets share one freeze at a time. A hit during an active freeze restarts the wait
 * and refreshes the existing timer rather than adding a second effect. The bullet deactivates
 * itself after any player hit.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;


public class FreezingBulletHandler : BulletHandler
{
    public GameObject FreezeEffect;
    private static GameObject freezeEffectGameobject;
    private static DurationElement durationElement;

    /// <summary>
    /// Defaults to 2 seconds unless SetFreezeDuration is called first. The coroutine reads it both
    /// for the duration element and for its wait.
    /// </summary>
    private new float freezeDuration = 2.0f;

    private static Coroutine freezingCoroutine;

    protected override void collidedWith(GameObject obj)
    {
        base.collidedWith(obj);

        if (obj.tag == "Player")
        {
            if (freezingCoroutine != null)
            {
                // Stopping the old coroutine skips its cleanup, so the existing effect and
                // duration element stay alive. The new coroutine, started with isAlreadyFrozen
                // true, reuses them.
                LevelController.Instance.StopCoroutine(freezingCoroutine);
                freezingCoroutine = LevelController.Instance.StartCoroutine(freezePlayer(obj,true));
            }
            else
            {
                freezingCoroutine = LevelController.Instance.StartCoroutine(freezePlayer(obj, false));
            }

            gameObject.SetActive(false);
        }
    }

    public void SetFreezeDuration(float duration)
    {
        freezeDuration = duration;
    }

    private IEnumerator freezePlayer(GameObject target, bool isAlreadyFrozen)
    {
        TapToMove tapToMove = target.GetComponent<TapToMove>();

        // These objects are looked up by name on every freeze. If one is missing, that part of the
        // UI is left as it is, and the restore step skips it too.
        GameObject attackButtonObj = GameObject.Find("AttackButton");
        Button attackButton = null;

        if (attackButtonObj != null) {
            attackButton = attackButtonObj.GetComponent<Button>();
        }

        GameObject actionButtonsContainer = GameObject.Find("ActionButtons");
        // The slots are collected once so that the same list is re-enabled after the wait.
        List<SkillSlot> skillSlots = new List<SkillSlot>();
        if (actionButtonsContainer != null) {
            for (int i = 0; i < actionButtonsContainer.transform.childCount; i++)
            {
                SkillSlot actionButton = (SkillSlot)actionButtonsContainer.transform.GetChild(i).GetComponent<SkillSlot>();
                if (actionButton)
                {
                    skillSlots.Add(actionButton);
                }
            }

            for (int i = 0; i < skillSlots.Count; i++)
            {
                skillSlots[i].setButtonInteractable(false);
            }
        }

        if (attackButton != null) {
            attackButton.interactable = false;
        }

        // Halts the current movement, then disables the component until the wait ends.
        tapToMove.stop(true);
        tapToMove.enabled = false;

        if (!isAlreadyFrozen)
        {
            // Parenting the effect to the player keeps it on them. The duration element is owned
            // by the effect and counts down freezeDuration.
            freezeEffectGameobject = Instantiate(FreezeEffect, target.transform, false);
            durationElement = LevelController.Instance.RequestDurationElement();
            durationElement.assignOwner(freezeEffectGameobject);
            durationElement.SetDuration(freezeDuration);
            durationElement.StartCounting();
        }
        else
        {
            // On a repeat hit only the timer start is refreshed, matching the fresh WaitForSeconds
            // below.
            durationElement.refreshStartTimestamp();
        }       

        yield return new WaitForSeconds(freezeDuration);

        // Clearing the static handle first means the next hit starts a new freeze with a new
        // effect instead of refreshing this one.
        freezingCoroutine = null;
        Destroy(freezeEffectGameobject);
        freezeEffectGameobject = null;

        tapToMove.enabled = true;

        if (attackButton != null) {
            attackButton.interactable = true;
        }
        // Reenable skills after the freeze duration
        if (actionButtonsContainer != null) {
            for (int i = 0; i < skillSlots.Count; i++)
            {
                skillSlots[i].setButtonInteractable(true);
            }
        }
    }
}
