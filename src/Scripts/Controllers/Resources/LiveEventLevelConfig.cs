using UnityEngine;

// The map of a live event's level (loaded from Config/LiveEvents/<type>/).
[CreateAssetMenu(fileName = "NewLiveEventLevelConfig", menuName = "Config/LiveEventLevelConfig")]
public class LiveEventLevelConfig : ScriptableObject
{
  public PlanetIds planetTypeId;
  public Vector2 mapSize;
  public int levelSeed;
  [Range(0f, 1f)]
  public float decoPercentage;
}
