using UnityEngine;

/**
 * Damage types used to identify how hero is damaged.
 */
public enum DamageType
{
    /// <summary>
    /// TYPE_NONE is pinned to -1 so TYPE_DEFAULT gets 0 and is the unset default.
    /// </summary>
    TYPE_NONE = -1,
    TYPE_DEFAULT,
    TYPE_CRITICAL,
    TYPE_FIRE,
    TYPE_ELECTRIC,
    TYPE_POISON,
    TYPE_HEAL,

    TYPE_CHARGE
}
