/*
 * Serializable pairing of a planet id with the path of its horde environment prefab.
 */
using System;

[Serializable]
public class LiveEventHordeEnvironmentPrefabConfig
{
  public PlanetIds PlanetId;
  public string EnvironmentPrefabPath;
}
