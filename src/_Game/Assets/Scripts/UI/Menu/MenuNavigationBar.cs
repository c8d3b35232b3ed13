/*
 * Highlights one navigation button and slides a ribbon to it along the vertical or horizontal
 * axis. It also refreshes the skill notification handlers, both when GameData raises token or
 * skill-upgrade events while enabled and after a delay asked for by other code. Start needs at
 * least one button, since it highlights the first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuNavigationBar : MonoBehaviour
{
	public List<NavigationButton> NavigationButtons;
	public RectTransform Ribbon;
	public List<SkillsNotificationHandler> NotificationHandlers;

	/// <summary>
	/// Null only until Start runs.
	/// </summary>
	private NavigationButton currentActiveButton;

	/// <summary>
	/// If both flags are set, the horizontal branch runs last and decides the position.
	/// </summary>
	public bool horizontal = false;
	public bool vertical = true;

	public void Start()
	{
		currentActiveButton = null;
		// Horizontal-only bars move the ribbon to the first button; vertical bars just mark it
		// active.
		if (!vertical)
		{
			ChangeActiveButton(NavigationButtons.First());
		}
		else
		{
			currentActiveButton = NavigationButtons.First();
		}
		currentActiveButton.Colorize(true);
	}

	public void ScheduleUpdateNotifications(int timeInSeconds)
	{
		// Invoked by method name after the given seconds; each call queues a separate update.
		Invoke("UpdateNotificationsStatus", timeInSeconds);
	}

	public void UpdateNotificationsStatus()
	{
		for (int i = 0; i < NotificationHandlers.Count; i++)
		{
			NotificationHandlers[i].UpdateNotificationStatus();
		}
	}

	/// <summary>
	/// The ribbon stays hidden until the next ChangeActiveButton activates it again.
	/// </summary>
	public void HideActiveButtonHighlight()
	{
		currentActiveButton.Colorize(false);
		Ribbon.gameObject.SetActive(false);
	}

	public void ChangeActiveButton(NavigationButton navigationButton)
	{
		// The ribbon is activated before the move, so the move below tweens from its current
		// position.
		Ribbon.gameObject.SetActive(true);
		// Selecting the current button again only shows the ribbon, with no move or color change.
		if (currentActiveButton != navigationButton)
		{
			changeActiveButton(navigationButton);
		}
	}

	//  animation functions
	private void changeActiveButton(NavigationButton navigationButton)
	{
		// A button not in the list moves nothing, but it is still colored and becomes current.
		for (int i = 0; i < NavigationButtons.Count; i++)
		{
			if (NavigationButtons[i] == navigationButton)
			{
				float newPosition = 0;
				float oldPosition = 0;
				if (vertical)
				{
					newPosition = NavigationButtons[i].transform.localPosition.y;
					oldPosition = Ribbon.localPosition.y;
				}
				if (horizontal)
				{
					newPosition = NavigationButtons[i].transform.localPosition.x;
					oldPosition = Ribbon.localPosition.x;
				}

				if (Ribbon.gameObject.activeSelf)
				{
					// Stops any running tween, so rapid selections restart from the ribbon's
					// present position.
					iTween.Stop(gameObject);
					// iTween calls updateRibbonPosition each frame, from old to new over 0.25 s
					// with an overshooting ease.
					iTween.ValueTo(gameObject, iTween.Hash("from", oldPosition,
						"to", newPosition,
						"time", 0.25f,
						"easeType", iTween.EaseType.easeOutBack,
						"onupdate", "updateRibbonPosition"));
				}
				else
				{
					if (vertical)
					{
						Ribbon.localPosition = new Vector3(0, newPosition);
					}
					if (horizontal)
					{
						Ribbon.localPosition = new Vector3(newPosition, 0);
					}
				}
			}
		}
		navigationButton.Colorize(true);
		// On the first call from Start the first button stands in as the previous one; if it is
		// also the target it is uncolored here, and Start colors it again afterwards.
		if (currentActiveButton == null)
		{
			currentActiveButton = NavigationButtons.First();
		}

		currentActiveButton.Colorize(false);
		currentActiveButton = navigationButton;
	}

	//  animation functions
	private void updateRibbonPosition(float value)
	{
		if (vertical)
		{
			Ribbon.localPosition = new Vector3(0, value);
		}
		if (horizontal)
		{
			Ribbon.localPosition = new Vector3(value, 0);
		}
	}

	private void OnEnable()
	{
		// Skipped when GameData does not exist, so no handler is attached then.
		if(GameData.Instance)
		{
			GameData.Instance.TokensAdded += UpdateNotificationsStatus;
			GameData.Instance.SkillUpgraded += UpdateNotificationsStatus;
		}
	}

	private void OnDisable()
	{
		if(GameData.Instance)
		{
			GameData.Instance.TokensAdded -= UpdateNotificationsStatus;
			GameData.Instance.SkillUpgraded -= UpdateNotificationsStatus;
		}
	}
}
