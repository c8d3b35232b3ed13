/*
 * Shows a warning marker with a timer and no attack: it pops in almost at once, fills its radial
 * timer over ExplosionTime, then fades its sprite's alpha to zero and destroys itself. A single
 * coroutine sequences the stages, and iTween calls updateTimer and fadeAlpha by name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class FrogAreaAttackIndicator : MonoBehaviour
{
    public Image TimerImage;
    public float ExplosionTime = 4.0f;
    private SpriteRenderer spriteRenderer;

    void Start()
    {
        StartCoroutine(areaAttackCoroutine());
        // The sprite is looked up after the coroutine starts, but the coroutine only reads it
        // after ExplosionTime, so it is assigned by then.
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private IEnumerator areaAttackCoroutine()
    {
        float appearTime = 0.01f;
        float disappearTime = 0.2f;
        transform.localScale = Vector3.zero;
        TimerImage.fillAmount = 0;
        iTween.ScaleTo(gameObject, new Hashtable()
                    {
                        { "scale", new Vector3(1.0f, 1.0f, 1.0f) },
                        { "time", appearTime },
                        { "islocal", true},
                        { "easetype", iTween.EaseType.easeOutBack },
                        { "delay", 0.02f}
                    });
        yield return new WaitForSeconds(appearTime);
        iTween.ValueTo(gameObject, iTween.Hash(
                                      "from", 0f,
                                      "to", 1f,
                                      "time", ExplosionTime,
                                      "easeType", iTween.EaseType.linear,
                                      "onupdate", "updateTimer"));
        yield return new WaitForSeconds(ExplosionTime);
        // The fade starts from the sprite's current alpha rather than 1, so a tinted sprite fades
        // smoothly.
        iTween.ValueTo(gameObject, iTween.Hash(
                                          "from", spriteRenderer.color.a,
                                          "to", 0f,
                                          "time", disappearTime,
                                          "easetype", iTween.EaseType.linear,
                                          "onupdate", "fadeAlpha"));
        yield return new WaitForSeconds(disappearTime);
        Destroy(gameObject);
    }

    void updateTimer(float value) {
        TimerImage.fillAmount = value;
    }

    /// <summary>
    /// Keeps the sprite's RGB and replaces only its alpha, so the colour does not change while it
    /// fades.
    /// </summary>
    void fadeAlpha(float value)
    {
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, value);
    }
}
