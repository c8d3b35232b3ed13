/*
 * Once at Awake, replaces the bracketed keys in this object's Text with localized text and records
 * that this was done.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeMultiple : MonoBehaviour
{
    public bool HasBeenLocalized { get; private set; }

    protected virtual void Awake()
    {
        Text txt = GetComponent<Text>();
        if(txt)
        {
            txt.text = Localizer.LocalizeBracketsText(txt.text);

            HasBeenLocalized = true;
        }
    }
}
