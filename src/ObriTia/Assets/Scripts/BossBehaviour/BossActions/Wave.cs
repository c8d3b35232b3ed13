/// <summary>
/// Serializable wave data: enemy types, a mob count and a spawn distance from the player.
/// </summary>
[System.Serializable]
public class Wave
{
    public EnemyType[] EnemyTypes;
    public int MobsToSpawn;
    public float SpawnDistanceFromPlayer;
}
