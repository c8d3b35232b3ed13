/*
 * Counts crystals picked up during a level and animates them to the on-screen counter.
 * tweenCrystals records the amount for each crystal slot, slides the counter in and flies an icon
 * from the world position to the counter. When that move ends, the text updates, the counter
 * pulses, and the counter hides three seconds later. AddCrystalsIfCollected credits each collected
 * slot to GameData and marks it for the session level.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CrystalsGameplayHandler : CurrencyGameplayHandler
{
    /// <summary>
    /// Number of crystal slots; crystalsId must be from 0 to 3, or the array index throws.
    /// </summary>
    private const int CrystalsCount = 4;

    public Image crystalsTween;
    private Hashtable _crystalsTweenArgs;
    protected int _crystalsCount;
    private IEnumerator _crystalsTweenCoroutine;
    private int[] _crystalsCollected = new int[CrystalsCount];

    private void Start()
    {
        _crystalsCount = 0;
        countText.text = "0";

        crystalsTween.gameObject.SetActive(false);

        for (int i = 0; i < _crystalsCollected.Length; i++)
        {
            _crystalsCollected[i] = 0;
        }

        Init();

        _crystalsTweenArgs = createMoveTweenHash(
            counter.transform.Find("Icon").transform.position, "onCrystalsTweenComplete");
    }

    public bool isCrystalsCollected(int crystalsId)
    {
        return _crystalsCollected[crystalsId] > 0;
    }

    public void tweenCrystals(Vector3 position, int crystalsAmount, int crystalsId)
    {
        // Stops a pending hide from an earlier pickup, so the counter stays visible for the new
        // one.
        if (_crystalsTweenCoroutine != null)
        {
            StopCoroutine(_crystalsTweenCoroutine);
            _crystalsTweenCoroutine = null;
        }

        // The slot is overwritten but the total is added to, so an id collected twice counts both
        // amounts in the total and only the last in the slot.
        _crystalsCollected[crystalsId] = crystalsAmount;
        _crystalsCount += crystalsAmount;

        crystalsTween.gameObject.SetActive(true);
        ShowCurrencyCounter();

        var viewportPoint = CameraMain.main.WorldToViewportPoint(position);
        crystalsTween.transform.position = LevelController.Instance.uiCamera.ViewportToWorldPoint((viewportPoint));
        crystalsTween.transform.localScale = Vector3.one;

        iTween.ScaleFrom(crystalsTween.gameObject, Vector3.zero, _tweenDelay);
        iTween.MoveTo(crystalsTween.gameObject, _crystalsTweenArgs);
    }

    private void onCrystalsTweenComplete()
    {
        countText.text = string.Empty + _crystalsCount;
        counter.transform.localScale = Vector3.one;

        iTween.ScaleFrom(counter.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.25f);

        crystalsTween.gameObject.SetActive(false);

        _crystalsTweenCoroutine = delayedHideCurrencyCounter();
        StartCoroutine(_crystalsTweenCoroutine);
    }

    public void AddCrystalsIfCollected()
    {
        for (int i = 0; i < CrystalsCount; i++)
        {
            if (isCrystalsCollected(i))
            {
                GameData.Instance.addCrystals(_crystalsCollected[i], "Gameplay");
                GameData.Instance.setCrystalsCollected(GameData.Instance.getSessionLevel(), i);
            }
        }
    }
}
