/*
 * EnemyMode has three values; Normal is zero, the default when unset.
 */
using UnityEngine;

public enum EnemyMode
{
    Normal,
    Elite,
    Chase
}
