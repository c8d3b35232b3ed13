/*
 * Bullet look for a planet: root and child gradients and a hit-effect color.
 */
using System;
using UnityEngine;

[Serializable]
public class LookConfig
{
    public PlanetIds planetId;
    public Gradient RootGradient;
    public Gradient ChildGradient;
    public Color HitFxColor;
}
