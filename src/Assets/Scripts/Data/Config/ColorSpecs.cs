/*
 * Config entry pairing a ColorIds id with a color.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorSpecs : IListItem<ColorIds>
{
    public Color color;
}
