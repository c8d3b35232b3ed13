using UnityEngine;

[System.Serializable]
public struct PickupMedsFromEnemiesSpecificData
{
    public int MedsToCollect;
    public float MedDropChance;
    public GameObject[] MedsPrefabs;
}
