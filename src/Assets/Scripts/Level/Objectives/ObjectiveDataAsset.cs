/*
 * Inspector-created config naming an objective's prefab and whether it is optional.
 * CreateObjective resets ParentObjectives and instantiates the prefab under the MissionController.
 * It then takes the first Objective found in the instance or its children and names the instance
 * by that objective's localized name.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "ObjectiveDataAsset", menuName = "Config/ObjectiveData")]
public class ObjectiveDataAsset : ScriptableObject
{
    public GameObject MainPrefab;
    public bool IsOptional;
    [HideInInspector]
    public Objective Objective;
    [HideInInspector]
    public GameObject ObjectiveGameObject;
    [HideInInspector]
    public List<int> ParentObjectives;


    public GameObject CreateObjective()
    {
        ParentObjectives = new List<int>();


        ObjectiveGameObject = Instantiate(MainPrefab, MissionController.Instance.transform);
        Objective = ObjectiveGameObject.GetComponentInChildren<Objective>();
        ObjectiveGameObject.name = Objective.LocalizedObjectiveName;

        return ObjectiveGameObject;
    }
}
