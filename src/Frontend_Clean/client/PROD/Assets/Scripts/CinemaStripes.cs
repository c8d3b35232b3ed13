/*
 * Slides two letterbox stripes: a 0..1 progress value moves at one per unscaled second, to 1 after
 * Close and back to 0 after Open, and maps the top stripe's y from 45 to -45 and the bottom's from
 * -45 to 45.
 */
using UnityEngine;

public class CinemaStripes : MonoBehaviour 
{
	public RectTransform TopStripe;
	public RectTransform BottonStripe;

	private float animation;
	private bool animTarget;

	private void Update()
	{
		if(animTarget && animation < 1f)
		{
			animation += Time.unscaledDeltaTime;
		}
		else if(!animTarget && animation > 0f)
			animation -= Time.unscaledDeltaTime;

		animation = Mathf.Clamp01(animation);

		TopStripe.anchoredPosition = new Vector2(0f, Utils.ScaleValue(animation, 0f, 1f, 45f, -45f));
		BottonStripe.anchoredPosition = new Vector2(0f, Utils.ScaleValue(animation, 0f, 1f, -45f, 45f));
	}

	public void Close()
	{
		animTarget = true;
	}

	public void Open()
	{
		animTarget = false;
	}
}
