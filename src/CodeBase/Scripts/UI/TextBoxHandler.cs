/*
 * Slides a localized text box in from the left edge and back out again with iTween; the box starts
 * hidden off-screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TextBoxHandler : MonoBehaviour
{
    public GameObject textBoxObj;
    public Button     confirmButton;
    public Text       textBoxText;

    private Hashtable _tipMoveInArgs  = new Hashtable();
    private Hashtable _tipMoveOutArgs = new Hashtable();

    void Start()
    {
        // The box starts one width to the left of its anchor. Moving in tweens x to 0 and moving
        // out tweens it back to minus the width, both over 0.3 s.
        RectTransform rt = textBoxObj.GetComponent<RectTransform>();
        Vector2 position = rt.anchoredPosition;
        position.x = -textBoxObj.GetComponent<RectTransform>().rect.width;
        rt.anchoredPosition = position;

        _tipMoveInArgs.Add("easeType", iTween.EaseType.easeOutBack);
        _tipMoveInArgs.Add("x", 0);
        _tipMoveInArgs.Add("time", 0.3f);
        _tipMoveInArgs.Add("isrect", true);
        _tipMoveInArgs.Add("movetopath", false);

        _tipMoveOutArgs.Add("easeType", iTween.EaseType.easeInBack);
        _tipMoveOutArgs.Add("x", -textBoxObj.GetComponent<RectTransform>().rect.width);
        _tipMoveOutArgs.Add("time", 0.3f);
        _tipMoveOutArgs.Add("isrect", true);
        _tipMoveOutArgs.Add("movetopath", false);

        textBoxObj.SetActive(false);
        confirmButton.gameObject.SetActive(false);
    }


    /// <summary>
    /// Waits 500 ms of real time, so a paused time scale does not hold it back, then localizes the
    /// key, shows the box and slides it in.
    /// </summary>
    IEnumerator displayTextDelayed(string text)
	{
		yield return CoroutineUtils.Realtime.WaitFor500Ms;
		textBoxText.text = Localizer.Instance.getLocalizedText (text);
		textBoxObj.SetActive(true);
        iTween.MoveTo(textBoxObj, _tipMoveInArgs);
    }

    /// <summary>
    /// Slides the box out without deactivating it.
    /// </summary>
    public void dismissText()
    {
        iTween.MoveTo(textBoxObj, _tipMoveOutArgs);
    }

	void Update () {
		
	}
}
