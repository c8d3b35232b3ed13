/*
 * Four coin origins; zero is SOURCE_MANDATORY_OBJECTIVE, and COINS_UNKNOWN comes last.
 */
using UnityEngine;

public enum CoinsSources
{
    SOURCE_MANDATORY_OBJECTIVE,
    SOURCE_BONUS_OBJECTIVE,
    SOURCE_ENEMY,
    COINS_UNKNOWN
}
