/*
 * Four reward states; TO_COLLECT is zero, so it is the default.
 */
using UnityEngine;

public enum DailyRewardState
{
    TO_COLLECT,
    ACTIVE,
    COLLECTED,
    MISSED
}
