/*
 * Five target groups; ALL_OBJECTS is zero, the default when unset.
 */
using UnityEngine;

public enum AudioPlayOnMode
{
    ALL_OBJECTS,
    NON_ALIVE,
    PLAYER,
    NPC,
    ALL_CHARACTERS
}
