/*
 * Serializable area radius and activation mode; the nested enum adds Circle_Stay beyond
 * ActivationMode's two values.
 */
using UnityEngine;

[System.Serializable]
public struct AreaSpecificData
{
    public float AreaRadius;
    [Tooltip("Determines whether circle should deactivate when player leaves it")]
    public AreaActivationMode ActivationMode;

    public enum AreaActivationMode { Multiple, Single, Circle_Stay }
}
