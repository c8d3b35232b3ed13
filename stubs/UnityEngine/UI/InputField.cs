// Stand-in for Unity's UnityEngine.UI.InputField: its text (cut to characterLimit when one is set) and the end-of-edit event.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public int characterLimit { get; set; }
		string current = "";
		public string text
		{
			get { return current; }
			set
			{
				current = value ?? "";
				if (characterLimit > 0 && current.Length > characterLimit)
					current = current.Substring(0, characterLimit);
			}
		}
	}
}
