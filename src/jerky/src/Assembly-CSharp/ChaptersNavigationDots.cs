/*
 * Shows one dot per defined chapter and highlights the current one. Past the last defined chapter
 * it swaps the dots for an endless indicator, and the arrows hide at either end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChaptersNavigationDots : MonoBehaviour
{
	public Image DotTemplate;

	public Transform DotsParent;

	public GameObject DotsLeftArrow;

	public GameObject DotsRightArrow;

	public GameObject NavigationDots;

	public GameObject NavigationEndless;

	private List<NavigationDot> dots;

	private int maxChapter = 3;

	public void Awake()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		dots = new List<NavigationDot>();
		dots.Add(DotTemplate.GetComponent<NavigationDot>());
		int definedChaptersAmount = campaign.GetDefinedChaptersAmount();
		// The template is dot 1, so this adds one clone for each remaining chapter.
		for (int i = 0; i < definedChaptersAmount - 1; i++)
		{
			dots.Add(Object.Instantiate(DotTemplate, DotsParent).GetComponent<NavigationDot>());
		}
		for (int j = 0; j < dots.Count; j++)
		{
			dots[j].name = "Dot " + (j + 1);
		}
		maxChapter = GameData.Instance.getCampaign().GetDefinedChaptersAmount();
	}

	public void SetChapter(int chapterNumber)
	{
		// Chapters past the dot count light the last dot, although the dots row is hidden in that
		// case.
		int num = Mathf.Min(chapterNumber, dots.Count);
		for (int i = 0; i < dots.Count; i++)
		{
			dots[i].SetActive(num == i + 1);
		}
		bool flag = chapterNumber <= maxChapter;
		NavigationDots.SetActive(flag);
		NavigationEndless.SetActive(!flag);
		// The left arrow hides only on chapter 1; the right arrow hides on the last defined
		// chapter and beyond.
		DotsLeftArrow.SetActive(chapterNumber != 1);
		DotsRightArrow.SetActive(chapterNumber < maxChapter);
	}
}
