/*
 * Builds procedural chapters and missions as runtime ScriptableObject instances. It reseeds
 * Unity's global Random with the chapter or mission number, so a number gives the same picks for
 * the same configuration. A chapter is seven regular missions followed by one boss mission. Each
 * mission draws objective prefabs without repeats, links them by random earlier-to-later
 * dependencies, appends an end objective gated by every mandatory one, and fills star-condition
 * slots. UpdateVariables loads the star-condition candidates from remote resource attributes on
 * each active-scene change.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// Candidate star conditions for one star slot; GeneratedConditions keeps one of these per slot
/// index.
/// </summary>
[System.Serializable]
public class GeneratedStarConditionsHelper
{
    public List<GeneratedStarConditions> conditions;
}
/// <summary>
/// One candidate: conditionType is the key resolved through StarConditionDict, conditionArgs
/// becomes the StarCondition parameter, and type decides whether boss or regular missions may use
/// it.
/// </summary>
[System.Serializable]
public class GeneratedStarConditions
{
    public string conditionType;
    public string conditionArgs;
    public GeneratedStarConditionsType type;
    public GeneratedStarConditions(string inConditionType, string inConditionArgs, GeneratedStarConditionsType inType)
    {
        conditionType = inConditionType;
        conditionArgs = inConditionArgs;
        type = inType;
    }
}

[CreateAssetMenu(fileName = "NewMissionsGenerator", menuName = "Config/Galaxy/MissionsGenerator")]
[System.Serializable]
public class MissionsGenerator : ScriptableObject
{
    // PLANET TYPE
    public List<PlanetIds> PlanetTypes;

    // MANDATORY OBJECTIVES
    public List<GameObject> MandatoryObjectives;

    // OPTIONAL OBJECTIVES
    public List<GameObject> OptionalObjectives;

    // HINTS
    public List<string> HintsIds;
    
    // END OBJECTIVE
    public GameObject EndObjective;

    // BOSS OBJECTIVE
    public GameObject BossObjective;

    // BACKGROUND INFORMATION
    public List<Material> RandomChapterBackgroundMaterials;
    public List<Texture> RandomChapterBackgroundPalettes;
    
    // Generated chapter info
    public const int GeneratedChaptersMissionsCount = 8;
    /// <summary>
    /// UpdateVariables replaces this with the remote GeneratedChaptersStarsRequirement attribute,
    /// passing the current value as the fallback.
    /// </summary>
    public int GeneratedChaptersStarsRequirement = 12;

    // STAR CONDITIONS
    public List<StarConditionScript> StarConditionList;
    /// <summary>
    /// Built once, on the first GetConditionScript call, from StarConditionList keyed by SWRVE_ID.
    /// </summary>
    Dictionary<string, StarConditionScript> StarConditionDict;
    /// <summary>
    /// Indexed by star slot; a null entry or an empty list means that slot produces no condition.
    /// </summary>
    public GeneratedStarConditionsHelper[] GeneratedConditions;

    // GENERATORS
    public Chapter GenerateRandomChapter(int chapterNumber, int firstMissionNumber)
    {
        // Each mission call below reseeds with its own number, so mission content depends on the
        // mission number rather than on this chapter seed.
        Random.InitState(chapterNumber);

        Chapter generatedChapter = (Chapter)ScriptableObject.CreateInstance(typeof(Chapter));
        generatedChapter.Missions = new List<Mission>();

        // Mission numbers are consecutive: with firstMissionNumber 17, regular missions use 17 to
        // 23 and the boss mission uses 24.
        for (int i = 0; i < MissionsGenerator.GeneratedChaptersMissionsCount - 1; ++i)
        {
            generatedChapter.Missions.Add(GenerateRandomMission(firstMissionNumber + i));
        }

        generatedChapter.Missions.Add(GenerateBossMission(firstMissionNumber + MissionsGenerator.GeneratedChaptersMissionsCount - 1));       

        return generatedChapter;
    }

    public Mission GenerateRandomMission(int missionNumber)
    {
        // Every draw below, star conditions included, follows from this seed.
        Random.InitState(missionNumber);

        Mission generatedMission = (Mission)ScriptableObject.CreateInstance(typeof(Mission));

        // Integer Random.Range excludes the maximum, giving 2 or 3 mandatory objectives and 0 or 1
        // optional.
        int manodatoryObjectivesCount = Random.Range(2, 4);
        int optionalObjectivesCount = Random.Range(0, 2);        

        // Mandatory objectives take indices 0 to count-1, which generateDependencies and
        // addEndObjective rely on; optional ones follow and the end objective goes last.
        generatedMission.ObjectivesData = generateRandomObjectives(MandatoryObjectives, manodatoryObjectivesCount);
        List<ObjectiveData> optionalObjectives = generateRandomObjectives(OptionalObjectives, optionalObjectivesCount);
        for (int i = 0; i < optionalObjectives.Count; ++i)
        {
            optionalObjectives[i].ObjectiveDataAsset.IsOptional = true;
        }
        generatedMission.ObjectivesData.AddRange(optionalObjectives);

        // Dependencies only cover mandatory indices, so optional objectives neither gate nor are
        // gated.
        generatedMission.ObjectivesDependencies = generateDependencies(manodatoryObjectivesCount);
        addEndObjective(generatedMission, EndObjective, manodatoryObjectivesCount);
        
        AddStarConditions(generatedMission);

        return generatedMission;
    }

    public Mission GenerateBossMission(int missionNumber)
    {
        Random.InitState(missionNumber);

        Mission generatedMission = (Mission)ScriptableObject.CreateInstance(typeof(Mission));
        // The boss objective sits at index 0 and the end objective at index 1 depends on it.
        generatedMission.ObjectivesData = generateRandomObjectives(new List<GameObject> { BossObjective }, 1);
        addEndObjective(generatedMission, EndObjective, 1);

        // true rejects NOT_FOR_BOSS candidates and admits ONLY_FOR_BOSS ones.
        AddStarConditions(generatedMission, true);

        return generatedMission;
    }

    /// <summary>
    /// Appends the end objective and makes it the child of each of the first
    /// mandatoryObjectivesCount objectives. Example: 3 mandatory and 1 optional put the end at
    /// index 4, depending on 0, 1 and 2.
    /// </summary>
    void addEndObjective(Mission mission, GameObject endObjective, int mandatoryObjectivesCount)
    {
        ObjectiveData endObjectiveData = new ObjectiveData { ObjectiveDataAsset = ScriptableObject.CreateInstance<ObjectiveDataAsset>() };
        endObjectiveData.ObjectiveDataAsset.MainPrefab = endObjective;
        mission.ObjectivesData.Add(endObjectiveData);

        List<ObjectiveDependency> endObjectiveDependencies = new List<ObjectiveDependency>();
        for (int i = 0; i < mandatoryObjectivesCount; ++i)
        {
            endObjectiveDependencies.Add(new ObjectiveDependency { ChildIndex = mission.ObjectivesData.Count - 1, ParentIndex = i });
        }
        mission.ObjectivesDependencies.AddRange(endObjectiveDependencies);
    }

    /// <summary>
    /// Draws without replacement from a copy, so the caller's list is untouched and no prefab
    /// repeats; the list needs at least objectivesCount entries.
    /// </summary>
    List<ObjectiveData> generateRandomObjectives(List<GameObject> randomObjectives, int objectivesCount)
    {
        List<GameObject> copyObjectivesData = new List<GameObject>(randomObjectives);
        List<ObjectiveData> result = new List<ObjectiveData>();

        for (int i = 0; i < objectivesCount; ++i)
        {
            ObjectiveData objectiveData = new ObjectiveData { ObjectiveDataAsset = ScriptableObject.CreateInstance<ObjectiveDataAsset>() };
            int index = Random.Range(0, copyObjectivesData.Count);
            objectiveData.ObjectiveDataAsset.MainPrefab = copyObjectivesData[index];
            copyObjectivesData.RemoveAt(index);
            result.Add(objectiveData);
        }

        return result;
    }

    /// <summary>
    /// Candidate edges only make a later mandatory objective depend on an earlier one, so the graph
    /// has no cycles.
    /// </summary>
    List<ObjectiveDependency> generateDependencies(int mandatoryObjectivesCount)
    {
        List<ObjectiveDependency> availableDependencies = new List<ObjectiveDependency>();
        List<ObjectiveDependency> fullDependencies = new List<ObjectiveDependency>();

        for (int i = 1; i < mandatoryObjectivesCount; ++i)
        {
            for (int j = 0; j < i; ++j)
            {
                availableDependencies.Add(new ObjectiveDependency { ChildIndex = i, ParentIndex = j });
            }
        }

        // The exclusive maximum keeps at least one candidate unused: 3 mandatory objectives give 3
        // candidates and 0 to 2 kept; 2 give 1 candidate and none kept.
        int randomDependenciesCount = Random.Range(0, availableDependencies.Count);
        for (int i = 0; i < randomDependenciesCount; ++i)
        {
            int index = Random.Range(0, availableDependencies.Count);
            fullDependencies.Add(availableDependencies[index]);
            availableDependencies.RemoveAt(index);
        }

        return fullDependencies;
    }

    //HELPERS
    public PlanetIds GetRandomPlanetType(int missionNumber)
    {
        // Seeding makes the pick stable per number; the list must not be empty.
        Random.InitState(missionNumber);

        return PlanetTypes[Random.Range(0, PlanetTypes.Count)];
    }

    public Texture GetRandomChapterBackgroundPalette(int chapterNumber)
    {
        Random.InitState(chapterNumber);

        return RandomChapterBackgroundPalettes[Random.Range(0, RandomChapterBackgroundPalettes.Count)];
    }

    public Material GetRandomChapterBackgroundMaterial(int chapterNumber)
    {
        Random.InitState(chapterNumber);

        return RandomChapterBackgroundMaterials[Random.Range(0, RandomChapterBackgroundMaterials.Count)];
    }

    //STARS CONDITIONS 
    public StarConditionScript GetConditionScript(string inStarConditionString)
    {
        // Built only once, so later StarConditionList changes are not seen by lookups.
        if (StarConditionDict == null)
        {
            FillStarConditionDictionary();
        }

        if (StarConditionDict.ContainsKey(inStarConditionString))
        {
            return StarConditionDict[inStarConditionString];
        }

        // Unknown keys return null, which GenerateStarCondition treats as no condition for the
        // slot.
        Debug.LogError("Wrong inStarConditionString: '" + inStarConditionString + "'");
        return null;
    }

    void AddStarConditions(Mission generatedMission, bool bIsBoss = false)
    {
        // A failed slot is logged and skipped, so a mission can hold fewer than
        // STAR_CONDITIONS_COUNT conditions.
        for (int i = 0; i < Mission.STAR_CONDITIONS_COUNT; i++)
        {
            StarCondition starCondition = GenerateStarCondition(i, bIsBoss);
            if(starCondition != null)
            {                
                generatedMission.StarsConditionsList.Add(starCondition);
            }
            else
            {
                Debug.LogError("starCondition == null");
            }
        }
    }

    StarCondition GenerateStarCondition(int inPlace, bool bIsBoss = false)
    {        
        // Nothing is produced if the slot is beyond the array, never filled, or has no candidates.
        if (GeneratedConditions.Length > inPlace && GeneratedConditions[inPlace] != null && GeneratedConditions[inPlace].conditions.Count > 0)
        {
            // Uses the Random state left by mission generation, so the pick follows the mission's
            // seed.
            int conditionId = UnityEngine.Random.Range(0, GeneratedConditions[inPlace].conditions.Count);
            GeneratedStarConditions generatedStarCondition = GeneratedConditions[inPlace].conditions[conditionId];

            if(bIsBoss && generatedStarCondition.type == GeneratedStarConditionsType.NOT_FOR_BOSS ||
                !bIsBoss && generatedStarCondition.type == GeneratedStarConditionsType.ONLY_FOR_BOSS)
            {
                generatedStarCondition = null;
                // Scans circularly from the random pick: with 4 candidates and conditionId 2 it
                // checks 2, 3, 0, 1 and takes the first one allowed for this mission kind.
                for (int i = 0; i < GeneratedConditions[inPlace].conditions.Count; i++)
                {
                    int temp = i + conditionId;
                    if (temp >= GeneratedConditions[inPlace].conditions.Count)
                    {
                        temp -= GeneratedConditions[inPlace].conditions.Count;
                    }
                    if (bIsBoss && GeneratedConditions[inPlace].conditions[temp].type != GeneratedStarConditionsType.NOT_FOR_BOSS ||
                        !bIsBoss && (int)(GeneratedConditions[inPlace].conditions[temp].type) < 2)
                    {
                        generatedStarCondition = GeneratedConditions[inPlace].conditions[temp];
                        break;
                    }
                }
            }            

            if(generatedStarCondition == null)
            {
                return null;
            }

            StarCondition starCondition = new StarCondition();
            starCondition.StarConditionParam = generatedStarCondition.conditionArgs;
            starCondition.StarConditionScript = GetConditionScript(generatedStarCondition.conditionType);

            if (starCondition.StarConditionScript != null)
            {
                return starCondition;
            }            
        }

        return null;
    }

    private void OnEnable()
    {
        // Reloads remote star-condition settings on every active scene change.
        SceneManager.activeSceneChanged += ActiveSceneChanged;
    }

    void ActiveSceneChanged(Scene a, Scene b)
    {
        UpdateVariables();
    }

    public void UpdateVariables()
    {

        int generatedRowsCount = SWRVE.GetResourceAttribute("GenerateStarConditions", "Count", 0);
        // Slots run from 0 to MaxSlots, hence one extra array entry.
        int generatedConditionsPlaces = SWRVE.GetResourceAttribute("GenerateStarConditions", "MaxSlots", 0) + 1;
        GeneratedChaptersStarsRequirement = SWRVE.GetResourceAttribute("GenerateStarConditions", "GeneratedChaptersStarsRequirement", GeneratedChaptersStarsRequirement);

        // With no rows the existing GeneratedConditions remain, though the stars requirement above
        // is already updated.
        if (generatedRowsCount == 0) return;
        // Replacing the whole array leaves slots absent from the rows null.
        GeneratedConditions = new GeneratedStarConditionsHelper[generatedConditionsPlaces];

        for (int i = 0; i < generatedRowsCount; i++)
        {
            // A row is slot, condition key, args, type; rows under four fields or with a
            // non-numeric slot are skipped.
            string[] generatedSettings = SWRVE.GetResourceAttributeArray("GenerateStarConditions", "StarCondition_" + i, new string[0]);
            if (generatedSettings.Length < 4) continue;

            int inPlace = 0;
            if (!int.TryParse(generatedSettings[0], out inPlace)) continue;
            // The list is created before the type is parsed, so a row with a bad type can leave an
            // empty slot, which yields no condition.
            if (GeneratedConditions[inPlace] == null)
            {
                GeneratedConditions[inPlace] = new GeneratedStarConditionsHelper();
                GeneratedConditions[inPlace].conditions = new List<GeneratedStarConditions>();
            }

            int type = 0;
            if (!int.TryParse(generatedSettings[3], out type)) continue;
            GeneratedConditions[inPlace].conditions.Add(new GeneratedStarConditions(generatedSettings[1].Replace(" ", string.Empty), generatedSettings[2], (GeneratedStarConditionsType)(type)));
        }
    }
    void FillStarConditionDictionary()
    {
        if (StarConditionDict == null)
        {
            StarConditionDict = new Dictionary<string, StarConditionScript>();
            for (int i = 0; i < StarConditionList.Count; i++)
            {
                // IDs must be unique, since Dictionary.Add throws on a duplicate key.
                if (StarConditionList[i].SWRVE_ID.Length == 0)
                {
                    continue;
                }
                StarConditionDict.Add(StarConditionList[i].SWRVE_ID, StarConditionList[i]);
            }
        }
    }
}
