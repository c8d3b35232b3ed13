/*
 * Links an objective asset to the live objective it spawns. CreateObjective instantiates the main
 * prefab under MissionController, caches its Objective component, names the object after the
 * localized objective name and passes the object back to that objective.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ObjectiveData
{
    public ObjectiveDataAsset ObjectiveDataAsset;
    [HideInInspector]
    public Objective Objective;
    [HideInInspector]
    public GameObject ObjectiveGameObject;
    [HideInInspector]
    public List<int> ParentObjectives;

    public GameObject CreateObjective()
    {
        ParentObjectives = new List<int>();
        ObjectiveGameObject = Object.Instantiate(ObjectiveDataAsset.MainPrefab, MissionController.Instance.transform);
        Objective = ObjectiveGameObject.GetComponent<Objective>();
        ObjectiveGameObject.name = Objective.LocalizedObjectiveName;
        Objective.PassObjectiveGameObjectOnCreation(ObjectiveGameObject);
        return ObjectiveGameObject;
    }
}
