/*
 * Base asset for star conditions. A subclass decides success or failure in update and reports it
 * through the onSuccess and onFailure delegates, while a handler supplies the UI images and text
 * through init and calls update each frame. The defaults here do nothing, report zero progress and
 * an empty description, and have no timer. Because the state lives on a ScriptableObject asset, it
 * carries over between uses until init clears it.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class StarConditionScript : ScriptableObject 
{
	public string SWRVE_ID;
    /// <summary>
    /// These are plain delegate fields. Listeners add with += and must remove themselves, and
    /// subclasses null-check before invoking.
    /// </summary>
    public System.Action onSuccess;
    public System.Action onFailure;

	public Image progressFillImage;
	public Text descriptionText;
	public Image starImage;

	/// <summary>
	/// Read through getIsSuccess and getIsFailure. _successEvaluated lets a subclass settle its
	/// outcome only once.
	/// </summary>
	protected bool _success, _failure;
	protected bool _successEvaluated;

	//--------------------------------------------------------------------------------------------------------------
	public virtual void init(Image starIcon, Image progressFill, Text description)
	{
		// Stores the row's UI so subclasses can write the fill and the handler's callbacks can
		// reach the icon and text.
		starImage = starIcon;
		progressFillImage = progressFill;
		descriptionText = description;

		// do not init these in update method to work with multiple levels cross-missions condition :)
		_failure = false;
		_success = false;
		_successEvaluated = false;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public virtual float getProgress()
	{
		return 0.0f;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public virtual string getDescription()
	{
		return string.Empty;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public virtual void update()
	{

	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public virtual bool getIsSuccess()
	{
		return _success;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public virtual bool getIsFailure()
	{
		return _failure;
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public virtual void setStarConditionValue(string newValue)
	{
		
	}
	//--------------------------------------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------------------------------------
	public virtual bool hasTimer()
    {
		return false;
    }
	//--------------------------------------------------------------------------------------------------------------
}
