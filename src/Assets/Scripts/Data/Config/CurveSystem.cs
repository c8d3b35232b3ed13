/*
 * Serializable wrapper around a curve; GetValue samples it at time.
 */
using System;
using UnityEngine;

[Serializable]
public class CurveSystem
{
    public AnimationCurve curve;

    public float GetValue(float time)
    {
        return curve.Evaluate(time);
    }
}
