// Stand-in for Mobile Native Popups' MNPopup: a native dialog; there is no device UI, so Show writes it to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MNPopup
{
	readonly string title, message;
	readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();
	Action dismissed;

	public MNPopup(string title, string message) { this.title = title; this.message = message; }
	public void AddAction(string title, Action action) { actions[title] = action; }
	public void AddDismissListener(Action listener) { dismissed += listener; }
	public void Show() { Debug.Log("[" + title + "] " + message + " (" + string.Join(" / ", actions.Keys) + ")"); }
}
