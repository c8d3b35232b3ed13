/*
 * Campaign asset holding ordered chapters of missions, plus generators, rewards and difficulty
 * curves. OnEnable flattens the chapters into global planet numbers starting at 1. It also builds
 * lookups from planet to chapter and from chapter to its first planet, which the getters then
 * read. Boss names and hints come from Unity's global random generator reseeded from the mission
 * number, so each mission always gets the same result.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GalaxyCampaign", menuName = "Config/Galaxy/GalaxyCampaign")]
public class GalaxyCampaign : ScriptableObject
{
	public List<Chapter> Chapters;

	public MissionsGenerator MissionsGenerator;

	public BossFightsGenerator BossFightsGenerator;

	public RandomNameGenerator RandomPlanetNamesGenerator;

	public List<StarsRewardChest> ChestRewards;

	public MultipliersData EasyModeMultipliers;

	public MultipliersData HardModeMultipliers;

	public List<Sprite> CityMiniatures;

	private List<Mission> planets;

	private Dictionary<int, int> missionsChapterNumbers;

	private Dictionary<int, BossFightConfig> missionsBossFights;

	private Dictionary<int, int> chaptersFirstMissionsNumbers;

	private void OnEnable()
	{
		planets = new List<Mission>();
		missionsChapterNumbers = new Dictionary<int, int>();
		missionsBossFights = new Dictionary<int, BossFightConfig>();
		chaptersFirstMissionsNumbers = new Dictionary<int, int>();
		// num counts chapter starts and num2 counts planets; both are global planet numbers
		// starting at 1.
		int num = 1;
		int num2 = 1;
		for (int i = 0; i < Chapters.Count; i++)
		{
			for (int j = 0; j < Chapters[i].Missions.Count; j++)
			{
				Mission item = Chapters[i].Missions[j];
				planets.Add(item);
				missionsChapterNumbers.Add(num2, i + 1);
				num2++;
			}
			chaptersFirstMissionsNumbers.Add(i + 1, num);
			num += Chapters[i].Missions.Count;
		}
		// This sentinel entry, one past the last chapter, stores the number after the final
		// planet. Example: chapters of 3 and 5 missions give {1:1, 2:4, 3:9}, so the total number
		// of defined missions is 8.
		chaptersFirstMissionsNumbers.Add(Chapters.Count + 1, num);
	}

	private Mission getDefinedMission(int planetNumber)
	{
		int index = planetNumber - 1;
		return planets[index];
	}

	public Mission GetFirstMission()
	{
		return getDefinedMission(1);
	}

	public PlanetIds GetPlanetType(int planetNumber)
	{
		return PlanetIds.PLANET_DESERT;
	}

	public bool IsBossFight(int planetNumber)
	{
		return false;
	}

	public int GetMissionChapterNumber(int planetNumber)
	{
		// Numbers outside the defined planets are treated as belonging to the last chapter.
		if (!missionsChapterNumbers.ContainsKey(planetNumber))
		{
			return Chapters.Count;
		}
		return missionsChapterNumbers[planetNumber];
	}

	public int GetMissionChapterPlanetsCount(int planetNumber)
	{
		int missionChapterNumber = GetMissionChapterNumber(planetNumber);
		return Chapters[missionChapterNumber - 1].Missions.Count;
	}

	public int GetTotalDefinedMissions()
	{
		return GetChapterFirstPlanetNumber(GetDefinedChaptersAmount() + 1) - 1;
	}

	public BossFightConfig GetBossFightConfig(int planetNumber)
	{
		// IsBossFight returns false for every number, so this returns null.
		if (!IsBossFight(planetNumber))
		{
			return null;
		}
		return missionsBossFights[planetNumber];
	}

	public int GetDefinedChaptersAmount()
	{
		return Chapters.Count;
	}

	public int GetChapterFirstPlanetNumber(int chapternumber)
	{
		// Throws KeyNotFoundException for chapters without an entry, that is below 1 or past the
		// chapter count + 1.
		return chaptersFirstMissionsNumbers[chapternumber];
	}

	public Chapter GetChapter(int chapterNumber)
	{
		return Chapters[chapterNumber - 1];
	}

	public string GetRandomMissionHint(int missionNumber)
	{
		// Reseeding fixes the hint for each mission number, but it also resets the shared Random
		// state for other callers.
		Random.InitState(missionNumber * 12345);
		return MissionsGenerator.HintsIds[Random.Range(0, MissionsGenerator.HintsIds.Count)];
	}

	public string GetBossName(int missionNumber, bool localize)
	{
		int num = 29;
		Random.InitState(missionNumber - 1);
		// Range's upper bound is exclusive for ints, so both indices fall in 0 to 29. The nick is
		// drawn before the characteristic.
		int num2 = Random.Range(0, num + 1);
		int num3 = Random.Range(0, num + 1);
		string key = "BOSS_NAME_CHARACTERISTIC_" + num3;
		string key2 = "BOSS_NAME_NICK_" + num2;
		if (localize)
		{
			// The localized characteristic text is a format string with the nick inserted into it.
			// The unlocalized output joins the two keys with an underscore.
			return string.Format(Localizer.text(key), Localizer.text(key2));
		}
		return key + "_" + key2;
	}

	public int GetChapterMissionsCount(int chapterNumber)
	{
		return Chapters[chapterNumber - 1].Missions.Count;
	}

	public string GetPlanetName(int planetNumber)
	{
		return RandomPlanetNamesGenerator.GetRandomName(planetNumber);
	}

	public Material GetChapterBackgroundMaterial(int chapterNumber)
	{
		return Chapters[chapterNumber - 1].BackgroundMaterial;
	}

	public Texture GetChapterGradientTexture(int chapterNumber)
	{
		return Chapters[chapterNumber - 1].BackgroundGradientPalette;
	}

	public int GetPlayerCurrentMissionNumber()
	{
		// Returns the highest completed level plus two.
		return GameData.Instance.getHighestCompletedLevel() + 1 + 1;
	}
}
