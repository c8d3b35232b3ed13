// Stand-in for Unity's UnityEngine.UI.InputField: holds its text (cut to the character limit); onEndEdit is raised by the host when editing ends.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public int characterLimit { get; set; }
		string value = "";
		public string text
		{
			get { return value; }
			set { this.value = value == null ? "" : characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value; }
		}
	}
}
