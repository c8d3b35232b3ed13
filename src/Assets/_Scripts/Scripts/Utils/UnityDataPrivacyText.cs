/*
 * Each time the object is enabled, its Text shows the localized string for textID followed by ":
 * UNITY".
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityDataPrivacyText : MonoBehaviour
{
    public string textID;

	void OnEnable () 
	{
        Text thisText = GetComponent<Text>();
        thisText.text = Localizer.text(textID) + ": UNITY";
    }
}
