/*
 * Objective that splits into child objectives run in sequence. Awake instantiates each child
 * prefab under the MissionController, links it both ways and starts the first child. Every child's
 * completion event advances to the next, and this objective completes when the last child does.
 * Indicator target, range, color and displayed name follow the current child.
 */
using UnityEngine;

/// <summary>
/// simplifies complex objective on several simpler for optimization and faster development
/// </summary>
public class MultipleObjective : Objective
{
    #region serialized variables

    [SerializeField] private ObjectiveDataAsset[] objectivesDataAssets;

    #endregion serialized variables

    #region variables

    Objective[] objectives;

    int currentObjectiveIndex = -1;

    #endregion

    #region protected methods

    protected override void objectiveAwake()
    {
        base.objectiveAwake();

        prepareObjectives();
    }

    protected override void objectiveUpdate()
    {
        base.objectiveUpdate();
        // The indicator flag is copied from the current child each frame until all children are
        // done.
        if (currentObjectiveIndex < objectives.Length)
            ShouldShowIndicator = objectives[currentObjectiveIndex].ShouldShowIndicator;
    }

    public override void SetColor(Color color)
    {
        base.SetColor(color);

        foreach (var objective in objectives)
        {
            objective.SetColor(color);
        }
    }

    public override int GetRequiredPlacesCount()
    {
        return base.GetRequiredPlacesCount() + objectives.Length;
    }

    public override Vector3 GetIndicatorDestinationPosition()
    {
        return objectives[currentObjectiveIndex].GetIndicatorDestinationPosition();
    }

    public override float GetIndicatorRange()
    {
        return objectives[currentObjectiveIndex].GetIndicatorRange();
    }

    /// <summary>
    /// Progress is the completed children over the count, plus the current child's share. With two
    /// children, the first done and the second at 0.4, this gives 0.5 + 0.2 = 0.7.
    /// </summary>
    protected override float updateObjectiveProgress()
    {
        if (currentObjectiveIndex == objectives.Length)
            return 1;

        return (float)currentObjectiveIndex / objectives.Length + objectives[currentObjectiveIndex].ObjectiveProgress / objectives.Length;
    }

    /// <summary>
    /// The first call comes from prepareObjectives and moves the index from -1 to 0. Reaching the
    /// end sets ObjectiveProgress to 1, which completes this objective.
    /// </summary>
    void onNextObjectiveCompleted()
    {
        ++currentObjectiveIndex;
        if (currentObjectiveIndex == objectives.Length)
        {
            ObjectiveProgress = 1;
            return;
        }

        objectiveGeneralData.ObjectiveName = objectives[currentObjectiveIndex].ObjectiveName;

        objectives[currentObjectiveIndex].RemoveCompletedCallbacks();
        objectives[currentObjectiveIndex].IsObjectiveActive = true;
        objectives[currentObjectiveIndex].ObjectiveCompletedEvent += onNextObjectiveCompleted;
    }

    void prepareObjectives()
    {
        var objectiveGameObjects = new GameObject[objectivesDataAssets.Length];
        objectives = new Objective[objectivesDataAssets.Length];
        for (int i = 0; i < objectivesDataAssets.Length; i++)
        {
            objectiveGameObjects[i] = Instantiate(objectivesDataAssets[i].MainPrefab, MissionController.Instance.transform);
            PassObjectiveGameObjectOnCreation(objectiveGameObjects[i]);

            objectives[i] = objectiveGameObjects[i].GetComponent<Objective>();
            // Child GameObjects are named by the raw objective name key.
            objectives[i].name = objectives[i].ObjectiveName;
            objectives[i].PassObjectiveGameObjectOnCreation(gameObject);
        }

        onNextObjectiveCompleted();
    }

    #endregion protected methods
}
