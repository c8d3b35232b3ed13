/*
 * Fills the popup from the current calendar, preferring the event calendar in dailyTasksDatabase
 * over the daily one in dailyRewardsDatabase. OnEnable registers closePopup as the Android back
 * action, starts loading the 3D prefab behind a loading indicator and sets the texts. closePopup
 * records the calendar as seen and saves, and the Ok button closes first and then follows the
 * stored deeplink.
 */
using UnityEngine;
using UnityEngine.UI;


/**
* Daily Calendar Popup UI Handler is used to set the visual features of calendar popup and to handle the 'Close'
* and 'Ok' buttons' behavior.
*/
public class DailyCalendarPopupUIHandler : MonoBehaviour
{
	public RenderedToTextureObjectHandler renderedTextureHandler;
    
	public string rendered3DObjectPrefabName;
	public GameObject loadingIndicator;

	public Text titleText;
	public Text descriptionText;

	private string _calendarName;
	private string _popupDeeplink;

	private void Start()
    {
        // The parent for rendered 3D objects is looked up by its scene object name.
        renderedTextureHandler.RenderedObjectsParent = GameObject.Find("3DObjects");
    }

	void onLoading3DObjectCompleted(GameObject loadedObject)
	{

		// Unsubscribes itself, so each OnEnable subscription handles exactly one completed load.
		renderedTextureHandler.OnOfferObjectAsyncLoadingCompleted -= onLoading3DObjectCompleted;

		loadingIndicator.SetActive(false);
	}

	void OnEnable()
	{
		GameData.Instance.setAndroidBackButtonAction(closePopup);

		renderedTextureHandler.OnOfferObjectAsyncLoadingCompleted += onLoading3DObjectCompleted;

		renderedTextureHandler.ShowOfferObject(rendered3DObjectPrefabName);

		loadingIndicator.SetActive(true);

		setTitleAndDescription();
	}

	private void setTitleAndDescription()
	{
		string titleIdentifier = string.Empty;
		string descriptionIdentifier = string.Empty;
		_popupDeeplink = string.Empty;
		_calendarName = string.Empty;

		var eventCalendarData = GameData.Instance.dailyTasksDatabase.GetCurrentCalendar();
		// A calendar is used only when both its name and its lockit name are non-empty; otherwise
		// the daily rewards calendar is tried.
		if (eventCalendarData != null && eventCalendarData.calendarName != string.Empty && eventCalendarData.lockitName != string.Empty)
		{
			// Keys are built from lockitName, e.g. "ABC" gives ABC_POPUP_TITLE and ABC_POPUP_TEXT.
			titleIdentifier = eventCalendarData.lockitName + "_POPUP_TITLE";
			descriptionIdentifier = eventCalendarData.lockitName + "_POPUP_TEXT";

			_calendarName = eventCalendarData.calendarName;
			_popupDeeplink = eventCalendarData.popupDeeplink;
			if (_popupDeeplink == string.Empty)
			{
				_popupDeeplink = "menueventrewards";
			}
		}
		else
		{
			var dailyCalendarData = GameData.Instance.dailyRewardsDatabase.GetCurrentCalendar();
			if (dailyCalendarData != null && dailyCalendarData.calendarName != string.Empty && dailyCalendarData.lockitName != string.Empty)
			{
				titleIdentifier = dailyCalendarData.lockitName + "_POPUP_TITLE";
				descriptionIdentifier = dailyCalendarData.lockitName + "_POPUP_TEXT";

				_calendarName = dailyCalendarData.calendarName;
				_popupDeeplink = dailyCalendarData.popupDeeplink;
				if (_popupDeeplink == string.Empty)
				{
					_popupDeeplink = "menudailyrewards";
				}
			}
		}

		if (titleIdentifier == string.Empty || Localizer.Instance.hasLocalizationFor(titleIdentifier) == false)
		{
			// The generic title depends only on whether an event calendar object exists, even when
			// its names were empty and the daily calendar supplied the data.
			titleIdentifier = eventCalendarData != null
				? "CALENDAR_TASKS_EVENT_POPUP_TITLE"
				: "CALENDAR_REWARDS_EVENT_POPUP_TITLE";
		}

		if (descriptionIdentifier == string.Empty || Localizer.Instance.hasLocalizationFor(descriptionIdentifier) == false)
		{
			// Both calendar kinds share this fallback description.
			descriptionIdentifier = "CALENDAR_GENERAL_EVENT_POPUP_TEXT";
		}

		titleText.text = Localizer.text(titleIdentifier);
		descriptionText.text = Localizer.text(descriptionIdentifier);
	}

	public void closePopup()
	{
		GameData.Instance.setAndroidBackButtonAction(null);

		// An empty name is stored when neither calendar applied.
		GameData.Instance.setLastSawCalendarPopup(_calendarName);
		GameData.Instance.savePlayerData();

		Destroy(gameObject);
	}

	public void buttonOkPressed()
	{
		// closePopup runs first; the component's fields stay readable afterwards, so the deeplink
		// stored by setTitleAndDescription is still available.
		closePopup();

		if (_popupDeeplink != string.Empty)
		{
			Deeplink.Instance.execute(_popupDeeplink ,false);
		}
	}

}
