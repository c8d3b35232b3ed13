/*
 * Keeps one fade overlay controller alive across scene loads: the first instance becomes Instance,
 * and later copies destroy themselves. Show activates Fade and hides it again after
 * SecondsToAutoDisable seconds. Hide can also be called directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AdFadeManager : MonoBehaviour 
{
	public GameObject Fade;
	public float SecondsToAutoDisable = 5f;

    public static AdFadeManager Instance { get; private set; }

	protected virtual void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
		else
		{
			Destroy(gameObject);
			return;
		}
	}

	protected virtual void OnDestroy()
	{
		if(Instance == this)
		{
			Instance = null;
		}
	}
	
	public void Show()
	{
		if(Fade != null)
		{
			Fade.SetActive (true);
			StartCoroutine(ShowFadeRoutine());
		}
	}
	
	private IEnumerator ShowFadeRoutine()
	{
		yield return new WaitForSecondsRealtime(SecondsToAutoDisable);
		Hide();
	}
	
	public void Hide()
	{
		if(Fade != null)
		{
			Fade.SetActive (false);
		}
	}
}
