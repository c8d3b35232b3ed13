using UnityEngine;

/// <summary>
/// Enumerator specifying types of enemies
/// </summary>
public enum EnemyType
{
    ENEMY_TYPE_SCOUT,
    ENEMY_TYPE_INFANTRY,
    ENEMY_TYPE_TANK,
    ENEMY_TYPE_ELITE
}
