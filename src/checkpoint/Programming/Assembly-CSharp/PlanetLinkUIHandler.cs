/*
 * Draws the link line between planets on the map: a full sprite when its end mission or chapter is
 * reachable, and a dotted sprite otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlanetLinkUIHandler : MonoBehaviour
{
	public Image LineImage;
	public Sprite FullLineSprite;
	public Sprite DottedLineSprite;

	private RectTransform rectTransform;

	public void SetEndMission(int missionNumber)
	{
		var isAvailable = GameData.Instance.isLevelAvailable(missionNumber-1);
		setLineState(isAvailable);
	}

	public void SetEndChapter(int chapterNumber)
	{
		var campaign = GameData.Instance.getCampaign();
		// The highest completed level is zero-based, so one added gives its mission number and
		// another gives the next mission, whose chapter counts as current.
		int currentChapterNumber = campaign.GetMissionChapterNumber(GameData.Instance.getHighestCompletedLevel() + 1 + 1);
		var isAvailable = chapterNumber <= currentChapterNumber;
		setLineState(isAvailable);
	}

	private void setLineState(bool fullState)
	{
		if (fullState)
			LineImage.sprite = FullLineSprite;
		else
			LineImage.sprite = DottedLineSprite;
	}

	public RectTransform GetRectTransform()
	{
		if (rectTransform == null)
			rectTransform = GetComponent<RectTransform>();
		return rectTransform;
	}
}
