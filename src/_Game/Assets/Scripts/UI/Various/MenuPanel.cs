/*
 * Shows and hides a panel through its CanvasGroup alpha, together with companion objects. Show
 * activates everything and tweens alpha from its current value to 1 over 0.25 seconds, while
 * ShowWithoutAnimation sets 1 at once. Hide sets alpha to 0 and deactivates immediately. isShown
 * turns repeated Show or Hide calls into no-ops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuPanel : MonoBehaviour
{
	private float animTime = 0.25f;
	private CanvasGroup canvasGroup;
	private bool isShown = false;
	private Coroutine delayedDisableCoroutine;

	[Tooltip("Objects that do not require any animation, but are required to be active with this panel. Panel will activate them instantly.")]
	public List<GameObject> ObjectsVisibleWithThisPanel;

	protected virtual void Awake()
	{
		// Needs a CanvasGroup on the same object; the panel starts transparent even when active.
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
	}

	public void Show()
	{
		if (isShown == false)
		{
			if(delayedDisableCoroutine != null)
			{
				StopCoroutine(delayedDisableCoroutine);
			}

			for (int i = 0; i < ObjectsVisibleWithThisPanel.Count; i++)
			{
				ObjectsVisibleWithThisPanel[i].SetActive(true);
			}

			gameObject.SetActive(true);
			// Stops an earlier tween so the fade starts from the present alpha.
			iTween.Stop(gameObject);
			iTween.ValueTo(gameObject, iTween.Hash("from", this.canvasGroup.alpha,
				"to", 1f,
				"time", animTime,
				"onupdate", "updateAlphaValue"));
			isShown = true;
		}
	}

	public void ShowWithoutAnimation()
	{
		if (isShown == false)
		{
			if(delayedDisableCoroutine != null)
			{
				StopCoroutine(delayedDisableCoroutine);
			}

			for (int i = 0; i < ObjectsVisibleWithThisPanel.Count; i++)
			{
				ObjectsVisibleWithThisPanel[i].SetActive(true);
			}

			gameObject.SetActive(true);
			iTween.Stop(gameObject);
			isShown = true;

			canvasGroup.alpha = 1f;
		}
	}

	public void Hide()
	{
		if (isShown)
		{
			if(delayedDisableCoroutine != null)
			{
				StopCoroutine(delayedDisableCoroutine);
			}

			for (int i = 0; i < ObjectsVisibleWithThisPanel.Count; i++)
			{
				ObjectsVisibleWithThisPanel[i].SetActive(false);
			}

			// Stops a fade-in still running so it cannot raise alpha after it is zeroed.
			iTween.Stop(gameObject);
			canvasGroup.alpha = 0f;
			isShown = false;
			delayedDisableCoroutine = StartCoroutine(delayedObjectDisable(animTime));
			gameObject.SetActive(false);
		}
	}

	//  animation functions
	protected void updateAlphaValue(float value)
	{
		canvasGroup.alpha = value;
	}

	private IEnumerator delayedObjectDisable(float time)
	{
		yield return new WaitForSeconds(time);
	}
}
