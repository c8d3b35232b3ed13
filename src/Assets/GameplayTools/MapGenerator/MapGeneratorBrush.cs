/*
 * Defines a brush asset as a list of patterns, each pairing a weighted prefab container with a
 * tile rule pattern and a flag that allows any rotation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class BrushPrefabsPattern
{
	public WeightedFrequencyPrefabsContainer PrefabsContainer;
	public MapGeneratorBrushPattern Pattern;
	public bool AllowAnyRotation;
}

[CreateAssetMenu(fileName = "NewMapGeneratorBrush", menuName = "Config/MapGenerator/Brush")]
public class MapGeneratorBrush : ScriptableObject
{
	public List<BrushPrefabsPattern> BrushPrefabsPatterns;

	private void OnEnable()
	{
		// Each container's cumulative thresholds must be built here before GetRandomPrefab can
		// pick from it.
		for (int i = 0; i < BrushPrefabsPatterns.Count; i++)
		{
			BrushPrefabsPatterns[i].PrefabsContainer.Initialize();
		}
	}
}
