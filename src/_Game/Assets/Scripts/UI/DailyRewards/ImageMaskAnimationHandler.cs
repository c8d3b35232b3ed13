/*
 * Wipes a mask image in or out by stepping its fill amount by fadeSpeed each frame. Each public
 * fade method resets fill to its start value, sets one direction flag and chooses the fill origin.
 * Update advances fill for whichever flags are set and writes it to MaskImage every frame. Out
 * wipes deactivate this GameObject once fill goes below zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ImageMaskAnimationHandler : MonoBehaviour 
{

	/// <summary>
	/// Starts full, so the mask is fully shown until a fade begins.
	/// </summary>
	private float fill = 1;
	public Image MaskImage;

	private bool FadeIn;
	private bool FadeOut;
	
	private bool InvertFadeIn;
	private bool InvertFadeOut;
	
	/// <summary>
	/// A per-frame step, not scaled by time: at 0.025 a full wipe takes about 40 frames.
	/// </summary>
	public float  fadeSpeed	= 0.025f;
	
	public GameObject ObjectToHide;
	public float hidetime = 0.025f;

	// Use this for initialization
	void Start () 
	{
		MaskImage.fillAmount = fill;
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		if(FadeIn)
		{
			if(fill < 1)
			{
				fill += fadeSpeed;
			}
			else
				FadeIn = false;
		}
		
		if(FadeOut)
		{
			// The object is deactivated only after fill has gone below zero, not when it reaches
			// zero.
			if(fill < 0)
			{
				FadeOut = false;
				gameObject.SetActive(false);
			}
			else
				fill -= fadeSpeed;

		}
		
		if(InvertFadeIn)
		{
			if(fill < 1)
			{
				fill += fadeSpeed;
			}
			else
				InvertFadeIn = false;
		}
		
		if(InvertFadeOut)
		{
			
			if(fill < 0)
			{
				InvertFadeOut = false;
				gameObject.SetActive(false);
			}
			else
				fill -= fadeSpeed;

		}
		
		
		
		MaskImage.fillAmount = fill;
	}
	
	IEnumerator HideMenuObj(float time)
	{
		yield return new WaitForSeconds(time);
		if(ObjectToHide)
		{
			ObjectToHide.SetActive(false);	
		}
	}
	
	public void hideMenu()
	{
		// Waits hidetime seconds before hiding ObjectToHide, if one is set.
		StartCoroutine("HideMenuObj", hidetime);
	}
	
	/// <summary>
	/// In wipes grow from the right edge and out wipes use the left; the Invert pair swaps these
	/// origins.
	/// </summary>
	public void FadeMaskIn()
	{
		fill = 0;
		FadeIn = true;
		FadeOut = false;
		MaskImage.fillOrigin = (int)Image.OriginHorizontal.Right;
	}
	public void FadeMaskOut()
	{
		fill = 1;
		FadeOut = true;
		FadeIn = false;
		MaskImage.fillOrigin = (int)Image.OriginHorizontal.Left;
	}
	
	public void InvertFadeMaskIn()
	{
		fill = 0;
		InvertFadeIn = true;
		InvertFadeOut = false;
		MaskImage.fillOrigin = (int)Image.OriginHorizontal.Left;
		
	}
	public void InvertFadeMaskOut()
	{
		fill = 1;
		
		InvertFadeOut = true;
		InvertFadeIn = false;
		
		MaskImage.fillOrigin = (int)Image.OriginHorizontal.Right;
		
	}
	
}
