/*
 * Animates a navigation button's icon: selecting it fades the icon in and plays a
 * squash-and-overshoot scale jump, and deselecting it fades the icon out. Fades run through an
 * iTween value tween that calls UpdateColorAnimation by name on each step; that method writes the
 * alpha and disables the Image once the alpha reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationButton : MonoBehaviour
{
    public Image ColoredIconImage;

    public void Colorize(bool state)
    {
        // Without an icon there is nothing to fade, and the jump is skipped too.
        if (ColoredIconImage == null)
            return;

        // Starting from the current alpha lets a fade reverse partway through without a visible
        // jump.
        float initialAlpha = ColoredIconImage.color.a;
        float finalAlpha = 0f;
        float time = 0f;
        if (state)
        {
            finalAlpha = 1f;
            time = 0.2f;

            MakeItJump();
        }
        else
        {
            finalAlpha = 0f;
            time = 0.35f;
        }
            
        // Stopping the running value tween first keeps an older fade from fighting the new one.
        iTween.Stop(gameObject, "value");
        iTween.ValueTo(gameObject, 
            iTween.Hash("from", initialAlpha,
                        "to", finalAlpha,
                        "time", time,
                        "onupdate", "UpdateColorAnimation"));
    }

    /// <summary>
    /// Snaps to 0.85, grows to 1.1 in 0.15 s, then the delayed second tween settles to 1 over 0.2
    /// s, for 0.35 s in all.
    /// </summary>
    private void MakeItJump()
    {
        gameObject.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);

        iTween.Stop(gameObject, "scale");
        iTween.ScaleTo(gameObject,
            iTween.Hash("scale", new Vector3(1.1f, 1.1f, 1.1f),
                        "time", 0.15f,
                        "easetype", iTween.EaseType.easeInCubic));

        iTween.ScaleTo(gameObject,
            iTween.Hash("scale", new Vector3(1f, 1f, 1f),
                        "time", 0.2f,
                        "delay", 0.15f,
                        "easetype", iTween.EaseType.easeOutCubic));
    }

    /// <summary>
    /// The value tween calls this by name, so renaming it silently stops the fade. At 0 the alpha
    /// is left untouched and the Image is switched off; any positive value re-enables it.
    /// </summary>
    private void UpdateColorAnimation(float value)
    {
        bool isStateActive = value > 0f;

        if (isStateActive)
        {
            Color currColor = ColoredIconImage.color;
            currColor.a = value;
            ColoredIconImage.color = currColor;
        }

        ColoredIconImage.enabled = isStateActive;
    }
}
