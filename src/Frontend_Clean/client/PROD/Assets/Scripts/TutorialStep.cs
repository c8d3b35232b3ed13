/*
 * One tutorial step: Execute runs the single action last given to AddOnExecuteAction, and
 * SetEndButton adds a click handler that removes itself after its first click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class TutorialStep
{
	private System.Action onExecuteAction;

	public TutorialStep()
	{
	}

	public void Execute()
	{
		onExecuteAction();
	}

	public void AddOnExecuteAction(System.Action action)
	{
		onExecuteAction = action;
	}

	public void SetEndButton(Button button, UnityAction onClickAction)
	{
		button.onClick.AddListener(onClickAction);
		button.onClick.AddListener(() => {
			button.onClick.RemoveListener(onClickAction);});
	}


}
