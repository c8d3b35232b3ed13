/*
 * Ties the galaxy map screen together: it picks the chapter to open and feeds the chapter links
 * the scroll view's layout data. It reacts to scroll view events by updating the navigation dots,
 * chapter header, helicopter marker and links, or by opening planet details or a hint.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalaxyMapPanel : MonoBehaviour
{
	public Text ChapterHeaderText;

	public ChaptersScrollView ChaptersScrollView;

	public ChaptersNavigationDots NavigationDots;

	public PlanetDetailsPopup PlanetDetailsPopup;

	public NextPlanetToPlayHint NextPlanetToPlayHint;

	public ChaptersLinksUIHandler ChaptersLinks;

	public RectTransform Background;

	public GameObject Helicopter;

	private void Start()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		int lastMissionNumberPlayedThisSession = GameData.Instance.LastMissionNumberPlayedThisSession;
		// Reopens the mission last played this session unless it was just completed for the first
		// time or nothing was played (-1). Otherwise it opens the player's current mission, capped
		// at the last defined one.
		bool flag = !GameData.Instance.CompletedCurrentLevelFirstTime && lastMissionNumberPlayedThisSession != -1;
		int num = ((!flag) ? campaign.GetPlayerCurrentMissionNumber() : lastMissionNumberPlayedThisSession);
		if (GameData.Instance.getCampaign().GetTotalDefinedMissions() < num)
		{
			num = GameData.Instance.getCampaign().GetTotalDefinedMissions();
		}
		int missionChapterNumber = GameData.Instance.getCampaign().GetMissionChapterNumber(num);
		// These must be set before forceSetChapter because the resulting ChapterChanged reaches
		// onChapterChanged and SetLinksPositions. The handlers are already subscribed, since
		// OnEnable runs before Start.
		ChaptersLinks.SetMapElementsOffset(ChaptersScrollView.GetMapElementsOffset());
		ChaptersLinks.SetMapSize(ChaptersScrollView.GetMapSize());
		forceSetChapter(missionChapterNumber);
		float num2 = (float)Screen.width / (float)Screen.height;
		// Screens wider than 2:1 widen the background to cover them; for example, 2400x1080 gives
		// 2.22 and a width of 2.22 times the height.
		if (num2 > 2f)
		{
			Background.sizeDelta = new Vector2(Background.rect.height * num2, 0f);
		}
	}

	private void forceSetChapter(int chapterNumber)
	{
		ChaptersScrollView.ForceSetCurrentChapter(chapterNumber);
		NavigationDots.SetChapter(chapterNumber);
	}

	private void OnEnable()
	{
		ChaptersScrollView.ChapterChanged += onChapterChanged;
		ChaptersScrollView.ChapterGoingToChange += onChapterGoingToChange;
		ChaptersScrollView.PlanetSelected += onPlanetSelected;
		ChaptersScrollView.UnavailablePlanetSelected += onUnavailablePlanetSelected;
		SWRVE.SendEvent("menu.enterGalaxyMap", null);
		SWRVE.SendUserAttributes(false);
	}

	private void showPlanetDetailsPopup(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
	{
		PlanetDetailsPopup.gameObject.SetActive(true);
		PlanetDetailsPopup.SetMission(mission, missionNumber, bossFightConfig);
	}

	private void onPlanetSelected(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
	{
		showPlanetDetailsPopup(mission, missionNumber, bossFightConfig);
	}

	private void onChapterGoingToChange(int chapterNumber)
	{
		// The dots update as the scroll starts rather than when it lands.
		NavigationDots.SetChapter(chapterNumber);
	}

	private void onChapterChanged(int chapterNumber)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		ChapterHeaderText.text = Localizer.text("CHAPTER") + " " + chapterNumber;
		// The scale is reset and earlier tweens stopped so that quick chapter changes do not stack
		// punch scales.
		ChapterHeaderText.transform.localScale = Vector3.one;
		iTween.Stop(ChapterHeaderText.gameObject);
		iTween.PunchScale(ChapterHeaderText.gameObject, new Vector3(0.2f, 0.2f, 0.2f), 0.25f);
		int num = campaign.GetPlayerCurrentMissionNumber();
		if (GameData.Instance.getCampaign().GetTotalDefinedMissions() < num)
		{
			num = GameData.Instance.getCampaign().GetTotalDefinedMissions();
		}
		Vector3 vector = ChaptersScrollView.Get3DPlanetPosition(num);
		// Zero means the current mission's chapter is not among the three loaded maps, so the
		// helicopter is hidden.
		Helicopter.SetActive(!vector.Equals(Vector3.zero));
		Helicopter.transform.position = vector;
		ChaptersLinks.SetLinksPositions(chapterNumber);
	}

	private void onUnavailablePlanetSelected()
	{
		NextPlanetToPlayHint.Show();
	}
}
