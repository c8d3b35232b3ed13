using UnityEngine;

/**
 * Health types identifying actor loyalty
 */
public enum HealthType
{
    /// <summary>
    /// TYPE_NONE is 0, so an unset field reads as no loyalty.
    /// </summary>
    TYPE_NONE,
    TYPE_HOSTILE,
    TYPE_NEUTRAL,
    TYPE_FRIENDLY
}
