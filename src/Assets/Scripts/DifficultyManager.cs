/*
 * Samples two curves: difficulty at any level asked for, and damage at the session level plus one,
 * so session level 0 reads the curve at 1.
 */
using UnityEngine;

// The difficulty curves over the campaign's levels (beside GameData).
public class DifficultyManager : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Difficulty multiplier at each level")]
    private AnimationCurve difficultyCurve;
    [SerializeField]
    [Tooltip("Enemy damage multiplier at each level")]
    private AnimationCurve damageCurve;

    public float getDifficultyCurveValue(int level)
    {
        return difficultyCurve.Evaluate(level);
    }

    public float GetDamageCurveMultiplier()
    {
        return damageCurve.Evaluate(GameData.Instance.getSessionLevel() + 1);
    }
}
