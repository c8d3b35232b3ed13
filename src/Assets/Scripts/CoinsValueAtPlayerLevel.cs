/*
 * Serializable coin-drop frequencies, small, medium and large, for one player level.
 */
using System;

[Serializable]
public class CoinsValueAtPlayerLevel
{
    public int PlayerLevel;
    public float SmallCoinFrequency;
    public float MediumCoinFrequency;
    public float LargeCoinFrequency;
}
