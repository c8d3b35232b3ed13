/*
 * Runs a swipeable three-slot chapter carousel: left, centre and right containers, each one view
 * wide, hold the maps for the previous, current and next chapter. A drag that ends far enough or
 * fast enough, or a StartScroll call, tweens the content by one width with the ScrollRect
 * disabled. On completion the current chapter changes, the content snaps back to zero, and the
 * maps rotate between containers so the off-screen one reloads as the new neighbour.
 * ChapterGoingToChange fires when a scroll starts and ChapterChanged after it lands, and planet
 * selections from all three maps are re-raised as this class's own events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChaptersScrollView : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IEventSystemHandler
{
	public ScrollRect ScrollRect;

	public RectTransform ScrollContent;

	public RectTransform ChapterContainerLeft;

	public RectTransform ChapterContainerCenter;

	public RectTransform ChapterContainerRight;

	public List<RectTransform> ChapterMapContainers;

	public GameObject ChapterUIControlTemplate;

	private List<ChapterMapUIHandler> chaptersUIControls;

	private RectTransform rectTransform;

	private float dragBeginX;

	private int currentChapter;

	private int scrollDirection;

	private Vector2 mapElementsOffset;

	private Vector2 mapSize;

	private float scrollTime = 0.25f;

	private iTween.EaseType scrollEase = iTween.EaseType.easeOutCubic;

	public event Action<int> ChapterChanged;

	public event Action<int> ChapterGoingToChange;

	public event Action<Mission, int, BossFightConfig> PlanetSelected;

	public event Action UnavailablePlanetSelected;

	/// <summary>
	/// Sizes the three containers and lines them up at -width, 0 and +width. It then builds three
	/// maps: clones in containers 0 and 2, and the template itself as the centre map.
	/// </summary>
	public void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		float width = rectTransform.rect.width;
		ChapterContainerLeft.sizeDelta = new Vector2(width, ChapterContainerCenter.sizeDelta.y);
		ChapterContainerCenter.sizeDelta = new Vector2(width, ChapterContainerCenter.sizeDelta.y);
		ChapterContainerRight.sizeDelta = new Vector2(width, ChapterContainerCenter.sizeDelta.y);
		ChapterContainerLeft.anchoredPosition = new Vector2(0f - width, 0f);
		ChapterContainerCenter.anchoredPosition = new Vector2(0f, 0f);
		ChapterContainerRight.anchoredPosition = new Vector2(width, 0f);
		chaptersUIControls = new List<ChapterMapUIHandler>();
		chaptersUIControls.Add(UnityEngine.Object.Instantiate(ChapterUIControlTemplate, ChapterMapContainers[0], false).GetComponent<ChapterMapUIHandler>());
		chaptersUIControls.Add(ChapterUIControlTemplate.GetComponent<ChapterMapUIHandler>());
		chaptersUIControls.Add(UnityEngine.Object.Instantiate(ChapterUIControlTemplate, ChapterMapContainers[2], false).GetComponent<ChapterMapUIHandler>());
		for (int i = 0; i < chaptersUIControls.Count; i++)
		{
			chaptersUIControls[i].name = "ChapterMap";
			chaptersUIControls[i].Initialize();
			chaptersUIControls[i].PlanetSelected += delegate(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
			{
				this.PlanetSelected?.Invoke(mission, missionNumber, bossFightConfig);
			};
			chaptersUIControls[i].UnavailablePlanetSelected += delegate
			{
				this.UnavailablePlanetSelected?.Invoke();
			};
		}
		// The offset is read from the centre map relative to the scrolling content and is later
		// handed to the chapter links.
		mapElementsOffset = chaptersUIControls[1].GetMapElementsRelativeOffset(ScrollContent);
		mapSize = rectTransform.rect.size;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragBeginX = eventData.position.x;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (ScrollRect.enabled)
		{
			float num = 3f;
			scrollDirection = 0;
			// Dragging right by more than half the screen, or a last-frame flick right faster than
			// 3 pixels, goes to the previous chapter. The reverse goes to the next chapter.
			// Neither applies at an edge.
			if ((dragBeginX - eventData.position.x < (float)(-Screen.width) * 0.5f || eventData.delta.x > num) && !isEdgeChapter(-1))
			{
				scrollDirection = -1;
			}
			else if ((dragBeginX - eventData.position.x > (float)Screen.width * 0.5f || eventData.delta.x < 0f - num) && !isEdgeChapter(1))
			{
				scrollDirection = 1;
			}
			// With direction 0 this still animates the content back to zero, so a short drag snaps
			// back without changing the chapter.
			startScrollAnimation();
		}
	}

	public Vector2 GetMapElementsOffset()
	{
		return mapElementsOffset;
	}

	public Vector2 GetMapSize()
	{
		return mapSize;
	}

	public void ForceSetCurrentChapter(int chapter)
	{
		// Nothing happens when the chapter is already current, so repeating the call raises no
		// event.
		if (chapter != currentChapter)
		{
			currentChapter = chapter;
			// Uses the order the maps were created in and also loads the chapter on each side of
			// the target.
			chaptersUIControls[0].SetChapter(chapter - 1);
			chaptersUIControls[1].SetChapter(chapter);
			chaptersUIControls[2].SetChapter(chapter + 1);
			if (this.ChapterChanged != null)
			{
				this.ChapterChanged(currentChapter);
			}
		}
	}

	private void startScrollAnimation()
	{
		// At an edge nothing moves, although the caller has already set scrollDirection.
		bool num = isEdgeChapter(scrollDirection);
		if (!num)
		{
			float num2 = 0f;
			if (this.ChapterGoingToChange != null)
			{
				this.ChapterGoingToChange(currentChapter + scrollDirection);
			}
			// Moving to the next chapter slides the content to the left container's x (-width),
			// which brings the right container to the centre; the previous chapter uses +width.
			if (scrollDirection > 0)
			{
				num2 = ChapterContainerLeft.anchoredPosition.x;
			}
			else if (scrollDirection < 0)
			{
				num2 = ChapterContainerRight.anchoredPosition.x;
			}
			// The ScrollRect stays off until scrollAnimEnd so user drags cannot fight the tween.
			// iTween calls the two handlers by name.
			ScrollRect.enabled = false;
			iTween.ValueTo(base.gameObject, iTween.Hash("from", ScrollContent.anchoredPosition.x, "to", num2, "easetype", scrollEase, "time", scrollTime, "onupdate", "updateScrollAnimPosition", "oncomplete", "scrollAnimEnd"));
		}
	}

	public void StartScroll(int direction)
	{
		bool flag = isEdgeChapter(direction);
		if (ScrollRect.enabled && !flag)
		{
			scrollDirection = direction;
			startScrollAnimation();
		}
	}

	public void ForceStartScroll(int direction)
	{
		// Skips StartScroll's ScrollRect.enabled check, but startScrollAnimation still refuses
		// edge chapters.
		scrollDirection = direction;
		startScrollAnimation();
	}

	private bool isEdgeChapter(int direction)
	{
		return isFirstChapterEdge(direction) || isEndlessChapterEdge(direction);
	}

	private bool isEndlessChapterEdge(int direction)
	{
		// True only when moving forward past the last defined chapter.
		return direction == 1 && currentChapter + direction > GameData.Instance.getCampaign().GetDefinedChaptersAmount();
	}

	private bool isFirstChapterEdge(int direction)
	{
		return direction == -1 && currentChapter == 1;
	}

	private void scrollAnimEnd()
	{
		// currentChapter changes first because reparenting loads the neighbours relative to the
		// new value.
		currentChapter += scrollDirection;
		ScrollRect.enabled = true;
		// Resetting the content to zero cannot be seen because the maps are swapped into matching
		// containers in the same frame.
		ScrollContent.anchoredPosition = new Vector2(0f, 0f);
		reparentAndUpdateChaptersView();
		if (scrollDirection != 0 && this.ChapterChanged != null)
		{
			this.ChapterChanged(currentChapter);
		}
	}

	private void reparentAndUpdateChaptersView()
	{
		if (scrollDirection > 0)
		{
			// When moving forward, the old previous map is carried to the right slot and reloaded.
			// For example, going from 2 to 3 turns the chapter 1 map into chapter 4.
			Transform child = ChapterMapContainers[0].GetChild(0);
			ChapterMapContainers[1].GetChild(0).SetParent(ChapterMapContainers[0], false);
			ChapterMapContainers[2].GetChild(0).SetParent(ChapterMapContainers[1], false);
			child.SetParent(ChapterMapContainers[2], false);
			child.GetComponent<ChapterMapUIHandler>().SetChapter(currentChapter + 1);
		}
		else if (scrollDirection < 0)
		{
			Transform child2 = ChapterMapContainers[2].GetChild(0);
			ChapterMapContainers[1].GetChild(0).SetParent(ChapterMapContainers[2], false);
			ChapterMapContainers[0].GetChild(0).SetParent(ChapterMapContainers[1], false);
			child2.SetParent(ChapterMapContainers[0], false);
			child2.GetComponent<ChapterMapUIHandler>().SetChapter(currentChapter - 1);
		}
	}

	private void updateScrollAnimPosition(float position)
	{
		ScrollContent.anchoredPosition = new Vector2(position, 0f);
	}

	public void SetScrollEaseParameters(float scrollTime, iTween.EaseType easeType)
	{
		this.scrollTime = scrollTime;
		scrollEase = easeType;
	}

	public Vector3 Get3DPlanetPosition(int planetNumber)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		int missionChapterNumber = campaign.GetMissionChapterNumber(planetNumber);
		// number is the planet's index within its chapter, counted from 1, and num maps the
		// previous, current and next chapter to containers 0, 1 and 2. Example: if chapter 2
		// starts at planet 11, planet 13 gives number 3.
		int number = planetNumber - campaign.GetChapterFirstPlanetNumber(missionChapterNumber) + 1;
		int num = missionChapterNumber - currentChapter + 1;
		if (missionChapterNumber == currentChapter || missionChapterNumber == currentChapter - 1 || missionChapterNumber == currentChapter + 1)
		{
			ChapterMapUIHandler component = ChapterMapContainers[num].GetChild(0).GetComponent<ChapterMapUIHandler>();
			return component.GetPlanetHandler(number).transform.position;
		}
		// A planet in a chapter that is not loaded yields the zero vector, which callers treat as
		// not shown.
		return new Vector3(0f, 0f, 0f);
	}
}
