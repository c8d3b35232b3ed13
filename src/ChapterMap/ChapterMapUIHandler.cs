/*
 * Lays out one chapter of the campaign map. Initialize builds a fixed pool of eight planets and
 * seven links and sizes the board to the screen's aspect ratio, and SetChapter fills that pool
 * from a chapter's missions. Planet positions and city miniature order come from seeded random
 * numbers, so a chapter gets the same layout for a given board size. Clicks on any planet are
 * forwarded through this class's own events. Initialize must run first, since the other methods
 * use its pools and static board bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChapterMapUIHandler : MonoBehaviour
{
	public GameObject PlanetTemplate;
	public GameObject PlanetLinkTemplate;

	//loaded config
	private Chapter currentChapter;
	private List<PlanetUIHandler> planetsUIHandlers;
	private List<PlanetLinkUIHandler> planetLinks;
	/// <summary>
	/// Static so the static GetPlanetsLocalPositions can read the board size set by Initialize.
	/// </summary>
	private static Rect planetsBounds;

	public event Action<Mission, int, BossFightConfig> PlanetSelected;

	public event Action UnavailablePlanetSelected;

	public void Initialize()
	{
		int planetCount = 8;

		planetsUIHandlers = new List<PlanetUIHandler>();
		// The template itself is the first planet and seven clones follow, so each index exists
		// before it is named.
		planetsUIHandlers.Add(PlanetTemplate.GetComponent<PlanetUIHandler>());
		for (int i = 0; i < planetCount; i++)
		{
			if (i < planetCount - 1)
			{
				GameObject planet = Instantiate(PlanetTemplate, transform, false);
				planetsUIHandlers.Add(planet.GetComponent<PlanetUIHandler>());
			}
			planetsUIHandlers[i].name = "Planet " + (i + 1);
		}

		for (int i = 0; i < planetsUIHandlers.Count; i++)
		{
			planetsUIHandlers[i].PlanetSelected += (mission, missionNumber, bossFightConfig) =>
			{
				if (PlanetSelected != null)
				{
					PlanetSelected(mission, missionNumber, bossFightConfig);
				}
			};

			planetsUIHandlers[i].UnavailablePlanetSelected += () =>
			{
				if (UnavailablePlanetSelected != null)
				{
					UnavailablePlanetSelected();
				}
			};
		}

		planetLinks = new List<PlanetLinkUIHandler>();
		planetLinks.Add(PlanetLinkTemplate.GetComponent<PlanetLinkUIHandler>());
		for (int i = 0; i < planetCount - 1; i++)
		{
			if (i < planetCount - 2)
			{
				GameObject planetLink = Instantiate(PlanetLinkTemplate.gameObject, transform, false);
				planetLinks.Add(planetLink.GetComponent<PlanetLinkUIHandler>());
			}
			planetLinks[i].name = "PlanetLink " + (i + 1);
			planetLinks[i].gameObject.SetActive(false);
			// Links are hidden until a chapter needs them and moved to the front of the sibling
			// order so they render behind the planets.
			planetLinks[i].transform.SetAsFirstSibling();
		}

		RectTransform parentRectTransform = GetComponent<RectTransform>();
		float baseWidth = 1920, baseHeight = 1440;
		float widthScaleMultiplier = (float)Screen.width / (float)Screen.height;
		// Widens the board in proportion to how much wider the screen is than 4:3; a 16:9 screen
		// gives 1.78 / 1.33 ≈ 1.33, so the width grows by a third.
		float currentScaleModifier = widthScaleMultiplier / (baseWidth / baseHeight);

		parentRectTransform.sizeDelta = new Vector2(parentRectTransform.sizeDelta.x * currentScaleModifier, parentRectTransform.sizeDelta.y);
		planetsBounds = parentRectTransform.rect;
	}

	private Sprite[] getCityMiniatureSprites(int chapterNumber)
	{
		var galaxyCampaign = GameData.Instance.getCampaign();

		var missionsCount = galaxyCampaign.GetChapterMissionsCount(chapterNumber);
		var permutation = randomPermutation(chapterNumber, missionsCount);
		var initialSprites = galaxyCampaign.CityMiniatures;
		Sprite[] randomizedSprites = new Sprite[missionsCount];
		for (int i = 0; i < missionsCount && initialSprites.Count > 0; i++)
		{
			// Sprites are cycled when there are fewer than missions and scattered by the
			// chapter-seeded permutation; with three sprites and five missions, sprites 0, 1, 2,
			// 0, 1 go to the permuted slots.
			randomizedSprites[permutation[i]] = initialSprites[i % initialSprites.Count];
		}

		return randomizedSprites;
	}

	private int[] randomPermutation(int randomSeed, int missionsCount)
	{
		// Reseeds the shared UnityEngine.Random state, so the shuffle repeats per chapter.
		UnityEngine.Random.InitState(randomSeed);

		int n = missionsCount;
		int[] array = new int[n];

		for (int i = 0; i < array.Length; i++)
		{
			array[i] = i;
		}

		for (int i = n - 1; i > 0; i--)
		{
			int r = UnityEngine.Random.Range(0, i + 1);
			int tmp = array[i];
			array[i] = array[r];
			array[r] = tmp;
		}

		return array;
	}

	public void SetChapter(int chapterNumber)
	{
		// Chapter numbers are 1-based; an out-of-range number hides the whole map.
		bool valid = ((chapterNumber > 0) && (chapterNumber <= GameData.Instance.getCampaign().GetDefinedChaptersAmount()));
		if (valid)
		{
			GalaxyCampaign campaign = GameData.Instance.getCampaign();
			currentChapter = campaign.GetChapter(chapterNumber);

			int missionsCount = currentChapter.Missions.Count;
			int firstMissionNumber = campaign.GetChapterFirstPlanetNumber(chapterNumber);

			Vector2[] localPositions = GetPlanetsLocalPositions(chapterNumber);

			var citymini = getCityMiniatureSprites(chapterNumber);

			for (int i = 0; i < planetsUIHandlers.Count; i++)
			{
				planetsUIHandlers[i].gameObject.SetActive(i < missionsCount);
				if (i < missionsCount)
				{
					planetsUIHandlers[i].transform.localPosition = localPositions[i];
					planetsUIHandlers[i].SetMission(currentChapter.Missions[i], firstMissionNumber + i, campaign.GetBossFightConfig(firstMissionNumber + i));
					planetsUIHandlers[i].SetCityMiniatureSprite(citymini[i]);
				}
			}

			for (int i = 0; i < planetLinks.Count; i++)
			{
				// Link i joins planet i to planet i + 1, so a chapter with n missions shows n − 1
				// links.
				bool enabled = i < missionsCount - 1;
				planetLinks[i].gameObject.SetActive(enabled);
				if (enabled)
				{
					Vector2 startPosition = planetsUIHandlers[i].transform.localPosition;
					Vector2 endPosition = planetsUIHandlers[i + 1].transform.localPosition;

					Vector3 linkPosition = planetLinks[i].transform.localPosition;
					Vector3 newPositionXY = (startPosition + endPosition) * 0.5f;
					newPositionXY.z = linkPosition.z;
					planetLinks[i].transform.localPosition = newPositionXY;

					float distance = Vector2.Distance(startPosition, endPosition);
					float angle = Vector2.Angle(endPosition - startPosition, Vector2.right);
					// Vector2.Angle gives 0 to 180 without sign; this cross term is positive when
					// the end planet is lower, so the angle is mirrored. Example: a step of (100,
					// −100) gives 45, turned into 315.
					if (Vector3.Cross(endPosition - startPosition, Vector2.right).z > 0)
					{
						angle = 360 - angle;
					}

					// The length is shortened by 120 in total, 60 at each end since the link is
					// centred between the planets.
					planetLinks[i].GetRectTransform().sizeDelta = new Vector2(distance - 120, planetLinks[i].GetRectTransform().sizeDelta.y);
					planetLinks[i].GetRectTransform().rotation = Quaternion.Euler(0, 0, angle);
					planetLinks[i].SetEndMission(firstMissionNumber + i + 1);
				}
			}
		}

		gameObject.SetActive(valid);
	}

	public static Vector2[] GetPlanetsLocalPositions(int chapterNumber)
	{
		int missionsInChapterAmount = GameData.Instance.getCampaign().GetChapterMissionsCount(chapterNumber);
		Vector2[] localPositions = new Vector2[missionsInChapterAmount];
		// X is spread evenly across the board: five missions on a 1000-wide board sit at 0, 250,
		// 500, 750 and 1000 before centring.
		float step = planetsBounds.width / (missionsInChapterAmount - 1);

		UnityEngine.Random.InitState(chapterNumber * 1234);
		localPositions[0] = new Vector2(0, UnityEngine.Random.Range(0, planetsBounds.height));

		for (int i = 1; i < localPositions.Length; i++)
		{
			UnityEngine.Random.InitState(chapterNumber + i * 1234);

			float randomThreshold = 150;
			float upperSpace = localPositions[i - 1].y;
			float lowerSpace = planetsBounds.height - localPositions[i - 1].y;
			upperSpace = Mathf.Max(0, upperSpace - randomThreshold);
			lowerSpace = Mathf.Max(0, lowerSpace - randomThreshold);

			// Chooses up or down, weighted by the room left on each side after keeping 150 units
			// from the previous planet. Example: height 1000 and previous y 300 leave 150 below
			// and 550 above, so it goes up with odds 550/700 and lands between 450 and 1000, or
			// else between 0 and 150.
			bool isUpper = false;
			if (upperSpace <= 0)
			{
				isUpper = true;
			}
			else if (lowerSpace <= 0)
			{
				isUpper = false;
			}
			else
			{
				isUpper = UnityEngine.Random.Range(0, upperSpace + lowerSpace) > upperSpace;
			}

			float randomPositionY;
			if (isUpper)
			{
				randomPositionY = localPositions[i - 1].y + randomThreshold + UnityEngine.Random.Range(0, lowerSpace);
			}
			else
			{
				randomPositionY = localPositions[i - 1].y - randomThreshold - UnityEngine.Random.Range(0, upperSpace);
			}

			localPositions[i] = new Vector2(step * i, randomPositionY);
		}

		float halfBoardWidth = planetsBounds.width * 0.5f;
		float halfBoardHeight = planetsBounds.height * 0.5f;

		float avarageY = 0f;
		for (int i = 0; i < localPositions.Length; i++)
		{
			localPositions[i] += new Vector2(-halfBoardWidth, -halfBoardHeight);

			avarageY += localPositions[i].y;
		}

		// Shifts all planets so their mean y is zero, centring the chain vertically wherever the
		// walk drifted.
		float avargeYOffset = -avarageY / missionsInChapterAmount;
		for (int i = 0; i < localPositions.Length; i++)
		{
			localPositions[i] += new Vector2(0, avargeYOffset);
		}

		return localPositions;
	}

	/// <summary>
	/// Sums local positions up the hierarchy until targetParent, at most ten levels, ignoring the
	/// parents' scale and rotation.
	/// </summary>
	public Vector3 GetMapElementsRelativeOffset(Transform targetParent)
	{
		Transform currentTransform = this.transform;
		int maxAttempts = 10;
		Vector3 relativeOffset = Vector3.zero;
		while (currentTransform != targetParent && maxAttempts > 0)
		{
			relativeOffset += currentTransform.localPosition;
			currentTransform = currentTransform.parent;
			maxAttempts--;
		}
		return relativeOffset;
	}

	public PlanetUIHandler GetPlanetHandler(int planetNumber)
	{
		return planetsUIHandlers[planetNumber - 1];
	}
}
