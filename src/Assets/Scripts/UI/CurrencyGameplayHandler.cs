/*
 * Base for in-game currency counters that holds the counter image and text and builds iTween
 * argument tables. Subclasses call Init, which parks the counter above its anchor and precomputes
 * the show and hide positions. ShowCurrencyCounter stops running tweens and slides the counter
 * down, and HideCounter slides it back up. delayedHideCurrencyCounter hides it after a 3000 ms
 * realtime wait. ShowLackOfCurrency punches the count text, flashes it red and plays a
 * not-enough-currency sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyGameplayHandler : MonoBehaviour
{
    public Image counter;
    public Text countText;
    private Hashtable _currencyHideArgs;
    private Hashtable _currencyShowArgs;
    protected float _tweenDelay = 0.75f;

    private Vector3 startPos = Vector3.zero;
    private Vector3 startScale = Vector3.zero;

    protected void Init()
    {
        var rectTransform = counter.rectTransform;
        // The counter starts 0.55 of its height above the anchor, hidden; a counter 100 units tall
        // sits at y=55 and shows at y=-50.
        rectTransform.anchoredPosition = new Vector3(rectTransform.anchoredPosition.x, rectTransform.rect.height * 0.55f,
            0);
        _currencyHideArgs = createShowTweenHash(new Vector3(rectTransform.anchoredPosition.x,
            rectTransform.rect.height * 0.55f, 0));
        _currencyShowArgs = createShowTweenHash(new Vector3(rectTransform.anchoredPosition.x,
            -rectTransform.rect.height * 0.5f, 0));
    }

    protected Hashtable createMoveTweenHash(Vector3 destination, string onCompleteRoutine)
    {
        Hashtable moveHash = new Hashtable();
        moveHash.Add("easeType", iTween.EaseType.easeOutSine);
        moveHash.Add("position", destination);
        moveHash.Add("time", 0.5f);
        moveHash.Add("oncomplete", onCompleteRoutine);
        // iTween calls the oncomplete method by name on this GameObject, so a subclass method such
        // as onCrystalsTweenComplete can be used.
        moveHash.Add("oncompletetarget", gameObject);
        moveHash.Add("delay", _tweenDelay);
        return moveHash;
    }

    protected Hashtable createShowTweenHash(Vector3 destination)
    {
        Hashtable moveHash = new Hashtable();
        moveHash.Add("easeType", iTween.EaseType.easeOutSine);
        moveHash.Add("position", destination);
        moveHash.Add("time", 0.5f);
        moveHash.Add("movetopath", false);
        moveHash.Add("isrect", true);
        moveHash.Add("delay", 0.01f);
        return moveHash;
    }

    protected IEnumerator delayedHideCurrencyCounter()
    {
        yield return CoroutineUtils.Realtime.WaitFor3000Ms;

        HideCounter();
    }

    public void ShowCurrencyCounter()
    {
        iTween.Stop(counter.gameObject);
        iTween.MoveTo(counter.gameObject, _currencyShowArgs);
    }

    public void HideCounter()
    {
        if (counter.gameObject != null && _currencyHideArgs != null)
        {
            iTween.MoveTo(counter.gameObject, _currencyHideArgs);
        }
    }

    public void ShowLackOfCurrency()
    {
        // Position and scale are captured on the first call, while Vector3.zero still means they
        // are unset. They are restored before each punch so that repeated punches do not drift.
        if (startPos == Vector3.zero)
        {
            startPos = countText.transform.position;
        }

        if (startScale == Vector3.zero)
        {
            startScale = countText.gameObject.transform.localScale;
        }

        // An iTween already on the text means an earlier punch is still running, so overlapping
        // calls are dropped.
        if (countText.gameObject.GetComponent<iTween>() != null)
        {
            return;
        }

        countText.gameObject.transform.localScale = startScale;
        countText.transform.position = startPos;

        iTween.PunchScale(countText.gameObject, iTween.Hash(new object[]
        {
            "name", "PunchScale",
            "amount", new Vector3(1.3f, 1.3f, 1f),
            "time", 1f,
            "delay", 0.1f
        }));
        iTween.PunchPosition(countText.gameObject, iTween.Hash(new object[]
        {
            "name", "PunchPos",
            "amount", new Vector3(0f, -1f, 1f),
            "time", 1f,
            "delay", 0.1f
        }));
        countText.color = Color.red;
        iTween.ColorTo(countText.gameObject, iTween.Hash(new object[]
        {
            "name", "Color",
            "color", Color.white,
            "delay", 0.7f,
            "time", 0.2f
        }));

        AudioManager.Instance.playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_NOT_ENOUGH_CURRENCY), false, 1f);
    }
}
