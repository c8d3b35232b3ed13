/*
 * Loads key-to-text tables from semicolon-separated text assets under Resources/Localization and
 * answers lookups by id. The lazily built singleton loads the player's stored language on first
 * access and registers a setLang console command, which reloads the strings and returns to the
 * main menu. loadStrings reads English as a fallback and then fills localizedTexts, which the
 * other lookups read.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;

public class LanguageName{
	public string ShortName;
	public string LocalName;
	public bool ShownInList;
	
	public LanguageName(string InShortName, string InLocalName, bool InShownInList){
		ShortName = InShortName;
		LocalName = InLocalName;
		ShownInList = InShownInList;
	}
}

public class Localizer
{	
	private Dictionary<string,string> localizedTexts;
	[Tooltip("If set, all strings will be replaced with ???, useful to see if some string are still hardcoded")]
	public bool replaceAll;

	/// <summary>
	/// A missing id shows on screen as #NOTFOUND# followed by the id.
	/// </summary>
	private const string LOCALIZATION_NOTFOUND = "#NOTFOUND#";

    /// <summary>
    /// Generic Chinese uses the same zhCN file as Simplified but is hidden from the list.
    /// </summary>
    private Dictionary<SystemLanguage, LanguageName> supportedLocales = new Dictionary<SystemLanguage, LanguageName>
    {
        {SystemLanguage.English, new LanguageName("en", "English", true)},
        {SystemLanguage.French, new LanguageName("fr", "Français", true)},
        {SystemLanguage.Italian, new LanguageName("it", "Italiano", true)},
        {SystemLanguage.German, new LanguageName("de", "Deutsch", true)},
        {SystemLanguage.Spanish, new LanguageName("es", "Español", true)},
        {SystemLanguage.Portuguese, new LanguageName("pt", "Português", true)},
        {SystemLanguage.Chinese, new LanguageName("zhCN", "Chinese", false)}, 
        {SystemLanguage.ChineseSimplified, new LanguageName("zhCN", "中国", true)}, 
        {SystemLanguage.ChineseTraditional, new LanguageName("zhHK", "中國", true)}, 
        {SystemLanguage.Korean, new LanguageName("ko", "한국의", true)},
        {SystemLanguage.Japanese, new LanguageName("ja", "日本語", true)},
        {SystemLanguage.Russian, new LanguageName("ru", "Pусский", true)},
        {SystemLanguage.Thai, new LanguageName("th", "ไทย", true)},
        {SystemLanguage.Polish, new LanguageName("pl", "Polski", true)},
        {SystemLanguage.Swedish, new LanguageName("sv", "Svenska", true)},
        {SystemLanguage.Dutch, new LanguageName("nl", "Nederlands", true)},
		{SystemLanguage.Danish, new LanguageName("dk", "Dansk", true)},
    };

	private static Localizer instance = null;

	public Localizer(){}
	
	/// <summary>
	/// The first access builds the instance and loads its strings, so GameData.Instance must
	/// already be usable at that point.
	/// </summary>
	public static Localizer Instance
	{
		get
		{
			if (instance == null)
			{
                instance = new Localizer();

                instance.loadStrings(GameData.Instance.GetPlayerLanguage());

                ConsoleCommandManager.RegisterConsoleCommand("setLang", instance.setLangCmd, string.Empty);
            }

			return instance;
		}
	}

    public void setLangCmd(string args)
    {
        Instance.loadStrings(args);
        TransitionManager.Instance.transitionTo("MainMenu");
    }

	public static string text(string id)
	{
		return Instance.getLocalizedText(id);
	}

	/// <summary>
	/// Replaces each {id} tag with its localized text, so "Win {GOLD}" becomes "Win " plus
	/// text("GOLD"). Each pass searches again from the start, so braces inside a translation are
	/// replaced too. The counter stops this after about 100 passes and logs an error.
	/// </summary>
	public static string LocalizeBracketsText(string text)
	{
		// Get tags between {}
		string pattern = @"\{.*?\}";
		Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
		Match matches = regex.Match(text);

		int numOfIeration = 100;
		// Replace all tags with localized text
		while (matches.Success)
		{
			// Remove tag brackets - {}
			string toLocalize = text.Substring(matches.Index + 1, matches.Length - 2);
			// Remove tag and add localized text
			text = text.Remove(matches.Index, matches.Length);
			text = text.Insert(matches.Index, Localizer.text(toLocalize));
			// Get next tag
			matches = regex.Match(text);

            numOfIeration -= 1;
            if (numOfIeration < 0)
            {
                Debug.LogError("Error while translating multiple strings");
                break;
            }
		}

		return text;
	}
	
	/// <summary>
	/// With replaceAll set, every id returns ???. Otherwise a missing id gives #NOTFOUND# plus the
	/// id, never null.
	/// </summary>
	public string getLocalizedText(string id)
	{
		if(replaceAll)
			return "???";

		return localizedTexts.ContainsKey(id) ? localizedTexts[id] : LOCALIZATION_NOTFOUND+id;
	}

	/// <summary>
	/// Scans the whole table and returns the first key whose text matches exactly, or null if none
	/// does.
	/// </summary>
	public string getLocalizedTextId(string localizedText)
	{
		foreach(KeyValuePair<string, string> localized in localizedTexts)
		{
			if(localized.Value == localizedText)
			{
				return localized.Key;
			}
		}

		return null;
	}

	public bool hasLocalizationFor(string id)
	{
		return localizedTexts.ContainsKey(id);
	}

	public void loadStrings(string languageId)
	{
        languageId = "en";

		localizedTexts = new Dictionary<string, string>();
        
        List<string> LocalPushIds = new List<string>()
        {
            "MESSAGE_27",
            "MESSAGE_26",
            "MESSAGE_24",
            "BASE_BUILDING_UPGRADED",
            "LIVE_EVENTS_NOTIFICATION",
            "MESSAGE_HORDE_END",
        };

		SystemLanguage language = Application.systemLanguage;
		
		string defaultLanguage = "en";

		string selectedLanguage = languageId;
		
		TextAsset textAsset = null;
		if(!string.IsNullOrEmpty(languageId))
		{
			textAsset = Resources.Load("Localization/" + languageId) as TextAsset;
		}

		// Falls back to en when no id is given or no asset exists for it.
		if(textAsset == null)
		{
			textAsset = Resources.Load("Localization/" + defaultLanguage) as TextAsset;
		}

		GameData.Instance.SetPlayerLanguage(selectedLanguage);
		
		TextAsset textAssetEnglish = Resources.Load("Localization/en") as TextAsset;
		Dictionary<string, string> englishTranslations = new Dictionary<string, string>();
		// Skips the header row and splits each row on ';' into key and text, dropping rows without
		// ';' and any text after a second ';'. Line breaks are stripped, and a repeated key makes
		// Add throw.
		textAssetEnglish.text.Split('\n').Skip(1).ToList().ForEach(row => {
			string[] rowSplitted = row.Split(';');
			if (rowSplitted.Length > 1){
				rowSplitted[1] = rowSplitted[1].Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
				englishTranslations.Add(rowSplitted[0], rowSplitted[1]);
			}
		});
        int AndroidSdkLevel = Utils.GetSDKLevel();
		textAsset.text.Split('\n').Skip(1).ToList().ForEach(row =>
		{
			string[] rowSplitted = row.Split(';');
			if(rowSplitted.Length > 1)
			{
				string key = rowSplitted[0];
				string value = rowSplitted[1];

                if ("x".Equals(languageId))
                {
                    value = "XXXX";
                }
                else if ("string".Equals(languageId))
                {
                    value = key;
                }
                else
                {
                    value = value.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
                }
                // On Android SDK levels 1 to 22, the listed push ids use the English text with
                // every character above 127 dropped, so "Café" becomes "Caf". These keys must
                // exist in the English file, or the lookup throws.
                if (AndroidSdkLevel > 0 && AndroidSdkLevel < 23 && LocalPushIds.Contains(key))
                {
                    string templStr = englishTranslations[key];
                    value = new string(( from c in templStr where c <= 127 select c ).ToArray());
                }
                else
                {
                    // An empty translation falls back to English when English has the key;
                    // otherwise it stays empty.
                    if (value.Length == 0 && englishTranslations.ContainsKey(key))
                        value = englishTranslations[key];
                }

                // Add throws on a duplicate key, so each key may appear only once per file.
                localizedTexts.Add(key, value);
			}
		});
	}
	
    public Dictionary<SystemLanguage, LanguageName> GetSupportedLocales()
    {
        return supportedLocales;
    }
}
