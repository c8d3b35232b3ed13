/*
 * The default value is GRENADE (zero), not NONE, which is -1.
 */
using UnityEngine;

public enum EquipmentIds
{
    NONE = -1,

    GRENADE,
    TURRET,
    HEALTH_PACK,
    MINEFIELD,
    ORBITAL_STRIKE
}
