/*
 * Button whose click is delayed. A press plays the optional ButtonSound and ButtonTween at once,
 * and the real onClick fires after pressDelay in unscaled time; further clicks are ignored until
 * then. Update abandons a pending press after five times pressDelay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DelayedButton : Button
{
    private float _sanityCheck;
    private Coroutine _coroutineUnderway;
    private ButtonSound _buttonSound;
    private ButtonTween _buttonTween;

    public float pressDelay = 0.075f;

    void Update()
    {
        if (_coroutineUnderway != null)
        {
            // Uses unscaled time, as the coroutine does, so changes to timeScale do not affect it.
            if (Time.unscaledTime - _sanityCheck > pressDelay * 5f)
            {
                StopCoroutine(_coroutineUnderway);
                _coroutineUnderway = null;
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        _buttonSound = GetComponent<ButtonSound>();
        _buttonTween = GetComponent<ButtonTween>();

        if (_buttonTween)
            pressDelay = _buttonTween.tweenTime * 2f * _buttonTween.tweenWait;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (_coroutineUnderway == null)
        {
            _sanityCheck = Time.unscaledTime;
            _coroutineUnderway = StartCoroutine(delayedPress(eventData));

            if (_buttonSound && interactable)
                _buttonSound.playSound();

            if (_buttonTween && interactable)
                _buttonTween.tweenButton();
        }
    }

    IEnumerator delayedPress(PointerEventData eventData)
    {
        yield return new WaitForSecondsRealtime(pressDelay);

        _coroutineUnderway = null;
        base.OnPointerClick(eventData);
    }

    void OnDisable()
    {
        _coroutineUnderway = null;
    }
}
