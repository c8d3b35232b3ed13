/*
 * Spawns at most one randomly chosen prefab as a child of this object on Awake.
 */
using UnityEngine;

public class RandomDecorationSpawner: MonoBehaviour
{
    public WeightedFrequencyPrefabsContainer Prefabs;

    public void Awake()
    {
        // Initialize is called before the random pick. If no prefab is returned, nothing is
        // spawned.
        Prefabs.Initialize();

        GameObject object_prefab = Prefabs.GetRandomPrefab();
        if (object_prefab)
        {
            Instantiate(object_prefab, transform);
        }
    }
}
