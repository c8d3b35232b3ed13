/*
 * In Awake, keeps an attached Text's content as StringId and replaces it with its localized text,
 * turning literal \N into newlines.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeThis : MonoBehaviour
{	
	[HideInInspector]
	public string StringId;

	public bool HasBeenLocalized { get; private set; }

	protected virtual void Awake()
	{
		Text tempLabel = GetComponent<Text>();
		if(tempLabel)
		{
			StringId = tempLabel.text;
			tempLabel.text = Localizer.Instance.getLocalizedText(tempLabel.text);
			tempLabel.text = tempLabel.text.Replace("\\N", "\n");
			HasBeenLocalized = true;
		}
	}
}
