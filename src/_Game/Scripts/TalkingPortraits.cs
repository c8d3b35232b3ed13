/*
 * Fades a top and a bottom stripe in and out together, with a text line on the bottom one. Show
 * and hide both cancel a pending hide and any running tween, and they start from the current
 * alpha, so reversing mid-fade doesn't jump. iTween drives the alpha through updateStripes and
 * calls hideAnimationCompleted by name at the end of a fade-out.
 */
using UnityEngine;
using UnityEngine.UI;

public class TalkingPortraits : MonoBehaviour
{
    public CanvasGroup BottomStripe;
    public CanvasGroup TopStripe;

    public Text BottomFadeText;

    private Coroutine delayedHideCoroutine;

    private const float animTime = 0.5f;

    public void Awake()
    {
        // Starts invisible but still active; ShowTalkingHead activates the stripes and fades them
        // in.
        BottomStripe.alpha = 0;
        TopStripe.alpha = 0;
    }

    public void SetText(string text)
    {
        BottomFadeText.text = text;
    }

    public void ShowTalkingHead()
    {
        if (delayedHideCoroutine != null)
            StopCoroutine(delayedHideCoroutine);

        iTween.Stop(gameObject);
        BottomStripe.gameObject.SetActive(true);
        TopStripe.gameObject.SetActive(true);
        iTween.ValueTo(gameObject, iTween.Hash("from", BottomStripe.alpha, "to", 1f, "time", animTime, "onupdate", "updateStripes", "easetype", iTween.EaseType.easeOutCubic));
    }

    public void HideTalkingHead(float delay = 1f)
    {
        if (delayedHideCoroutine != null)
            StopCoroutine(delayedHideCoroutine);

        // The delay counts real time, so it still runs while timeScale is zero.
        delayedHideCoroutine = StartCoroutine(hideCoroutine(delay));
    }

    System.Collections.IEnumerator hideCoroutine(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        iTween.Stop(gameObject);

        iTween.ValueTo(gameObject, iTween.Hash("from", BottomStripe.alpha, "to", 0f, "time", animTime, "onupdate", "updateStripes", "easetype", iTween.EaseType.easeInCubic, "oncomplete", "hideAnimationCompleted"));
    }

    /// <summary>
    /// Called by name from the fade-out tween and deactivates both stripes once they are fully
    /// faded.
    /// </summary>
    protected void hideAnimationCompleted()
    {
        TopStripe.gameObject.SetActive(false);
        BottomStripe.gameObject.SetActive(false);
    }

    protected void updateStripes(float value)
    {
        BottomStripe.alpha = value;
        TopStripe.alpha = value;
    }

}
