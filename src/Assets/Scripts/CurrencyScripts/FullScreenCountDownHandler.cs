/*
 * Shows a string on two Text elements and animates a canvas group in two timed phases, each one
 * tweening scale and alpha together. In the first phase scale goes from StartScale to
 * StandardScale and alpha from StartAlpha to StandardAlpha. The second phase waits for the first
 * to end, then goes from the standard values to the end values. iTween calls back ScaleUpdate and
 * AlphaUpdate on this object every frame. The public setters change the settings that the next
 * AnimateCounter call will use.
 */
using UnityEngine;
using UnityEngine.UI;


public class FullScreenCountDownHandler : MonoBehaviour
{
	public CanvasGroup          CanvasGroupForAlphaAndScaleChange;
	public Text                 TextElement;
	public Text                 TextElementOutline;

	public float                StartScale = 2;
	public float                StandardScale = 1;
	public float                EndScale = 1;

	public float                StartAlpha = 1;
	public float                StandardAlpha = 1;
	public float                EndAlpha = 0;

	public float                StartToStandardTime = 0.5f;
	public float                StandardToEndTime = 0.5f;

	public iTween.EaseType      StartToStandardScaleEaseType;
	public iTween.EaseType      StandardToEndScaleEaseType;

	public  void AnimateCounter(string TextToShow)
	{
		// Stopping all tweens on this object lets a new count restart the animation cleanly, so
		// the previous phases cannot keep writing scale or alpha.
		iTween.Stop (gameObject);

		TextElement.text        = TextToShow;
		TextElementOutline.text = TextToShow;
		// A time of zero or less skips a phase. With the defaults, scale runs 2→1 over 0.5 s, then
		// 1→1 while alpha fades 1→0 from 0.5 s to 1.0 s.
		if (StartToStandardTime > 0)
		{
			iTween.ValueTo(gameObject, iTween.Hash("from", StartScale, "to", StandardScale, "time", StartToStandardTime
				, "easetype", StartToStandardScaleEaseType
				, "onupdatetarget", gameObject, "onupdate", "ScaleUpdate"));
			// The alpha tweens set no easetype, so only scale uses the configurable easing.
			iTween.ValueTo(gameObject, iTween.Hash("from", StartAlpha, "to", StandardAlpha, "time", StartToStandardTime
				, "onupdatetarget", gameObject, "onupdate", "AlphaUpdate"));
		}

		if (StandardToEndTime > 0)
		{
			iTween.ValueTo(gameObject, iTween.Hash("from", StandardScale, "to", EndScale, "time", StandardToEndTime
				, "delay", StartToStandardTime
				, "easetype", StandardToEndScaleEaseType
				, "onupdatetarget", gameObject, "onupdate", "ScaleUpdate"));
			iTween.ValueTo(gameObject, iTween.Hash("from", StandardAlpha, "to", EndAlpha, "time", StandardToEndTime
				, "delay", StartToStandardTime
				, "onupdatetarget", gameObject, "onupdate", "AlphaUpdate"));
		}

	}

	void ScaleUpdate(float Value)
	{
		// The scale is applied to the canvas group's transform, so both texts grow and shrink
		// together.
		CanvasGroupForAlphaAndScaleChange.gameObject.transform.localScale = new Vector3 (Value, Value, Value);
	}

	void AlphaUpdate(float Value)
	{
		CanvasGroupForAlphaAndScaleChange.alpha = Value;
	}

	public void SetStartScale(float NewScaleToSet)                    { StartScale                  = NewScaleToSet; }
	public void SetStandardScale(float NewStandardScale)              { StandardScale                = NewStandardScale; }
	public void SetEndScale(float NewEndScale)                        { EndScale                    = NewEndScale; }
	public void SetStartAlpha(float NewStartAlpha)                    { StartAlpha                  = NewStartAlpha; }
	public void SetStandardAlpha(float NewStandardAlpha)              { StandardAlpha                = NewStandardAlpha; }
	public void SetEndAlpha(float NewEndAlpha)                        { EndAlpha                    = NewEndAlpha; }
	/// <summary>
	/// Only the main text is recoloured; the outline text keeps its colour.
	/// </summary>
	public void SetTextColor(Color NewTextColor)                      { TextElement.color		        = NewTextColor; }
	public void SetStartToStandardTime(float NewStartToStandardTime)  { StartToStandardTime         = NewStartToStandardTime;  }
	public void SetStandardToEndTime(float NewStandardToEndTime)      { StandardToEndTime		   	= NewStandardToEndTime;     }
	public void SetStartToStandardScaleEaseType(iTween.EaseType NewStartToStandardScaleEaseType)    { StartToStandardScaleEaseType= NewStartToStandardScaleEaseType; }
	public void SetStandardToEndScaleEaseType(iTween.EaseType NewStandardToEndScaleEaseType)        { StandardToEndScaleEaseType= NewStandardToEndScaleEaseType; }
		
}
