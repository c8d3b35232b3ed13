using UnityEngine;

// The map of a horde event's level, with the prefabs that its tile in the menu shows.
[CreateAssetMenu(fileName = "NewHordeLevelConfig", menuName = "Config/HordeLevelConfig")]
public class HordeLevelConfig : LiveEventLevelConfig
{
  public string hordeTileEnviroPrefab = string.Empty;
  public string hordeTileEnemiesPrefab = string.Empty;
}
