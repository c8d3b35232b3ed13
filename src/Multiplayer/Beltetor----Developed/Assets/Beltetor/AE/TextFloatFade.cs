/*
 * Animates a text element floating upward and fading out, then hides it. Animate starts a 2-second
 * iTween value tween from 0 to 1, which drives updateTween each step and calls completeTween at
 * the end. Subclasses can override all three methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFloatFade : MonoBehaviour, IResetable
{

    public Text text;
    private Vector3 initialPosition;

    private Vector3 maxPositionOffset = new Vector3(0, 5f, 0);

    public virtual void Animate()
    {
        initialPosition = transform.localPosition;
        // Stops any tween already running so that overlapping tweens do not fight; initialPosition
        // is captured again, so restarting mid-flight starts from the current position.
        iTween.Stop(gameObject);
        // iTween calls onupdate and oncomplete by method name, so renaming updateTween or
        // completeTween breaks the callbacks.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", 2f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "updateTween", "oncomplete", "completeTween"));
    }

    protected virtual void updateTween(float value)
    {
        transform.localPosition = initialPosition + maxPositionOffset * value;
        // Alpha stays 1 until value 0.7, then falls linearly to 0: at 0.85 it is 1 - 0.15/0.3 =
        // 0.5.
        float alpha = value > 0.7f ? 1 - (value - 0.7f) / 0.3f : 1;
        text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
    }


    protected virtual void completeTween()
    {
        gameObject.SetActive(false);
    }


    public void reset()
    {
        //no-op - do nothing
    }
}
