/*
 * Writes the player's language, as its uppercase local name, into this object's Text. Without a
 * saved choice, the system language is mapped through the supported locales, falling back to "en".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LanguageButtonScript : MonoBehaviour {
	
	private Text TextRef;
	
	// Use this for initialization
	public void Awake () 
	{
		TextRef = GetComponent<Text>();
	}

	void Start () 
	{
		string playerLanguage = GameData.Instance.GetPlayerLanguage();

		if(string.IsNullOrEmpty(playerLanguage))
		{
			var systemLanguage = Application.systemLanguage;
			Dictionary<SystemLanguage, LanguageName> supportedLocales = Localizer.Instance.GetSupportedLocales();

			// An unsupported system language falls back to English.
			if(supportedLocales.ContainsKey(systemLanguage))
			{
				playerLanguage = supportedLocales[systemLanguage].ShortName;
			}
			else
			{
				playerLanguage = "en";
			}
		}

		// Only locales shown in the list can match; if none match, the text keeps its current
		// value.
		foreach(KeyValuePair<SystemLanguage, LanguageName> lang in Localizer.Instance.GetSupportedLocales())
		{
			if(lang.Value.ShownInList )
			{
				if(lang.Value.ShortName == playerLanguage)
				{
					TextRef.text = lang.Value.LocalName.ToUpper();
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {

	}

}
