/*
 * Serializable food-collection settings: prefabs, spawn transform, target count, truck speed,
 * acceleration and spawn interval.
 */
using UnityEngine;

[System.Serializable]
public struct EscapeFoodSpecificData  {

    public GameObject[] FoodPrefabsToCollect;
    public Transform FoodSpawnTransform;
    public int FoodToCollectCount;
    public float MaxTruckSpeed;
    public float TruckAcceleration;
    public float FoodSpawnInterval;
}
