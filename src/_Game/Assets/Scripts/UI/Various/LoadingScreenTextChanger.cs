/*
 * Shows a random loading-screen line through a Typewriter and, when there is more than one, picks
 * another every five seconds. Lines come from localization ids IdPrefix+0 through
 * IdPrefix+LastIdNumber. If none exist, the inspector _texts are used, each localized when it is a
 * known id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingScreenTextChanger : MonoBehaviour
{
	public Typewriter Typewriter;
	public string[] _texts;

	public string IdPrefix = "ZOMBIE_COMMENTS_";
	[Tooltip("Type here last ID's number, e.g.: 29")]
	public int LastIdNumber = 29;

	protected virtual void Start()
	{
		var loadedTexts = new List<string>();
		// Inclusive range, so the defaults check 30 ids, 0 through 29; missing ids are skipped.
		for (var i = 0; i <= LastIdNumber; i++) {
			if (Localizer.Instance.hasLocalizationFor(IdPrefix + i)) {
				loadedTexts.Add (Localizer.Instance.getLocalizedText(IdPrefix + i));
			}
		}

		if (loadedTexts.Count > 0) {
			_texts = loadedTexts.ToArray ();
		} else {
			for (int i = 0; i < _texts.Length; i++) {
				if (Localizer.Instance.hasLocalizationFor (_texts[i])) {
					_texts[i] = Localizer.Instance.getLocalizedText (_texts[i]);
				}
			}
		}

		Typewriter.setText(Utils.randomFromArray(_texts));
		// A single line is shown once with no rotation; a random pick may repeat the current line.
		if(_texts.Length>1)
		{
			StartCoroutine(changeLoadingText());
		}
	}

	private IEnumerator changeLoadingText()
	{
		while(true)
		{
			yield return CoroutineUtils.General.WaitFor5000Ms;
			Typewriter.setText(Utils.randomFromArray(_texts));
		}
	}

}
