using System;
using UnityEngine;

// One value of a skill card that grows with the card's level.
[Serializable]
public class SkillUpgrade {

    public SkillUpgradeType UpgradeType;
    [Tooltip("The value at each level of the card, the first level first")]
    public float[] Values = new float[0];

    public float GetValue(int level)
    {
        if (Values.Length == 0)
        {
            return 0f;
        }
        return Values[Mathf.Clamp(level, 0, Values.Length - 1)];
    }
}
