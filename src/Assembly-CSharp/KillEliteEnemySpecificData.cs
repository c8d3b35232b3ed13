using UnityEngine;

[System.Serializable]
public struct KillEliteEnemySpecificData
{
    public EnemyIds EliteId;
    public PackEnemy[] packEnemies;

    // enemies that come with the elite: how many of which
    [System.Serializable]
    public struct PackEnemy
    {
        public EnemyIds EnemyId;
        public int Count;
    }
}
