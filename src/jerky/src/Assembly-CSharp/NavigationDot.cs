/*
 * Animates a chapter dot between inactive and active by tweening one value from 0 to 1 that drives
 * both opacity and scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationDot : MonoBehaviour
{
	public Image CircleIcon;

	private float animValue;

	private bool isActive;

	public void SetActive(bool active)
	{
		if (active != isActive)
		{
			isActive = active;
			float b = ((!active) ? 0f : 1f);
			iTween.Stop(base.gameObject);
			// Starting from the current animValue lets a reversal partway through the tween
			// continue smoothly.
			iTween.ValueTo(base.gameObject, iTween.Hash("from", animValue, "to", b, "time", 0.25f, "onupdate", "updateAnimVal", "easetype", iTween.EaseType.easeInCubic));
		}
	}

	private void updateAnimVal(float animVal)
	{
		// Alpha runs from 0.5 to 1 and scale from 0.7 to 1; at 0.5 they are 0.75 and 0.85.
		CircleIcon.color = new Color(1f, 1f, 1f, 0.5f + 0.5f * animVal);
		float num = 0.7f + 0.3f * animVal;
		base.transform.localScale = new Vector2(num, num);
		animValue = animVal;
	}
}
