using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class WeightedFrequencyPrefabsContainer
{
    public List<WeightedFrequencyPrefab> WeightedFrequencyPrefabs;
    private float totalFrequency;
    private float[] cachedThresholdFrequencies;    

    public void Initialize()
    {
        totalFrequency = 0;
        // Must run before GetRandomPrefab; it is called from the owning asset's OnEnable.
        cachedThresholdFrequencies = new float[WeightedFrequencyPrefabs.Count];
        for (int i = 0; i < WeightedFrequencyPrefabs.Count; i++)
        {
            totalFrequency += WeightedFrequencyPrefabs[i].Frequency;
            // we cache the K threshold in the array - K is the sum of frequencies of all prefabs up to and including that prefab
            cachedThresholdFrequencies[i] = totalFrequency;
        }
    }

    public GameObject GetRandomPrefab()
    {
        // we then pick a number between zero and the total sum of all frequencies from the prefabs in this container
        var randomThresholdFrequency = UnityEngine.Random.Range(0, totalFrequency);
        for (int i = 0; i < WeightedFrequencyPrefabs.Count; i++)
        {
            // if the randomly chosen number is below our cached sum K of frequencies, return this current prefab
            if (randomThresholdFrequency < cachedThresholdFrequencies[i])
            {
                return WeightedFrequencyPrefabs[i].Prefab;
            }
        }

        // An empty list throws here.
        return WeightedFrequencyPrefabs[0].Prefab;
    }
}

[Serializable]
public class WeightedFrequencyPrefab
{
    public GameObject Prefab;
    public float Frequency;
}

[CreateAssetMenu(fileName = "NewMapGeneratorPrefabs", menuName = "Config/MapGenerator/PrefabsList")]
public class MapGeneratorPrefabs : ScriptableObject
{
    [Header("Roads and cars")]
    public WeightedFrequencyPrefabsContainer RoadPrefabs;
    public WeightedFrequencyPrefabsContainer CarsPrefabs;
	public GameObject RoadTreesDividerPrefab;
	public GameObject GiveWaySignPrefab;
	public WeightedFrequencyPrefabsContainer SidewalksDecorationPrefabs;

	[Header("Bridges")]
	public GameObject BridgeStartPrefab;
	public GameObject BridgeEdgePrefab;
	public GameObject BridgeSupportPrefab;

	[Header("Sidewalks")]
	public MapGeneratorBrush SidewalkBrush;
	public GameObject PedestrianCrossingPrefab;
	public WeightedFrequencyPrefabsContainer RoadDividerLinesPrefabs;
	public GameObject ForwardDirectionArrowPrefab;
	public GameObject ChangeDirectionArrowPrefab;
	public GameObject ParkingLinesPrefab;
	public GameObject DistortedRoadPrefab;
	public GameObject TrafficLights;

	[Header("Buildings")]
	public List<BuildingsGroup> BuildingsGroups;
	public MapGeneratorBrush ApartmentsBrush;
	public MapGeneratorBrush TallApartmentsBrush;

	[Header("Water")]
	public MapGeneratorBrush WaterEdgesBrush;
	public GameObject WaterSurfacePrefab;
	public GameObject NavMeshModifierCollider;

	[Header("Walls")]
	public MapGeneratorBrush WallsBrush;
	public GameObject MapEdgeGradientPrefab;

	private void OnEnable()
    {
        // Only these four containers are initialised here; brush containers are initialised by
        // MapGeneratorBrush.
        RoadPrefabs.Initialize();
        CarsPrefabs.Initialize();
        RoadDividerLinesPrefabs.Initialize();
        SidewalksDecorationPrefabs.Initialize();
    }
}

[System.Serializable]
public class BuildingsGroup
{
	public List<GameObject> Prefabs;
	/// <summary>
	/// The buildings placer reads only Size.x.
	/// </summary>
	public Vector2Int Size;
}
