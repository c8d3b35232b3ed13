/// <summary>
/// Serializable record pairing a PioneerLevel with a CoinsAmount.
/// </summary>
[System.Serializable]
public class FreeCoinsRewardScalling
{
    public int PioneerLevel;
    public int CoinsAmount;
}
