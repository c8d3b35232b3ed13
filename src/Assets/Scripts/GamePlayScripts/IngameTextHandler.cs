using UnityEngine;

/// <summary>
/// Typewriter text with a timed auto-hide and a background sized to fit the text.
/// </summary>
public class IngameTextHandler : Typewriter {
	public RectTransform textBase;
	public float displayTime = 7;

	private float _displayTime = 0;
	private float _showTime;
	private string _lastText;

	protected override void Awake () {
		base.Awake();
		// Initial set the text (won't care about the typewriter
        if (targetText && targetText.text.Length > 0) {
			showText(targetText.text);
		}
	}

	protected override void LateUpdate () {
        base.LateUpdate();

		if (textBase.gameObject.activeSelf) {
			if (targetText.text.Length > 0) {
				textBase.sizeDelta = new Vector2(targetText.GetComponent<RectTransform>().rect.width + 10, textBase.rect.height);
			} else {
				textBase.sizeDelta = new Vector2(0, textBase.rect.height);
			}
		}

		// A _displayTime of zero turns off the auto-hide. It is cleared before hiding, so this
		// check fires only once per show.
		if (_displayTime > 0 && Time.time > _showTime + _displayTime) {
			_displayTime = 0;
			hideText();
		}
	}

	public void setText (string text, bool typewriter = true) {
		// Don't reset the text if it doesn't change it
		if (text == _lastText && typewriter) {
			return;
		}
		_lastText = text;
        base.setText(text);
		// Don't type out the text if you don't want to;
		// i.e. for Boss Notes or Mission Names
		if (!typewriter) {
			targetText.text = text;
		}
	}
	
	public void showText (string text, float time) {
		// Don't reset the text if it isn't changing it
		if (text == _lastText && time == _displayTime) {
			return;
		}
		_lastText = text;

		// A time of zero or less shows the text without ever auto-hiding it.
		_displayTime = time;
		_showTime = Time.time;
		if (textBase) {
			textBase.gameObject.SetActive(true);
		}
		targetText.text = text;

		reset();
	}

	/// <summary>
	/// The sound plays even when showText returns early because the text and time are unchanged.
	/// </summary>
	public void showText (string text, float time, SoundIds soundToPlay) {
		AudioManager.Instance.playSound(soundToPlay);
		showText(text, time);
	}
	
	public void showText (string text) {
		showText(text, displayTime);
	}
	
	public void showText (string text, SoundIds soundToPlay) {
		showText(text, displayTime, soundToPlay);
	}

	public void hideText () {
		// Going through setText records the empty string as _lastText, so showing the same text
		// again after a hide is not skipped.
		setText("");
		if (textBase) {
			textBase.sizeDelta = new Vector2(0, textBase.rect.height);
			textBase.gameObject.SetActive(false);
		}
	}
}
