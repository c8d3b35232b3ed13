/*
 * Draws four connector links between neighbouring chapter maps around the chapter in view:
 * previous-two to previous, previous to current, current to next, and next to next-two. Awake
 * turns the template into link 0 and clones three more beside it. SetMapElementsOffset and
 * SetMapSize must run before SetLinksPositions, because edge positions add the offset and
 * neighbouring chapters are shifted by whole map widths. Each link is stretched and rotated so it
 * joins the last planet of one chapter to the first planet of the next.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChaptersLinksUIHandler : MonoBehaviour
{
	public RectTransform ChaptersLinkTemplate;

	private List<RectTransform> ChaptersLinks;

	private List<PlanetLinkUIHandler> ChapterLinksHandlers;

	private Vector2 mapElementsOffset;

	private Vector2 mapWidth;

	private void Awake()
	{
		ChaptersLinks = new List<RectTransform>();
		ChaptersLinks.Add(ChaptersLinkTemplate);
		ChapterLinksHandlers = new List<PlanetLinkUIHandler>();
		// The template fills index 0, so only the first three passes clone it, giving four links
		// named ChapterLink1 to ChapterLink4.
		for (int i = 0; i < 4; i++)
		{
			if (i < 3)
			{
				ChaptersLinks.Add(Object.Instantiate(ChaptersLinkTemplate, ChaptersLinkTemplate.parent));
			}
			ChaptersLinks[i].name = "ChapterLink" + (i + 1);
			ChapterLinksHandlers.Add(ChaptersLinks[i].GetComponent<PlanetLinkUIHandler>());
		}
	}

	public void SetLinksPositions(int chapterNumber)
	{
		Vector2[] chapterEdgePlanetsPositions = GetChapterEdgePlanetsPositions(chapterNumber - 2);
		Vector2[] chapterEdgePlanetsPositions2 = GetChapterEdgePlanetsPositions(chapterNumber - 1);
		Vector2[] chapterEdgePlanetsPositions3 = GetChapterEdgePlanetsPositions(chapterNumber);
		Vector2[] chapterEdgePlanetsPositions4 = GetChapterEdgePlanetsPositions(chapterNumber + 1);
		Vector2[] chapterEdgePlanetsPositions5 = GetChapterEdgePlanetsPositions(chapterNumber + 2);
		// Each link is shown only when the outer chapter it reaches exists; for chapter 1 of 5,
		// links 0 and 1 are hidden and links 2 and 3 are shown.
		bool flag = chapterEdgePlanetsPositions != null;
		bool flag2 = chapterEdgePlanetsPositions2 != null;
		bool flag3 = chapterEdgePlanetsPositions4 != null;
		bool flag4 = chapterEdgePlanetsPositions5 != null;
		ChaptersLinks[0].gameObject.SetActive(flag);
		ChaptersLinks[1].gameObject.SetActive(flag2);
		ChaptersLinks[2].gameObject.SetActive(flag3);
		ChaptersLinks[3].gameObject.SetActive(flag4);
		if (flag)
		{
			// Chapters to the left of the current one sit one map width further left per step, so
			// their planet positions are shifted by minus one or two widths; the right side adds
			// widths in the same way.
			setLinkPosition(0, chapterEdgePlanetsPositions[1] - mapWidth - mapWidth, chapterEdgePlanetsPositions2[0] - mapWidth);
		}
		if (flag2)
		{
			setLinkPosition(1, chapterEdgePlanetsPositions2[1] - mapWidth, chapterEdgePlanetsPositions3[0]);
		}
		if (flag3)
		{
			setLinkPosition(2, chapterEdgePlanetsPositions3[1], chapterEdgePlanetsPositions4[0] + mapWidth);
		}
		if (flag4)
		{
			setLinkPosition(3, chapterEdgePlanetsPositions4[1] + mapWidth, chapterEdgePlanetsPositions5[0] + mapWidth + mapWidth);
		}
		// Link i ends at chapter chapterNumber - 1 + i, so for chapter 3 the links end at chapters
		// 2, 3, 4 and 5.
		for (int i = 0; i < ChapterLinksHandlers.Count; i++)
		{
			ChapterLinksHandlers[i].SetEndChapter(chapterNumber - 1 + i);
		}
	}

	private void setLinkPosition(int linkIndex, Vector2 positionA, Vector2 positionB)
	{
		Vector2 vector = (positionA + positionB) * 0.5f;
		float x = Vector2.Distance(positionA, positionB);
		// Vector2.Angle is unsigned (0 to 180). The cross product's z equals minus the y of B - A,
		// so when B lies below A the angle is flipped. Example: A (0,0) and B (100,-100) give 45,
		// which becomes 315.
		float num = Vector2.Angle(positionB - positionA, Vector2.right);
		if (Vector3.Cross(positionB - positionA, Vector2.right).z > 0f)
		{
			num = 360f - num;
		}
		// The link is 50 units shorter than the gap between the planets and is centred on their
		// midpoint.
		ChaptersLinks[linkIndex].sizeDelta = new Vector2(x - 50f, ChaptersLinks[linkIndex].sizeDelta.y);
		ChaptersLinks[linkIndex].rotation = Quaternion.Euler(0f, 0f, num);
		ChaptersLinks[linkIndex].localPosition = new Vector3(vector.x, vector.y, 500f);
	}

	public Vector2[] GetChapterEdgePlanetsPositions(int chapterNumber)
	{
		// Returns null for chapters outside 1 to the defined count. Otherwise it returns a
		// two-element array of the first and last planet positions, each plus the map elements
		// offset.
		if (chapterNumber < 1 || chapterNumber > GameData.Instance.getCampaign().GetDefinedChaptersAmount())
		{
			return null;
		}
		Vector2[] planetsLocalPositions = ChapterMapUIHandler.GetPlanetsLocalPositions(chapterNumber);
		Vector2 item = planetsLocalPositions[0] + mapElementsOffset;
		Vector2 item2 = planetsLocalPositions[planetsLocalPositions.Length - 1] + mapElementsOffset;
		return new Vector2[2] { item, item2 };
	}

	public void SetMapElementsOffset(Vector2 elementsOffset)
	{
		mapElementsOffset = elementsOffset;
	}

	public void SetMapSize(Vector2 size)
	{
		// Only the horizontal extent is kept, so subtracting this vector moves a point one map to
		// the left without changing its height.
		mapWidth = new Vector2(size.x, 0f);
	}
}
