/// <summary>
/// Serializable pairing of an enemy id with a float weight.
/// </summary>
[System.Serializable]
public class EnemySpawnConfig
{
    public EnemyIds enemyId;
    public float weight;
}
