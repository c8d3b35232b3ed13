using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

/// <summary>
/// This class holds the language selecting popup data. 
/// </summary>
public class LanguageSelectPopupHandler : MonoBehaviour
{
    public GameObject Content;
    public GameObject LanguageButtonPrefab;

    void OnEnable()
    {
        
    }

    /// <summary>
    /// Builds one button per listed supported locale under Content. If Content already has children
    /// it does nothing, so calling it again adds no duplicate buttons.
    /// </summary>
    public void GenerateLanguages()
    {
        // Generating languages only once
        if (Content.transform.childCount == 0)
        {
            // A null or empty value means the player has no stored language. In that case the
            // system language is used if supported, otherwise "en".
            string SelectedLanguage = GameData.Instance.GetPlayerLanguage();

            // If player had not selected a language in settings
            if (SelectedLanguage == null || SelectedLanguage == string.Empty)
            {
                // Player had no language in profies - set system language (if supported langauge) OR English
                SystemLanguage systemLanguage = Application.systemLanguage;
                Dictionary<SystemLanguage, LanguageName> supportedLanguages = Localizer.Instance.GetSupportedLocales();

                if (supportedLanguages.ContainsKey(systemLanguage))
                {
                    SelectedLanguage = supportedLanguages[systemLanguage].ShortName;
                }
                else
                {
                    SelectedLanguage = "en"; // Fallback
                }
            }

            // Generating buttons with languages
            foreach (KeyValuePair<SystemLanguage, LanguageName> Lang in Localizer.Instance.GetSupportedLocales())
            {
                // Locales with ShownInList false are still supported but get no button.
                if(Lang.Value.ShownInList)
                {
                    GameObject go = Instantiate(LanguageButtonPrefab, Content.transform);

                    //set look
                    go.GetComponentInChildren<Text>().text = Lang.Value.LocalName.ToUpper();
                    
                    //if language is current disable button
                    if (Lang.Value.ShortName == SelectedLanguage)
                    {
                        go.GetComponentInChildren<DisableableButton>().SetState(false);
                    }

                    // Setting correct onclick action
                    DelayedButton btn = go.GetComponent<DelayedButton>();

                    // The current language's button gets no listener and is made non-interactable,
                    // so choosing the active language never calls setLangCmd.
                    if (Lang.Value.ShortName != SelectedLanguage)
                    {
                        // The foreach variable is a fresh copy on each iteration in C# 5 and
                        // later, so each lambda keeps its own locale.
                        btn.onClick.AddListener(() => SetLanguage(Lang.Value.ShortName));
                    }
                    else
                    {
                        btn.interactable = false;
                    }
                }
            }
        }
    }

    public void SetLanguage(string LanguageToSet)
    {
        Localizer.Instance.setLangCmd(LanguageToSet);
    }
}
