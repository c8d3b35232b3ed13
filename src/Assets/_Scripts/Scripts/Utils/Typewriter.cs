/*
 * Reveals the full string in targetText a few characters per frame. setText stores the full string
 * and clears the display, and LateUpdate adds charsPerSecond scaled by frame time. With a confirm
 * button, reveal halts at each '.' or '!' until confirmed is called or 10 real seconds pass since
 * setText. When the display matches the full length, isReady turns true and onCompletionEnded runs
 * once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Typewriter : MonoBehaviour
{
	[Tooltip("If set, we'll wait at the end of the sentence until confirmed() is called. Callback will be added to this button.")]
	public Button confirmButton;
	
	public Text targetText;

	/// <summary>
	/// Real time of the last setText; once 10 s have passed, LateUpdate clears _waiting every
	/// frame, so sentence pauses stop holding.
	/// </summary>
	private float _sanityCheck;

	private bool _waiting;

	private string _oldText = String.Empty;

	private bool _isReady;

	private float _charsPerFrame;
	/// <summary>
	/// Fractional count of revealed characters; it is rounded only when slicing.
	/// </summary>
	private float _charsNow;

	public bool 		SoundEnabled;
	public Action 		onCompletionEnded;
	public int 			charsPerSecond 		= 50;

	protected virtual void Awake ()
	{
		_waiting = true;
		_isReady = false;

		if(confirmButton != null)
		{
			confirmButton.onClick.AddListener (
				delegate 
				{
					confirmed();     
				}
			);

			confirmButton.gameObject.SetActive(false);
		}
	}

	public virtual void setText (string text)
	{
		_oldText = text;
		targetText.text = string.Empty;
		_sanityCheck = Time.realtimeSinceStartup;
		_isReady = false;
		_charsNow = 0;
	}

	public bool isReady ()
	{
		return _isReady;
	}

    public string getText()
    {
        return _oldText;
    }

    protected virtual void LateUpdate ()
	{
		_charsPerFrame = Time.deltaTime * charsPerSecond;

		// If other code wrote text that is not a prefix of the full string, that text becomes the
		// new full string and reveal restarts from empty.
		if(targetText.text.Length > 0 && (_oldText.Length < targetText.text.Length || _oldText.Substring(0, targetText.text.Length) != targetText.text))
		{
			setText(targetText.text);
		}

		if (!_isReady)
		{
			if (_oldText.Length != targetText.text.Length)
			{
				if(confirmButton != null)
				{
					confirmButton.gameObject.SetActive(true);
				}
				
				// Advances unless a confirm button exists, the shown text ends in '.' or '!' and
				// _waiting is still set.
				if (confirmButton == null || (targetText.text.Length == 0 || (targetText.text[targetText.text.Length -1] != '.' && targetText.text[targetText.text.Length -1] != '!') || !_waiting))
				{
					_charsNow += _charsPerFrame;

					// For example, at 50 chars/s and 0.02 s frames, _charsNow gains 1 per frame; a
					// count past the end shows the whole string.
					int count = Mathf.RoundToInt(_charsNow);
					if ( count > _oldText.Length )
					{
						targetText.text = _oldText.Substring(0, _oldText.Length);
					}
					else
					{
						targetText.text = _oldText.Substring(0, count);

						if (SoundEnabled)
						{
							AudioManager.Instance.playSound(SoundIds.SOUND_TYPEWRITER);
						}
						
					}
					
					// Re-arms the pause so the next sentence end waits again.
					_waiting = true;
				}
			}
			else
			{
				_isReady = true;

				if(onCompletionEnded != null)
				{
					onCompletionEnded();
				}

				if(confirmButton != null)
				{
					confirmButton.gameObject.SetActive(false);
				}
			}
		}
		if (Time.realtimeSinceStartup - _sanityCheck > 10f)
		{
			_waiting = false;
		}
	}

	public void reset ()
	{
		_oldText = string.Empty;		
	}
	
	// Call when player confirms message on typewriter
	public void confirmed ()
	{	
		// this flag is also necessary, cannot be removed yet
		_waiting = false;
		
		// Jumps to the earlier of the next '.' or '!' at or after the shown length, inclusive. For
		// "Hi. Go!" showing "H", '.' is at 2 and '!' at 6, so "Hi." is shown.
		if(targetText.text[targetText.text.Length -1] != '.' && targetText.text[targetText.text.Length -1] != '!')
		{
			int end = _oldText.IndexOf('.', targetText.text.Length);

			int end2 = _oldText.IndexOf('!', targetText.text.Length);
			if (end == -1 || (end2 != -1 && end2 < end))
			{
				end = end2;
			}
			targetText.text = _oldText.Substring(0, end + 1);
		}
	}
}
