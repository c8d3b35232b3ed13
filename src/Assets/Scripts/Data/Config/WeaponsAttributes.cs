/*
 * Asset holding the weapon spread curve; GetValue samples it at the given attack duration.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewWeaponsAttributes", menuName = "Config/WeaponsAttributes")]
public class WeaponsAttributes : ScriptableObject
{
    [Tooltip("Spread of fire in degrees over the time the weapon keeps firing")]
    public AnimationCurve spreadOverAttackDuration;

    public float GetValue(float attackDuration)
    {
        return spreadOverAttackDuration.Evaluate(attackDuration);
    }
}
