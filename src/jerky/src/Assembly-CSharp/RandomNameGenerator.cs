using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RandomNameGenerator", menuName = "Config/Galaxy/RandomNameGenerator")]
public class RandomNameGenerator : ScriptableObject
{
	public List<string> Prefixes;
	public List<string> Suffixes;

	// The same seed always gives the same name: a planet keeps its name.
	public string GetRandomName(int seed)
	{
		Random.InitState(seed);
		string prefix = Prefixes[Random.Range(0, Prefixes.Count)];
		string suffix = Suffixes[Random.Range(0, Suffixes.Count)];
		return prefix + suffix + "-" + Random.Range(1, 100);
	}
}
