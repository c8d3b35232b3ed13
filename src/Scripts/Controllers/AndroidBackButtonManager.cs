/*
 * Keeps one instance across scenes with a stack of back-button actions and mirrors the top of that
 * stack into GameData. A later duplicate destroys its own object, and each scene load empties the
 * stack and clears the GameData action.
 */
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;
using UnityEngine;

public class AndroidBackButtonManager : MonoBehaviour {
	static AndroidBackButtonManager instance = null;
	public static AndroidBackButtonManager Instance {
		get {
			return instance;
		}
	}

	List<Action> AndroidBackButtonQue = new List<Action> ();
	// Use this for initialization
	void Awake () {
		if (instance != null && instance != this) { 
			Destroy (this.gameObject);
		} else {
			instance = this; 
			DontDestroyOnLoad (this.gameObject);
		}
	}
	void OnEnable() {
		SceneManager.sceneLoaded += OnSceneLoaded;
	}


	void OnApplicationQuit() {
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}
		
	void OnSceneLoaded(Scene CurrentScene, LoadSceneMode mode) {
		ClearAndroidBackButton ();
	}

	public void ClearAndroidBackButton() {
		AndroidBackButtonQue = new List<Action> ();
		GameData.Instance.setAndroidBackButtonAction (null);
	}

	/// <summary>
	/// A non-null action is pushed and becomes current; null pops the newest entry, if there is
	/// one, and restores the entry beneath it, or null when none remain.
	/// </summary>
	public void SetAndroidBackButton (Action ActionToBind) {
		if (ActionToBind != null) {
			AndroidBackButtonQue.Add (ActionToBind);
			GameData.Instance.setAndroidBackButtonAction (ActionToBind);
		} else {
			int last = AndroidBackButtonQue.Count - 1;
			if (last >= 0) {
				AndroidBackButtonQue.RemoveAt (last);
			}
			if (AndroidBackButtonQue.Count == 0) {
				GameData.Instance.setAndroidBackButtonAction (null);
			} else {
				GameData.Instance.setAndroidBackButtonAction (AndroidBackButtonQue[AndroidBackButtonQue.Count-1]);
			}
		}
	}
}
