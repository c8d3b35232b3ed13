/*
 * Shows a skill's icon and name on a slot button. While enabled, the icon swings between -30 and
 * +30 degrees in a ping-pong tween, which is stopped on disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EquipSlotButton : MonoBehaviour
{
    public Image Icon;
    public Text NameText;

    protected virtual void OnEnable()
    {
        const float angle = 30.0f;

        // The icon starts at -30 so the tween toward +30 swings across the full range.
        Icon.transform.rotation = Quaternion.Euler(0.0f, 0.0f, -angle);
        iTween.RotateTo(
            Icon.gameObject,
            new Hashtable()
            {
                { "z", angle },
                { "time", 0.8f },
                { "islocal", true },
                { "looptype", iTween.LoopType.pingPong },
                { "easeType", iTween.EaseType.easeInOutSine },
            });
    }

    protected virtual void OnDisable()
    {
        iTween.Stop(Icon.gameObject);
    }

    public void SetSkill(Skill skill)
    {
        Icon.sprite = skill.Icon;
        NameText.text = skill.GetName();
    }
}
