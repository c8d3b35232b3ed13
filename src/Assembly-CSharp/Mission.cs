/*
 * Mission config asset, created from the asset menu. It holds objective data and dependencies,
 * star conditions, enemy weights for each difficulty and grid spawn points.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName ="NewMission", menuName ="Config/Mission")]
public class Mission : ScriptableObject
{
    public const int STAR_CONDITIONS_COUNT = 3;
    public string HintId;
    public bool IsMultiplayerMission;
    public List<ObjectiveData> ObjectivesData;
    public List<ObjectiveDependency> ObjectivesDependencies;
    public List<StarCondition> StarsConditionsList;

    public WeightedEnemy[] EasyModeWeights;
    public WeightedEnemy[] HardModeWeights;

    public Vector2Int PlayerGridSpawnPoint;
    public Vector2Int[] ObjectivesGridSpawnPoints;

    public Mission()
    {
        ObjectivesData = new List<ObjectiveData>();
        ObjectivesDependencies = new List<ObjectiveDependency>();
        StarsConditionsList = new List<StarCondition>();
    }

    /// <summary>
    /// Sums the places each objective asks for, so every Objective reference must already be set,
    /// as CreateObjective does.
    /// </summary>
    public int GetRequiredSpawnPoints()
    {
        int requiredCount = 0;
        for(int i = 0; i < ObjectivesData.Count; i++)
            requiredCount += ObjectivesData[i].Objective.GetRequiredPlacesCount();
        return requiredCount;
    }
}
