/*
 * Three scopes by boss status; ALL is zero, so it is the default.
 */
using UnityEngine;

[System.Serializable]
public enum GeneratedStarConditionsType {
    ALL,
    NOT_FOR_BOSS,
    ONLY_FOR_BOSS
}
