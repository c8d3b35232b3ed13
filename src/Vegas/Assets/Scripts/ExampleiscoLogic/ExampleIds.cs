/*
 * Explicit values zero to two; ID_NONE is zero and the default.
 */
using UnityEngine;

public enum ExampleIds
{
    ID_NONE = 0,
    ID_FIRST = 1,
    ID_SECOND = 2
}
